/*
 * xUnit builds a new instance for each test, so every test gets its own temporary folder holding
 * an empty Outlook.exe, a fresh OutlookDatasource and an Account under a new Profile. Dispose then
 * removes the App Paths key, both test profile keys, the Profiles key if left empty, and the
 * folder. Tests steer the datasource only through the registry and that folder.
 */
using Gartetix.GartetixX.Data;
using Gartetix.GartetixX.Sync;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Gartetix.GartetixX.Tests
{
  /// <summary>
  /// The jobs of OutlookDatasource that run without Outlook. Tests here write their own registry keys
  /// and delete them afterwards, so they share one collection and never run at the same time.
  /// </summary>
  [Collection("Registry")]
  public class OutlookDatasourceTests : IDisposable
  {
    private const string AppPathsKey = @"Software\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE";
    private const string ProfilesKey = @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles";
    private const string TestProfileKey = ProfilesKey + @"\GartetixXTest";

    private readonly string _folder = Path.Combine(Path.GetTempPath(), "GartetixXTest" + Guid.NewGuid().ToString("N"));
    private readonly OutlookDatasource _datasource = new OutlookDatasource();
    private readonly Account _account;

    public OutlookDatasourceTests()
    {
      Directory.CreateDirectory(_folder);
      // The file is empty; the icon test points App Paths at this folder and still expects
      // GetProgramIcon to return an icon.
      File.WriteAllText(Path.Combine(_folder, "Outlook.exe"), "");
      _account = new Account(new Profile(_datasource), "Test");
    }

    public void Dispose()
    {
      // Passing false means no exception when a test never created the key.
      Registry.LocalMachine.DeleteSubKeyTree(AppPathsKey, false);
      Registry.CurrentUser.DeleteSubKeyTree(TestProfileKey, false);
      Registry.CurrentUser.DeleteSubKeyTree(TestProfileKey + "2", false);
      RegistryKey? lProfiles = Registry.CurrentUser.OpenSubKey(ProfilesKey);
      // -1 when the Profiles key is absent, so only a Profiles key left with no subkeys is
      // deleted; one holding real profiles stays.
      int lCount = lProfiles?.SubKeyCount ?? -1;
      lProfiles?.Close();
      if (lCount == 0)
      {
        Registry.CurrentUser.DeleteSubKey(ProfilesKey);
      }
      Directory.Delete(_folder, true);
    }

    private static void WriteAppPath(string aPath)
    {
      using (RegistryKey lKey = Registry.LocalMachine.CreateSubKey(AppPathsKey))
      {
        lKey.SetValue("Path", aPath);
      }
    }

    [Fact]
    public void DetectsOutlookByTheAppPathsKey()
    {
      WriteAppPath(_folder);
      Assert.True(_datasource.Exists());
      // Without the key, the test expects Exists and IsRunning to be false and GetMajorVersion to
      // be -1, the negative value on which Program stops.
      Registry.LocalMachine.DeleteSubKeyTree(AppPathsKey);
      Assert.False(_datasource.Exists());
      Assert.False(OutlookDatasource.IsRunning());
      Assert.Equal(-1, _datasource.GetMajorVersion());
    }

    [Fact]
    public void ReadsProfilesFromTheRegistryAndKeepsThem()
    {
      // Assumes the machine has no Outlook profiles of its own.
      Assert.Empty(_datasource.GetProfiles());

      Registry.CurrentUser.CreateSubKey(TestProfileKey).Close();
      Profile lProfile = _datasource.GetProfiles().Single();
      Assert.Equal("GartetixXTest", lProfile.ProfileName, ignoreCase: true);
      Assert.Same(lProfile, _datasource.GetProfileByName("GARTETIXXTEST"));

      // The test expects the list from the first read to be kept, so a profile key added later
      // does not appear.
      Registry.CurrentUser.CreateSubKey(TestProfileKey + "2").Close();
      Assert.Same(lProfile, _datasource.GetProfiles().Single());
    }

    [Fact]
    public void ExtractsTheProgramIconFromTheAppPathsFolder()
    {
      // Each pass uses a new datasource, so a result kept from an earlier call cannot decide it;
      // the path is tried with and without a trailing separator.
      Assert.Null(_datasource.GetProgramIcon());
      foreach (string lPath in new[] { _folder, _folder + Path.DirectorySeparatorChar })
      {
        WriteAppPath(lPath);
        Assert.NotNull(new OutlookDatasource().GetProgramIcon());
      }
    }

    [Fact]
    public void ReadingALocalBookWithoutOutlookGivesNoDataAndReportsEachTry()
    {
      int lErrors = 0;
      _datasource.ErrorEvent += aMessage => lErrors++;
      OutlookDatasource.OutlookAddressbook lBook = new OutlookDatasource.OutlookAddressbook(_account, "Contacts", "Local_Contacts", "store", "folder");
      Assert.Empty(lBook.Companies);
      Assert.Empty(lBook.Contacts);
      // Without Outlook, the test expects one ErrorEvent message for reading Companies and one for
      // Contacts.
      Assert.Equal(2, lErrors);
    }

    [Fact]
    public void SavesOnlyToLocalBooks()
    {
      OutlookDatasource.OutlookAddressbook lGlobal = new OutlookDatasource.OutlookAddressbook(_account, "Directory", "Global_Directory", "list", true);
      // A book built with the list constructor and true refuses to save with
      // NotSupportedException; a local book tries and fails with some exception.
      Assert.Throws<NotSupportedException>(() => lGlobal.NewContact(lGlobal.NewCompany()).Save());

      OutlookDatasource.OutlookAddressbook lLocal = new OutlookDatasource.OutlookAddressbook(_account, "Contacts", "Local_Contacts", "store", "folder");
      Assert.ThrowsAny<Exception>(() => lLocal.NewCompany().Save());
      Assert.ThrowsAny<Exception>(() => lLocal.NewContact(lLocal.NewCompany()).Save());
    }

    [Fact]
    public void ChoosesTheMappingSetByBookType()
    {
      OutlookDatasource.OutlookAddressbook lLocal = new OutlookDatasource.OutlookAddressbook(_account, "Contacts", "Local_Contacts", "store", "folder");
      OutlookDatasource.OutlookAddressbook lList = new OutlookDatasource.OutlookAddressbook(_account, "List", "Global_List", "list", false);
      OutlookDatasource.OutlookAddressbook lExchange = new OutlookDatasource.OutlookAddressbook(_account, "Directory", "Global_Directory", "list", true);

      foreach (Mappingset lSet in new[] { lLocal.ContactMapping, lLocal.CompanyMapping, lList.ContactMapping, lList.CompanyMapping })
      {
        Assert.Equal(("Id", true), (lSet.Items["EntryID"].Match, lSet.Items["EntryID"].ReadOnly));
      }
      foreach (Mappingset lSet in new[] { lExchange.ContactMapping, lExchange.CompanyMapping })
      {
        Assert.Equal(("Id", true), (lSet.Items["ID"].Match, lSet.Items["ID"].ReadOnly));
      }
      // The test expects the display name built from the internal name: "Global_Directory" becomes
      // "Global - Directory", not the "Directory" argument.
      Assert.Equal("Global - Directory", lExchange.DisplayName);
    }

    [Fact]
    public void StartPrintsDetectionAndProfilesThenStops()
    {
      WriteAppPath(_folder);
      Registry.CurrentUser.CreateSubKey(TestProfileKey).Close();
      TextWriter lConsole = Console.Out;
      StringWriter lOutput = new StringWriter();
      Console.SetOut(lOutput);
      try
      {
        // With App Paths set, Exists is true, but without Outlook GetMajorVersion is negative, so
        // Main returns 1 after the probe lines; finally restores Console.Out even when this fails.
        Assert.Equal(1, Program.Main(new string[0]));
      }
      finally
      {
        Console.SetOut(lConsole);
      }
      string[] lLines = lOutput.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
      Assert.Contains("Outlook installed: True", lLines);
      Assert.Contains("Profile: gartetixxtest", lLines, StringComparer.OrdinalIgnoreCase);
      Assert.Contains("Outlook cannot be started.", lLines);
    }
  }
}
