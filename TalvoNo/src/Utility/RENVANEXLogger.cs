using System;
using System.IO;
using System.Text;

namespace TalvoNo.Utility
{
    /// <summary>
    /// ログレベルを定義します。
    /// </summary>
    /// <remarks>
    /// ログレベルは、値が大きいほど重大な問題を表しています。
    /// </remarks>
    enum LogLevel
    {
        /// <summary>
        /// デバッグ用情報を出力します。
        /// </summary>
        Debug,
        /// <summary>
        /// その他の情報を出力します。
        /// </summary>
        Information,
        /// <summary>
        /// 続行は可能だが、何らかの問題が発生していることを示す情報を出力します。
        /// </summary>
        Warning,
        /// <summary>
        /// 予期しない例外が発生したことを示す情報を出力します。
        /// </summary>
        Error,
        /// <summary>
        /// 続行不可能なほどの重大なエラーを表す情報を出力します。
        /// </summary>
        Fatal,
    }

    /// <summary>
    /// ログを管理します。
    /// </summary>
    /// <remarks>
    /// 内部に変更可能な状態を保持しているので、インスタンスは1つ以上作らないようにして下さい。
    /// </remarks>
    static class RENVANEXLogger
    {
        /// <summary>
        /// ファイルサイズの最大値
        /// </summary>
        private static int maximumFileSize = 5 * 1024 * 1024;

        /// <summary>
        /// ログのフォルダ名
        /// </summary>
        private static string folderName = string.Empty;

        /// <summary>
        /// ファイルロックオブジェクト
        /// </summary>
        private static object fileLock = new object();

        /// <summary>
        /// ファイル名
        /// </summary>
        private static string fileName = "RENVANEXLog";

        /// <summary>
        /// ファイルの拡張子
        /// </summary>
        private static string fileExtension = ".log";

        /// <summary>
        /// 出力先ファイルのフルパス
        /// </summary>
        private static string currentFileName = string.Empty;

        /// <summary>
        /// 有効なログを出力しているかどうか
        /// </summary>
        private static bool isInitialized = false;

        /// <summary>
        /// ログファイルストリーム
        /// </summary>
        private static FileStream stream = null;

        /// <summary>
        /// ストリームライタ
        /// </summary>
        private static StreamWriter writer = null;

        /// <summary>
        /// No setter changes this in the code here, so it stays true.
        /// </summary>
        private static bool shouldLogging = true;

        /// <summary>
        /// ロガーを初期化します。
        /// </summary>
        /// <param name="folderName">Logファイルの格納フォルダ</param>
        /// <remarks>
        /// アプリケーションのメインフォルダ直下にLogフォルダを作成し、\Source\以下の各ファイルからLoggingを呼び出します。
        /// </remarks>
        public static void InitializeLogger(string folderName)
        {
            // Folder and file name are joined with a backslash, e.g. "C:\App\Log" gives
            // "C:\App\Log\RENVANEXLog.log".
            RENVANEXLogger.folderName = folderName + @"\";
            currentFileName = RENVANEXLogger.folderName + fileName + fileExtension;

            // Set before the stream is opened, then reset to false if opening throws an
            // IOException; other exceptions propagate with the flag left true.
            isInitialized = true;

            try
            {
                createStream();
            }
            catch (IOException)
            {
                isInitialized = false;
            }
        }

