/*
 * Keeps a bounded list of deep-copied snapshots with a cursor for undo and redo. AddUndo drops any
 * snapshots after the cursor, evicts the oldest when the list is full, appends a copy and moves
 * the cursor to it. Undo and Redo move the cursor one step and return a fresh deep copy, so
 * callers can change a result without touching the history. CheckUndo should be true before Undo
 * is called.
 */
using System;
using System.Collections.Generic;

namespace TalvoNo.Utility
{
    internal class UndoRedoManagerCore<T>
    {
        /// <summary>
        /// Undo・Redo用キャッシュ
        /// </summary>
        private List<T> items = new List<T>();

        /// <summary>
        /// Undo・Redoバッファリング件数
        /// </summary>
        private int maximumItemCount = 1;

        /// <summary>
        /// 現在のUndo・Redo位置インデックス
        /// </summary>
        private int currentIndex = -1;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="maxItemCount">一時保存する最大数。</param>
        public UndoRedoManagerCore(int maxItemCount)
        {
            // A capacity of zero or less is refused, so the list can always hold at least the
            // latest snapshot.
            if (maxItemCount <= 0)
            {
                throw new ArgumentOutOfRangeException("maxItemCount には 1 異常の値を指定してください。");
            }
            this.maximumItemCount = maxItemCount;
        }

        /// <summary>
        /// 指定したデータをUndo用としてスタックする。
        /// </summary>
        /// <param name="item">登録するデータ。</param>
        public void AddUndo(T item)
        {
            //独立したコピー作成
            DeepCopyHelper<T> helper = new DeepCopyHelper<T>(item);
            // The copy is stored, not the item, so later changes to the caller's object leave the
            // history unchanged.
            T tmp = helper.DeepCopy();

            // Redo entries after the cursor are discarded first: with [A,B,C] and the cursor at A,
            // adding D leaves [A,D].
            this.DeleteCurrentFromFollow();

            // When full the oldest snapshot goes: with capacity 3 and [A,B,C], adding D gives
            // [B,C,D] with the cursor at 2.
            if (this.items.Count >= maximumItemCount)
            {
                this.items.RemoveAt(0);
            }

            this.items.Add(tmp);

            this.currentIndex = this.items.Count - 1;

        }

        /// <summary>
        /// 現在のIndex以降のケージを全て削除する
        /// </summary>
        public void DeleteCurrentFromFollow()
        {
            if (this.items.Count <= this.currentIndex + 1)
            {
                return;
            }

            // Example: 5 items with the cursor at 1 removes 3 items starting at index 2; an empty
            // list with cursor -1 already returned above.
            int count = this.items.Count - (this.currentIndex + 1);

            this.items.RemoveRange(this.currentIndex + 1, count);
        }

        /// <summary>
        /// スタックされているデータをクリアする。
        /// </summary>
        public void ClearUndo()
        {
            this.items.Clear();
            // Cursor -1 marks an empty history, which both checks report as unavailable.
            this.currentIndex = -1;
        }

        /// <summary>
        /// Undoするさいに呼び出す、他のデータメソッド
        /// </summary>
        /// <returns>Undo対象のデータ。</returns>
        public T Undo()
        {
            // The cursor moves back before reading, so the result is the snapshot before the
            // current state: [A,B] with cursor 1 returns a copy of A. At cursor 0 it would become
            // -1 and the list indexer throws ArgumentOutOfRangeException.
            this.currentIndex--;

            DeepCopyHelper<T> helper = new DeepCopyHelper<T>(this.items[this.currentIndex]);
            T result = helper.DeepCopy();

            return result;
        }

        /// <summary>
        /// Redoするさいに呼びだす、データ取得メソッド
        /// </summary>
        /// <returns>Redo対象のデータ。</returns>
        public T Redo()
        {
            // With nothing after the cursor, default(T) is returned (null for reference types) and
            // the cursor stays put.
            if (this.currentIndex + 1 >= this.items.Count)
            {
                return default(T);
            }

            this.currentIndex++;

            DeepCopyHelper<T> helper = new DeepCopyHelper<T>(this.items[this.currentIndex]);
            T result = helper.DeepCopy();

            return result;
        }

        /// <summary>
        /// Undoスタックするデータの有無を取得する。
        /// </summary>
        /// <returns>
        /// true：スタックするデータがある。
        /// false：スタックするデータがない。
        /// </returns>
        public bool CheckUndo()
        {

            // The first snapshot is the base state with nothing before it, so undo needs the
            // cursor at 1 or more; an empty history (-1) gives false.
            if (this.currentIndex <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Redoスタックするデータの有無を取得する。
        /// </summary>
        /// <returns>
        /// true：スタックするデータがある。
        /// false：スタックするデータがない。
        /// </returns>
        public bool CheckRedo()
        {
            if (this.currentIndex + 1 < this.items.Count)
            {
                return true;
            }

            return false;
        }
    }
}
