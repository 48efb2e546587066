/*
 * Base for one stored record. Its fields are strings kept by name, Id being just the field "Id",
 * and each subclass writes the record back through Save.
 */
using Gartetix.GartetixX.Sync;
using System;
using System.Collections.Generic;

namespace Gartetix.GartetixX.Data
{
  /// <summary>
  /// One record of an address book: its fields by name, names compared ignoring case.
  /// </summary>
  public abstract class AddressbookData
  {
    private readonly Dictionary<String, String> _properties = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);

    public Addressbook ParentAddressbook { get; private set; }

    public string Id
    {
      get => GetPropertyByName("Id");
      set => SetPropertyByName("Id", value);
    }

    public AddressbookData(Addressbook aParentAddressbook)
    {
      ParentAddressbook = aParentAddressbook;
    }

    public string GetPropertyByName(string aName)
    {
      // An unset field reads as "", never null, so callers cannot tell an unset field from an
      // empty one.
      return _properties.TryGetValue(aName, out string? lValue) ? lValue : "";
    }

    public void SetPropertyByName(string aName, string aValue)
    {
      _properties[aName] = aValue;
    }

    public abstract void Save();
  }
}
