/*
 * Connects the sync framework to Outlook through COM interop. The datasource lists profiles from
 * the registry, and each profile lists the session's accounts. Each account lists address books
 * built from the session's address lists and from the contact folders in its stores. An address
 * book reads its entries on the first GetCompanies or GetContacts call: it copies ContactItem or
 * ExchangeUser fields into Company and Contact objects through name-based mapping sets, then
 * groups people under companies by company name. Save writes mapped fields back only for books in
 * a local store, and every operation fetches the application afresh through GetOutlookInstance.
 */
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Newtonsoft.Json;
using Gartetix.GartetixX.Data;
using Gartetix.GartetixX.Log;
using Gartetix.GartetixX.Tools;
using Gartetix.GartetixX.Types;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Exception = System.Exception;

namespace Gartetix.GartetixX.Sync
{
  /// <summary>
  /// Datasource for Outlook that keeps only the cached program icon. The data work happens in the
  /// nested profile, account, address book, company and contact classes, which all reach the
  /// application through the static helpers below.
  /// </summary>
  public class OutlookDatasource : Datasource
  {
#pragma warning disable IDE0044
    /// <summary>
    /// Icon cached by GetProgramIcon. It stays null until the registry lookup succeeds, so a failed
    /// lookup is tried again on the next call.
    /// </summary>
    private Icon? _programIcon;

    /// <summary>
    /// Decides how an OutlookAddressbook reads its entries and whether its companies and contacts
    /// can be saved back.
    /// </summary>
    public enum AddressbookType
    {
      /// <summary>
      /// Contact folder inside a store. The book keeps the EntryID of the store folder and the
      /// EntryID of the contact folder, reads ContactItem objects, and is the only type that Save
      /// supports.
      /// </summary>
      atLocal,
      /// <summary>
      /// Session address list that is not an Outlook address list. Its entries are read as
      /// ExchangeUser objects, and saving throws NotSupportedException.
      /// </summary>
      atGlobalExchange,
      /// <summary>
      /// Outlook address list backed by a contacts folder. Its entries are read as ContactItem
      /// objects, but, like atGlobalExchange, its objects cannot be saved.
      /// </summary>
      atGlobalOutlook
    }

    #region Outlook item modifying procedures

    /// <summary>
    /// Write side of the ExchangeUser mapping, covering twelve names. Any other name is ignored,
    /// including "id" and "primarysmtpaddress", which the getter can read. A null user leaves
    /// nothing to change.
    /// </summary>
    private static void SetExchangeContactItemPropertyByName(string aPropertyName, string aValue, ref ExchangeUser aContact)
    {
      //sample: http://msdn.microsoft.com/de-de/library/ff862053(v=exchg.80)

      if (aContact == null) { return; }

      // Matching uses the lower-cased name, so "City" and "CITY" reach the same case. Values are
      // stored as given, with no phone formatting or country conversion.
      switch (aPropertyName.ToLower())
      {
        case "businesstelephonenumber"         : aContact.BusinessTelephoneNumber     = aValue; break;
        case "city"                            : aContact.City                        = aValue; break;
        case "companyname"                     : aContact.CompanyName                 = aValue; break;
        case "department"                      : aContact.Department                  = aValue; break;
        case "firstname"                       : aContact.FirstName                   = aValue; break;
        case "jobtitle"                        : aContact.JobTitle                    = aValue; break;
        case "lastname"                        : aContact.LastName                    = aValue; break;
        case "mobiletelephonenumber"           : aContact.MobileTelephoneNumber       = aValue; break;
        case "name"                            : aContact.Name                        = aValue; break;
        case "postalcode"                      : aContact.PostalCode                  = aValue; break;
        case "stateorprovince"                 : aContact.StateOrProvince             = aValue; break;
        case "streetaddress"                   : aContact.StreetAddress               = aValue; break;
      }
    }

