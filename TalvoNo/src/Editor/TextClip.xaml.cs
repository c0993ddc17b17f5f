/*
 * Shows text styled from a FontInfo dependency property. Assigning FontInfo runs
 * OnPropertyChanged, which copies colour, size, family, weight, style and underline onto the inner
 * textClip element. A TextAlignment property is registered with the same callback, so changing it
 * also re-applies the current FontInfo.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TalvoNo.Utility;

namespace TalvoNo.Editor
{
	/// <summary>
	/// TextClip.xaml の相互作用ロジック
	/// </summary>
	internal partial class TextClip : UserControl
	{

		/// <summary>
		/// Starts with an empty handler so it can be raised without a null check.
		/// </summary>
		public event EventHandler<RoutedEventArgs> GetClipCompleted = delegate { };

		private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			// The cast cannot fail here because both properties using this callback are registered
			// with TextClip as owner.
			TextClip textClip = obj as TextClip;
			// A null FontInfo leaves the current styling as it was.
			if (null != textClip.FontInfo)
			{
 				textClip.textClip.Foreground = new SolidColorBrush(textClip.FontInfo.FontColor);
				// FontInfo keeps the size ten times larger than the size shown: a stored 120
				// becomes 12.
				textClip.textClip.FontSize = textClip.FontInfo.FontSize / 10;
				textClip.textClip.FontFamily = new FontFamily(textClip.FontInfo.FontName);
				if (textClip.FontInfo.Bold)
				{
					textClip.textClip.FontWeight = FontWeights.Bold;
				}
				else
				{
					textClip.textClip.FontWeight = FontWeights.Normal;
				}
				if (textClip.FontInfo.Italic)
				{
					textClip.textClip.FontStyle = FontStyles.Italic;
				}
				else
				{
					textClip.textClip.FontStyle = FontStyles.Normal;
				}
				if (textClip.FontInfo.UnderLine)
				{
					// Underline is set on the inner clipPart rather than on textClip itself.
					textClip.textClip.clipPart.TextDecorations = TextDecorations.Underline;
				}
				else
				{
					// Null clears an underline left by an earlier FontInfo.
					textClip.textClip.clipPart.TextDecorations = null;
				}
			}
		}
		public static readonly DependencyProperty FontInfoProperty =
			DependencyProperty.Register("FontInfo", typeof(FontInfo), typeof(TextClip), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnPropertyChanged)));
		public FontInfo FontInfo
		{
			get
			{
				return (FontInfo)this.GetValue(FontInfoProperty);
			}
			set
			{
				this.SetValue(FontInfoProperty, value);
			}
		}

		/// <summary>
		/// TextAlignmentのプロパティ
		/// </summary>
		public static readonly DependencyProperty TextAlignmentProperty =
			DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextClip), new FrameworkPropertyMetadata(TextAlignment.Right, new PropertyChangedCallback(OnPropertyChanged)));

		public TextClip()
		{
			this.InitializeComponent();
		}
	}
}
