using System;
using System.Globalization;

namespace Gartetix.GartetixX.Tools
{
  public static class RegionTools
  {
    /// <summary>
    /// The two-letter code of a country given by its English or native name or by its code,
    /// ignoring case; other text comes back unchanged.
    /// </summary>
    public static string StringToTwoCountrycode(string aCountry)
    {
      if (String.IsNullOrEmpty(aCountry))
      {
        return aCountry;
      }
      foreach (CultureInfo lCulture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
      {
        RegionInfo lRegion = new RegionInfo(lCulture.Name);
        if (String.Equals(lRegion.EnglishName, aCountry, StringComparison.OrdinalIgnoreCase) ||
            String.Equals(lRegion.NativeName, aCountry, StringComparison.OrdinalIgnoreCase) ||
            String.Equals(lRegion.TwoLetterISORegionName, aCountry, StringComparison.OrdinalIgnoreCase))
        {
          return lRegion.TwoLetterISORegionName;
        }
      }
      return aCountry;
    }

    /// <summary>
    /// The English name of the country of a two-letter code; other text comes back unchanged, null
    /// as "".
    /// </summary>
    public static string TwoCountrycodeToString(string aCountrycode)
    {
      if (aCountrycode?.Length == 2)
      {
        try
        {
          return new RegionInfo(aCountrycode).EnglishName;
        }
        catch (ArgumentException)
        {
        }
      }
      return aCountrycode ?? "";
    }
  }
}