    /// <summary>
    /// Write side of the ContactItem mapping; unknown names are ignored. Date and boolean cases
    /// parse the text with DateTime.Parse in the invariant culture or Boolean.Parse, so text that
    /// does not parse throws FormatException out of this method. Country names are turned into
    /// upper-case two-letter codes before storing.
    /// </summary>
    private static void SetOutlookContactItemPropertyByName(string aPropertyName, string aValue, ref ContactItem aContact)
    {
      //sample: http://msdn.microsoft.com/de-de/library/ff862053(v=exchg.80)

      if (aContact == null) { return; }

      // Lower-casing makes the names case-insensitive. Names that the getter accepts but that have
      // no case here, such as "displayname" and "entryid", fall through and change nothing.
      switch (aPropertyName.ToLower())
      {
        case "account"                         : aContact.Account                     = aValue; break;
        // The invariant culture reads the text that the getter writes with
        // ToString(CultureInfo.InvariantCulture), so a read followed by a write keeps the same
        // date.
        case "anniversary"                     : aContact.Anniversary                 = DateTime.Parse(aValue, CultureInfo.InvariantCulture); break;
        case "assistantname"                   : aContact.AssistantName               = aValue; break;
        case "assistanttelephonenumber"        : aContact.AssistantTelephoneNumber    = aValue; break;
        case "billinginformation"              : aContact.BillingInformation          = aValue; break;
        case "birthday"                        : aContact.Birthday                    = DateTime.Parse(aValue, CultureInfo.InvariantCulture); break;
        case "body"                            : aContact.Body                        = aValue; break;
        case "business2telephonenumber"        : aContact.Business2TelephoneNumber    = aValue; break;
        case "businessaddress"                 : aContact.BusinessAddress             = aValue; break;
        case "businessaddresscity"             : aContact.BusinessAddressCity         = aValue; break;
        // Whatever two-letter code RegionTools returns is upper-cased before it is stored; for
        // example, a returned "de" is stored as "DE". The getter turns the stored code back into a
        // name with TwoCountrycodeToString.
        case "businessaddresscountry"          : aContact.BusinessAddressCountry      = RegionTools.StringToTwoCountrycode(aValue).ToUpper(); break;
        case "businessaddresspostalcode"       : aContact.BusinessAddressPostalCode   = aValue; break;
        case "businessaddresspostofficebox"    : aContact.BusinessAddressPostOfficeBox= aValue; break;
        case "businessaddressstate"            : aContact.BusinessAddressState        = aValue; break;
        case "businessaddressstreet"           : aContact.BusinessAddressStreet       = aValue; break;
        case "businesscardlayoutxml"           : aContact.BusinessCardLayoutXml       = aValue; break;
        case "businessfaxnumber"               : aContact.BusinessFaxNumber           = aValue; break;
        case "businesshomepage"                : aContact.BusinessHomePage            = aValue; break;
        case "businesstelephonenumber"         : aContact.BusinessTelephoneNumber     = aValue; break;
        case "callbacktelephonenumber"         : aContact.CallbackTelephoneNumber     = aValue; break;
        case "cartelephonenumber"              : aContact.CarTelephoneNumber          = aValue; break;
        case "categories"                      : aContact.Categories                  = aValue; break;
        case "children"                        : aContact.Children                    = aValue; break;
        case "companies"                       : aContact.Companies                   = aValue; break;
        case "companymaintelephonenumber"      : aContact.CompanyMainTelephoneNumber  = aValue; break;
        case "companyname"                     : aContact.CompanyName                 = aValue; break;
        case "computernetworkname"             : aContact.ComputerNetworkName         = aValue; break;
        case "customerid"                      : aContact.CustomerID                  = aValue; break;
        case "department"                      : aContact.Department                  = aValue; break;
        case "email1address"                   : aContact.Email1Address               = aValue; break;
        case "email1addresstype"               : aContact.Email1AddressType           = aValue; break;
        case "email1displayname"               : aContact.Email1DisplayName           = aValue; break;
        case "email2address"                   : aContact.Email2Address               = aValue; break;
        case "email2addresstype"               : aContact.Email2AddressType           = aValue; break;
        case "email2displayname"               : aContact.Email2DisplayName           = aValue; break;
        case "email3address"                   : aContact.Email3Address               = aValue; break;
        case "email3addresstype"               : aContact.Email3AddressType           = aValue; break;
        case "email3displayname"               : aContact.Email3DisplayName           = aValue; break;
        case "fileas"                          : aContact.FileAs                      = aValue; break;
        case "firstname"                       : aContact.FirstName                   = aValue; break;
        case "ftpsite"                         : aContact.FTPSite                     = aValue; break;
        case "fullname"                        : aContact.FullName                    = aValue; break;
        // Matching ignores case. Anything other than "female", "f", "male" or "m" clears the gender
        // to unspecified.
        case "gender"                          :
          switch (aValue.ToLower())
          {
            case "f":
            case "female": aContact.Gender = OlGender.olFemale; break;
            case "m":
            case "male": aContact.Gender = OlGender.olMale; break;
            default: aContact.Gender = OlGender.olUnspecified; break;
          }
          break;
        case "governmentidnumber"              : aContact.GovernmentIDNumber          = aValue; break;
        case "hobby"                           : aContact.Hobby                       = aValue; break;
        case "home2telephonenumber"            : aContact.Home2TelephoneNumber        = aValue; break;
        case "homeaddress"                     : aContact.HomeAddress                 = aValue; break;
        case "homeaddresscity"                 : aContact.HomeAddressCity             = aValue; break;
        case "homeaddresscountry"              : aContact.HomeAddressCountry          = RegionTools.StringToTwoCountrycode(aValue).ToUpper(); break;
        case "homeaddresspostalcode"           : aContact.HomeAddressPostalCode       = aValue; break;
        case "homeaddresspostofficebox"        : aContact.HomeAddressPostOfficeBox    = aValue; break;
        case "homeaddressstate"                : aContact.HomeAddressState            = aValue; break;
        case "homeaddressstreet"               : aContact.HomeAddressStreet           = aValue; break;
        case "homefaxnumber"                   : aContact.HomeFaxNumber               = aValue; break;
        case "hometelephonenumber"             : aContact.HomeTelephoneNumber         = aValue; break;
        case "imaddress"                       : aContact.IMAddress                   = aValue; break;
        // Only "low" and "high", in any case, change the level. "normal", empty text and anything
        // else set normal importance, which matches the three words the getter returns.
        case "importance"                      :
          switch (aValue.ToLower())
          {
            case "low": aContact.Importance = OlImportance.olImportanceLow; break;
            case "high": aContact.Importance = OlImportance.olImportanceHigh; break;
            default: aContact.Importance = OlImportance.olImportanceNormal; break;
          }
          break;
        case "initials"                        : aContact.Initials                    = aValue; break;
        case "internetfreebusyaddress"         : aContact.InternetFreeBusyAddress     = aValue; break;
        case "isdnnumber"                      : aContact.ISDNNumber                  = aValue; break;
        case "jobtitle"                        : aContact.JobTitle                    = aValue; break;
        // Boolean.Parse accepts "true" or "false" in any case, with surrounding white space, so it
        // covers the "True" and "False" that the getter produces. An empty string throws
        // FormatException.
        case "journal"                         : aContact.Journal                     = Boolean.Parse(aValue); break;
        case "language"                        : aContact.Language                    = aValue; break;
        case "lastname"                        : aContact.LastName                    = aValue; break;
        case "mailingaddress"                  : aContact.MailingAddress              = aValue; break;
        case "mailingaddresscity"              : aContact.MailingAddressCity          = aValue; break;
        case "mailingaddresscountry"           : aContact.MailingAddressCountry       = RegionTools.StringToTwoCountrycode(aValue).ToUpper(); break;
        case "mailingaddresspostalcode"        : aContact.MailingAddressPostalCode    = aValue; break;
        case "mailingaddresspostofficebox"     : aContact.MailingAddressPostOfficeBox = aValue; break;
        case "mailingaddressstate"             : aContact.MailingAddressState         = aValue; break;
        case "mailingaddressstreet"            : aContact.MailingAddressStreet        = aValue; break;
        case "managername"                     : aContact.ManagerName                 = aValue; break;
        case "messageclass"                    : aContact.MessageClass                = aValue; break;
        case "middlename"                      : aContact.MiddleName                  = aValue; break;
        case "mileage"                         : aContact.Mileage                     = aValue; break;
        case "mobiletelephonenumber"           : aContact.MobileTelephoneNumber       = aValue; break;
        case "netmeetingalias"                 : aContact.NetMeetingAlias             = aValue; break;
        case "netmeetingserver"                : aContact.NetMeetingServer            = aValue; break;
        case "nickname"                        : aContact.NickName                    = aValue; break;
        case "noaging"                         : aContact.NoAging                     = Boolean.Parse(aValue); break;
        case "officelocation"                  : aContact.OfficeLocation              = aValue; break;
        case "organizationalidnumber"          : aContact.OrganizationalIDNumber      = aValue; break;
        case "otheraddress"                    : aContact.OtherAddress                = aValue; break;
        case "otheraddresscity"                : aContact.OtherAddressCity            = aValue; break;
        case "otheraddresscountry"             : aContact.OtherAddressCountry         = RegionTools.StringToTwoCountrycode(aValue).ToUpper(); break;
        case "otheraddresspostalcode"          : aContact.OtherAddressPostalCode      = aValue; break;
        case "otheraddresspostofficebox"       : aContact.OtherAddressPostOfficeBox   = aValue; break;
        case "otheraddressstate"               : aContact.OtherAddressState           = aValue; break;
        case "otheraddressstreet"              : aContact.OtherAddressStreet          = aValue; break;
        case "otherfaxnumber"                  : aContact.OtherFaxNumber              = aValue; break;
        case "othertelephonenumber"            : aContact.OtherTelephoneNumber        = aValue; break;
        case "pagernumber"                     : aContact.PagerNumber                 = aValue; break;
        case "personalhomepage"                : aContact.PersonalHomePage            = aValue; break;
        case "primarytelephonenumber"          : aContact.PrimaryTelephoneNumber      = aValue; break;
        case "profession"                      : aContact.Profession                  = aValue; break;
        case "radiotelephonenumber"            : aContact.RadioTelephoneNumber        = aValue; break;
        case "referredby"                      : aContact.ReferredBy                  = aValue; break;
        case "reminderoverridedefault"         : aContact.ReminderOverrideDefault     = Boolean.Parse(aValue); break;
        case "reminderplaysound"               : aContact.ReminderPlaySound           = Boolean.Parse(aValue); break;
        case "reminderset"                     : aContact.ReminderSet                 = Boolean.Parse(aValue); break;
        case "remindersoundfile"               : aContact.ReminderSoundFile           = aValue; break;
        case "remindertime"                    : aContact.ReminderTime                = DateTime.Parse(aValue, CultureInfo.InvariantCulture); break;
        case "spouse"                          : aContact.Spouse                      = aValue; break;
        case "subject"                         : aContact.Subject                     = aValue; break;
        case "suffix"                          : aContact.Suffix                      = aValue; break;
        case "taskcompleteddate"               : aContact.TaskCompletedDate           = DateTime.Parse(aValue, CultureInfo.InvariantCulture); break;
        case "taskduedate"                     : aContact.TaskDueDate                 = DateTime.Parse(aValue, CultureInfo.InvariantCulture); break;
        case "taskstartdate"                   : aContact.TaskStartDate               = DateTime.Parse(aValue, CultureInfo.InvariantCulture); break;
        case "tasksubject"                     : aContact.TaskSubject                 = aValue; break;
        case "telexnumber"                     : aContact.TelexNumber                 = aValue; break;
        case "title"                           : aContact.Title                       = aValue; break;
        case "todotaskordinal"                 : aContact.ToDoTaskOrdinal             = DateTime.Parse(aValue, CultureInfo.InvariantCulture); break;
        case "ttytddtelephonenumber"           : aContact.TTYTDDTelephoneNumber       = aValue; break;
        case "unread"                          : aContact.UnRead                      = Boolean.Parse(aValue); break;
        case "user1"                           : aContact.User1                       = aValue; break;
        case "user2"                           : aContact.User2                       = aValue; break;
        case "user3"                           : aContact.User3                       = aValue; break;
        case "user4"                           : aContact.User4                       = aValue; break;
        case "usercertificate"                 : aContact.UserCertificate             = aValue; break;
        case "webpage"                         : aContact.WebPage                     = aValue; break;
        case "yomicompanyname"                 : aContact.YomiCompanyName             = aValue; break;
        case "yomifirstname"                   : aContact.YomiFirstName               = aValue; break;
        case "yomilastname"                    : aContact.YomiLastName                = aValue; break;
      }
    }

    #endregion

    #region Outlook data access procedures

    /// <summary>
    /// Turns an Exchange-type address into its primary SMTP address. The given text is resolved as
    /// a recipient, and the SMTP address is taken from that recipient's Exchange user. Any
    /// exception along the way is swallowed, and the method returns an empty string.
    /// </summary>
    private static string GetEmailAddressById(string aEmailFieldId)
    {
      Application lOutlook = GetOutlookInstance();
      try
      {
        // The getter passes the entry's display name here, so the result depends on that name
        // resolving to an entry in the current session.
        Recipient lRecipient = lOutlook.Session.CreateRecipient(aEmailFieldId);
        lRecipient.Resolve();

        // Any exception thrown by this chain of calls lands in the empty catch below.
        return lRecipient.AddressEntry.GetExchangeUser().PrimarySmtpAddress;
      }
      catch {}
      return "";
    }

    /// <summary>
    /// Copies an ExchangeUser into an addressbook object. For each mapping item with a non-empty
    /// Match, the Outlook-side Name is read with GetExchangeContactItemPropertyByName and stored
    /// under the Match name. Names the getter does not know give an empty string, so the target
    /// property is set to empty rather than left alone.
    /// </summary>
    private static void FillAddressbookDataWithExchangeContactItemByMappingset(AddressbookData aAddressbookData, ExchangeUser aContact, Mappingset aMappingset)
    {
      foreach (MappingsetItem lCurrent in aMappingset.Items.Values)
      {
        // An empty Match marks an Outlook field that has no counterpart, so it is skipped. The
        // Save methods apply the same test before writing.
        if (lCurrent.Match != "")
        {
          string lValue = GetExchangeContactItemPropertyByName(lCurrent.Name, aContact);
          aAddressbookData.SetPropertyByName(lCurrent.Match, lValue);
        }
      }
    }

