/*
 * Value converter for WPF bindings that shows an element only when the bound object, declared as a
 * UserControl, is present.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PritaNix.Controls.Dialogs.BeldaTor.Converter
{
    [ValueConversion(typeof(UserControl), typeof(Visibility))]
    public class UserControlNullCheckToVisibilityHiddenConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-null value gives Visible, not only a UserControl. Null gives Collapsed,
            // which also gives up the element's layout space.
            return value != null ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; converting back throws.
            throw new NotSupportedException();
        }

        #endregion
    }
}
