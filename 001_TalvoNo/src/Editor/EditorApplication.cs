using System.Windows;
using TalvoNo.Utility;

namespace TalvoNo.Editor
{
    /// <summary>
    /// The editor application: creates the editor's main window and removes its configuration
    /// files when it is disposed at exit.
    /// </summary>
    internal sealed class EditorApplication : INEWPApplication
    {
        private EditorApplicationMainWindow mainWindow;

        /// <summary>
        /// Gets the editor's main window.
        /// </summary>
        public Window MainWindow
        {
            get { return mainWindow; }
        }

        public EditorApplication()
        {
            mainWindow = new EditorApplicationMainWindow();
        }

        /// <summary>
        /// Removes the configuration files (XpsAppInfo.xml and the DEVMODE file); the window has
        /// read them by then, and nothing else removes them for the editor.
        /// </summary>
        public void Dispose()
        {
            ApplicationConfigurations.RemoveConfigurationFiles();
        }
    }
}
