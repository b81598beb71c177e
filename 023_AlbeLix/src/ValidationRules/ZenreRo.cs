using System.Globalization;
using System.Windows.Controls;

namespace AlbeLix.ValidationRules
{
    /// <summary>
    /// Base of the validation rules: a derived rule only decides whether a value is valid.
    /// </summary>
    public abstract class ZenreRo : ValidationRule
    {
        /// <summary>
        /// Shown when the value is not valid.
        /// </summary>
        public string ErrorMessage { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return IsValid(value, cultureInfo) ? ValidationResult.ValidResult : new ValidationResult(false, ErrorMessage);
        }

        protected abstract bool IsValid(object value, CultureInfo cultureInfo = null);
    }
}
