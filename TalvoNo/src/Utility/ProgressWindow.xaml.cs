/*
 * Modal progress dialog that runs a piece of work while it is shown. ShowDialog stores the work
 * delegate, its parameter and the owner, then blocks in the base ShowDialog. Once the content has
 * rendered, the work starts either on a new STA thread or queued on the UI thread through
 * RENVANEXInvoker, and the timer types also start a 50 ms timer that steps the bar. The work
 * reports through SetProgressValue and AddProgressValue, which marshal onto the window's
 * dispatcher, and finishes with EndProgress. The Cancel button only sets the flag Cancel exposes;
 * nothing in this class stops the work itself.
 */
using System;
using System.Windows;
using System.Threading;
using TalvoNo.Properties;

namespace TalvoNo.Utility
{
    /// <summary>
    /// プログレスバー
    /// </summary>
    partial class ProgressWindow : Window
    {
        /// <summary>
        /// プログレス表示中に処理したい物を記述するデリゲート
        /// </summary>
        /// <param name="parameter">ShowDialog時に指定したパラメータ</param>
        public delegate void ModalExecutionDelegate(object parameter);

        /// <summary>
        /// Assigned only when the work runs on its own thread.
        /// </summary>
        Thread modalExecutionThread = null;
        object modalExecutionParameter;
        ModalExecutionDelegate modalExecutionDelegate;
        /// <summary>
        /// Set by the Cancel button; the work has to read Cancel to stop early.
        /// </summary>
        bool cancel;
        /// <summary>
        /// Set before each deliberate close so Window_Closing lets the timer types close.
        /// </summary>
        bool endProgress;
        ProgressType progressType;

        public bool Cancel
        {
            get { return cancel; }
        }

        /// <summary>
        /// プログレスの種類
        /// 時間表記、時間表記でキャンセルボタンなし、割合表記、割合表記でキャンセルボタンなし
        /// </summary>
        public enum ProgressType {Timer, TimerNoCancel, Progress, ProgressNoCancel};

        /// <summary>
        /// プログレスウィンドウコンストラクタ
        /// </summary>
        /// <param name="type">プログレスの種類</param>
        /// <param name="max">プログレスバーのMax値</param>
        /// <param name="value">プログレスバーの初期値</param>
        public ProgressWindow(ProgressType type, double max, double value) : this(type, max, value, false) { }

        /// <summary>
        /// プログレスウィンドウコンストラクタ
        /// </summary>
        /// <param name="type">プログレスの種類</param>
        /// <param name="max">プログレスバーのMax値</param>
        /// <param name="value">プログレスバーの初期値</param>
        /// <param name="isUIThread">DispatcherでUIスレッドで実行したい場合はTrue</param>
        public ProgressWindow(ProgressType type, double max, double value, bool isUIThread)
        {
            // Set first because Window_ContentRendered reads it to decide where the work runs.
            this.isUIThread = isUIThread;
            InitializeComponent();

            // Progress and Timer show the Cancel button; the NoCancel types hide it.
            if (type == ProgressType.ProgressNoCancel || type == ProgressType.TimerNoCancel)
            {
                this.btnCancel.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.btnCancel.Visibility = Visibility.Visible;
            }

            if (type == ProgressType.Timer || type == ProgressType.TimerNoCancel)
            {
                this.lblProgress.Content = Properties.Resources.labelPrintSettingProgress;
            }
            else
            {
                // The raw value is shown with "%", truncated by the int cast, so it reads as a
                // percentage only when max is 100; for example 42.7 shows "42%".
                this.lblProgress.Content = ((int)value).ToString() + "%";
            }
            this.progressType = type;

            this.cancel = false;
            this.endProgress = false;

            this.progressBar.Maximum = max;
            this.progressBar.Value = value;
        }

        /// <summary>
        /// プログレスウィンドウをモーダルで表示
        /// </summary>
        /// <param name="modalExecutionDelegate">プログレス表示中に処理したい物を記述したデリゲート</param>
        /// <param name="modalExecutionParameter">ModalExecutionDelegateの引数</param>
        /// <param name="owner">プログレスのオーナーにしたいウィンドウ</param>
        public void ShowDialog(ModalExecutionDelegate modalExecutionDelegate, object modalExecutionParameter, Window owner)
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.modalExecutionDelegate = modalExecutionDelegate;
            this.modalExecutionParameter = modalExecutionParameter;
            this.Owner = owner;
            // Blocks until the window closes, through EndProgress or the Cancel button.
            base.ShowDialog();
        }

