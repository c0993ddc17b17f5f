/*
 * Lays out a print preview page's header and footer text at the page's current scale. When the
 * control resizes, the handler takes the PageElement from DataContext and multiplies the font size
 * captured at initialization by its ScaleRatio for all four text blocks. It then limits the title
 * and URL widths so that each leaves room for the page count or the date. Two converters turn a
 * print flag into a height of 20 or 0 and into Visible or Hidden.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace TalvoNo.Preview
{
    internal partial class PreviewPageControl : UserControl
    {
        /// <summary>
        /// Unscaled font size; the 12 applies only until owner_Initialized replaces it with the
        /// title's starting size.
        /// </summary>
        double baseFontSize = 12;

        public PreviewPageControl()
        {
            InitializeComponent();
        }

        private void owner_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Before the first layout pass the canvas has no width, so sizing is skipped rather
            // than computing widths from zero.
            if (this.hardMarginCanvas.ActualWidth == 0)
            {
                return;
            }

            var element = this.DataContext as PageElement;

            // Scaling always starts from baseFontSize, not the current FontSize, so repeated
            // resizes do not compound the ratio.
            titleTextBlock.FontSize = this.baseFontSize * element.ScaleRatio;
            pageCountTextBlock.FontSize = this.baseFontSize * element.ScaleRatio;
            urlTextBlock.FontSize = this.baseFontSize * element.ScaleRatio;
            dateTextBlock.FontSize = this.baseFontSize * element.ScaleRatio;

            // Measures the page count at its new scaled size so the title can take whatever width
            // remains.
            var formatedPageText = new FormattedText(this.pageCountTextBlock.Text,
                            System.Globalization.CultureInfo.GetCultureInfo(System.Globalization.CultureInfo.CurrentCulture.Name),
                            FlowDirection.LeftToRight,
                            new Typeface(this.pageCountTextBlock.FontFamily.ToString()),
                            this.pageCountTextBlock.FontSize,
                            new SolidColorBrush(Colors.Black));

            // Example: a canvas 500 wide, page count text 40 wide and ScaleRatio 1.5 give 500 - 40
            // - 15 = 445 for the title; the 10-unit gap scales with the page.
            var titleMaxWidth = this.hardMarginCanvas.ActualWidth - formatedPageText.Width -  10 * element.ScaleRatio;
            if (titleMaxWidth < 0)
            {
                titleTextBlock.Width = 0;
            }
            else
            {
                titleTextBlock.Width = titleMaxWidth;
            }

            // The date text sets the space the URL must leave, in the same way the page count does
            // for the title.
            var formatedDateText = new FormattedText(this.dateTextBlock.Text,
                            System.Globalization.CultureInfo.GetCultureInfo(System.Globalization.CultureInfo.CurrentCulture.Name),
                            FlowDirection.LeftToRight,
                            new Typeface(this.dateTextBlock.FontFamily.ToString()),
                            this.dateTextBlock.FontSize,
                            new SolidColorBrush(Colors.Black));

            // Like the title, a narrow page hides the text instead of throwing.
            this.urlTextBlock.Width = Math.Max(0, this.hardMarginCanvas.ActualWidth - formatedDateText.Width -  10 * element.ScaleRatio);
        }

        private void owner_Initialized(object sender, EventArgs e)
        {
            // Captures the title's starting font size as the single base; the other three text
            // blocks are scaled from this same value.
            baseFontSize = titleTextBlock.FontSize;
        }
    }

    [ValueConversion(typeof(bool), typeof(double))]
    internal sealed class HeaderFooterHeightConverter : IValueConverter
    {
        /// <summary>
        /// boolを20または0に変換する
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // Unboxing a null or a non-bool value throws here, so the bound source must always
            // supply a bool.
            var isPrint = (bool)value;
            if (isPrint)
            {
                return 20.0;
            }
            else
            {
                return 0.0;
            }
            
        }

        /// <summary>
        /// 変換はサポートしません
        /// </summary>
        public object ConvertBack(
              object value, Type targetType, object parameter,
              System.Globalization.CultureInfo culture)
        {
            // UnsetValue tells the binding that no value came back, so nothing is written to the
            // source.
            return DependencyProperty.UnsetValue;
        }
    }

    [ValueConversion(typeof(bool), typeof(Visibility))]
    internal sealed class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// boolをHiddenまたはVisibleに変換する
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            var isPrint = (bool)value;
            if (isPrint)
            {
                return Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed keeps the element's layout space, so the page does
                // not reflow when the flag is off.
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// 変換はサポートしません
        /// </summary>
        public object ConvertBack(
              object value, Type targetType, object parameter,
              System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
