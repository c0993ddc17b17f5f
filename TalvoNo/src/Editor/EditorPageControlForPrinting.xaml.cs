using System;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Data;

namespace TalvoNo.Editor
{
    /// <summary>
    /// EditorPageControlForPrinting.xaml の相互作用ロジック
    /// </summary>
    internal partial class EditorPageControlForPrinting : UserControl
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EditorPageControlForPrinting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 非表示になっているクリップを除外する指定
        /// </summary>
        public void FilteringInvisibleClips(object sender, FilterEventArgs e)
        {
            // Throws if an item is not a ClipControlData or its Visible value is null.
            e.Accepted = (bool)(e.Item as ClipControlData).Visible;
        }

        /// <summary>
        /// 文書の描画が完了した旨のイベント
        /// </summary>
        private event EventHandler<EventArgs> documentLoadingCompleted = delegate { };
        public event EventHandler<EventArgs> DocumentLoadingCompleted
        {
            add { documentLoadingCompleted += value; }
            remove { documentLoadingCompleted -= value; }
        }
        /// <summary>
        /// Wires the viewer of an image clip, made by the item template, to
        /// DocumentViewer_GetPageCompleted: events of this assembly's own types are hooked by name
        /// on the XAML's root object, which a template's content does not reach.
        /// </summary>
        private void ImageClipGrid_Initialized(object sender, EventArgs e)
        {
            ((TalvoNo.Utility.DocumentViewerEx)((System.Windows.Controls.Grid)sender).Children[0]).GetPageCompleted += this.DocumentViewer_GetPageCompleted;
        }

        /// <summary>
        /// ページ描画完了イベントハンドラ
        /// </summary>
        private void DocumentViewer_GetPageCompleted(object sender, GetPageCompletedEventArgs args)
        {
            // クリップ内の文字が描画されてからイベントを発生させたいので
            LayoutUpdated += new EventHandler(PreviewPageControlForPrinting_LayoutUpdated);
        }

        private void PreviewPageControlForPrinting_LayoutUpdated(object sender, EventArgs e)
        {
            documentLoadingCompleted(this, EventArgs.Empty);
            // A new delegate still removes the handler, because delegates to the same method on
            // the same target compare equal.
            LayoutUpdated -= new EventHandler(PreviewPageControlForPrinting_LayoutUpdated);
        }
    }
}
