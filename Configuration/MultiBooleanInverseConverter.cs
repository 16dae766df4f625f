/*
 * A multi-binding converter that yields true only when none of its bound values reads as true.
 */
using System;
using System.Windows.Data;

namespace Configuration
{
    public class MultiBooleanInverseConverter : IMultiValueConverter
    {
        /// <summary>
        /// Each value's text is parsed case-insensitively, so false and "True" give false.
        /// Non-boolean values count as false, and a null or empty array gives true. ConvertBack is
        /// not supported.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null && values.Length > 0)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // An unset or null value, which a binding passes while it starts, counts as false.
                    if (bool.TryParse(values[i]?.ToString(), out bool value) && value)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