    /// <summary>
    /// Same copy as the Exchange variant, but for ContactItem objects. The OutlookCompany and
    /// OutlookContact constructors call it with the parent book's company mapping or contact
    /// mapping.
    /// </summary>
    private static void FillAddressbookDataWithOutlookContactItemByMappingset(AddressbookData aAddressbookData, ContactItem aContactItem, Mappingset aMappingset)
    {
      foreach (MappingsetItem lCurrent in aMappingset.Items.Values)
      {
        if (lCurrent.Match != "")
        {
          // Each read may call into COM, and Exchange-type e-mail fields also resolve a recipient,
          // so building one object can take several session calls.
          string lValue = GetOutlookContactItemPropertyByName(lCurrent.Name, aContactItem);
          aAddressbookData.SetPropertyByName(lCurrent.Match, lValue);
        }
      }
    }

    /// <summary>
    /// Read side of the ExchangeUser mapping. A null user or an unknown name gives an empty string,
    /// and the two phone fields pass through Phone.BuildPhoneNumber.
    /// </summary>
    private static string GetExchangeContactItemPropertyByName(string aPropertyName, ExchangeUser aContact)
    {
      //sample: http://msdn.microsoft.com/de-de/library/ff862053(v=exchg.80)

      if (aContact == null) { return ""; }

      switch(aPropertyName.ToLower())
      {
        // Phone values are normalised on read by Phone.BuildPhoneNumber, while the setter stores
        // whatever text it receives.
        case "businesstelephonenumber"    : return Phone.BuildPhoneNumber(aContact.BusinessTelephoneNumber);
        case "city"                       : return aContact.City;
        case "companyname"                : return aContact.CompanyName;
        case "department"                 : return aContact.Department;
        case "firstname"                  : return aContact.FirstName;
        // ID and PrimarySmtpAddress can only be read through this mapping, because the setter has
        // no case for them.
        case "id"                         : return aContact.ID;
        case "jobtitle"                   : return aContact.JobTitle;
        case "lastname"                   : return aContact.LastName;
        case "mobiletelephonenumber"      : return Phone.BuildPhoneNumber(aContact.MobileTelephoneNumber);
        case "name"                       : return aContact.Name;
        case "postalcode"                 : return aContact.PostalCode;
        case "primarysmtpaddress"         : return aContact.PrimarySmtpAddress;
        case "stateorprovince"            : return aContact.StateOrProvince;
        case "streetaddress"              : return aContact.StreetAddress;
        default                           : return "";
      }
    }

    /// <summary>
    /// Read side of the ContactItem mapping, and every case returns a string. Dates use the
    /// invariant culture and booleans come out as "True" or "False". Phone fields pass through
    /// Phone.BuildPhoneNumber, country codes become names through RegionTools, and unknown names
    /// give an empty string.
    /// </summary>
    private static string GetOutlookContactItemPropertyByName(string aPropertyName, ContactItem aContact)
    {
      //sample: http://msdn.microsoft.com/de-de/library/ff862053(v=exchg.80)

      if (aContact == null) { return ""; }

      switch(aPropertyName.ToLower())
      {
        case "account"                         : return aContact.Account;
        // Outlook dates are non-nullable DateTime values, so an unset date still produces text
        // here. The invariant culture lets the setter's DateTime.Parse read it back.
        case "anniversary"                     : return aContact.Anniversary.ToString(CultureInfo.InvariantCulture);
        case "assistantname"                   : return aContact.AssistantName;
        case "assistanttelephonenumber"        : return Phone.BuildPhoneNumber(aContact.AssistantTelephoneNumber);
        case "billinginformation"              : return aContact.BillingInformation;
        case "birthday"                        : return aContact.Birthday.ToString(CultureInfo.InvariantCulture);
        case "body"                            : return aContact.Body;
        case "business2telephonenumber"        : return Phone.BuildPhoneNumber(aContact.Business2TelephoneNumber);
        case "businessaddress"                 : return aContact.BusinessAddress;
        case "businessaddresscity"             : return aContact.BusinessAddressCity;
        // The stored two-letter code is turned into a country name on read; the setter turns names
        // back into upper-case codes.
        case "businessaddresscountry"          : return RegionTools.TwoCountrycodeToString(aContact.BusinessAddressCountry);
        case "businessaddresspostalcode"       : return aContact.BusinessAddressPostalCode;
        case "businessaddresspostofficebox"    : return aContact.BusinessAddressPostOfficeBox;
        case "businessaddressstate"            : return aContact.BusinessAddressState;
        case "businessaddressstreet"           : return aContact.BusinessAddressStreet;
        case "businesscardlayoutxml"           : return aContact.BusinessCardLayoutXml;
        case "businessfaxnumber"               : return Phone.BuildPhoneNumber(aContact.BusinessFaxNumber);
        case "businesshomepage"                : return aContact.BusinessHomePage;
        case "businesstelephonenumber"         : return Phone.BuildPhoneNumber(aContact.BusinessTelephoneNumber);
        case "callbacktelephonenumber"         : return Phone.BuildPhoneNumber(aContact.CallbackTelephoneNumber);
        case "cartelephonenumber"              : return Phone.BuildPhoneNumber(aContact.CarTelephoneNumber);
        case "categories"                      : return aContact.Categories;
        case "children"                        : return aContact.Children;
        case "companies"                       : return aContact.Companies;
        case "companymaintelephonenumber"      : return Phone.BuildPhoneNumber(aContact.CompanyMainTelephoneNumber);
        case "companyname"                     : return aContact.CompanyName;
        case "computernetworkname"             : return aContact.ComputerNetworkName;
        case "customerid"                      : return aContact.CustomerID;
        case "department"                      : return aContact.Department;
        // "displayname" is an alias that returns FullName. It has no setter case, so it can only
        // be read.
        case "displayname"                     : return aContact.FullName;
        case "email1address"                   :
          {
            // Addresses of type "ex", in any case, do not hold an SMTP address. For them the
            // display name is resolved through GetEmailAddressById and its primary SMTP address is
            // returned, or an empty string if the lookup fails. Example: type "EX" with display
            // name "Sales" gives the SMTP address of the Exchange user that "Sales" resolves to.
            if (!String.IsNullOrEmpty(aContact.Email1AddressType) && (aContact.Email1AddressType.ToLower() == "ex"))
            {
              return GetEmailAddressById(aContact.Email1DisplayName);
            }
            return aContact.Email1Address;
          }
        case "email1addresstype"               : return aContact.Email1AddressType;
        case "email1displayname"               : return aContact.Email1DisplayName;
        case "email2address"                   :
          {
            if (!String.IsNullOrEmpty(aContact.Email2AddressType) && (aContact.Email2AddressType.ToLower() == "ex"))
            {
              return GetEmailAddressById(aContact.Email2DisplayName);
            }
            return aContact.Email2Address;
          }
        case "email2addresstype"               : return aContact.Email2AddressType;
        case "email2displayname"               : return aContact.Email2DisplayName;
        case "email3address"                   :
          {
            if (!String.IsNullOrEmpty(aContact.Email3AddressType) && (aContact.Email3AddressType.ToLower() == "ex"))
            {
              return GetEmailAddressById(aContact.Email3DisplayName);
            }
            return aContact.Email3Address;
          }
        case "email3addresstype"               : return aContact.Email3AddressType;
        case "email3displayname"               : return aContact.Email3DisplayName;
        // EntryID can only be read here. The Save methods look the item up again by the object's
        // Id, which they fill from EntryID after the first save.
        case "entryid"                         : return aContact.EntryID;
        case "fileas"                          : return aContact.FileAs;
        case "firstname"                       : return aContact.FirstName;
        case "ftpsite"                         : return aContact.FTPSite;
        case "fullname"                        : return aContact.FullName;
        // Gives "f" or "m", which the setter maps back to olFemale and olMale.
        case "gender"                          :
          switch (aContact.Gender)
          {
            case OlGender.olFemale : return "f";
            case OlGender.olMale : return "m";
            default : return "";
          }
        case "governmentidnumber"              : return aContact.GovernmentIDNumber;
        case "hobby"                           : return aContact.Hobby;
        case "home2telephonenumber"            : return Phone.BuildPhoneNumber(aContact.Home2TelephoneNumber);
        case "homeaddress"                     : return aContact.HomeAddress;
        case "homeaddresscity"                 : return aContact.HomeAddressCity;
        case "homeaddresscountry"              : return RegionTools.TwoCountrycodeToString(aContact.HomeAddressCountry);
        case "homeaddresspostalcode"           : return aContact.HomeAddressPostalCode;
        case "homeaddresspostofficebox"        : return aContact.HomeAddressPostOfficeBox;
        case "homeaddressstate"                : return aContact.HomeAddressState;
        case "homeaddressstreet"               : return aContact.HomeAddressStreet;
        case "homefaxnumber"                   : return Phone.BuildPhoneNumber(aContact.HomeFaxNumber);
        case "hometelephonenumber"             : return Phone.BuildPhoneNumber(aContact.HomeTelephoneNumber);
        case "imaddress"                       : return aContact.IMAddress;
        // Maps the three importance levels to "low", "high" and "normal", the words the setter
        // understands.
        case "importance"                      :
          switch (aContact.Importance)
          {
            case OlImportance.olImportanceLow : return "low";
            case OlImportance.olImportanceHigh : return "high";
            default : return "normal";
          }
        case "initials"                        : return aContact.Initials;
        case "internetfreebusyaddress"         : return aContact.InternetFreeBusyAddress;
        case "isdnnumber"                      : return Phone.BuildPhoneNumber(aContact.ISDNNumber);
        case "jobtitle"                        : return aContact.JobTitle;
        // bool.ToString gives "True" or "False", which Boolean.Parse in the setter accepts.
        case "journal"                         : return aContact.Journal.ToString();
        // An empty or null language reads as "de", so a read followed by a write stores "de" even
        // on an item that had no language.
        case "language"                        : return !String.IsNullOrEmpty(aContact.Language) ? aContact.Language : "de";
        case "lastname"                        : return aContact.LastName;
        case "mailingaddress"                  : return aContact.MailingAddress;
        case "mailingaddresscity"              : return aContact.MailingAddressCity;
        case "mailingaddresscountry"           : return RegionTools.TwoCountrycodeToString(aContact.MailingAddressCountry);
        case "mailingaddresspostalcode"        : return aContact.MailingAddressPostalCode;
        case "mailingaddresspostofficebox"     : return aContact.MailingAddressPostOfficeBox;
        case "mailingaddressstate"             : return aContact.MailingAddressState;
        case "mailingaddressstreet"            : return aContact.MailingAddressStreet;
        case "managername"                     : return aContact.ManagerName;
        case "messageclass"                    : return aContact.MessageClass;
        case "middlename"                      : return aContact.MiddleName;
        case "mileage"                         : return aContact.Mileage;
        case "mobiletelephonenumber"           : return Phone.BuildPhoneNumber(aContact.MobileTelephoneNumber);
        case "netmeetingalias"                 : return aContact.NetMeetingAlias;
        case "netmeetingserver"                : return aContact.NetMeetingServer;
        case "nickname"                        : return aContact.NickName;
        case "noaging"                         : return aContact.NoAging.ToString();
        case "officelocation"                  : return aContact.OfficeLocation;
        case "organizationalidnumber"          : return aContact.OrganizationalIDNumber;
        case "otheraddress"                    : return aContact.OtherAddress;
        case "otheraddresscity"                : return aContact.OtherAddressCity;
        case "otheraddresscountry"             : return RegionTools.TwoCountrycodeToString(aContact.OtherAddressCountry);
        case "otheraddresspostalcode"          : return aContact.OtherAddressPostalCode;
        case "otheraddresspostofficebox"       : return aContact.OtherAddressPostOfficeBox;
        case "otheraddressstate"               : return aContact.OtherAddressState;
        case "otheraddressstreet"              : return aContact.OtherAddressStreet;
        case "otherfaxnumber"                  : return Phone.BuildPhoneNumber(aContact.OtherFaxNumber);
        case "othertelephonenumber"            : return Phone.BuildPhoneNumber(aContact.OtherTelephoneNumber);
        case "pagernumber"                     : return Phone.BuildPhoneNumber(aContact.PagerNumber);
        case "personalhomepage"                : return aContact.PersonalHomePage;
        case "primarytelephonenumber"          : return Phone.BuildPhoneNumber(aContact.PrimaryTelephoneNumber);
        case "profession"                      : return aContact.Profession;
        case "radiotelephonenumber"            : return Phone.BuildPhoneNumber(aContact.RadioTelephoneNumber);
        case "referredby"                      : return aContact.ReferredBy;
        case "reminderoverridedefault"         : return aContact.ReminderOverrideDefault.ToString();
        case "reminderplaysound"               : return aContact.ReminderPlaySound.ToString();
        case "reminderset"                     : return aContact.ReminderSet.ToString();
        case "remindersoundfile"               : return aContact.ReminderSoundFile;
        case "remindertime"                    : return aContact.ReminderTime.ToString(CultureInfo.InvariantCulture);
        case "spouse"                          : return aContact.Spouse;
        case "subject"                         : return aContact.Subject;
        case "suffix"                          : return aContact.Suffix;
        case "taskcompleteddate"               : return aContact.TaskCompletedDate.ToString(CultureInfo.InvariantCulture);
        case "taskduedate"                     : return aContact.TaskDueDate.ToString(CultureInfo.InvariantCulture);
        case "taskstartdate"                   : return aContact.TaskStartDate.ToString(CultureInfo.InvariantCulture);
        case "tasksubject"                     : return aContact.TaskSubject;
        case "telexnumber"                     : return aContact.TelexNumber;
        case "title"                           : return aContact.Title;
        case "todotaskordinal"                 : return aContact.ToDoTaskOrdinal.ToString(CultureInfo.InvariantCulture);
        case "ttytddtelephonenumber"           : return Phone.BuildPhoneNumber(aContact.TTYTDDTelephoneNumber);
        case "unread"                          : return aContact.UnRead.ToString();
        case "user1"                           : return aContact.User1;
        case "user2"                           : return aContact.User2;
        case "user3"                           : return aContact.User3;
        case "user4"                           : return aContact.User4;
        case "usercertificate"                 : return aContact.UserCertificate;
        case "webpage"                         : return aContact.WebPage;
        case "yomicompanyname"                 : return aContact.YomiCompanyName;
        case "yomifirstname"                   : return aContact.YomiFirstName;
        case "yomilastname"                    : return aContact.YomiLastName;
        // Unknown names give an empty string rather than throwing, so a mapping entry with an
        // unrecognised Name fills its target with empty text.
        default : return "";
      }
    }

