/*
 * Converts between a Color and a SolidColorBrush for WPF bindings in both directions. A value of
 * the wrong type falls back to opaque black instead of failing.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace TalvoNo.Editor
{
    [ValueConversion(typeof(Color), typeof(SolidColorBrush))]
    public class ColorToSolidBrushConverter : IValueConverter
    {
        #region IValueConverter メンバ

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A new brush is made on each call, and a null or non-Color value takes the else
            // branch.
            if (value is Color)
            {
                return new SolidColorBrush((Color)value);
            }
            else
            {
                return new SolidColorBrush(Color.FromArgb(255, 0, 0, 0)); ;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a SolidColorBrush gives back its own color; any other brush kind gives opaque
            // black.
            if (value is SolidColorBrush)
            {
                SolidColorBrush value1 = (SolidColorBrush)value;
                return value1.Color;
            }
            else
            {
                return Color.FromArgb(255, 0, 0, 0);
            }
        }
    }
    #endregion
}
