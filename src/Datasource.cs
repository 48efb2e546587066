/*
 * Base for a source of address data. It keeps profiles in a list returned by the virtual
 * GetProfiles, finds one by name ignoring case (null when none matches), and passes error messages
 * to ErrorEvent subscribers, if any.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Gartetix.GartetixX.Sync
{
  public abstract class Datasource
  {
    private readonly List<Profile> _profiles = new List<Profile>();

    public event Action<string>? ErrorEvent;

    public virtual List<Profile> GetProfiles()
    {
      return _profiles;
    }

    public Profile? GetProfileByName(string aProfileName)
    {
      return GetProfiles().FirstOrDefault(lProfile => String.Equals(lProfile.ProfileName, aProfileName, StringComparison.OrdinalIgnoreCase));
    }

    public abstract Profile GetDefaultProfile();

    public abstract bool GetMappingAllowed();

    public abstract Icon? GetProgramIcon();

    public abstract bool Exists();

    public abstract void OpenDataConnection();

    public abstract void CloseDataConnection();

    public void DoErrorEvent(string aMessage)
    {
      ErrorEvent?.Invoke(aMessage);
    }
  }
}