    /// <summary>
    /// Returns an Application created from the COM class id, or null if creating it throws. Callers
    /// get a new reference on each call and do not keep one between operations.
    /// </summary>
    private static Application? GetOutlookInstance()
    {
      ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, "Application", "GetOutlookInstance()", null);
      Application? lResult = null;

      try
      {
        //Get an instance of Outlook
        if (Process.GetProcessesByName("OUTLOOK").Any())
        {
          lResult = (Application?)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
        }
        else
        {
          lResult = (Application?)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
          // Every logon argument is left as Type.Missing. The null-conditional call skips the
          // logon if creation returned null. If Logon throws, the catch below still returns the
          // instance that was already created, without a logon.
          lResult?.GetNamespace("MAPI").Logon(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
        }
      }
      catch {}

      return lResult;
    }

    /// <summary>
    /// Defers to SystemTools.OutlookInstalled; Exists uses the same check.
    /// </summary>
    public static bool IsInstalled()
    {
      ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, "OutlookDatasource", "IsInstalled()", null);
      return SystemTools.OutlookInstalled();
    }

    /// <summary>
    /// True when at least one process named OUTLOOK exists. This does not start the application or
    /// attach to it.
    /// </summary>
    public static bool IsRunning()
    {
      return Process.GetProcessesByName("OUTLOOK").Any();
    }

    /// <summary>
    /// Starts or attaches to Outlook to read its version text, and returns an empty string when no
    /// instance can be created.
    /// </summary>
    public string GetVersionString()
    {
      Application? lOutlook = GetOutlookInstance();
      if (lOutlook != null)
      {
        return lOutlook.Version;
      }
      return "";
    }

    /// <summary>
    /// Returns the first component of the version text, for example 16 from "16.0.0.1234". An empty
    /// or malformed version makes the Version constructor throw, and the method returns -1 instead.
    /// </summary>
    public int GetMajorVersion()
    {
      try
      {
        return new Version(GetVersionString()).Major;
      }
      catch (Exception)
      {
        return -1;
      }
    }

