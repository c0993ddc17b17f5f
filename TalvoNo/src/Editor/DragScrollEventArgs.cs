/*
 * Carries the offset of one drag scroll, as a Point difference, to event handlers; the value is
 * set once by the constructor and can only be read afterwards.
 */
using System;
using System.Windows;

namespace TalvoNo.Editor
{
    /// <summary>
    /// ドラッグスクロールが発生した時のイベント引数
    /// </summary>
    internal sealed class DragScrollEventArgs : EventArgs
    {
        /// <summary>
        /// 座標の差異
        /// </summary>
        private System.Windows.Point difPoint = new System.Windows.Point(0.0, 0.0);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="point">座標の差異</param>
        public DragScrollEventArgs(System.Windows.Point point)
        {
            // Point is a struct, so the offset is stored by value and later changes to the
            // caller's Point do not reach it.
            this.difPoint = point;
        }

        /// <summary>
        /// 座標の差異
        /// </summary>
        public System.Windows.Point DifPoint
        {
            get
            {
                return this.difPoint;
            }
        }
    }
}
