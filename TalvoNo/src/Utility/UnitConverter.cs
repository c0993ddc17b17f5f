/*
 * Converts lengths between hundredths of an inch, millimeters and pixels at a given DPI, for
 * single values and for Thickness margins. Hundredths of an inch act as the hub, so
 * millimeter-to-pixel conversions pass through that unit in both directions. Each Thickness
 * overload applies the matching single-value conversion to all four sides, using the horizontal
 * DPI for Left and Right and the vertical DPI for Top and Bottom.
 */
using System.Windows;

namespace TalvoNo.Utility
{
	static class UnitConverter
	{
		/// <summary>
		/// One inch is 25.4 mm, so one hundredth of an inch is 0.254 mm; for example, 100 gives
		/// 25.4.
		/// </summary>
		public static double OnePercentOfInchToMillimeter(double onePercentOfInches)
		{
			return onePercentOfInches * 0.254d;
		}

		/// <summary>
		/// Pixels are inches times DPI; for example, 50 hundredths at 96 DPI is 0.5 inch, or 48
		/// pixels.
		/// </summary>
		public static double OnePercentOfInchToPixel(double onePercentOfInches, double dpi)
		{
			return onePercentOfInches * dpi / 100d;
		}

		/// <summary>
		/// This inverts the 0.254 factor, so 25.4 mm gives 100.
		/// </summary>
		public static double MillimeterToOnePercentOfInch(double millimeter)
		{
			return (millimeter * 1000d) / 254d;
		}

		/// <summary>
		/// A dpi of zero produces infinity or NaN rather than an exception, because the arithmetic
		/// is in double.
		/// </summary>
		public static double PixelToOnePercentOfInch(double pixel, double dpi)
		{
			return pixel * 100d / dpi;
		}

		/// <summary>
		/// For example, 25.4 mm at 96 DPI becomes 100 hundredths and then 96 pixels.
		/// </summary>
		public static double MillimeterToPixel(double millimeter, double dpi)
		{
			return OnePercentOfInchToPixel(MillimeterToOnePercentOfInch(millimeter), dpi);
		}

		public static double PixelToMillimeter(double pixel, double dpi)
		{
			// For example, 96 pixels at 96 DPI becomes 100 hundredths and then 25.4 mm.
			return OnePercentOfInchToMillimeter(PixelToOnePercentOfInch(pixel, dpi));
		}

		public static Thickness OnePercentOfInchToMillimeter(Thickness target)
		{
			return new Thickness(OnePercentOfInchToMillimeter(target.Left),
								OnePercentOfInchToMillimeter(target.Top),
								OnePercentOfInchToMillimeter(target.Right),
								OnePercentOfInchToMillimeter(target.Bottom));
		}

		public static Thickness OnePercentOfInchToPixel(Thickness target, double xDpi, double yDpi)
		{
			return new Thickness(OnePercentOfInchToPixel(target.Left, xDpi),
								OnePercentOfInchToPixel(target.Top, yDpi),
								OnePercentOfInchToPixel(target.Right, xDpi),
								OnePercentOfInchToPixel(target.Bottom, yDpi));
		}

		public static Thickness MillimeterToOnePercentOfInch(Thickness target)
		{
			return new Thickness(MillimeterToOnePercentOfInch(target.Left),
								MillimeterToOnePercentOfInch(target.Top),
								MillimeterToOnePercentOfInch(target.Right),
								MillimeterToOnePercentOfInch(target.Bottom));
		}

		public static Thickness PixelToOnePercentOfInch(Thickness target, double xDpi, double yDpi)
		{
			return new Thickness(PixelToOnePercentOfInch(target.Left, xDpi),
								PixelToOnePercentOfInch(target.Top, yDpi),
								PixelToOnePercentOfInch(target.Right, xDpi),
								PixelToOnePercentOfInch(target.Bottom, yDpi));
		}

		public static Thickness MillimeterToPixel(Thickness target, double xDpi, double yDpi)
		{
			return new Thickness(MillimeterToPixel(target.Left, xDpi),
								MillimeterToPixel(target.Top, yDpi),
								MillimeterToPixel(target.Right, xDpi),
								MillimeterToPixel(target.Bottom, yDpi));
		}

		public static Thickness PixelToMillimeter(Thickness target, double xDpi, double yDpi)
		{
			return new Thickness(PixelToMillimeter(target.Left, xDpi),
								PixelToMillimeter(target.Top, yDpi),
								PixelToMillimeter(target.Right, xDpi),
								PixelToMillimeter(target.Bottom, yDpi));
		}
	}
}
