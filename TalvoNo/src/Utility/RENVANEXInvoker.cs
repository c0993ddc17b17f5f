/*
 * Keeps the UI thread's Dispatcher in a static field so any thread can run delegates there.
 * Startup must be called first: until then, and again after Shutdown, the BeginInvoke overloads do
 * nothing and the Invoke overloads return null. Each asynchronous operation stays in a list from
 * BeginInvoke until its Completed or Aborted event removes it, which lets Shutdown abort whatever
 * is still queued. DoEvents stands apart and pumps the calling thread's own dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace TalvoNo.Utility
{
    /// <summary>
    /// AsyncOperation，SynchronizationContextのように，UIスレッドにメソッドの実行を投げる静的クラス
    /// 非同期と同期を切り替えられる．
    /// NEWP終了時にはメソッドの実行をキャンセルする
    /// </summary>
    static class RENVANEXInvoker
    {
        /// <summary>
        /// Null before Startup and after Shutdown; every invoking method checks it and does nothing
        /// when it is null.
        /// </summary>
        private static Dispatcher dispatcher = null;
        /// <summary>
        /// Touched by calling threads and by the handlers for Completed and Aborted, so every
        /// access takes its lock.
        /// </summary>
        private static List<DispatcherOperation> beginInvokeOperationList = new List<DispatcherOperation>();
        /// <summary>
        /// NEWP起動時に呼び出す．UIスレッドのDispatcherを保存する
        /// </summary>
        public static void Startup(Dispatcher dispatcher)
        {
            RENVANEXInvoker.dispatcher = dispatcher;
        }
        /// <summary>
        /// nullでないデリゲートを非同期的に実行する．実行処理が終わるまで待たない．
        /// デリゲートの引数はnew object[]{}
        /// </summary>
        /// <param name="dele"></param>
        public static void BeginInvoke(Delegate dele)
        {
            // Queues with an empty argument array, so dele must take no parameters.
            BeginInvoke(dele, DispatcherPriority.Normal);
        }
        /// <summary>
        /// nullでないデリゲートを非同期的に実行する．実行処理が終わるまで待たない．
        /// デリゲートの引数はnew object[]{}
        /// </summary>
        /// <param name="dele"></param>
        /// <param name="priority"></param>
        public static void BeginInvoke(Delegate dele, DispatcherPriority priority)
        {
            if (dispatcher != null)
            {
                lock (beginInvokeOperationList)
                {
                    // Subscribing and adding inside the same lock that removeOperationFromList
                    // takes means a Completed or Aborted handler waits until the operation is in
                    // the list before removing it.
                    DispatcherOperation operation = dispatcher.BeginInvoke(dele, priority, new object[] { });
                    operation.Completed += new EventHandler(operation_Completed);
                    operation.Aborted += new EventHandler(operation_Aborted);
                    beginInvokeOperationList.Add(operation);
                }
            }
        }
        /// <summary>
        /// nullでないデリゲートを非同期的に実行する．実行処理が終わるまで待たない．
        /// デリゲートの引数はnew object[]{param}
        /// </summary>
        /// <param name="dele"></param>
        /// <param name="priority"></param>
        /// <param name="param"></param>
        public static void BeginInvoke(Delegate dele, DispatcherPriority priority, object param)
        {
            if (dispatcher != null)
            {
                lock (beginInvokeOperationList)
                {
                    // param becomes the delegate's only argument; ProgressWindow passes its work
                    // parameter this way.
                    DispatcherOperation operation = dispatcher.BeginInvoke(dele, priority, new object[] { param });
                    operation.Completed += new EventHandler(operation_Completed);
                    operation.Aborted += new EventHandler(operation_Aborted);
                    beginInvokeOperationList.Add(operation);
                }
            }
        }
        private static void removeOperationFromList(DispatcherOperation operation)
        {
            // New delegates over the same static method compare equal, so these lines detach the
            // handlers added in BeginInvoke.
            operation.Aborted -= new EventHandler(operation_Aborted);
            operation.Completed -= new EventHandler(operation_Completed);
            lock (beginInvokeOperationList)
            {
                // Removing an operation that is no longer in the list does nothing, so a second
                // event for the same operation is harmless.
                beginInvokeOperationList.Remove(operation);
            }
        }

        private static void operation_Aborted(object sender, EventArgs e)
        {
            removeOperationFromList((DispatcherOperation)sender);
        }
        private static void operation_Completed(object sender, EventArgs e)
        {
            removeOperationFromList((DispatcherOperation)sender);
        }

        /// <summary>
        /// nullでないデリゲートを同期的に実行する．引数はnew object[0]
        /// </summary>
        /// <param name="dele">戻り値としてデリゲートの戻り値を返す</param>
        /// <param name="priority"></param>
        /// <returns></returns>
        public static object Invoke(Delegate dele, DispatcherPriority priority)
        {
            if (dispatcher != null)
            {
                // Blocks until the UI thread has run dele and returns the delegate's return value.
                return dispatcher.Invoke(dele, priority, new object[] { });
            }
            return null;
        }
        /// <summary>
        /// nullでないデリゲートを同期的に実行する．優先度はNomal，引数はnew object[0]
        /// </summary>
        /// <param name="dele">戻り値としてデリゲートの戻り値を返す</param>
        /// <returns></returns>
        public static object Invoke(Delegate dele)
        {
            return RENVANEXInvoker.Invoke(dele, DispatcherPriority.Normal);
        }
        /// <summary>
        /// nullでないデリゲートを同期的に実行する．優先度はNormal，引数はnew object[]{arg}
        /// </summary>
        /// <param name="dele">戻り値としてデリゲートの戻り値を返す</param>
        /// <param name="arg">デリゲートの第一引数</param>
        /// <returns></returns>
        public static object Invoke(Delegate dele, object arg)
        {
            // Like the other overloads, a call before Startup or after Shutdown returns null.
            if (dispatcher != null)
            {
                return dispatcher.Invoke(dele, DispatcherPriority.Normal, new object[] { arg });
            }
            return null;
        }

        /// <summary>
        /// NEWP終了時に呼び出す．ディスパッチャをnullにして以後の実行ができないようにし，Invokeしたデリゲートを中止する
        /// </summary>
        public static void Shutdown()
        {
            // Cleared first so no new operation can be queued through this class while the pending
            // ones are aborted.
            dispatcher = null;
            List<DispatcherOperation> pending;
            lock (beginInvokeOperationList)
            {
                // Abort raises Aborted, whose handler removes the operation from the list, so the
                // loop walks a copy rather than the list it changes.
                pending = beginInvokeOperationList.ToList();
            }
            foreach (var operation in pending)
            {
                operation.Abort();
            }
        }

        public static void DoEvents()
        {
            // Uses Dispatcher.CurrentDispatcher, so it pumps the calling thread's dispatcher, not
            // the one stored by Startup.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(
                   DispatcherPriority.Background,
                   new DispatcherOperationCallback(ExitFrames), frame);
            // PushFrame processes queued work above Background priority first; ExitFrames then
            // runs and ends the frame, so this returns once that work is done.
            Dispatcher.PushFrame(frame);
        }

        private static object ExitFrames(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            return null;
        }
    }
}
