/*
 * Console entry point for the Outlook datasource. It first prints whether Outlook is installed and
 * running, its version, icon size and profile names, then exits with 1 when GetMajorVersion is
 * negative. Otherwise it opens the data connection, walks every account of the default profile and
 * each of its address books, and prints companies, contacts and counts before closing the
 * connection and returning 0. The "--single-person-companies" argument sets
 * HandleSinglePersonCompany on each book before its records are read.
 */
using Gartetix.GartetixX.Data;
using System;
using System.Drawing;
using System.Linq;

namespace Gartetix.GartetixX.Sync
{
  public class Program
  {
    public static int Main(string[] aArgs)
    {
      OutlookDatasource lDatasource = new OutlookDatasource();
      lDatasource.ErrorEvent += aMessage => Console.Error.WriteLine(aMessage);

      Console.WriteLine("Outlook installed: " + lDatasource.Exists());
      Console.WriteLine("Outlook running: " + OutlookDatasource.IsRunning());
      Console.WriteLine("Outlook version: " + lDatasource.GetVersionString());
      Icon? lIcon = lDatasource.GetProgramIcon();
      Console.WriteLine("Outlook icon: " + (lIcon != null ? lIcon.Width + "x" + lIcon.Height : "none"));
      foreach (Profile lProfile in lDatasource.GetProfiles())
      {
        Console.WriteLine("Profile: " + lProfile.ProfileName);
      }

      // The probe lines above print before this check, so they appear even when the program stops
      // here; the startup test relies on that.
      if (lDatasource.GetMajorVersion() < 0)
      {
        Console.WriteLine("Outlook cannot be started.");
        return 1;
      }

      bool lSinglePersonCompanies = aArgs.Contains("--single-person-companies");
      lDatasource.OpenDataConnection();
      foreach (Account lAccount in lDatasource.GetDefaultProfile().GetAccounts())
      {
        Console.WriteLine("Account: " + lAccount.Name);
        // The foreach casts each book to OutlookAddressbook, so a book of another type throws
        // InvalidCastException.
        foreach (OutlookDatasource.OutlookAddressbook lBook in lAccount.Addressbooks)
        {
          lBook.HandleSinglePersonCompany = lSinglePersonCompanies;
          lBook.ProgressEvent += (aPosition, aMaximum) => Console.Error.WriteLine(aPosition * 100 / aMaximum + " %");
          Console.WriteLine("Addressbook: " + lBook.DisplayName);
          foreach (Company lCompany in lBook.Companies.Values)
          {
            Console.WriteLine("  Company: " + lCompany.CompanyName + " (" + lCompany.Contacts.Count + " contacts)");
          }
          foreach (Contact lContact in lBook.Contacts.Values)
          {
            Console.WriteLine("  Contact: " + lContact.FullName + " (" + lContact.CompanyName + ")");
          }
          Console.WriteLine("  Without company: " + lBook.CountOfContactsWithoutCompany + ", distribution lists: " + lBook.CountOfDistributorsInAddressbook + ", unknown entries: " + lBook.CountOfUnknownElementsInAddressbook);
        }
      }
      lDatasource.CloseDataConnection();
      return 0;
    }
  }
}
