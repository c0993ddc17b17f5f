/*
 * Shows a double font size as whole-number text and parses edited text back to an int, with 8 as
 * the fallback both ways.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TalvoNo.Editor
{
    [ValueConversion(typeof(double), typeof(string))]
    public class FontSizeToStringConverter : IValueConverter
    {
        #region IValueConverter メンバ

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                // The cast truncates toward zero, so 10.5 shows as "10" and 9.99 as "9".
                return ((int)((double)value)).ToString();
            }
            else
            {
                return "8";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int result;
            // Text that is not a plain integer, such as "10.5", fails TryParse and yields 8.
            if (value is string && int.TryParse((string)value, out result))
            {
                return result;
            }
            else
            {
                return 8;
            }
        }

        #endregion
    }
}
