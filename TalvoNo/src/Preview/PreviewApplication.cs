using System.Windows;

namespace TalvoNo.Preview
{
    /// <summary>
    /// The print preview application: creates the preview's main window.
    /// </summary>
    internal sealed class PreviewApplication : INEWPApplication
    {
        private PreviewApplicationMainWindow mainWindow;

        public PreviewApplication()
        {
            this.mainWindow = new PreviewApplicationMainWindow();
        }

        /// <summary>
        /// The preview's main window.
        /// </summary>
        public Window MainWindow
        {
            get { return this.mainWindow; }
        }

        /// <summary>
        /// Does nothing: the window removes the configuration files once it has read them
        /// (ContentRendered), and its data manager and temporary data folder when it closes.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
