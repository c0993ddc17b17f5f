using System;

namespace TalvoNo.Editor
{
    /// <summary>
    /// Editorのズーム変更検知時のイベント引数
    /// </summary>
    internal sealed class ZoomEventArgs : EventArgs
    {
        /// <summary>
        /// ズーム拡大、縮小フラグ
        /// true：拡大
        /// false：縮小
        /// </summary>
        private bool isZoomIn = true;
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="isZoomIn">ズーム拡大、縮小フラグ</param>
        public ZoomEventArgs(bool isZoomIn)
        {
            // The direction is fixed at construction, and the zoom step itself is left to the
            // receiver.
            this.isZoomIn = isZoomIn;
        }

        /// <summary>
        /// ズーム拡大、縮小フラグ取得プロパティ
        /// </summary>
        public bool IsZoomIn
        {
            get
            {
                return this.isZoomIn;
            }
        }
    }
}
