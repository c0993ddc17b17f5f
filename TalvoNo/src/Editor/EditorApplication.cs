using System.Runtime.Remoting;
using System.Windows;
using TalvoNo.Properties;
using TalvoNo.Utility;

namespace TalvoNo.Editor
{
    /// <summary>
    /// The editor application: creates the editor's main window and removes its configuration
    /// files when it is disposed at exit.
    /// </summary>
    internal sealed class EditorApplication : INEWPApplication
    {
        /// <summary>
        /// The IPC channel that the running editor serves; one editor runs at a time.
        /// </summary>
        private const string ChannelName = "TalvoNoEditor";

        private EditorApplicationMainWindow mainWindow;

        /// <summary>
        /// Serves the editor's channel, or, when another editor serves it, asks that one to show
        /// its window and tells the user.
        /// </summary>
        /// <returns>false when another editor is running</returns>
        public static bool ServeOrHandOver()
        {
            try
            {
                ProcessCommunicationData.Serve(ChannelName).DataReceived += communicationData_DataReceived;
                return true;
            }
            catch (RemotingException)
            {
                using (ProcessEventTransmitter transmitter = new ProcessEventTransmitter(ChannelName))
                {
                    transmitter.SendMessage(ProcessMessage.ShowData.ToString());
                }
                MessageBoxEx.ShowMessage(Resources.messageEditExclusive, Resources.messageTitle,
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
        }

        /// <summary>
        /// Another editor was started: the running one's window comes to the front, on the UI thread.
        /// </summary>
        private static void communicationData_DataReceived(object sender, SimpleProcessEventArgs e)
        {
            if (e.Message == ProcessMessage.ShowData.ToString())
            {
                RENVANEXInvoker.BeginInvoke(new MethodInvoker(delegate
                {
                    Window window = Application.Current.MainWindow;
                    if (window.WindowState == WindowState.Minimized)
                    {
                        window.WindowState = WindowState.Normal;
                    }
                    window.Activate();
                }));
            }
        }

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
