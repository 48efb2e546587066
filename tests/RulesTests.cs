/*
 * Checks rules that need no Outlook: field names ignore case and unset fields read "", country
 * names and codes convert both ways with unknown text passed through, and phone numbers are
 * normalized.
 */
using Gartetix.GartetixX.Data;
using Gartetix.GartetixX.Sync;
using Gartetix.GartetixX.Tools;
using Gartetix.GartetixX.Types;
using Xunit;

namespace Gartetix.GartetixX.Tests
{
  public class RulesTests
  {
    [Fact]
    public void RecordFieldNamesIgnoreCase()
    {
      OutlookDatasource.OutlookAddressbook lBook = new OutlookDatasource.OutlookAddressbook(new Account(new Profile(new OutlookDatasource()), "Test"), "Contacts", "Local_Contacts", "store", "folder");
      Contact lContact = lBook.NewContact(lBook.NewCompany());
      lContact.SetPropertyByName("FIRSTNAME", "Ada");
      Assert.Equal("Ada", lContact.FirstName);
      Assert.Equal("", lContact.GetPropertyByName("Email"));
    }

    [Fact]
    public void CountryNamesAndCodesConvertBothWays()
    {
      Assert.Equal("DE", RegionTools.StringToTwoCountrycode("germany"));
      Assert.Equal("Germany", RegionTools.TwoCountrycodeToString("DE"));
      Assert.Equal("Atlantis", RegionTools.StringToTwoCountrycode("Atlantis"));
      Assert.Equal("Atlantis", RegionTools.TwoCountrycodeToString("Atlantis"));
      Assert.Equal("", RegionTools.StringToTwoCountrycode(""));
    }

    [Fact]
    public void PhoneNumbersKeepALeadingPlusAndTheDigits()
    {
      // "+49 (30) 123-45" keeps its plus and the digits 493012345; "030 / 12" has no plus, so only
      // 03012 remains.
      Assert.Equal("+493012345", Phone.BuildPhoneNumber("+49 (30) 123-45"));
      Assert.Equal("03012", Phone.BuildPhoneNumber("030 / 12"));
      Assert.Equal("", Phone.BuildPhoneNumber(null!));
    }
  }
}
