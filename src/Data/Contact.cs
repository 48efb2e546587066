/*
 * A person record whose name parts and company name are fields read by name, giving "" when unset;
 * ParentCompany is fixed at construction and may be null.
 */
using Gartetix.GartetixX.Sync;

namespace Gartetix.GartetixX.Data
{
  public abstract class Contact : AddressbookData
  {
    public Company? ParentCompany { get; private set; }
    public string CompanyName => GetPropertyByName("CompanyName");
    public string FirstName => GetPropertyByName("FirstName");
    public string LastName => GetPropertyByName("LastName");
    public string FullName => GetPropertyByName("FullName");

    public Contact(Addressbook aParentAddressbook, Company? aParentCompany) : base(aParentAddressbook)
    {
      ParentCompany = aParentCompany;
    }
  }
}
