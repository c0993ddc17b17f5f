using System.Windows;

namespace TalvoNo.Utility
{
	/// <summary>
	/// The program's message box: shown over the main window when there is one.
	/// </summary>
	internal static class MessageBoxEx
	{
		public static MessageBoxResult ShowMessage(string text, string caption, MessageBoxButton button, MessageBoxImage icon)
		{
			Window owner = Application.Current == null ? null : Application.Current.MainWindow;
			if (owner == null || !owner.IsVisible)
			{
				return MessageBox.Show(text, caption, button, icon);
			}
			return MessageBox.Show(owner, text, caption, button, icon);
		}
	}
}
