/*
 * Outlook counts as installed when its machine-wide App Paths key exists, whatever it holds.
 */
using Microsoft.Win32;

namespace Gartetix.GartetixX.Tools
{
  public static class SystemTools
  {
    public static bool OutlookInstalled()
    {
      using (RegistryKey? lKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE"))
      {
        return lKey != null;
      }
    }
  }
}
