/*
 * Value converters for bindings. ConvertorPixelToMilliMargin turns a pixel length into a margin
 * label in millimeters or inches, chosen by the static isInch and divided by the static ViewZoom.
 * ConvertorInchToPixel maps a Thickness in hundredths of an inch to pixels and back using the
 * application's X and Y DPI. ConvertorBoolToVisibility maps true to Visible and false to Hidden.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace TalvoNo.Utility
{
    /// <summary>
    /// Pixelからミリメートルへの変換
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    sealed class ConvertorPixelToMilliMargin : IValueConverter
    {
        /// <summary>
        /// Static, so switching units affects every instance at once; bound labels show the change
        /// only when their bindings re-evaluate.
        /// </summary>
        public static bool isInch = false;
        public static double ViewZoom = 1;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (isInch)
            {
                // PixelToOnePercentOfInch gives hundredths of an inch, so dividing by 100 gives
                // inches; for example a result of 150 at zoom 1.5 gives 150 / 1.5 / 100 = 1.0.
                double ratio = UnitConverter.PixelToOnePercentOfInch((double)value, ApplicationConfigurations.ApplicationXDpi) / ConvertorPixelToMilliMargin.ViewZoom / 100d;
                return string.Format(Properties.Resources.labelMarginInches, ratio);
            }
            else
            {
                // Dividing by ViewZoom removes the view's magnification, so a margin drawn twice
                // as large at zoom 2 still reports its unscaled size.
                double ratio = UnitConverter.PixelToMillimeter((double)value, ApplicationConfigurations.ApplicationXDpi) / ConvertorPixelToMilliMargin.ViewZoom;
                return string.Format(Properties.Resources.labelMarginMM, ratio);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The label is one-way; any value sent back becomes 0.
            return 0;
        }
    }

    /// <summary>
    /// 1/100インチからPixelへの変換
    /// </summary>
    [ValueConversion(typeof(Thickness), typeof(Thickness))]
    sealed class ConvertorInchToPixel : IValueConverter
    {
        public static double ViewZoom = 1;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return UnitConverter.OnePercentOfInchToPixel((Thickness)value, ApplicationConfigurations.ApplicationXDpi, ApplicationConfigurations.ApplicationYDpi);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return UnitConverter.PixelToOnePercentOfInch((Thickness)value, ApplicationConfigurations.ApplicationXDpi, ApplicationConfigurations.ApplicationYDpi);
        }
    }
    /// <summary>
    /// bool値をisVisibleのVisibility値に変換
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    sealed class ConvertorBoolToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Hidden;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visible maps back to true; Hidden and Collapsed both give false.
            Visibility visible = (Visibility)value;
            switch (visible)
            {
                case Visibility.Visible:
                    return true;
                default:
                    return false;
            }
        }
    }
}
