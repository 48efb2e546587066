/*
 * Base for one address book of an account. Companies and contacts sit in string-keyed dictionaries
 * reached through virtual getters, so a subclass can fill or replace them. ContactMapping and
 * CompanyMapping call the abstract Get…Mappingset methods on first access and keep the result for
 * later reads. Subclasses can build those sets from a JSON file through the Generate helpers,
 * create records through NewCompany and NewContact, and report progress to ProgressEvent
 * subscribers through DoProgressEvent.
 */
using Gartetix.GartetixX.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Gartetix.GartetixX.Sync
{
  public abstract class Addressbook
  {
    private readonly Dictionary<String, Company> _companies = new Dictionary<String, Company>();
    private readonly Dictionary<String, Contact> _contacts = new Dictionary<String, Contact>();
    private Mappingset? _contactMapping;
    private Mappingset? _companyMapping;

    public Account ParentAccount { get; private set; }
    public string DisplayName { get; private set; }
    public string InternalName { get; private set; }
    public bool HandleSinglePersonCompany { get; set; }
    public Dictionary<String, Company> Companies => GetCompanies();
    public Dictionary<String, Contact> Contacts => GetContacts();
    public Mappingset ContactMapping => _contactMapping ??= GetPersonMappingset();
    public Mappingset CompanyMapping => _companyMapping ??= GetCompanyMappingset();

    public event Action<int, int>? ProgressEvent;

    public Addressbook(Account aParentAccount, string aDisplayName, string aInternalName)
    {
      ParentAccount = aParentAccount;
      DisplayName = aDisplayName;
      InternalName = aInternalName;
    }

    protected virtual Dictionary<String, Company> GetCompanies()
    {
      return _companies;
    }

    protected virtual Dictionary<String, Contact> GetContacts()
    {
      return _contacts;
    }

    public abstract Company NewCompany();

    public abstract Contact NewContact(Company aParentCompany);

    public abstract Mappingset GetPersonMappingset();

    public abstract Mappingset GetCompanyMappingset();

    protected Mappingset GenerateContactMappingset(string aMappingName, string aSetName)
    {
      return GenerateMappingset(aMappingName, aSetName, "Person");
    }

    protected Mappingset GenerateCompanyMappingset(string aMappingName, string aSetName)
    {
      return GenerateMappingset(aMappingName, aSetName, "Company");
    }

    /// <summary>
    /// Reads the items of one part ("Person" or "Company") of set aSetName from the file
    /// aMappingName + ".json" in the program's folder.
    /// </summary>
    private static Mappingset GenerateMappingset(string aMappingName, string aSetName, string aPart)
    {
      string lFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, aMappingName + ".json");
      Dictionary<String, Dictionary<String, List<MappingsetItem>>> lSets = JsonConvert.DeserializeObject<Dictionary<String, Dictionary<String, List<MappingsetItem>>>>(File.ReadAllText(lFileName))!;
      Mappingset lResult = new Mappingset();
      // The indexers throw KeyNotFoundException when the set or the part is absent, and Add throws
      // ArgumentException for a second item with the same Name in one part. Example: set "Local"
      // with part "Person" needs
      // {"Local":{"Person":[{"Name":"EntryID","Match":"Id","ReadOnly":true}]}}.
      foreach (MappingsetItem lItem in lSets[aSetName][aPart])
      {
        lResult.Items.Add(lItem.Name, lItem);
      }
      return lResult;
    }

    protected void DoProgressEvent(int aPosition, int aMaximum)
    {
      ProgressEvent?.Invoke(aPosition, aMaximum);
    }
  }
}
