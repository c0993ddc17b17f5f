using System;

namespace TalvoNo.Editor
{
    /// <summary>
    /// Editorの印刷設定（マネージドウィンドウの表示を想定）の変更を検知したとき
    /// のイベント引数
    /// </summary>
    internal sealed class PrintEnableChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 印刷可能状態フラグ
        /// true：印刷可能
        /// false：印刷不可
        /// </summary>
        private bool isPrintEnable = true;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="isPrintEnable">印刷可能状態フラグ</param>
        public PrintEnableChangedEventArgs(bool isPrintEnable)
        {
            // The flag is fixed at construction, so a new instance is needed for each change.
            this.isPrintEnable = isPrintEnable;
        }

        /// <summary>
        /// 状態取得 プロパティ
        /// </summary>
        public bool IsPrintEnable
        {
            get
            {
                return this.isPrintEnable;
            }
        }
    }
}