        #region 時間表記時に一定間隔でイベント発生
        System.Threading.Timer timer;
        private void timerEvent(Object obj)
        {
            // Runs on a thread-pool thread, which is why it goes through the marshalling
            // AddProgressValue.
            this.AddProgressValue(1);
        }
        #endregion 

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.cancel = true;
            // endProgress is set first so Window_Closing does not veto this close.
            this.endProgress = true;
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A close not requested through EndProgress or the Cancel button is refused for the
            // timer types; the percentage types simply close.
            if (this.endProgress == false)
            {
                if (this.progressType == ProgressType.Timer || progressType == ProgressType.TimerNoCancel)
                {
                    if(this.progressType == ProgressType.Progress || this.progressType == ProgressType.Progress)
                    {
                        this.cancel = true;
                    }
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// プログレスバーの値をセットする
        /// </summary>
        /// <param name="value">セットする値</param>
        public void SetProgressValue(double value)
        {
            // Dispatcher.Invoke waits until the UI thread has applied the value, so this can be
            // called from the work thread or the timer.
            this.Dispatcher.Invoke(new setValueDelegate(setValueDelegateMethod), value);
        }

        private delegate void setValueDelegate(double value);
        private void setValueDelegateMethod(double value)
        {
            // A value above Maximum wraps to Minimum instead of being clamped.
            if (value > this.progressBar.Maximum)
            {
                value = this.progressBar.Minimum;
            }

            this.progressBar.Value = value;
            if (this.progressType == ProgressType.Progress || this.progressType == ProgressType.ProgressNoCancel)
            {
                this.lblProgress.Content = ((int)value).ToString() + "%";
            }
        }

        public void AddProgressValue(double value)
        {
            this.Dispatcher.Invoke(new addValueDelegate(addValueDelegateMethod), value);
        }

        private delegate void addValueDelegate(double value);
        private void addValueDelegateMethod(double value)
        {
            // The step is added to the current value; with Maximum 100, 100 + 1 = 101 wraps to
            // Minimum, which is how a timer bar keeps cycling.
            value += this.progressBar.Value;
            if (value > this.progressBar.Maximum)
            {
                value = this.progressBar.Minimum;
            }

            this.progressBar.Value = value;
            if (this.progressType == ProgressType.Progress || this.progressType == ProgressType.ProgressNoCancel)
            {
                this.lblProgress.Content = ((int)value).ToString() + "%";
            }
        }

        public void EndProgress()
        {
            // Closes on the UI thread, and setting endProgress first lets even the timer types
            // close.
            this.Dispatcher.Invoke(new closeProgressDelegate(closeProgressDelegateMethod), null);
        }
        
        private delegate void closeProgressDelegate();
        private void closeProgressDelegateMethod()
        {
            this.endProgress = true;
            this.Close();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Starting here, after the first render, puts the dialog on screen before the work
            // begins.
            if (this.modalExecutionDelegate != null)
            {
                if (this.isUIThread == false)
                {
                    this.modalExecutionThread = new Thread(new ParameterizedThreadStart(modalExecutionDelegate));
                    // STA lets the work create WPF objects on its own thread.
                    this.modalExecutionThread.SetApartmentState(ApartmentState.STA);
                    this.modalExecutionThread.Name = "Progress ModalExecutionThread";
                    this.modalExecutionThread.Start(modalExecutionParameter);
                }
                else
                {
                    // Queued at Normal priority through RENVANEXInvoker, which drops the call if
                    // its dispatcher is not set.
                    RENVANEXInvoker.BeginInvoke(this.modalExecutionDelegate, System.Windows.Threading.DispatcherPriority.Normal, this.modalExecutionParameter);
                }
            }

            if (this.progressType == ProgressType.Timer || this.progressType == ProgressType.TimerNoCancel)
            {
                TimerCallback cb = new TimerCallback(this.timerEvent);
                // Due time 0, so the first step happens at once, then one step every 50 ms.
                this.timer = new System.Threading.Timer(cb, null, 0, 50);
            }

        }
        private bool isUIThread = false;

    }
}
