/*
 * Implements a numeric spinner made of a text box and up/down repeat buttons. TextChanged
 * normalizes typed text to an integer of at least 1 and reverts unparsable input to the last
 * accepted text. It skips this while IME composition is active, which three TextCompositionManager
 * preview handlers track. Buttons and arrow keys step the value within 1 to 999, and a held button
 * speeds up based on distance from the value captured when it took the mouse. Each processed
 * change raises ValueChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TalvoNo.Utility
{
    /// <summary>
    /// CustomNumericUpDown.xaml の相互作用ロジック
    /// </summary>
    internal partial class CustomNumericUpDown : UserControl
    {
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CustomNumericUpDown()
        {
            this.InitializeComponent();

            // These preview handlers let the ime flag follow composition start, update and final
            // input in the text box.
            TextCompositionManager.AddPreviewTextInputHandler(this.textCopyCount, new TextCompositionEventHandler(this.onPreviewTextInput));
            TextCompositionManager.AddPreviewTextInputStartHandler(this.textCopyCount, new TextCompositionEventHandler(this.onPreviewTextInputStart));
            TextCompositionManager.AddPreviewTextInputUpdateHandler(this.textCopyCount, new TextCompositionEventHandler(this.onPreviewTextInputUpdate));
        }

        #endregion コンストラクタ

        #region フィールド

        /// <summary>
        /// ボタンホールドを判定するための処理
        /// </summary>
        private int bufInt;

        /// <summary>
        /// IMEの状態
        /// </summary>
        private bool ime = false;

        /// <summary>
        /// バッファテキスト
        /// </summary>
        private string bufText = string.Empty;

        #region 追加 の開始 2009/09/12

        /// <summary>
        /// 値が変更されたときに発生する処理
        /// </summary>
        public event EventHandler<EventArgs> ValueChanged = delegate { }; 

        #endregion 追加 の終了 2009/09/12

        #endregion フィールド

        #region プライベート メソッド

        /// <summary>
        /// File input.
        /// PreviewTextInputイベントが呼び出されたらImeの入力状態を終了する
        /// </summary>
        private void onPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Final text input ends composition, so the next TextChanged is validated.
            this.ime = false;    
        }

        /// <summary>
        /// Start input.
        /// PreviewTextInputStartイベントが呼び出されたらImeの入力状態を開始する
        /// </summary>
        private void onPreviewTextInputStart(object sender, TextCompositionEventArgs e)
        {
            this.ime = true;
        }

        /// <summary>
        /// Input update.
        /// PreviewTextInputUpdateイベントで文字列が入力されていない場合Imeの入力状態を終了する
        /// </summary>
        private void onPreviewTextInputUpdate(object sender, TextCompositionEventArgs e)
        {
            // An empty composition string clears the flag so validation resumes.
            if (e.TextComposition.CompositionText.Length == 0)
            {
                this.ime = false;
            }
        }

        #endregion プライベート メソッド

        /// <summary>
        /// 中段テキストボックスのキー入力を受け取り数値であるか判定を行う
        /// 现在手入力のみ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">イベント引数</param>
        private void textCopyCount_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Imeの文字の入力中なら処理を行わない
            if (this.ime)
            {
                // Text typed mid-composition is left alone so temporary IME characters are not
                // rejected as non-numeric.
                return;
            }

            int result = 0;
            // もしテキストボックスに何もなかったら入力値を１に
            if (this.textCopyCount.Text == string.Empty)
            {
                // An empty box gets 1 back, selected so the next keystroke replaces it. Setting
                // Text raises TextChanged again, so this handler re-enters with the new value.
                this.textCopyCount.Text = "1";
                this.textCopyCount.SelectAll();
            }

            //　int型に変換できたらデフォルト値として保持し
            //　出来なかったら現在のデフォルト値を設定する
            if (int.TryParse(this.textCopyCount.Text, out result))
            {
                // もし入力がされてなかったら
                if (result < 1)
                {
                    // Zero and negatives become 1; typed values are not capped at 999, since only
                    // buttons and arrow keys cap. Example: "007" becomes "7" and "-3" becomes "1".
                    result = 1;
                }
                
                //入力値を文字列にして入力
                this.textCopyCount.Text = result.ToString();
                // bufText holds the last accepted value, used to revert unparsable input.
                this.bufText = result.ToString();
            }
            else
            {
                // Text that is not a valid int, including values beyond int range, reverts to the
                // last accepted value.
                this.textCopyCount.Text = this.bufText;
                this.textCopyCount.SelectAll();
            }

            #region 追加 の開始 2009/09/12
            // Raised on every non-IME pass, including the re-entrant passes caused by the rewrites
            // above, so a single edit can notify more than once.
            this.ValueChanged(this, EventArgs.Empty);
            #endregion 追加 の終了 2009/09/12
        }

        /// <summary>
        /// 上ボタン(RepeatButton)には上ボタンが押されたら
        /// 入力値を加算して文字列に変換しセットする処理が書かれている
        /// またボタンホールドにも対応
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">イベント引数</param>
        private void upButton_Click(object sender, RoutedEventArgs e)
        {
            // The step grows with distance from bufInt: 1 at first, 5 once 20 past it on multiples
            // of 5, and 20 once 150 past it on multiples of 20. Example from 1: +1 up to 25, then
            // 30, 35 … 160, then 180, 200.
            int value = 1;
            int nowValue = int.Parse(this.textCopyCount.Text);
            int difValue = nowValue - this.bufInt;

            if (difValue >= 150 && nowValue % 20 == 0)
            {
                value = 20;
            }
            else if (difValue >= 20 && nowValue % 5 == 0)
            {
                value = 5;
            }
        
            nowValue += value;
            // The value is capped at 999, and writing it back runs TextChanged and ValueChanged.
            if (nowValue > 999)
            {
                nowValue = 999;
            }

            this.textCopyCount.Text = nowValue.ToString();
            this.textCopyCount.SelectAll();
            // Pauses the UI thread for 40 ms on each repeat, lengthening the interval between
            // steps.
            System.Threading.Thread.Sleep(40);
        }

        /// <summary>
        /// 下ボタン(RepeatButton)には下ボタンが押されたら
        /// 入力値を減算して文字列に変換しセットする処理が書かれている
        /// またボタンホールドにも対応 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">イベント引数</param>
        private void downButton_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors upButton_Click: the distance is bufInt minus the current value, and the
            // floor is 1.
            int value = -1;
            int nowValue = int.Parse(this.textCopyCount.Text);
            int difValue = this.bufInt - nowValue;

            if (difValue >= 150 && nowValue % 20 == 0)
            {
                value = -20;
            } 
            else if (difValue >= 20 && nowValue % 5 == 0)
            {
                value = -5;
            }

            nowValue += value;
            if (nowValue < 1)
            {
                nowValue = 1;
            }

            this.textCopyCount.Text = nowValue.ToString();
            this.textCopyCount.SelectAll();
            System.Threading.Thread.Sleep(40);
        }

        /// <summary>
        /// テキストセット
        /// </summary>
        /// <param name="text"></param>
        public void SetText(string text)
        {
            // Assigned text passes through textCopyCount_TextChanged and is normalized like typed
            // input.
            this.textCopyCount.Text = text;
        }

        /// <summary>
        /// テキスト取得
        /// </summary>
        /// <returns></returns>
        public string GetText()
        {
            return this.textCopyCount.Text;
        }

        /// <summary>
        /// UserControlがフォーカスを受け取った時に
        /// 中段テキストボックスにフォーカスを設定をし全ての文字を選択する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus is forwarded to the text box with its content selected, so typing replaces the
            // value.
            this.textCopyCount.Focus();
            this.textCopyCount.SelectAll();
        }

        /// <summary>
        /// upButtonにマウスがキャプチャされたら
        /// その時点でテキストボックスに入力されている値を保持しておく
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">イベント引数</param>
        private void RepeatButtonUp_GotMouseCapture(object sender, MouseEventArgs e)
        {
            // Captured once per press, so the acceleration in upButton_Click measures from the
            // value at press time while repeats keep firing.
            this.bufInt = int.Parse(this.textCopyCount.Text);
        }

        /// <summary>
        /// downButtonにマウスがキャプチャされたら
        /// その時点でテキストボックスに入力されている値を保持しておく
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">イベント引数</param>
        private void RepeatButtonDown_GotMouseCapture(object sender, MouseEventArgs e)
        {
            // Gives downButton_Click the same press-time baseline.
            this.bufInt = int.Parse(this.textCopyCount.Text);
        }

        /// <summary>
        /// 中央のテキストボックスがForcusを持ってる時に、上下の矢印キーを押すと
        /// 値の増減ができるイベント
        /// </summary>
        /// <param name="sender">System.Object タイプ</param>
        /// <param name="e">おこなわれるキーの情報をもったパラメータ</param>
        private void textCopyCount_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Arrow keys step by exactly 1 with no acceleration, clamped to 1..999.
            if (e.Key == Key.Up)
            {
                int intDig = int.Parse(this.textCopyCount.Text);
                intDig++;

                if (intDig > 999)
                {
                    intDig = 999;
                }

                this.textCopyCount.Text = intDig.ToString();
            }
            else if (e.Key == Key.Down)
            {
                int intDig = int.Parse(this.textCopyCount.Text);
                intDig--;

                if (intDig < 1)
                {
                    intDig = 1;
                }

                this.textCopyCount.Text = intDig.ToString();
            }
        }
    }
}
