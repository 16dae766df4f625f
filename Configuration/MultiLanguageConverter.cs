/*
 * A multi-binding converter that joins its bound values into one string, using the same spacing
 * rule as LanguageHelper.CombineMultiLanguage.
 */
using System;
using System.Windows.Data;

namespace Configuration
{
    public class MultiLanguageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null && values.Length > 0)
            {
                // Values are concatenated by their string form, and null adds nothing. A space
                // separates them except under zh-Hans, zh-Hant and ja-JP. Example: 3 and apples
                // give 3 apples.
                var result = string.Empty;
                var interval = " ";
                switch (UserConfig.Instance.CurrentCulture)
                {
                    case "zh-Hans":
                    case "zh-Hant":
                    case "ja-JP":
                        interval = string.Empty;
                        break;
                }
                for (int i = 0; i < values.Length; i++)
                {
                    if (i == 0)
                    {
                        result += values[i];
                    }
                    else
                    {
                        result += $"{interval}" + values[i];
                    }
                }
                return result;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// One-way only: returns null rather than values.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

    }
}
