using System.Globalization;

namespace AlbeLix.ValidationRules
{
    /// <summary>
    /// Implements the Email validation rules.
    /// First it's using the regular express rule.
    /// Than a simple spam rule is checking if the mail domain
    /// is on a list of spam mail domains.
    /// </summary>
    public class ValidEmailRule : ZenreRo
    {
        protected override bool IsValid(object value, CultureInfo cultureInfo = null)
        {
            var email = value as string;

            // Null, non-string and blank values are rejected before the regex and spam checks run.
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            return Helper.InternetHelper.IsEmailValidRegex(email) &&  !Helper.InternetHelper.IsEmailSpam(email);
        }
    }
}
