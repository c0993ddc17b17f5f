using System;
using System.Collections.Generic;

namespace TalvoNo.Editor
{
    /// <summary>
    /// 編集のUndo_Redoを管理します。
    /// </summary>
    class UndoRedoManager
    {
        /// <summary>
        /// Undo履歴可能数
        /// </summary>
        private const int MAX_UNDO = 31;

        /// <summary>
        /// undo/redoを管理する汎用型クラス
        /// </summary>
        private Utility.UndoRedoManagerCore<UndoRedoItem> undoRedoManager = new Utility.UndoRedoManagerCore<UndoRedoItem>(MAX_UNDO);

        /// <summary>
        /// UndoRedoManager構築子です。
        /// </summary>
        public UndoRedoManager()
        {
        }

        /// <summary>
        /// アンドゥ情報を追加保存します。
        /// </summary>
        /// <param name="undoItem">保存対象</param>
        /// <remarks>
        /// 履歴情報をUtility.UndoRedoManagerCoreに保持しているので、本メソッドを呼び出して、そちらのAddUndoを適応すれば上手く行く。
        /// </remarks>
        public void AddUndo(UndoRedoItem undoItem)
        {
            // At most MAX_UNDO (31) entries are passed to the core, which is built with that
            // limit.
            undoRedoManager.AddUndo(undoItem);
        }

        /// <summary>
        /// Undo、Redoスタックをクリアします。
        /// </summary>
        public void ClearUndo()
        {
            undoRedoManager.ClearUndo();
        }

        /// <summary>
        /// Undo情報を取得します。
        /// </summary>
        /// <returns>Undo情報</returns>
        public UndoRedoItem Undo()
        {
            return undoRedoManager.Undo();
        }

        /// <summary>
        /// Redo情報を取得します。
        /// </summary>
        /// <returns>Redo情報</returns>
        public UndoRedoItem Redo()
        {
            return undoRedoManager.Redo();
        }

        /// <summary>
        /// Undo可能か判定します。
        /// </summary>
        /// <returns>Undo可能か</returns>
        public bool CheckUndo()
        {
            return undoRedoManager.CheckUndo();
        }

        /// <summary>
        /// Redo可能か判定します。
        /// </summary>
        /// <returns>Redo可能か</returns>
        public bool CheckRedo()
        {
            return undoRedoManager.CheckRedo();
        }
    }

    /// <summary>
    /// undo/redoで使用するクラスです
    /// </summary>
    [Serializable()]
    class UndoRedoItem
    {
        /// <summary>
        /// ページの入れ替え順を保持する配列
        /// </summary>
        private List<ClipData> clipList;

        /// <summary>
        /// 総ページ数
        /// </summary>
        private int totalPageCount;

        /// <summary>
        /// undo/redoで使用するクラスの既定コンストラクタです
        /// </summary>
        /// <param name="list">ページの入れ替え順を保持する配列</param>
        /// <param name="totalPageCount">総ページ数</param>
        public UndoRedoItem(List<ClipData> list, int totalPageCount)
        {
            // The list is kept by reference, so changing it afterwards also changes this history
            // entry.
            this.clipList = list;
            this.totalPageCount = totalPageCount;
        }

        /// <summary>
        /// ページの入れ替え順を保持する配列を取得します。
        /// </summary>
        /// <returns>ページの入れ替え順を保持する配列</returns>
        public List<ClipData> ClipDataList
        {
            get { return clipList; }
        }

        /// <summary>
        /// 総ページ数を取得します。
        /// </summary>
        /// <returns>総ページ数</returns>
        public int TotalPageCount
        {
            get { return totalPageCount; }
        }
    }
}
