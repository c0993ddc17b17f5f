/*
 * Holds the editor's hard margin, content margin and clip-moving flag as change-notifying
 * properties; each setter stores the value and then raises PropertyChanged with the property's
 * name.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TalvoNo.Utility;
using System.ComponentModel;

namespace TalvoNo.Editor
{
    class EditorElement : INotifyPropertyChanged
    {
        /// <summary>
        /// ハードマージン情報を取得設定します
        /// </summary>
        public Thickness HardMargin
        {
            get
            {
                return hardMargin;
            }
            set
            {
                hardMargin = value;
                PropertyChanged(this, new PropertyChangedEventArgs("HardMargin"));
            }
        }

        /// <summary>
        /// Default hard margin is 10 on every side.
        /// </summary>
        Thickness hardMargin = new Thickness(10, 10, 10, 10);

        /// <summary>
        /// コンテンツマージン情報を取得設定します
        /// </summary>
        public Thickness ContentMargin
        {
            get
            {
                return contentMargin;
            }
            set
            {
                contentMargin = value;
                PropertyChanged(this, new PropertyChangedEventArgs("ContentMargin"));
            }
        }

        /// <summary>
        /// Default content margin is 39 on every side; EditManager scales it by the preview zoom to
        /// offset its page rectangles.
        /// </summary>
        Thickness contentMargin = new Thickness(39, 39, 39, 39);

        /// <summary>
        /// クリップの移動状態を取得設定します
        /// </summary>
        public bool ClipMoving
        {
            get
            {
                return clipMoving;
            }
            set
            {
                clipMoving = value;
                PropertyChanged(this, new PropertyChangedEventArgs("ClipMoving"));
            }
        }

        private bool clipMoving = false;

        /// <summary>
        /// プロパティが変更されたときに発生するイベント
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public EditorElement()
        {
        }
    }
}
