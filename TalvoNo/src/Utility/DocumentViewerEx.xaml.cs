/*
 * Extends DocumentViewer with zero padding, border and page spacing, and re-raises the paginator's
 * GetPageCompleted as its own event. Each time a non-null Document is set, the viewer subscribes
 * to that document's paginator.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TalvoNo.Utility
{
    /// <summary>
    /// DocumentViewerEx.xaml の相互作用ロジック
    /// </summary>
    internal partial class DocumentViewerEx : DocumentViewer
    {
		/// <summary>
		/// The empty delegate lets the event be raised without a null check, even when nothing is
		/// subscribed.
		/// </summary>
		public event EventHandler<GetPageCompletedEventArgs> GetPageCompleted = delegate { };
        #region Construct

        /// <summary>
        /// Initializes a new instance of the DocumentViewerEx
        /// </summary>
        public DocumentViewerEx()
        {
            InitializeComponent();
            this.Padding = new Thickness(0, 0, 0, 0);
            this.BorderThickness = new Thickness(0, 0, 0, 0);
            this.VerticalPageSpacing = 0;
            this.HorizontalPageSpacing = 0;
        }

        #endregion

        protected override void OnDocumentChanged()
        {
            base.OnDocumentChanged();

            // When the document is cleared to null, there is no paginator to hook, so nothing is
            // subscribed.
            if (this.Document != null)
                this.Document.DocumentPaginator.GetPageCompleted +=
                    new GetPageCompletedEventHandler(this.DocumentPaginator_GetPageCompleted);
        }

        private void DocumentPaginator_GetPageCompleted(object sender, GetPageCompletedEventArgs e)
        {
            // Forwards the paginator, not this viewer, as the sender.
            this.GetPageCompleted(sender, e);
        }
    }
}
