/*
 * Parses the command line to pick editor or preview mode, returning 1 on bad arguments and 0 early
 * when the editor's ServeOrHandOver returns false. It then creates the log folder, sets up logging
 * and configuration, and requires at least one print queue before any window is built. The chosen
 * INEWPApplication supplies the main window, and the finally block disposes it, shuts the invoker
 * down and ends logging after Run returns or throws.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using TalvoNo.Utility;

namespace TalvoNo
{
    /// <summary>
    /// The program's start. The launcher passes: &lt;Editor|Preview&gt; &lt;detail type&gt; &lt;ID&gt; [&lt;ID2&gt;].
    /// </summary>
    internal sealed class App : Application
    {
        /// <summary>
        /// Stays null if the mode constructor throws, which is why the finally block checks it
        /// before disposing.
        /// </summary>
        private INEWPApplication application;

        [STAThread]
        public static int Main(string[] args)
        {
            ApplicationType appType = ApplicationType.Unknown;
            // With fewer than three arguments the type stays Unknown, so args[1] and args[2] are
            // only read once they exist.
            if (args.Length >= 3)
            {
                appType = args[0] == "Editor" ? ApplicationType.Editor
                    : args[0] == "Preview" ? ApplicationType.Preview : ApplicationType.Unknown;
            }
            if (appType == ApplicationType.Unknown)
            {
                return 1;
            }

            if (appType == ApplicationType.Editor && !TalvoNo.Editor.EditorApplication.ServeOrHandOver())
            {
                return 0;
            }

            string logFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            Directory.CreateDirectory(logFolder);
            RENVANEXLogger.InitializeLogger(logFolder);

            // The fourth argument is optional; for "Preview X 7" it passes null.
            if (!ApplicationConfigurations.Initialize(appType, args[1], args[2], args.Length > 3 ? args[3] : null))
            {
                RENVANEXLogger.Logging(LogLevel.Error, "XpsAppInfo.xml is missing or can't be read.");
                RENVANEXLogger.EndLogging();
                return 1;
            }

            // Every window is set up from a supported printer's ticket, so none opens without one.
            if (PrinterConfigurator.GetPrintQueueArray().Length == 0)
            {
                MessageBox.Show(TalvoNo.Properties.Resources.messagePrinterNone, TalvoNo.Properties.Resources.messageTitle,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                RENVANEXLogger.EndLogging();
                return 1;
            }

            App app = new App();
            // Started before the mode object is built and matched by Shutdown in the finally
            // block.
            RENVANEXInvoker.Startup(app.Dispatcher);
            app.DispatcherUnhandledException += App_DispatcherUnhandledException;
            try
            {
                app.application = (appType == ApplicationType.Editor)
                    ? (INEWPApplication)new TalvoNo.Editor.EditorApplication()
                    : new TalvoNo.Preview.PreviewApplication();
                app.MainWindow = app.application.MainWindow;
                app.MainWindow.Show();
                return app.Run();
            }
            finally
            {
                if (app.application != null)
                {
                    app.application.Dispose();
                }
                RENVANEXInvoker.Shutdown();
                RENVANEXLogger.EndLogging();
            }
        }

        /// <summary>
        /// Only logs; Handled stays false, so WPF's default handling of the exception still
        /// applies.
        /// </summary>
        private static void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            RENVANEXLogger.Logging(LogLevel.Fatal, e.Exception.ToString());
        }
    }
}
