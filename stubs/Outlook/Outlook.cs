// Stand-in for Microsoft Outlook's object model (Microsoft.Office.Interop.Outlook). Outlook cannot run
// here, so this library holds only the interfaces, members and enum names that OutlookDatasource.cs
// calls, written from those calls, with no logic. On Windows with Office, build against Office's own
// Microsoft.Office.Interop.Outlook instead.
using System;
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
  public enum OlGender
  {
    olUnspecified,
    olFemale,
    olMale
  }

  public enum OlImportance
  {
    olImportanceLow,
    olImportanceNormal,
    olImportanceHigh
  }

  /// <summary>
  /// Only olContactItem exists here, with value 0; in Outlook olMailItem holds 0, so
  /// olContactItem's value differs.
  /// </summary>
  public enum OlItemType
  {
    olContactItem
  }

  /// <summary>
  /// Outlook's enum also has olExchangeGlobalAddressList, which holds 0, so olOutlookAddressList
  /// has another value there.
  /// </summary>
  public enum OlAddressListType
  {
    olOutlookAddressList
  }

  public enum OlAddressEntryUserType
  {
    olExchangeUserAddressEntry,
    olExchangeDistributionListAddressEntry
  }

  /// <summary>
  /// Empty in this stub, so no account type can be named; Outlook's enum has members such as
  /// olExchange, olImap and olPop3.
  /// </summary>
  public enum OlAccountType
  {
  }

  /// <summary>
  /// Outlook's Application interface carries a CoClass attribute, so new Application() starts
  /// Outlook; this one has none and cannot be created with new.
  /// </summary>
  public interface Application
  {
    NameSpace Session { get; }
    string Version { get; }
    string DefaultProfileName { get; }
    NameSpace GetNamespace(string aType);
  }

  public interface NameSpace
  {
    Accounts Accounts { get; }
    AddressLists AddressLists { get; }
    Folders Folders { get; }
    void Logon(object aProfile, object aPassword, object aShowDialog, object aNewSession);
    Recipient CreateRecipient(string aRecipientName);
    MAPIFolder GetFolderFromID(string aEntryIdFolder);
    object GetItemFromID(string aEntryIdItem, object aEntryIdStore);
  }

  public interface Recipient
  {
    AddressEntry AddressEntry { get; }
    bool Resolve();
  }

  public interface AddressEntry
  {
    OlAddressEntryUserType AddressEntryUserType { get; }
    ExchangeUser GetExchangeUser();
  }

  public interface ExchangeUser
  {
    string BusinessTelephoneNumber { get; set; }
    string City { get; set; }
    string CompanyName { get; set; }
    string Department { get; set; }
    string FirstName { get; set; }
    string JobTitle { get; set; }
    string LastName { get; set; }
    string MobileTelephoneNumber { get; set; }
    string Name { get; set; }
    string PostalCode { get; set; }
    string StateOrProvince { get; set; }
    string StreetAddress { get; set; }
    string ID { get; }
    string PrimarySmtpAddress { get; }
  }

  /// <summary>
  /// Outlook's Accounts also has Count and an Item method; this stub offers only enumeration.
  /// </summary>
  public interface Accounts : IEnumerable
  {
  }

  public interface _Account
  {
    string DisplayName { get; }
    OlAccountType AccountType { get; }
    string SmtpAddress { get; }
  }

  public interface Account : _Account
  {
  }

  public interface AddressLists : IEnumerable
  {
  }

  public interface AddressList
  {
    string Name { get; }
    string ID { get; }
    OlAddressListType AddressListType { get; }
    AddressEntries AddressEntries { get; }
    MAPIFolder GetContactsFolder();
  }

  public interface AddressEntries : IEnumerable
  {
    int Count { get; }
  }

  public interface Folders : IEnumerable
  {
  }

  public interface MAPIFolder
  {
    string Name { get; }
    string EntryID { get; }
    string StoreID { get; }
    string FolderPath { get; }
    OlItemType DefaultItemType { get; }
    Folders Folders { get; }
    Items Items { get; }
  }

  public interface Items
  {
    int Count { get; }
    object this[object aIndex] { get; }
    object Add(object aType);
  }

  public interface ContactItem
  {
    string EntryID { get; }
    string Account { get; set; }
    DateTime Anniversary { get; set; }
    string AssistantName { get; set; }
    string AssistantTelephoneNumber { get; set; }
    string BillingInformation { get; set; }
    DateTime Birthday { get; set; }
    string Body { get; set; }
    string Business2TelephoneNumber { get; set; }
    string BusinessAddress { get; set; }
    string BusinessAddressCity { get; set; }
    string BusinessAddressCountry { get; set; }
    string BusinessAddressPostalCode { get; set; }
    string BusinessAddressPostOfficeBox { get; set; }
    string BusinessAddressState { get; set; }
    string BusinessAddressStreet { get; set; }
    string BusinessCardLayoutXml { get; set; }
    string BusinessFaxNumber { get; set; }
    string BusinessHomePage { get; set; }
    string BusinessTelephoneNumber { get; set; }
    string CallbackTelephoneNumber { get; set; }
    string CarTelephoneNumber { get; set; }
    string Categories { get; set; }
    string Children { get; set; }
    string Companies { get; set; }
    string CompanyMainTelephoneNumber { get; set; }
    string CompanyName { get; set; }
    string ComputerNetworkName { get; set; }
    string CustomerID { get; set; }
    string Department { get; set; }
    string Email1Address { get; set; }
    string Email1AddressType { get; set; }
    string Email1DisplayName { get; set; }
    string Email2Address { get; set; }
    string Email2AddressType { get; set; }
    string Email2DisplayName { get; set; }
    string Email3Address { get; set; }
    string Email3AddressType { get; set; }
    string Email3DisplayName { get; set; }
    string FileAs { get; set; }
    string FirstName { get; set; }
    string FTPSite { get; set; }
    string FullName { get; set; }
    OlGender Gender { get; set; }
    string GovernmentIDNumber { get; set; }
    string Hobby { get; set; }
    string Home2TelephoneNumber { get; set; }
    string HomeAddress { get; set; }
    string HomeAddressCity { get; set; }
    string HomeAddressCountry { get; set; }
    string HomeAddressPostalCode { get; set; }
    string HomeAddressPostOfficeBox { get; set; }
    string HomeAddressState { get; set; }
    string HomeAddressStreet { get; set; }
    string HomeFaxNumber { get; set; }
    string HomeTelephoneNumber { get; set; }
    string IMAddress { get; set; }
    OlImportance Importance { get; set; }
    string Initials { get; set; }
    string InternetFreeBusyAddress { get; set; }
    string ISDNNumber { get; set; }
    string JobTitle { get; set; }
    bool Journal { get; set; }
    string Language { get; set; }
    string LastName { get; set; }
    string MailingAddress { get; set; }
    string MailingAddressCity { get; set; }
    string MailingAddressCountry { get; set; }
    string MailingAddressPostalCode { get; set; }
    string MailingAddressPostOfficeBox { get; set; }
    string MailingAddressState { get; set; }
    string MailingAddressStreet { get; set; }
    string ManagerName { get; set; }
    string MessageClass { get; set; }
    string MiddleName { get; set; }
    string Mileage { get; set; }
    string MobileTelephoneNumber { get; set; }
    string NetMeetingAlias { get; set; }
    string NetMeetingServer { get; set; }
    string NickName { get; set; }
    bool NoAging { get; set; }
    string OfficeLocation { get; set; }
    string OrganizationalIDNumber { get; set; }
    string OtherAddress { get; set; }
    string OtherAddressCity { get; set; }
    string OtherAddressCountry { get; set; }
    string OtherAddressPostalCode { get; set; }
    string OtherAddressPostOfficeBox { get; set; }
    string OtherAddressState { get; set; }
    string OtherAddressStreet { get; set; }
    string OtherFaxNumber { get; set; }
    string OtherTelephoneNumber { get; set; }
    string PagerNumber { get; set; }
    string PersonalHomePage { get; set; }
    string PrimaryTelephoneNumber { get; set; }
    string Profession { get; set; }
    string RadioTelephoneNumber { get; set; }
    string ReferredBy { get; set; }
    bool ReminderOverrideDefault { get; set; }
    bool ReminderPlaySound { get; set; }
    bool ReminderSet { get; set; }
    string ReminderSoundFile { get; set; }
    DateTime ReminderTime { get; set; }
    string Spouse { get; set; }
    string Subject { get; set; }
    string Suffix { get; set; }
    DateTime TaskCompletedDate { get; set; }
    DateTime TaskDueDate { get; set; }
    DateTime TaskStartDate { get; set; }
    string TaskSubject { get; set; }
    string TelexNumber { get; set; }
    string Title { get; set; }
    DateTime ToDoTaskOrdinal { get; set; }
    string TTYTDDTelephoneNumber { get; set; }
    bool UnRead { get; set; }
    string User1 { get; set; }
    string User2 { get; set; }
    string User3 { get; set; }
    string User4 { get; set; }
    string UserCertificate { get; set; }
    string WebPage { get; set; }
    string YomiCompanyName { get; set; }
    string YomiFirstName { get; set; }
    string YomiLastName { get; set; }
    void Save();
  }
}