        /// <summary>
        /// ストリーム等を新規作成します。
        /// </summary>
        private static void createStream()
        {
            // FileShare.Read lets other processes read the log while it is open for writing.
            stream = new FileStream(currentFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            // Seeks to the end so new lines are appended to an existing log.
            stream.Seek(0, SeekOrigin.End);

            writer = new StreamWriter(stream, System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// ストリーム等を破棄します。
        /// </summary>
        private static void destroyStream()
        {
            writer.Close();
            writer.Dispose();
            writer = null;

            stream.Close();
            stream.Dispose();
            stream = null;
        }

        /// <summary>
        /// ログを出力します。
        /// </summary>
        /// <param name="level">ログレベル</param>
        /// <param name="message">ログメッセージ</param>
        public static bool Logging(LogLevel level, string message)
        {
            // Returns false when no log was written or the write failed, true otherwise.
            if (!isInitialized || !shouldLogging)
                return false;

            // The level name is left-padded to 12 characters so messages line up.
            string lineFormat = "{0} {1,-12} {2}\r\n";

            string line = string.Format(lineFormat, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"), level.ToString(), message);

            lock (fileLock)
            {
                bool rotating = false;
                // ファイル書き込み実行
                try
                {
                    writer.Write(line);
                    // Flush before the size check so the file length includes this line.
                    writer.Flush();

                    //ファイルサイズチェック
                    FileInfo fileInfo = new FileInfo(currentFileName);
                    // Once the file reaches 5 MB it is closed, renamed with a timestamp suffix,
                    // and a new file is opened.
                    if (fileInfo.Exists && fileInfo.Length >= maximumFileSize)
                    {
                        // もしストリームの使用ファイル情報とNEWPログファイルが存在するなら
                        rotating = true;
                        destroyStream();

                        // NEWPログファイルの退避を行い、新規にNEWPログファイルを生成して引き続きロギングする
                        fileInfo.MoveTo(folderName + fileName + "_" + DateTime.Now.ToString("yyyyMMddhhmmss") + fileExtension);

                        // The timestamp uses "hh", a 12-hour clock, so a rotation at 1 pm and 1 am
                        // the same day gives the same name and the move would throw; any exception
                        // here makes Logging return false after the log file is reopened.
                        createStream();
                    }
                }
                catch
                {
                    if (rotating && writer == null)
                    {
                        try
                        {
                            createStream();
                        }
                        catch { }
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 書式付きのログを出力します。
        /// </summary>
        /// <param name="format">書式</param>
        /// <param name="parameters">パラメータ</param>
        public static bool Logging(LogLevel level, string message, params Object[] parameters)
        {
            if (!isInitialized || !shouldLogging)
                return false;

            // The message is a composite format string, so literal braces must be doubled.
            return Logging(level, string.Format(message, parameters));
        }

        /// <summary>
        /// ストップウォッチタイマー開始
        /// </summary>
        /// <param name="timerID">1000番台以降を使い、タイマーごとにIDを変える</param>
        public static void TimerStart(int timerID)
        {
            DebugTimeWatch.Start(timerID);
        }

        /// <summary>
        /// ストップウォッチタイマー停止
        /// </summary>
        /// <param name="timerID">1000番台以降を使い、タイマーごとにIDを変える</param>
        public static void TimerStop(int timerID)
        {
            DebugTimeWatch.TimeCheck(timerID, true);
        }

        /// <summary>
        /// ストップウォッチタイマーのチェックをログを出力します。
        /// </summary>
        /// <param name="message">補足メッセージ</param>
        /// <param name="timerID">1000番台以降を使い、タイマーごとにIDを変える</param>
        /// <remarks>
        /// ログ出力後、計時を再開します。
        /// </remarks>
        public static void TimerLoggingAndRestart(string message, int timerID)
        {
            // TimeCheck's result is multiplied by 1000 and rounded up, e.g. 0.0123 gives 13.
            Logging(LogLevel.Information, "TimerLogging ---------------- {0, 16} -- ID={1:0000} -- {2}", Math.Ceiling(DebugTimeWatch.TimeCheck(timerID, true) * 1000), timerID, message);

            DebugTimeWatch.Start(timerID);
        }

        /// <summary>
        /// ストップウォッチタイマーのチェックをログを出力します。
        /// </summary>
        /// <param name="message">補足メッセージ</param>
        /// <param name="timerID">1000番台以降を使い、タイマーごとにIDを変える</param>
        public static void TimerLogging(string message, int timerID)
        {
            Logging(LogLevel.Information, "TimerLogging ---------------- {0, 16} -- ID={1:0000} -- {2}", Math.Ceiling(DebugTimeWatch.TimeCheck(timerID, false) * 1000), timerID, message);
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        public static void EndLogging()
        {
            if (isInitialized == true)
            {
                // Closes the stream; Logging after this would throw inside its catch and be
                // ignored.
                destroyStream();
            }
        }
    }
}
