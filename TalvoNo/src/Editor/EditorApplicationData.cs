/*
 * Holds editor-wide settings as plain mutable values: whether images and text are evicted, and the
 * grid's on/off, snap and width. The properties do no validation and raise no change notification,
 * so a reader always gets exactly what was last assigned.
 */
using System.Windows;

namespace TalvoNo.Editor
{
	/// <summary>
	/// TalvoNoのデータを保持する
	/// </summary>
	internal class EditorApplicationData
	{
		#region フィールド
        private bool gridOn;
        private bool gridSnap;
        /// <summary>
        /// Left uninitialized, so the grid width starts at 0 until it is set, and GridWidth
        /// enforces no range.
        /// </summary>
        private int gridWidth;

        /// <summary>
        /// Image eviction defaults to on, while both grid flags start false.
        /// </summary>
        private bool evictionImage = true;
        
        #region 追加 の開始 2009/01/05
        /// <summary>
        /// Text eviction also defaults to on, matching image eviction.
        /// </summary>
        private bool evictionText = true;
        #endregion 追加 の終了 2009/01/05 
        #endregion フィールド

        /// <summary>
        /// 標準コンストラクタ
        /// </summary>
		public EditorApplicationData()
		{
        }

        #region プロパティ
        #region 追加 の開始 2009/01/05

        /// <summary>
        /// 画像を削除するかを取得または設定します
        /// </summary>
        public bool EvictionImage
        {
            get { return evictionImage; }
            set { evictionImage = value; }
        }
        #endregion 追加 の終了 2009/01/05 

        #region 追加 の開始 2009/01/05

        /// <summary>
        /// テキストを削除するかを取得または設定します
        /// </summary>
        public bool EvictionText
        {
            get { return this.evictionText; }
            set { this.evictionText = value; }
        }
        #endregion 追加 の終了 2009/01/05 

        #region 追加 の開始 2009/09/11

        /// <summary>
        /// グリッド設定をONにしたかどうかを取得または設定します
        /// </summary>
        public bool GridOn
        {
            get { return this.gridOn; }
            set { this.gridOn = value; }
        }

        /// <summary>
        /// グリッドにスナップするかどうかを取得または設定します
        /// </summary>
        public bool GridSnap
        {
            get { return this.gridSnap; }
            set { this.gridSnap = value; }
        }

        /// <summary>
        /// グリッド間の幅を取得または設定するグリッドの間隔
        /// </summary>
        public int GridWidth
        {
            get { return this.gridWidth; }
            set { this.gridWidth = value; }
        }
        #endregion 追加 の終了 2009/09/11

        #endregion プロパティ
	}
}
