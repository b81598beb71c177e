using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlbeLix.Converter
{
    /// <summary>
    /// Implements sample binding for boolean values to visibility value
    /// </summary>
    [Obsolete("BooleanToInverseVisibilityConverter is deprecated, please use VisibilityConverter instead.")]
    public class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts the boolean object to Visibility type
        /// </summary>
        /// <param name="value">The boolean value to check</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The parameter for the calculation.</param>
        /// <param name="culture">The culture to be used in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // true gives Visible. false gives Collapsed when there is no ConverterParameter, and
            // Hidden for any non-null parameter, which keeps the layout space. A null value throws
            // on unboxing, and a non-bool value throws InvalidCastException.
            return ((bool)value) ? Visibility.Visible : parameter == null ? Visibility.Collapsed : Visibility.Hidden;
        }

        /// <summary>
        /// Converts back the visibility to boolean value
        /// </summary>
        /// <param name="value">The visibility value to convert</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The parameter for the calculation.</param>
        /// <param name="culture">The culture to be used in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <exception cref="NotImplementedException">If somebody else tries to bind with other destination type.</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(bool))
            {
                throw new NotImplementedException();
            }
            
            // Only Visible converts back to true; Hidden and Collapsed both give false.
            return ((Visibility) value) == Visibility.Visible;
        }
    }
}
