/*
 * Static helpers that reorder clip lists in place for the editor: by ZOrder, by AddIndex, by
 * vertical position for auto-arrange, and by page and position. The comparers for descending sorts
 * place null entries first, and the ascending one places them last. SortStartEditor also renumbers
 * the ZOrder of visible clips with Restore set and regroups the list.
 */
namespace TalvoNo.Editor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    /// <summary>クリップのソート用クラス。</summary>
    class ClipSort
    {
        #region メソッド

        /// <summary>エディタの起動時にクリップをソートする</summary>
        /// <param name="clipDataList">ソート対象のクリップリスト</param>
        public static void SortStartEditor(List<ClipData> clipDataList)
        {
            // The split and renumbering below run only when at least one clip is both Restore and
            // visible; otherwise the whole list is simply reversed.
            bool hasImageClip = false;
            foreach (ClipData clipData in clipDataList)
            {
                if (clipData.Restore && clipData.EditedData.Visible)
                {
                    hasImageClip = true;
                    break;
                }
            }

            if (false == hasImageClip)
            {
                clipDataList.Reverse(0, clipDataList.Count);
                return;
            }

            // Clips with Restore set, visible or not, form the first group; all others form the
            // second.
            List<ClipData> imageClipList = new List<ClipData>();
            List<ClipData> textClipList = new List<ClipData>();

            foreach (ClipData clipData in clipDataList)
            {
                if (clipData.Restore)
                {
                    imageClipList.Add(clipData);
                }
                else
                {
                    textClipList.Add(clipData);
                }
            }

            // Visible Restore clips get consecutive ZOrder values from 0 in their current ZOrder
            // order, and hidden ones keep their value. Example: ZOrder 3, 7 (hidden) and 9 become
            // 0, 7 and 1.
            SortByZOrderAscending(imageClipList);
            int index = 0;
            foreach (ClipData clipData in imageClipList)
            {
                if (clipData.EditedData.Visible)
                {
                    clipData.ZOrder = index;
                    index += 1;
                }
            }

            // The other clips follow the Restore clips, in the reverse of their incoming order.
            textClipList.Reverse();
            foreach (ClipData clipData in textClipList)
            {
                imageClipList.Add(clipData);
            }

            // The caller's list object is refilled rather than replaced, so other references to it
            // see the new order.
            clipDataList.Clear();
            foreach (ClipData clipData in imageClipList)
            {
                clipDataList.Add(clipData);
            }
        }

        /// <summary>自動整列時のクリップソート用メソッド</summary>
        /// <param name="clipDataList">ソート対象のクリップリスト</param>
        public static void SortAutoArrange(List<ClipData> clipDataList)
        {
            // List.Sort is not stable, so clips with equal ZOrder come out in no set order. The
            // bubble sort below is stable and keeps descending ZOrder among clips with equal
            // PageLeftTop.Y.
            SortByZOrderDescending(clipDataList);

            // Each outer pass carries the smallest remaining Y from the end down to position
            // count; clips swap only when the earlier Y is strictly greater.
            for (int count = 0; count < clipDataList.Count - 1; ++count)
            {
                for (int index = clipDataList.Count - 1; index > count; --index)
                {
                    ClipData preClip = clipDataList[index - 1];
                    ClipData nextClip = clipDataList[index];
                    if (preClip.PageLeftTop.Y > nextClip.PageLeftTop.Y)
                    {
                        ClipData tmp = nextClip;
                        clipDataList[index] = preClip;
                        clipDataList[index - 1] = tmp;
                    }
                }
            }
        }

        /// <summary>Zオーダーを昇順にソートする。</summary>
        /// <param name="clipDataList">ソート対象のクリップリスト</param>
        public static void SortByZOrderAscending(List<ClipData> clipDataList)
        {
            clipDataList.Sort(CompareByZOrderAscending);
        }


        /// <summary>
        /// Zオーダーを昇順にソートする際に比較を行う。
        /// </summary>
        /// <param name="x">比較クリップ</param>
        /// <param name="y">比較クリップ</param>
        /// <returns>比較結果</returns>
        private static int CompareByZOrderAscending(ClipData x, ClipData y)
        {
            // Nulls sort after all clips.
            if (x == null && y == null)
            {
                return 0;
            }

            if (x == null)
            {
                return 1;
            }

            if (y == null)
            {
                return -1;
            }

            // The sign of the difference decides, and equal ZOrder gives 0.
            return x.ZOrder - y.ZOrder;
        }

        /// <summary>Zオーダーを降順にソートする</summary>
        /// <param name="clipDataList">ソート対象のクリップリスト</param>
        public static void SortByZOrderDescending(List<ClipData> clipDataList)
        {
            clipDataList.Sort(CompareByZOrderDescending);
        }

        /// <summary>
        /// Zオーダーを降順にソートする際に比較を行う。
        /// </summary>
        /// <param name="x">比較クリップ</param>
        /// <param name="y">比較クリップ</param>
        /// <returns>比較結果</returns>
        private static int CompareByZOrderDescending(ClipData x, ClipData y)
        {
            // Mirror of the ascending comparer: nulls sort before all clips.
            if (x == null && y == null)
            {
                return 0;
            }

            if (x == null)
            {
                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            // Operands are swapped so a higher ZOrder comes first.
            return y.ZOrder - x.ZOrder;
        }

        /// <summary>Zオーダーを降順にソートする</summary>
        /// <param name="clipDataList">ソート対象のクリップリスト</param>
        public static void SortByZOrderControlData(List<ClipControlData> clipDataList)
        {
            clipDataList.Sort(CompareByZOrderControlData);
        }

        /// <summary>
        /// Zオーダーを降順にソートする際に比較を行う。
        /// </summary>
        /// <param name="x">比較クリップ</param>
        /// <param name="y">比較クリップ</param>
        /// <returns>比較結果</returns>
        private static int CompareByZOrderControlData(ClipControlData x, ClipControlData y)
        {
            // Same ordering as CompareByZOrderDescending, applied to clip parts.
            if (x == null && y == null)
            {
                return 0;
            }

            if (x == null)
            {
                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            return y.ZOrder - x.ZOrder;
        }

        /// <summary>クリップ追加順序の降順にソートする</summary>
        /// <param name="clipDataList">ソート対象のクリップリスト</param>
        public static void SortByAddIndexDescending(List<ClipData> clipDataList)
        {
            clipDataList.Sort(CompareByAddIndexDescending);
        }

        /// <summary>
        /// クリップ追加順序の降順にソートする際に比較を行う。
        /// </summary>
        /// <param name="x">比較クリップ</param>
        /// <param name="y">比較クリップ</param>
        /// <returns>比較結果</returns>
        private static int CompareByAddIndexDescending(ClipData x, ClipData y)
        {
            // Nulls first, then a higher AddIndex first.
            if (x == null && y == null)
            {
                return 0;
            }

            if (x == null)
            {
                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            return y.AddIndex - x.AddIndex;
        }

        /// <summary>クリップのソート</summary>
        /// <param name="clipList">ソートするクリップリスト</param>
        public static void SortClips(List<ClipData> clipList)
        {
            clipList.Sort(
                    delegate(ClipData x, ClipData y)
                    {
                        // Order is page, then top (Y), then left (X), then ZOrder, all ascending.
                        if (x.PageNumber == y.PageNumber)
                        {
                            if (x.PageLeftTop.Y == y.PageLeftTop.Y)
                            {
                                if (x.PageLeftTop.X == y.PageLeftTop.X)
                                {
                                    return x.ZOrder - y.ZOrder;
                                }
                                return (int)(x.PageLeftTop.X - y.PageLeftTop.X);
                            }
                            // The double difference is truncated to int, so positions less than
                            // one unit apart compare equal and the later keys are not consulted;
                            // e.g. Y 10.2 against 10.7 gives (int)(-0.5) = 0.
                            return (int)(x.PageLeftTop.Y - y.PageLeftTop.Y);
                        }
                        return x.PageNumber - y.PageNumber;
                    });
        }
        #endregion //メソッド
    }
}
