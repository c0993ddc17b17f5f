using System;
using System.Drawing.Printing;
using System.Printing;
using System.Windows;
using System.Windows.Interop;

namespace TalvoNo.Utility
{
	/// <summary>
	/// Printer checks and page setup shared by the preview, the editor and the print settings
	/// window. Margins are in hundredths of an inch, measured from the paper edge of the page as
	/// oriented; option bands (header, footer) are in pixels at the application dpi.
	/// </summary>
	internal static class PageSetupHelper
	{
		/// <summary>
		/// Looks the printer up among the supported queues, as PrinterConfigurator lists them, and
		/// tells the user when it is gone.
		/// </summary>
		public static bool IsExistPrinter(Window owner, string printerName)
		{
			foreach (PrintQueue queue in PrinterConfigurator.GetPrintQueueArray())
			{
				if (queue.FullName == printerName)
				{
					return true;
				}
			}

			MessageBox.Show(owner, Properties.Resources.messagePrinterNone,
				Properties.Resources.messageTitle,
				MessageBoxButton.OK, MessageBoxImage.Hand);
			return false;
		}

		/// <summary>
		/// Sets the printer margins from margins, each at least its hard margin; the top and bottom
		/// also keep room for the option bands above the hard margin, so a margin already holding a
		/// band is not raised again. Both margin sets are already in the orientation isLandscape
		/// names (the hard margins come from the ticket with that orientation), so nothing is
		/// turned here.
		/// </summary>
		public static void AdjustPrintArea(PrinterConfigurator conf, Thickness margins, Margins hardMargins,
			bool isLandscape, double topOption, double bottomOption)
		{
			double top = hardMargins.Top + UnitConverter.PixelToOnePercentOfInch(topOption, ApplicationConfigurations.ApplicationYDpi);
			double bottom = hardMargins.Bottom + UnitConverter.PixelToOnePercentOfInch(bottomOption, ApplicationConfigurations.ApplicationYDpi);

			conf.PrinterInfo.LeftMargin = Math.Max(margins.Left, hardMargins.Left);
			conf.PrinterInfo.TopMargin = Math.Max(margins.Top, top);
			conf.PrinterInfo.RightMargin = Math.Max(margins.Right, hardMargins.Right);
			conf.PrinterInfo.BottomMargin = Math.Max(margins.Bottom, bottom);
		}

		/// <summary>
		/// Shows the page setup dialog for the printer, with the option bands (pixels) left out of
		/// the top and bottom margins shown. On OK the chosen direction goes to the printer
		/// information (and its ticket), and the margins, with the bands added back, go through
		/// AdjustPrintArea against the hard margins of that direction.
		/// </summary>
		/// <returns>true when OK was pressed</returns>
		public static bool ShowPageSetupWindow(Window owner, PrinterConfigurator conf, double topAdd, double bottomAdd)
		{
			PrinterInformation info = conf.PrinterInfo;
			double top = UnitConverter.PixelToOnePercentOfInch(topAdd, ApplicationConfigurations.ApplicationYDpi);
			double bottom = UnitConverter.PixelToOnePercentOfInch(bottomAdd, ApplicationConfigurations.ApplicationYDpi);

			PageSettings settings = new PageSettings();
			settings.PrinterSettings.PrinterName = info.PrinterName;
			settings.Landscape = info.Direction == PrinterInformation.PrintDirection.Landscape;
			settings.Margins = new Margins((int)Math.Round(info.LeftMargin), (int)Math.Round(info.TopMargin - top),
				(int)Math.Round(info.RightMargin), (int)Math.Round(info.BottomMargin - bottom));

			System.Windows.Forms.PageSetupDialog dialog = new System.Windows.Forms.PageSetupDialog();
			dialog.PageSettings = settings;
			// Only direction and margins are taken back. The margins stay in hundredths of an inch
			// in metric regions too.
			dialog.AllowPaper = false;
			dialog.AllowPrinter = false;
			dialog.EnableMetric = true;

			System.Windows.Forms.NativeWindow ownerWindow = new System.Windows.Forms.NativeWindow();
			ownerWindow.AssignHandle(new WindowInteropHelper(owner).Handle);
			System.Windows.Forms.DialogResult result;
			try
			{
				result = dialog.ShowDialog(ownerWindow);
			}
			finally
			{
				ownerWindow.ReleaseHandle();
				dialog.Dispose();
			}
			if (result != System.Windows.Forms.DialogResult.OK)
			{
				return false;
			}

			// The dialog gives the margins of the page as turned, so they replace all four and no
			// RotateMargin is needed.
			info.Direction = settings.Landscape ? PrinterInformation.PrintDirection.Landscape : PrinterInformation.PrintDirection.Portrait;
			Thickness margins = new Thickness(settings.Margins.Left, settings.Margins.Top + top,
				settings.Margins.Right, settings.Margins.Bottom + bottom);
			AdjustPrintArea(conf, margins, PrinterConfigurator.GetHardMargin(conf), settings.Landscape, topAdd, bottomAdd);
			return true;
		}
	}
}
