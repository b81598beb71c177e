/*
 * Validates a WPF binding value as non-blank text, returning failure messages looked up by key
 * from the current application's resource dictionary.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace SyncManager.Model.Validations
{
    public class EmptyTextValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Exact type comparison: any non-string value fails with the alphanumeric message
            // before the blank check runs.
            if (value.GetType() != typeof(string))
            {
                return new ValidationResult(false, (string)Application.Current.Resources["SyncManager.SyncJobView.Validation.Title.Alphanumeric"]);
            }

            // Whitespace-only text such as three spaces counts as empty and fails as well.
            if (String.IsNullOrWhiteSpace((string)value))
            {
                return new ValidationResult(false, (string)Application.Current.Resources["SyncManager.SyncJobView.Validation.Title.Empty"]);
            }

            return new ValidationResult(true, null);
        }
    }
}
