/*
 * Keeps the master clip list for the editing window, gives pages a separate list built from it
 * through CloneClipList, and rebuilds it with SortClipList from a page's edited list. The ClipList
 * setter and SetClipList store the caller's list object itself, and SortClipList builds a new list
 * and stores it the same way.
 */
using System.Collections.Generic;
using TalvoNo.Utility;

namespace TalvoNo.Editor
{
    /// <summary>
    /// 編集ウィンドウ(MainWindow)が持つClipListのマスタを保持する。
    /// 読込時に、このマスタからクローンを作り、ページにひき渡す。
    /// </summary>
    class ClipListMaster
    {   
        /// <summary>
        /// クリップリストマスタを設定する
        /// </summary>
        public List<ClipData> ClipList
        {
            set { clipList = value; }
        }

        private List<ClipData> clipList;
        
        /// <summary>
        /// ClipListMasterクラスのコンストラクタ
        /// </summary>
        public ClipListMaster()
        {
            // Starts empty, so cloning or sorting before any list is set works on zero clips.
            clipList = new List<ClipData>();
        }

        /// <summary>
        /// クリップリストのクローンを作成する
        /// </summary>
        public List<ClipData> CloneClipList()
        {
            // Builds the result through DeepCopyHelper instead of returning clipList, so a page
            // receives a list object other than the master's.
            DeepCopyHelper<List<ClipData>> copy = new DeepCopyHelper<List<ClipData>>(clipList);

            return copy.DeepCopy();
        }

        /// <summary>
        /// クリップリストを設定する
        /// </summary>
        public void SetClipList(List<ClipData> clipList)
        {
            this.clipList = clipList;
        }

        /// <summary>
        /// クリップリストをソートする。
        /// マスターのClipListをベースに、対象のリストを同じ順にソート。
        /// </summary>
        /// <param name="sourceClipList"></param>
        public void SortClipList(List<ClipData> sourceClipList)
        {
            // Collects source clips whose ID matches a master clip, in master order. Every source
            // clip matching one master clip is added. A repeated master ID matches nothing,
            // because the first pass already removed those clips.
            List<ClipData> addList = new List<ClipData>();

            // 編集を取り消し、Visibility が Falseでページに追加されていないデータを削除。
            for (int i = 0; i < sourceClipList.Count; i++)
            {
                // Text clips whose EditedData.Visible is false are removed first, even when the
                // master holds their ID.
                ClipData data = sourceClipList[i];
                if (data.GetClipType() == ClipTypes.Text && data.EditedData.Visible == false)
                {
                    // Decrementing i after RemoveAt keeps the loop on the element that slid into
                    // index i.
                    sourceClipList.RemoveAt(i); i--;
                }
            }

            foreach (ClipData masterClip in this.clipList)
            {
                for (int j=  0 ; j < sourceClipList.Count ; j++)
                {
                    ClipData sourceClip = sourceClipList[j];
                    if (masterClip.GetID() == sourceClip.GetID())
                    {
                        // 新しいリストに追加。
                        addList.Add(sourceClip);

                        // もとのリストから削除。
                        sourceClipList.RemoveAt(j); j--;
                    }
                }
            }

            List<ClipData> unAddList = new List<ClipData>();

            // Only clips unknown to the master are left here. For master [A, B] and source [B, C,
            // A], addList is [A, B] and only C remains.
            ClipSort.SortByAddIndexDescending(sourceClipList);

            // 空のTextクリップ以外を追加。
            for (int j = 0; j < sourceClipList.Count; j++)
            {
                ClipData data = sourceClipList[j];
                // Blank Text clips stay in sourceClipList and are dropped from the result.
                if (!IsBlankText(data))
                {
                    unAddList.Add(data);
                    // sourceClipList is changed in place; by the end it holds only the unmatched
                    // blank Text clips.
                    sourceClipList.RemoveAt(j); j--;
                }
            }

            // New clips come first and master-ordered ones after, so the example above gives [C,
            // A, B].
            unAddList.AddRange(addList);

            foreach (ClipData clip in unAddList)
            {
                // Every kept clip has its ControlDataList emptied before the list becomes the
                // master.
                clip.ControlDataList.Clear();
            }

            SetClipList(unAddList);
        }

        /// <summary>
        /// 中身がからのTextクリップかをチェック
        /// </summary>
        private bool IsBlankText(ClipData data)
        {
            if (data.GetClipType() != ClipTypes.Text)
            {
                return false;
            }

            if (data.EditedData.Text.Length > 0)
            {
                return false;
            }

            return true;
        }
    }
}
