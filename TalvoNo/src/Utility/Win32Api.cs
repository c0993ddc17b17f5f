using System;
using System.Runtime.InteropServices;

namespace TalvoNo.Utility
{
	/// <summary>
	/// The Win32 functions that the program calls.
	/// </summary>
	internal static class Win32Api
	{
		/// <summary>
		/// ChangeWindowMessageFilter: allows the message through the filter.
		/// </summary>
		public const uint MSGFLT_ADD = 1;

		/// <summary>
		/// ChangeWindowMessageFilter: blocks the message again.
		/// </summary>
		public const uint MSGFLT_REMOVE = 2;

		[DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool ClosePrinter(IntPtr hPrinter);

		[DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int DocumentProperties(IntPtr hwnd, IntPtr hPrinter, string pDeviceName,
			IntPtr pDevModeOutput, IntPtr pDevModeInput, int fMode);

		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool ChangeWindowMessageFilter(uint message, uint dwFlag);
	}
}
