/*
 * A named profile of a datasource with its account list; GetAccounts is virtual, so a subclass can
 * supply the accounts, and ProfileName starts as "".
 */
using System.Collections.Generic;

namespace Gartetix.GartetixX.Sync
{
  public class Profile
  {
    private readonly List<Account> _accounts = new List<Account>();

    public Datasource ParentDatasource { get; private set; }
    public string ProfileName { get; set; } = "";

    public Profile(Datasource aParentDatasource)
    {
      ParentDatasource = aParentDatasource;
    }

    public virtual List<Account> GetAccounts()
    {
      return _accounts;
    }
  }
}
