/*
 * A company record named by its "CompanyName" field. This class never fills the Contacts
 * dictionary, which starts empty.
 */
using Gartetix.GartetixX.Sync;
using System;
using System.Collections.Generic;

namespace Gartetix.GartetixX.Data
{
  public abstract class Company : AddressbookData
  {
    public string CompanyName => GetPropertyByName("CompanyName");
    public Dictionary<String, Contact> Contacts { get; } = new Dictionary<String, Contact>();

    public Company(Addressbook aParentAddressbook) : base(aParentAddressbook)
    {
    }
  }
}
