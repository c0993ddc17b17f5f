/*
 * Declares the disposable application contract, which exposes its main window, and a process
 * message code for showing data.
 */
using System;
using System.Windows;

namespace TalvoNo
{
    /// <summary>
    /// アプリケーションインターフェース
    /// </summary>
    public interface INEWPApplication : IDisposable
    {
        Window MainWindow
        {
            get;
        }
    }

    /// <summary>
    /// プロセスメッセージ
    /// </summary>
    internal enum ProcessMessage
    {
        ShowData = 0,
    }
}
