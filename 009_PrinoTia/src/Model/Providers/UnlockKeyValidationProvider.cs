/*
 * Accepts a key when the sum of its character values equals a score computed from the name, or
 * from the fixed name "Obrotia".
 */
using CytaLin.Commons;
using PrinoTia.Model.Providers.Interfaces;

using System.Linq;

namespace PrinoTia.Model.Providers
{
  public class UnlockKeyValidationProvider : IUnlockKeyValidationProvider
  {
    public bool ValidateUnlockKey(string name, string key)
    {
      if (string.IsNullOrWhiteSpace(name))
        return false;
      if (string.IsNullOrWhiteSpace(key))
        return false;

      var sum = key.Sum(t => GetValueOfChar(t));

      return (sum == GetDigitSum(name) || sum == GetDigitSum("Obrotia"));
    }

    private int GetDigitSum(string s)
    {
      // Scores each character by its distance from 'A'; totals under 10 become 50, so "AB" scores
      // 0 + 1 = 1 and yields 50.
      int erg = s.Sum(t => t - 65);

      if (erg < 10)
        erg = 50;

      return erg;
    }

    private int GetValueOfChar(char ch)
    {
      if (ch == 'i' || ch == 'I')
        return 1;
      else if((ch >= '1' && ch <= '9') || ch == '0')
        return int.Parse(ch.ToString());

      switch (ch)
      {
        case '-':
        case ' ':
        case '_':
          return 0;
        default:
          // Any other character counts four times its distance from 'A', so 'B' gives 4.
          return (ch - 65) * 4;
      }
    }
  }
}
