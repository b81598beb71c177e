/*
 * Multi-binding converter that answers whether a height is below a limit chosen by a view name in
 * the third value: SyncJobView uses a fixed 1000, SetSyncDirection compares against the second
 * value, and any other or missing name yields false.
 */
using System;
using System.Windows.Data;

namespace SyncManager.View.Converters
{
    public class IsValueLessThanParameter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value[0] must be a boxed double; the unboxing cast throws otherwise, even before the
            // name is checked.
            var height = (double) value[0];
            
            if (value[2] != null && value[2] is string)
            {
                if (((string)value[2]).Equals("SyncJobView", StringComparison.OrdinalIgnoreCase))
                {
                    // Example: a height of 850 gives true, 1200 gives false; value[1] plays no
                    // part in this branch.
                    if ((double) value[0] < 1000d)
                    {
                        return true;
                    }
                }
                else if (((string)value[2]).Equals("SetSyncDirection", StringComparison.OrdinalIgnoreCase))
                {
                    // value[1] must be a boxed double here too; for example 400 against 500 gives
                    // true, 600 against 500 gives false.
                    if (height < (double)value[1])
                    {
                        return true;
                    }

                }
                // >>> Unbekannter Parameter
                else
                {
                    return false;
                }

            }

            // >>> Default - Wert.
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
