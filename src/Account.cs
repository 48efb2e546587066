/*
 * Holds one named account under a profile, with its address books. Addressbooks goes through the
 * virtual GetAddressbooks, so a subclass can supply the books in place of the list, which starts
 * empty.
 */
using System.Collections.Generic;

namespace Gartetix.GartetixX.Sync
{
  public class Account
  {
    private readonly List<Addressbook> _addressbooks = new List<Addressbook>();

    public Profile ParentProfile { get; private set; }
    public string Name { get; private set; }
    public Datasource ParentDatasource => ParentProfile.ParentDatasource;
    public List<Addressbook> Addressbooks => GetAddressbooks();

    public Account(Profile aParentProfile, string aName)
    {
      ParentProfile = aParentProfile;
      Name = aName;
    }

    protected virtual List<Addressbook> GetAddressbooks()
    {
      return _addressbooks;
    }
  }
}
