using System;
using System.Windows;

namespace TalvoNo.Editor
{
    /// <summary>
    /// ClipControlの选择时のスクロールの移动
    /// </summary>
    internal sealed class ScrollToClipEventArgs : EventArgs
    {
        /// <summary>
        /// 画面スクロールオフセット
        /// </summary>
        private Point scrollOffset = new Point(0, 0);

        /// <summary>
        /// 新しい instance を初期化する。
        /// </summary>
        /// <param name="scrollOffset">スクロールオフセット</param>
        public ScrollToClipEventArgs(Point scrollOffset)
        {
            // The offset is kept as it is given, with no range check.
            this.scrollOffset = scrollOffset;
        }

        /// <summary>
        /// 獲得錄スクロールオフセット
        /// </summary>
        public Point ScrollOffset
        {
            get
            {
                return this.scrollOffset;
            }
        }
    }
}
