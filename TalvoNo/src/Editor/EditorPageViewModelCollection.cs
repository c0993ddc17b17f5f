using System.Collections.ObjectModel;

namespace TalvoNo.Editor
{
    /// <summary>
    /// EditorPageViewModelコレクションクラス
    /// </summary>
    internal class EditorPageViewModelCollection : ObservableCollection<EditorPageViewModel>
    {
        #region コンストラクタ

        /// <summary>
        /// 標準コンストラクタ
        /// </summary>
        public EditorPageViewModelCollection()
        {
        }

        #endregion コンストラクタ
    }
}
