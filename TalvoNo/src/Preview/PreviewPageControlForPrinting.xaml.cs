using System;
using System.Security.Permissions;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Printing;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;

// PreviewPageControlForPrinting.xaml.cs (en)

namespace TalvoNo.Preview
{
    /// <summary>
    /// PreviewPageControlForPrinting.xaml の相互作用ロジック
    /// </summary>
    internal partial class PreviewPageControlForPrinting : UserControl
    {
        /// <summary>
        /// The empty delegate means raising the event needs no null check.
        /// </summary>
        public event EventHandler<EventArgs> DocumentLoadingCompleted = delegate { };

        /// <summary>
        /// Initializes a new instance of the PreviewPageControlForPrinting
        /// </summary>
        public PreviewPageControlForPrinting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wires the viewer of a content element, made by the item template, to
        /// DocumentViewer_GetPageCompleted. The template cannot set the event itself: events of this
        /// assembly's own types are hooked by name on the XAML's root object, which a template's
        /// content does not reach.
        /// </summary>
        private void ContentCanvas_Initialized(object sender, EventArgs e)
        {
            ((TalvoNo.Utility.DocumentViewerEx)((Canvas)sender).Children[0]).GetPageCompleted += this.DocumentViewer_GetPageCompleted;
        }

        /// <summary>
        /// DocumentViewer.GetPageCompletedイベントが発生したときの処理
        /// </summary>
        private void DocumentViewer_GetPageCompleted(object sender, GetPageCompletedEventArgs args)
        {
            // GetPageCompleted occurs BEFORE the rendering process,
            // so we need wait until the rendering process completes to ensure sucsess.
            this.LayoutUpdated += new EventHandler(PreviewPageControlForPrinting_LayoutUpdated);
        }
        /// <summary>
        /// LayoutUpdated fires after layout, once the page has rendered; the handler removes itself
        /// so each page loaded reports completion once.
        /// </summary>
        private void PreviewPageControlForPrinting_LayoutUpdated(object sender, EventArgs e)
        {
            this.DocumentLoadingCompleted(this, new EventArgs());
            // A new handler instance removes the earlier one, because delegate equality compares
            // the target and the method.
            this.LayoutUpdated -= new EventHandler(PreviewPageControlForPrinting_LayoutUpdated);
        }

        /// <summary>
        /// hardMarginCanvasに表示されているテキストボックスのサイズを変更するイベントは発生したとき
        /// ページ番号を除いた部分を表示するように、画像が拡大縮小され表示されるようにする。
        /// 画像のサイズによってはページ番号とwindowの右端に約10ピクセルの隙間が空くことがある(2013 0212)
        /// </summary>
        private void TextBlock_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            //提供向けはテキストボックスが表示されていないので、これ以下の処理を行わない。
            if (hardMarginCanvas.ActualWidth == 0) return;
            // With no page number there is nothing to keep room for, so the title width is left
            // unchanged.
            if (pageCountTextBlock.Text.Length == 0) return;

            FormattedText text = new FormattedText(
                pageCountTextBlock.Text,
                CultureInfo.GetCultureInfo(CultureInfo.CurrentCulture.Name),
                FlowDirection.LeftToRight,
                new Typeface(pageCountTextBlock.FontFamily.ToString()),
                pageCountTextBlock.FontSize,
                new SolidColorBrush(Colors.Black));

            // The title gets the width left after the page number and a 10 px gap. For example,
            // 500 - 40 - 10 = 450; a negative result is clamped to 0.
            double titleLength = this.hardMarginCanvas.ActualWidth - text.Width - 10;
            this.titleTextBlock.Width = titleLength < 0 ? 0 : titleLength;

            // The footer follows the same rule: the URL width leaves room for the date plus a 10
            // px gap.
            if (urlTextBlock.Text.Length == 0) return;

            text = new FormattedText(
                dateTextBlock.Text,
                CultureInfo.GetCultureInfo(CultureInfo.CurrentCulture.Name),
                FlowDirection.LeftToRight,
                new Typeface(dateTextBlock.FontFamily.ToString()),
                dateTextBlock.FontSize,
                new SolidColorBrush(Colors.Black));

            double urlLength = this.hardMarginCanvas.ActualWidth - text.Width - 10;
            this.urlTextBlock.Width = urlLength < 0 ? 0 : urlLength;
        }
    }
}
