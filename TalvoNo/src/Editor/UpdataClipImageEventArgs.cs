using System;

namespace TalvoNo.Editor
{
    /// <summary>
    /// DockClipにClipImageの更新要求を通知する時のイベント引数
    /// </summary>
    public sealed class UpdataClipImageEventArgs : EventArgs
    {
        int clipID;
        bool modifyPngImage;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="clipID">更新対象のClipControlのID</param>
        /// <param name="modifyPngImage">PNG画像も更新する or しない </param>
        public UpdataClipImageEventArgs(int clipID, bool modifyPngImage)
        {
            // The ID is fixed at construction, and a receiver uses it to find the ClipControl to
            // update.
            this.clipID = clipID;
            this.modifyPngImage = modifyPngImage;
        }

        /// <summary>
        /// 更新対象のClipControlのID
        /// </summary>
        public int ClipID
        {
            get
            {
                return clipID;
            }
        }

        /// <summary>
        /// PNG画像も更新する or しない
        /// </summary>
        public bool ModifyPngImage
        {
            get
            {
                return modifyPngImage;
            }
        }
    }
}
