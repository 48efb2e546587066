using System;
using System.Linq;

namespace Gartetix.GartetixX.Types
{
  public static class Phone
  {
    /// <summary>
    /// The number as the program keeps it: a leading '+' and the digits; null or "" gives "".
    /// </summary>
    public static string BuildPhoneNumber(string aNumber)
    {
      if (String.IsNullOrEmpty(aNumber))
      {
        return "";
      }
      string lDigits = new String(aNumber.Where(Char.IsDigit).ToArray());
      return aNumber.StartsWith("+") ? "+" + lDigits : lDigits;
    }
  }
}