    /// <summary>
    /// Looks up the profile named by the application's DefaultProfileName through GetProfileByName
    /// from the base datasource.
    /// </summary>
    public Profile GetOutlookDefaultProfile()
    {
      ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "GetOutlookDefaultProfile()", null);
      return GetProfileByName(GetOutlookInstance()!.DefaultProfileName);
    }

    public override Profile GetDefaultProfile()
    {
      return GetOutlookDefaultProfile();
    }

    /// <summary>
    /// Profiles the base class already holds are returned as they are. Only an empty list starts
    /// the registry scan below, and its results are added to that same list.
    /// </summary>
    public override List<Profile> GetProfiles()
    {
      List<Profile> lResult = base.GetProfiles();
      if (lResult.Any())
      {
        return lResult;
      }

      ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "GetProfiles()", null);

      string lRegPath;
      int lMajorVersion = GetMajorVersion();
      // Versions above 14 keep their profiles under a versioned Office path; for example, major
      // version 16 gives Software\Microsoft\Office\16.0\Outlook\Profiles. Versions 14 and lower,
      // and -1 when the version is unknown, use the Windows Messaging Subsystem path.
      if (lMajorVersion  > 14)
      {
        lRegPath = @"Software\Microsoft\Office\" + lMajorVersion + ".0\\Outlook\\Profiles";
      }
      else
      {
        lRegPath = @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles";
      }

      // Opened read-only under HKEY_CURRENT_USER, so only the current user's profiles are listed.
      RegistryKey? lProfilesKey = Registry.CurrentUser.OpenSubKey(lRegPath);

      // A missing key means no profiles, and the empty list is returned without raising an error.
      if (lProfilesKey == null)
      {
        return lResult;
      }

      ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Get existing profiles from the registry", null);

      string[] lSubKeyNames = lProfilesKey.GetSubKeyNames();
      // Each subkey name becomes one OutlookProfile, in the order the registry returns them. No
      // values inside the subkeys are read.
      lResult.AddRange(lSubKeyNames.Select(lProfileName => new OutlookProfile(this) { ProfileName = lProfileName }));

      lProfilesKey.Close();

      return lResult;
    }

    /// <summary>
    /// Outlook books work through field mapping sets, so mapping is allowed unconditionally.
    /// </summary>
    public override bool GetMappingAllowed()
    {
      return true;
    }

    /// <summary>
    /// The icon is extracted once and cached, from Outlook.exe in the folder that the App Paths
    /// "Path" value names.
    /// </summary>
    public override Icon? GetProgramIcon()
    {
      ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "GetProgramIcon()", null);
      // The registry lookup runs only while no icon is cached.
      if (_programIcon == null)
      {
        // The App Paths entry for OUTLOOK.EXE; its "Path" value names the folder that holds the
        // executable.
        RegistryKey? lOutlookRegKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\Currentversion\\App paths\\OUTLOOK.EXE");
        if (lOutlookRegKey != null)
        {
          // A missing "Path" value falls back to an empty string, which leaves just "Outlook.exe"
          // as a relative path for ExtractAssociatedIcon.
          string? lPath = Path.Combine((string)lOutlookRegKey.GetValue("Path", ""), "Outlook.exe");
          lOutlookRegKey.Close();
          _programIcon = Icon.ExtractAssociatedIcon(lPath);
        }
      }
      return _programIcon;
    }

    /// <summary>
    /// Existence means installed; Outlook does not have to be running.
    /// </summary>
    public override bool Exists()
    {
      return OutlookDatasource.IsInstalled();
    }

    /// <summary>
    /// No connection is kept open, because each operation gets the application through
    /// GetOutlookInstance. That leaves this method and CloseDataConnection with nothing to do.
    /// </summary>
    public override void OpenDataConnection()
    {
    }

    public override void CloseDataConnection()
    {
    }

    #endregion


    /// <summary>
    /// Profile whose accounts come from the Outlook session.
    /// </summary>
    private class OutlookProfile : Profile
    {
      public OutlookProfile(Datasource aParentDatasource) : base(aParentDatasource)
      {
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "new OutlookProfile()", null);
      }

      /// <summary>
      /// Accounts the base profile already holds are returned unchanged. Otherwise every account of
      /// the current session is wrapped in an OutlookAccount. The accounts come from the session
      /// that GetOutlookInstance reaches, and ProfileName is not used to pick them.
      /// </summary>
      public override List<Account> GetAccounts()
      {
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "GetAccounts()", null);
        List<Account> lResult = base.GetAccounts();
        if (!lResult.Any())
        {
          Accounts lAccounts = OutlookDatasource.GetOutlookInstance()!.Session.Accounts;
          foreach (Microsoft.Office.Interop.Outlook.Account lAccount in lAccounts)
          {
            Account lNewAccount = new OutlookAccount(this, lAccount);
            lResult.Add(lNewAccount);
            // The wrapper has already copied DisplayName, AccountType and SmtpAddress in its
            // constructor, so the COM account can be released right away.
            Marshal.ReleaseComObject(lAccount);
          }
          Marshal.ReleaseComObject(lAccounts);
        }
        return lResult;
      }
    }

    /// <summary>
    /// Account wrapper that holds values copied from the COM account. EmailAddress decides which
    /// store folders belong to this account when its address books are listed.
    /// </summary>
    private class OutlookAccount : Account
    {
      public OlAccountType AccountType { get; private set; }
      public string EmailAddress { get; private set; }

      public OutlookAccount(Profile aParentProfile, _Account aAccount) : base(aParentProfile, aAccount.DisplayName)
      {
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "new OutlookAccount()", null);
        AccountType = aAccount.AccountType;
        EmailAddress = aAccount.SmtpAddress;
      }

      /// <summary>
      /// Builds the list in two passes: first the session's address lists become global books, then
      /// the contact folders one level below each store folder become local books. A non-empty base
      /// list is returned unchanged. On any exception the error is logged, the error event is
      /// raised, and whatever was collected so far is returned.
      /// </summary>
      protected override List<Addressbook> GetAddressbooks()
      {
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "GetAddressbooks()", null);
        List<Addressbook> lResult = base.GetAddressbooks();
        if (lResult.Any())
        {
          return lResult;
        }

        try
        {
          Application? lOutlook = OutlookDatasource.GetOutlookInstance();
          if (lOutlook == null)
          {
            return lResult;
          }

          ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Run through all session addressbooks", null);

          // Every session address list becomes a global book unless its name marks it as offline.
          foreach (AddressList lList in lOutlook.Session.AddressLists)
          {
            ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Addressbook found: " + lList.Name + " -> " + lList.ID, null);

            // Any list whose lower-cased name contains "ffline" is skipped, which covers names
            // spelled with "Offline" or "offline".
            if (lList.Name.ToLower().IndexOf("ffline") > -1)
            {
              continue;
            }

            OutlookAddressbook lBook = null;
            // Outlook address lists are counted by the items in their contacts folder and built as
            // atGlobalOutlook. Every other list is counted by its entries and built as
            // atGlobalExchange. Example: a list named "Contacts" with 12 items gets the display
            // name "Global - Contacts [12]" once the constructor adds its prefix, and the internal
            // name "Global_Contacts".
            if (lList.AddressListType == OlAddressListType.olOutlookAddressList)
            {
              lBook = new OutlookAddressbook(this, lList.Name + " [" + lList.GetContactsFolder().Items.Count + "]", "Global_" + lList.Name, lList.ID, false);
            }
            else
            {
              lBook = new OutlookAddressbook(this, lList.Name + " [" + lList.AddressEntries.Count + "]", "Global_" + lList.Name, lList.ID, true);
            }
             lResult.Add(lBook);
            // Released after its name, ID and count have been copied into the book.
            Marshal.ReleaseComObject(lList);
          }

          // The session's top-level folders are the stores, and each store's direct subfolders are
          // checked for contact folders.
          Folders lFolders = lOutlook.Session.Folders;
          ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Run through all account addressbooks", null);
          foreach (MAPIFolder lMapiFolder in lFolders)
          {
            ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Addressbook found: " + lMapiFolder.Name + " -> " + lMapiFolder.DefaultItemType + " -> " + lMapiFolder.EntryID, null);
            bool lValid = true;
            // A store whose name contains '@' is kept only when its name equals this account's
            // address. Stores without '@' are kept for every account, so they can appear under
            // several accounts.
            if (lMapiFolder.Name.IndexOf('@') > -1)
            {
              lValid = (lMapiFolder.Name == EmailAddress);
            }

            if (lValid)
            {
              ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Run through all subfolders", null);

              foreach (MAPIFolder lSubFolder in lMapiFolder.Folders)
              {
                ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Mapifolder: " + lSubFolder.Name + " -> " + lSubFolder.FolderPath + " -> " + lSubFolder.EntryID, null);

                // Only folders whose default item type is contact become books. Folders nested
                // below them are not searched.
                if ((lSubFolder.DefaultItemType == OlItemType.olContactItem) && (lSubFolder.Items.Count >= 0))
                {
                  // The book stores the store folder's EntryID as its account id and the contact
                  // folder's EntryID as its contacts id; ReadOutlookData and Save use both to find
                  // the folder again. Example: folder "Contacts" in store "Archive" holding 5
                  // items is shown as "Contacts - Archive [5]".
                  OutlookAddressbook lBook = new OutlookAddressbook(this, lSubFolder.Name + " - " + lMapiFolder.Name + " [" + lSubFolder.Items.Count + "]", "Local_" + lSubFolder.Name, lMapiFolder.EntryID, lSubFolder.EntryID);
                  lResult.Add(lBook);
                }
                Marshal.ReleaseComObject(lSubFolder);
              }
            }
            Marshal.ReleaseComObject(lMapiFolder);
          }
        }
        catch(Exception lException)
        {
          ErrorLogger.StaticLogger.Log(ErrorLogLevel.Error, this, "Error while accessing the outlook addressbooks", lException);
          // The message goes out through the parent datasource's error event, and the partial list
          // is still returned below.
          ParentDatasource.DoErrorEvent("Fehler beim Laden der Addressb\xFCcher. M\xF6glicherweise besteht ein Verbindungsproblem!");
        }

        return lResult;
      }
    }

    /// <summary>
    /// Address book backed either by a contact folder in a store or by a session address list. Its
    /// data is read once, on the first GetCompanies or GetContacts call. The type chosen by the
    /// constructor decides both how the data is read and whether Save works.
    /// </summary>
    public class OutlookAddressbook : Addressbook
    {
      private readonly OutlookDatasource.AddressbookType _addressbookType;
      /// <summary>
      /// EntryID of the store folder. Only the local constructor sets it, so it stays null for
      /// global books.
      /// </summary>
      private readonly string _accountId;
      /// <summary>
      /// EntryID of the contact folder for local books, or the address list ID for global books.
      /// </summary>
      private readonly string _contactsId;
      /// <summary>
      /// Guards ReadOutlookData so the data is read only once after a successful load.
      /// </summary>
      private bool _alreadyLoaded;
      public string AccountId => _accountId;
      public string ContactsId => _contactsId;
      public OutlookDatasource.AddressbookType AddressbookType => _addressbookType;

      /// <summary>
      /// Counters reset by each ReadOutlookData call. The first counts entries whose mapped company
      /// name is blank. The other two count Exchange distribution lists and Exchange entries of any
      /// other type, so they stay zero for books that are not Exchange lists.
      /// </summary>
      public int CountOfContactsWithoutCompany;
      public int CountOfDistributorsInAddressbook;
      public int CountOfUnknownElementsInAddressbook;

      /// <summary>
      /// Constructor for local books; the display name is used as given, and the type is atLocal.
      /// </summary>
      public OutlookAddressbook(Account aParentAccount, string aDisplayName, string aInternalName, string aAccountId, string aContactsId) :
        base(aParentAccount, aDisplayName, aInternalName)
      {
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, String.Format("new OutlookAddressbook({0}) - Outlook", aDisplayName), null);
        _addressbookType = OutlookDatasource.AddressbookType.atLocal;
        _accountId = aAccountId;
        _contactsId = aContactsId;
        _alreadyLoaded = false;
      }

      /// <summary>
      /// Constructor for global books. The display name gets a "Global - " prefix, and the flag
      /// picks atGlobalExchange when true and atGlobalOutlook when false.
      /// </summary>
      public OutlookAddressbook(Account aParentAccount, string aDisplayName, string aInternalName, string aContactsId, bool aExchangeAddressbook) :
        base(aParentAccount, "Global - " + aDisplayName, aInternalName)
      {
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, String.Format("new OutlookAddressbook({0}) - Exchange", aDisplayName), null);
        if (aExchangeAddressbook)
        {
          _addressbookType = OutlookDatasource.AddressbookType.atGlobalExchange;
        }
        else
        {
          _addressbookType = OutlookDatasource.AddressbookType.atGlobalOutlook;
        }
        _contactsId = aContactsId;
        _alreadyLoaded = false;
      }

      /// <summary>
      /// Loads the Outlook data first, then returns the base dictionary that ReadOutlookData
      /// filled.
      /// </summary>
      protected override Dictionary<String, Company> GetCompanies()
      {
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "GetCompanies()", null);
        ReadOutlookData();
        return base.GetCompanies();
      }

      protected override Dictionary<String, Contact> GetContacts()
      {
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "GetContacts()", null);
        ReadOutlookData();
        return base.GetContacts();
      }

      /// <summary>
      /// New objects carry no Outlook data. Their Save adds a new item to the folder while their Id
      /// is empty.
      /// </summary>
      public override Company NewCompany()
      {
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "NewCompany()", null);
        return new OutlookCompany(this);
      }

      public override Contact NewContact(Company aParentCompany)
      {
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "NewContact()", null);
        return new OutlookContact(this, aParentCompany);
      }

      /// <summary>
      /// Exchange books use the "Exchange" variant of "OutlookMapping", which matches the smaller
      /// set of names the ExchangeUser getter knows. Local and global Outlook books share the
      /// "Outlook" variant.
      /// </summary>
      public override Mappingset GetPersonMappingset()
      {
        if (_addressbookType == OutlookDatasource.AddressbookType.atGlobalExchange)
        {
          return GenerateContactMappingset("OutlookMapping", "Exchange");
        }
        else
        {
          return GenerateContactMappingset("OutlookMapping", "Outlook");
        }
      }

      /// <summary>
      /// Chooses the company mapping by the same rule as GetPersonMappingset.
      /// </summary>
      public override Mappingset GetCompanyMappingset()
      {
        if (_addressbookType == OutlookDatasource.AddressbookType.atGlobalExchange)
        {
          return GenerateCompanyMappingset("OutlookMapping", "Exchange");
        }
        else
        {
          return GenerateCompanyMappingset("OutlookMapping", "Outlook");
        }
      }

      /// <summary>
      /// Fills the base company and contact dictionaries in three steps. It collects one
      /// OutlookCompany and one OutlookContact per source entry into two parallel lists, picks out
      /// the company records, then attaches people to companies. Progress is a share of lMax * 100:
      /// reading fills 96 %, the first pass adds one unit per contact and the second three. With 50
      /// entries that are all contacts, the steps end at 4800, 4850 and 5000 of 5000.
      /// </summary>
      private void ReadOutlookData()
      {
        if (_alreadyLoaded)
        {
          return;
        }

        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "ReadOutlookData()", null);
        try
        {
          CountOfContactsWithoutCompany = 0;
          CountOfDistributorsInAddressbook = 0;
          CountOfUnknownElementsInAddressbook = 0;

          // Set before reading; a failure part-way clears it again, so the next call reads anew.
          _alreadyLoaded = true;

          List<OutlookCompany> lCompanyList = new List<OutlookCompany>();
          List<OutlookContact> lContactList = new List<OutlookContact>();


          Dictionary<String, String> lCompanyNameList = new Dictionary<String, String>();
          Dictionary<String, Company> lCompaniesDictionary = base.GetCompanies();
          // Both dictionaries come from the base class and are emptied here, so a read after a
          // failed one starts from scratch instead of mixing old and new objects.
          lCompaniesDictionary.Clear();
          Dictionary<String, Contact> lContactDictionary = base.GetContacts();
          lContactDictionary.Clear();

          Application? lOutlook = OutlookDatasource.GetOutlookInstance();
          int lMax = 0;
          if (_addressbookType ==  OutlookDatasource.AddressbookType.atLocal)
          {
            ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Reading data from local addressbook", null);
            // _accountId is the store folder's EntryID recorded when the book was listed.
            MAPIFolder lFolder = lOutlook!.Session.GetFolderFromID(_accountId);

            ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Running through subfolders", null);

            foreach (MAPIFolder lSubFolder in lFolder.Folders)
            {
              if (lSubFolder.DefaultItemType != OlItemType.olContactItem)
              {
                Marshal.ReleaseComObject(lSubFolder);
                continue;
              }

              // The wanted contact folder is matched by EntryID; other folders are released and
              // skipped.
              if (lSubFolder.EntryID != _contactsId)
              {
                Marshal.ReleaseComObject(lSubFolder);
                continue;
              }

              ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Contacts folder found", null);

              Items lItems = lSubFolder.Items;
              lMax = lItems.Count;
              ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Run through all contacts: " + lMax, null);

              // Outlook collections are 1-based, so item lCount + 1 is read. lMax is taken once,
              // before the loop starts.
              for (int lCount = 0; lCount < lMax; lCount++)
              {
                object lCurrentItem = lItems[lCount + 1];

                // Items that are not ContactItem objects, such as distribution lists, are skipped.
                // They are still released and counted in the progress.
                if (lCurrentItem is ContactItem lContactItem)
                {
                  ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Caching company and contact: " + lContactItem.CompanyName + ", " + lContactItem.FullName + " (" + lContactItem.EntryID + ")", null);
                  // Both objects are built from the same item: the company through CompanyMapping
                  // and the contact through ContactMapping. They are added at the same index, and
                  // the passes below rely on lCompanyList[i] belonging to lContactList[i].
                  OutlookCompany newCompany = new OutlookCompany(this, lContactItem);
                  OutlookContact newContact = new OutlookContact(this, null, lContactItem);
                  lCompanyList.Add(newCompany);
                  lContactList.Add(newContact);

                }
                Marshal.ReleaseComObject(lCurrentItem);
                // Read-phase progress is (lCount + 1) * 96 of lMax * 100. With lMax = 50, the 25th
                // item reports 2400 of 5000, which is 48 %.
                DoProgressEvent((lCount + 1) * 96, lMax * 100);
              }

              Marshal.ReleaseComObject(lSubFolder);
              // Only one folder can match the EntryID, so the loop stops here and the remaining
              // subfolders are not enumerated.
              break;
            }

            Marshal.ReleaseComObject(lFolder);
          }
          else
          {
            ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Reading data from global addressbook", null);
            foreach (AddressList lList in lOutlook.Session.AddressLists)
            {
              // Global books keep the address list ID in _contactsId, and lists with any other ID
              // are released and skipped.
              if (lList.ID != _contactsId)
              {
                Marshal.ReleaseComObject(lList);
                continue;
              }

              ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Contacts folder found", null);
              if (_addressbookType ==  OutlookDatasource.AddressbookType.atGlobalOutlook)
              {
                // Outlook address lists are read through their contacts folder, the same way as a
                // local folder.
                Items lItems = lList.GetContactsFolder().Items;
                lMax = lItems.Count;
                ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Run through all contacts: " + lMax, null);

                for (int lCount = 0; lCount < lMax; lCount++)
                {
                  object lCurrentItem = lItems[lCount + 1];

                  if (lCurrentItem is ContactItem lContactItem)
                  {
                    ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Caching company and contact: " + lContactItem.CompanyName + ", " + lContactItem.FullName + " (" + lContactItem.EntryID + ")", null);
                    OutlookCompany newCompany = new OutlookCompany(this, lContactItem);
                    OutlookContact newContact = new OutlookContact(this, null, lContactItem);
                    lCompanyList.Add(newCompany);
                    lContactList.Add(newContact);
                  }
                  Marshal.ReleaseComObject(lCurrentItem);
                  DoProgressEvent((lCount + 1) * 96, lMax * 100);
                }
              }
              else if (_addressbookType ==  OutlookDatasource.AddressbookType.atGlobalExchange)
              {
                // The Exchange path counts from 0 and reports (lProgress + 1) * 96. Example: lMax
                // = 50, the first entry reports 96 of 5000, which is 1.92 %.
                int lProgress = 0;
                lMax = lList.AddressEntries.Count;
                foreach (AddressEntry lCurrentEntry in lList.AddressEntries)
                {
                  // Only Exchange users become objects. Distribution lists and other entry types
                  // are counted, but they never enter the two lists.
                  if (lCurrentEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry)
                  {
                    //https://msdn.microsoft.com/en-us/library/bb176601.aspx
                    //https://msdn.microsoft.com/en-us/library/ff861398.aspx
                    ExchangeUser lContact = lCurrentEntry.GetExchangeUser();
                    ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Caching exchange company and contact: " + lContact.CompanyName + ", " + lContact.Name + " (" + lContact.ID + ")", null);
                    OutlookCompany newCompany = new OutlookCompany(this, lContact);
                    OutlookContact newContact = new OutlookContact(this, null, lContact);
                    lCompanyList.Add(newCompany);
                    lContactList.Add(newContact);
                    // The ExchangeUser is released after both objects have copied their mapped
                    // values.
                    Marshal.ReleaseComObject(lContact);
                  }
                  else if (lCurrentEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry)
                  {
                    CountOfDistributorsInAddressbook++;
                  }
                  else
                  {
                    CountOfUnknownElementsInAddressbook++;
                  }
                  DoProgressEvent((lProgress + 1) * 96, lMax * 100);
                  lProgress++;
                }
              }
              Marshal.ReleaseComObject(lList);
              // As in the local path, only the first list with the matching ID is read.
              break;
            }
          }


          ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Run through all cached contacts: " + lMax, null);

          // First pass: a contact with a company name but no first or last name is a company
          // record. The first such record for each company name is registered, by name in
          // lCompanyNameList and by Id in lCompaniesDictionary. Later records with the same name
          // are ignored.
          for (int lCount = 0; lCount < lContactList.Count(); lCount++)
          {
            OutlookContact lContact = lContactList[lCount];
            ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Checking contact: " + lContact.CompanyName + ", " + lContact.FullName, null);
            if (!String.IsNullOrWhiteSpace(lContact.CompanyName) &&
                String.IsNullOrWhiteSpace(lContact.FirstName) &&
                String.IsNullOrWhiteSpace(lContact.LastName))
            {
              ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Company found", null);
              if (!lCompanyNameList.ContainsKey(lContact.CompanyName))
              {
                ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Adding new company: " + lContact.CompanyName, null);
                // Same index as the contact, so this is the company object built from the same
                // Outlook entry.
                OutlookCompany lCompany = lCompanyList[lCount];
                if (!lCompaniesDictionary.ContainsKey(lCompany.Id))
                {
                  lCompaniesDictionary.Add(lCompany.Id, lCompany);
                }
                lCompanyNameList.Add(lCompany.CompanyName, lCompany.Id);
              }
            }
            // Adds one unit per contact on top of the 96 % of the read phase, whichever branch the
            // contact took.
            DoProgressEvent(((lMax * 96) + lCount + 1), lMax * 100);
            // Counts every entry whose mapped company name is blank or white space, whether it is
            // a company record or a person.
            if (String.IsNullOrWhiteSpace(lContact.CompanyName))
            {
              CountOfContactsWithoutCompany++;
            }
          }

          ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Run through all cached contacts again to add contacts to companies: " + lMax, null);
          // Second pass: only contacts with a company name and at least a first or last name are
          // handled. Entries without a company name and pure company records are therefore never
          // added to the contact dictionary here.
          for (int lCount = 0; lCount < lContactList.Count(); lCount++)
          {
            OutlookContact lContact = lContactList[lCount];
            ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Checking contact: " + lContact.CompanyName + ", " + lContact.FullName, null);
            if (!String.IsNullOrWhiteSpace(lContact.CompanyName))
            {
              if (!String.IsNullOrWhiteSpace(lContact.FirstName) || !String.IsNullOrWhiteSpace(lContact.LastName))
              {
                ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Contact found", null);
                if (!lCompanyNameList.ContainsKey(lContact.CompanyName))
                {
                  // With the base-class setting HandleSinglePersonCompany on, a person whose
                  // company has no company record gets one made from the company object of the
                  // person's own entry. Example: a person at company "X" with no "X" record makes
                  // that company object the "X" company, and later people at "X" join it.
                  if (HandleSinglePersonCompany)
                  {
                    ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "There is no company for this contact", null);
                    ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Adding new company: " + lContact.CompanyName, null);
                    OutlookCompany lCompany = lCompanyList[lCount];
                    if (!lCompaniesDictionary.ContainsKey(lCompany.Id))
                    {
                      lCompaniesDictionary.Add(lCompany.Id, lCompany);
                    }
                    // Registered by name now, so later people at the same company attach to this
                    // object instead of creating another.
                    lCompanyNameList.Add(lCompany.CompanyName, lCompany.Id);
                  }
                }

                // Checked again after the step above, so a company just created for this person is
                // found as well.
                if (lCompanyNameList.ContainsKey(lContact.CompanyName))
                {
                  // The name leads to an Id and the Id leads to the company object; the passes
                  // above filled both maps.
                  String lCompanyId = lCompanyNameList[lContact.CompanyName];
                  Company lCompany = lCompaniesDictionary[lCompanyId];
                  // Duplicate Ids keep the first object, both in the book's contact dictionary and
                  // in the company's Contacts.
                  if (!lContactDictionary.ContainsKey(lContact.Id))
                  {
                    lContactDictionary.Add(lContact.Id, lContact);
                  }
                  if (!lCompany.Contacts.ContainsKey(lContact.Id))
                  {
                    lCompany.Contacts.Add(lContact.Id, lContact);
                  }
                  ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Adding contact to company: " + lContact.FullName + " -> " + lContact.CompanyName, null);
                }
                else
                {
                  // With the setting off, the person stays in the book's contacts but belongs to
                  // no company.
                  ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Contact has no company information", null);
                  if (!lContactDictionary.ContainsKey(lContact.Id))
                  {
                    lContactDictionary.Add(lContact.Id, lContact);
                  }
                }
              }
            }

            // The last pass adds three units per contact, which reaches lMax * 100 when every
            // entry produced a contact.
            DoProgressEvent((lMax * 97) + (lCount + 1) * 3, lMax * 100);
          }
        }
        catch (Exception lException)
        {
          // Any COM or lookup error ends the read with whatever was collected so far, reports it
          // and leaves the book to be read again.
          ErrorLogger.StaticLogger.Log(ErrorLogLevel.Error, this, "Error while reading outlook data", lException);
          _alreadyLoaded = false;
          ParentAccount.ParentDatasource.DoErrorEvent("Fehler beim Laden der Addressb\xFCcher. M\xF6glicherweise besteht ein Verbindungsproblem!");
        }
      }
    }

    /// <summary>
    /// Company that is read from and saved to an Outlook contact item. Its constructors copy fields
    /// through the parent book's CompanyMapping, and a null item leaves the object empty.
    /// </summary>
    private class OutlookCompany : Company
    {
      public OutlookCompany(Addressbook aParentAdressbook, ContactItem? aContact = null) : base(aParentAdressbook)
      {
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "new OutlookCompany()", null);
        if (aContact == null)
        {
          return;
        }

        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Copying values from an outlook contact to object properties based on the given mapping", null);
        OutlookDatasource.FillAddressbookDataWithOutlookContactItemByMappingset(this, aContact, ParentAddressbook.CompanyMapping);
      }

      /// <summary>
      /// The Exchange overload takes an OutlookAddressbook as parent. Like the overload above, it
      /// leaves the object empty when the user is null.
      /// </summary>
      public OutlookCompany(OutlookDatasource.OutlookAddressbook aParentAdressbook, ExchangeUser? aContact = null) : base(aParentAdressbook)
      {
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "new OutlookCompany()", null);
        if (aContact == null)
        {
          return;
        }

        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Copying values from an exchange contact to object properties based on the given mapping", null);
        OutlookDatasource.FillAddressbookDataWithExchangeContactItemByMappingset(this, aContact, ParentAddressbook.CompanyMapping);
      }

      /// <summary>
      /// Writes the company back for local books. The contact folder is found again by the book's
      /// AccountId and ContactsId. An empty Id adds a new contact item, and any other Id loads the
      /// existing item from that folder's store. Each mapped field that is not read-only is then
      /// written with SetOutlookContactItemPropertyByName, and the item is saved.
      /// </summary>
      public override void Save()
      {
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Friend, this, "Saving a company back to outlook is not implemented yet", null);
        Application? lOutlook = OutlookDatasource.GetOutlookInstance();

        // The parent book's type decides the path; only local books have an AccountId to open.
        if (((OutlookAddressbook)ParentAddressbook).AddressbookType ==  OutlookDatasource.AddressbookType.atLocal)
        {
          MAPIFolder lFolder;

          try
          {
            // A failure to open the store folder is logged and rethrown to the caller.
            lFolder = lOutlook!.Session.GetFolderFromID(((OutlookAddressbook)ParentAddressbook).AccountId);
          }
          catch (Exception lException)
          {
            ErrorLogger.StaticLogger.Log(ErrorLogLevel.Error, this, "Error connecting to outlook", lException);
            throw;
          }

          ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Run through all subfolders to find the correct one", null);
          // Only the direct subfolders of the store folder are searched, the same level that
          // GetAddressbooks listed.
          foreach (MAPIFolder lSubFolder in lFolder.Folders)
          {
            if (lSubFolder.DefaultItemType != OlItemType.olContactItem)
            {
              Marshal.ReleaseComObject(lSubFolder);
              continue;
            }

            if (lSubFolder.EntryID != ((OutlookAddressbook)ParentAddressbook).ContactsId)
            {
              Marshal.ReleaseComObject(lSubFolder);
              continue;
            }

            try
            {

              ContactItem? lNewContact = null;
              // An empty Id means this company has never been saved, so a new contact item is
              // added to the folder.
              if (String.IsNullOrEmpty(Id))
              {
                ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Try to create a new contact item", null);
                lNewContact = lSubFolder.Items.Add(OlItemType.olContactItem) as ContactItem;
              }
              else
              {
                ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Try to get the original contact item", null);
                // The item is looked up in the folder's store. A result that is not a ContactItem
                // becomes null, and nothing is written.
                lNewContact = lOutlook!.Session.GetItemFromID(Id, lSubFolder.StoreID) as ContactItem;
              }
              if (lNewContact != null)
              {
                ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Save back all object properties to the outlook item based on the mapping", null);
                foreach (MappingsetItem lCurrent in ParentAddressbook.CompanyMapping.Items.Values)
                {
                  if (lCurrent.Match != "")
                  {
                    string lValue = GetPropertyByName(lCurrent.Match);
                    // Read-only mapping items are read from the object but never written back.
                    if (!lCurrent.ReadOnly)
                    {
                      OutlookDatasource.SetOutlookContactItemPropertyByName(lCurrent.Name, lValue, ref lNewContact);
                    }
                  }
                }
                // Saving commits the mapped values, and for a new item it also gives the item its
                // EntryID.
                lNewContact.Save();
                if (String.IsNullOrEmpty(Id))
                {
                  // The new item's EntryID becomes the Id, so the next Save updates that item
                  // instead of adding another.
                  Id = lNewContact.EntryID;
                }
                Marshal.ReleaseComObject(lNewContact);
              }
            }
            catch (COMException lException)
            {
              // Only COMException is caught here, logged and rethrown. A FormatException from a
              // date or boolean value in the setter passes through without this log entry.
              ErrorLogger.StaticLogger.Log(ErrorLogLevel.Error, this, "Error while saving to outlook", lException);
              throw;
            }
            Marshal.ReleaseComObject(lSubFolder);
          }
          Marshal.ReleaseComObject(lFolder);
        }
        else
        {
          ErrorLogger.StaticLogger.Log(ErrorLogLevel.Friend, this, "Saving a exchange contact back to outlook is not implemented yet", null);
          // Companies from global address lists cannot be written.
          throw new NotSupportedException();
        }
      }
    }

    /// <summary>
    /// Person counterpart of OutlookCompany, which copies and writes fields through the parent
    /// book's ContactMapping instead of CompanyMapping.
    /// </summary>
    private class OutlookContact : Contact
    {
      /// <summary>
      /// Constructor without an Outlook item, used by NewContact for objects created on this side.
      /// </summary>
      public OutlookContact(Addressbook aParentAdressbook, Company? aParentCompany) : base(aParentAdressbook, aParentCompany)
      {
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "new OutlookContact()", null);
      }

      public OutlookContact(Addressbook aParentAdressbook, Company? aParentCompany, ContactItem? aContact = null) : base(aParentAdressbook, aParentCompany)
      {
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "new OutlookContact()", null);
        if (aContact == null)
        {
          return;
        }
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Copying values from an outlook contact to object properties based on the given mapping", null);
        OutlookDatasource.FillAddressbookDataWithOutlookContactItemByMappingset(this, aContact, ParentAddressbook.ContactMapping);
      }

      /// <summary>
      /// Exchange overload. It copies the mapped ExchangeUser fields, or leaves the object empty
      /// when the user is null.
      /// </summary>
      public OutlookContact(Addressbook aParentAdressbook, Company? aParentCompany, ExchangeUser? aContact = null) : base(aParentAdressbook, aParentCompany)
      {
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "new OutlookContact()", null);
        if (aContact == null)
        {
          return;
        }
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Copying values from an exchange contact to object properties based on the given mapping", null);
        OutlookDatasource.FillAddressbookDataWithExchangeContactItemByMappingset(this, aContact, ParentAddressbook.ContactMapping);
      }

      /// <summary>
      /// Same save sequence as OutlookCompany.Save, but it writes the fields of ContactMapping.
      /// Books that are not local throw NotSupportedException.
      /// </summary>
      public override void Save()
      {
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Save()", null);
        Application? lOutlook = OutlookDatasource.GetOutlookInstance();

        if (((OutlookAddressbook)ParentAddressbook).AddressbookType ==  OutlookDatasource.AddressbookType.atLocal)
        {
          MAPIFolder lFolder;

          try
          {
            lFolder = lOutlook!.Session.GetFolderFromID(((OutlookAddressbook)ParentAddressbook).AccountId);
          }
          catch (Exception lException)
          {
            ErrorLogger.StaticLogger.Log(ErrorLogLevel.Error, this, "Error connecting to outlook", lException);
            throw;
          }

          ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Run through all subfolders to find the correct one", null);
          foreach (MAPIFolder lSubFolder in lFolder.Folders)
          {
            if (lSubFolder.DefaultItemType != OlItemType.olContactItem)
            {
              Marshal.ReleaseComObject(lSubFolder);
              continue;
            }

            if (lSubFolder.EntryID != ((OutlookAddressbook)ParentAddressbook).ContactsId)
            {
              Marshal.ReleaseComObject(lSubFolder);
              continue;
            }

            try
            {

              ContactItem? lNewContact = null;
              // An empty Id means this contact has never been saved, so a new contact item is
              // added to the folder.
              if (String.IsNullOrEmpty(Id))
              {
                ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Try to create a new contact item", null);
                lNewContact = lSubFolder.Items.Add(OlItemType.olContactItem) as ContactItem;
              }
              else
              {
                ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Try to get the original contact item", null);
                lNewContact = lOutlook!.Session.GetItemFromID(Id, lSubFolder.StoreID) as ContactItem;
              }
              if (lNewContact != null)
              {
                ErrorLogger.StaticLogger.Log(ErrorLogLevel.Debug, this, "Save back all object properties to the outlook item based on the mapping", null);
                foreach (MappingsetItem lCurrent in ParentAddressbook.ContactMapping.Items.Values)
                {
                  if (lCurrent.Match != "")
                  {
                    string lValue = GetPropertyByName(lCurrent.Match);
                    if (!lCurrent.ReadOnly)
                    {
                      OutlookDatasource.SetOutlookContactItemPropertyByName(lCurrent.Name, lValue, ref lNewContact);
                    }
                  }
                }
                lNewContact.Save();
                if (String.IsNullOrEmpty(Id))
                {
                  // Storing the EntryID ties this object to the new item, so later saves update it
                  // instead of adding another.
                  Id = lNewContact.EntryID;
                }
                Marshal.ReleaseComObject(lNewContact);
              }
            }
            catch (COMException lException)
            {
              ErrorLogger.StaticLogger.Log(ErrorLogLevel.Error, this, "Error while saving to outlook", lException);
              throw;
            }
            Marshal.ReleaseComObject(lSubFolder);
          }
          Marshal.ReleaseComObject(lFolder);
        }
        else
        {
          ErrorLogger.StaticLogger.Log(ErrorLogLevel.Friend, this, "Saving a exchange contact back to outlook is not implemented yet", null);
          throw new NotSupportedException();
        }
      }
    }
#pragma warning restore IDE0044
  }
}
