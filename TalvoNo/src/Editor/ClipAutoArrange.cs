/*
 * Lays out clips top to bottom, left to right, over a run of fixed-height pages, and returns how
 * many pages the result fills. AutoArrange keeps clips flagged Restore where they are and places
 * the remaining visible clips below them. ForcedAutoArrange clears every visible clip's Restore
 * flag and places all visible clips from the top. Both entry points reset the shared static cursor
 * and list helper before calling CalcClipPosition once per clip, which moves the cursor. The class
 * is not reentrant, so two arrange calls must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TalvoNo.Editor
{
    /// <summary>
    /// 自動配列クラス
    /// </summary>
    class ClipAutoArrange
    {
        /// <summary>
        /// Gap used between clips on a row, between rows, and below the block of restored clips.
        /// </summary>
        private const int clipInterval = 10;/* クリップ間の間隔 */
        /// <summary>
        /// Replaced on every arrange call, and GetStartPos and GetLastPageIndex read it afterwards,
        /// so they only reflect the list from the latest call.
        /// </summary>
        private static ClipListHelper clipListHelper = new ClipListHelper();

        /// <summary>
        /// The layout cursor is static state shared by all calls. Each arrange call resets
        /// startPoint and lastEndPoint before laying out clips.
        /// </summary>
        private static Size editorialSize;                  /* 編集側サイズ */
        private static Point startPoint = new Point(0, 0);  /* クリップ起点座標 */
        private static Point lastEndPoint = new Point(0, 0);/* クリップ終点（仮）座標 */

        /// <summary>
        /// 上詰め自動配列
        /// </summary>
        /// <param name="clipDataList">クリップリスト</param>
        /// <param name="editSize">編集領域サイズ</param>
        /// <returns>ページ数</returns>
        public static int AutoArrange(List<ClipData> clipDataList, Size editSize)
        {
            // The editor width is the row width. The editor height is the page height that page
            // indexes are derived from.
            editorialSize = editSize;
            startPoint = new Point(0, 0);
            lastEndPoint = new Point(0, 0);
            clipListHelper = new ClipListHelper(clipDataList);

            // An empty list still counts as one page.
            if (clipListHelper.GetClipCount() == 0)
            {
                return 1;
            }

            // Stays -1 unless the loop finds a visible clip that is not restored.
            int zOrder = -1;

            // リストアフラグを調べる
            foreach (ClipData clipData in clipDataList)
            {
                if (clipData.EditedData.Visible)
                {
                    if (clipData.Restore)
                    {
                        // Restored clips keep their position, but their zoom and text size are
                        // re-clamped to the current editor size, and their control data is
                        // rebuilt. The loop only reaches restored clips that come before the first
                        // visible non-restored one.
                        AdjustZoom(clipData);           // ズーム調整
                        AdjustTextSize(clipData);       // Textサイズ調整
                        clipData.SetClipControlData(editorialSize);    // ControlDataの再作成
                    }
                    else
                    {
                        zOrder = 0;
                        // Finding one clip to place is enough, and the loop stops there.
                        break;
                    }
                }
            }

            // リストアされているクリップの最大Zorder＋１を求める
            int startZorder = GetStartPos();

            // Called after GetStartPos. If every visible clip is restored, the cursor it moved is
            // not used, and the page count is taken from the existing positions.
            if (zOrder == -1)
            {
                return GetLastPageIndex() + 1;
            }

            // リストアされていないクリップを再配置する
            IEnumerable<ClipData> clipDat = clipListHelper.ClipList.Where(n =>
                n.Restore == false && n.EditedData.Visible);
            foreach (ClipData clipData in clipDat)
            {
                // Z-orders continue upward from the highest restored z-order. For example,
                // restored z-orders 0 to 2 give new clips 3, 4 and so on. The counter advances
                // only when a clip was actually placed.
                if (CalcClipPosition(clipData, startZorder))
                {
                    startZorder++;
                }
            }

            return GetLastPageIndex() + 1;
        }

        /// <summary>
        /// 強制自動配列
        /// </summary>
        /// <param name="clipDataList">クリップリスト</param>
        /// <param name="editSize">編集領域サイズ</param>
        /// <param name="resetClip">クリップをリセットするならTrue</param>
        /// <returns>ページ数</returns>
        public static int ForcedAutoArrange(List<ClipData> clipDataList, Size editSize, bool resetClip)
        {
            editorialSize = editSize;
            // Unlike AutoArrange, this resets the cursor and position of every visible clip,
            // whether or not it was restored.
            clipListHelper = new ClipListHelper(clipDataList);
            startPoint = new Point(0, 0);

            if (clipListHelper.GetClipCount() == 0)
            {
                return 1;
            }

            lastEndPoint = new Point(0, 0);
            IEnumerable<ClipData> clipDat = clipListHelper.ClipList.Where(n =>
                n.EditedData.Visible);

            foreach (ClipData clipData in clipDat)
            {
                clipData.Restore = false;
                clipData.PageLeftTop = new Point(0, 0);
                // With resetClip, zoom goes back to 1.0, the edited size goes back to the source's
                // original size, and the edit offset is cleared before layout.
                if (resetClip)
                {
                    clipData.EditedData.ClipZoom = 1.0d;
                    clipData.EditedData.EditedSize = clipData.EditedData.SourceData.OriginalSize;
                    clipData.EditLeftTop = new Point(0, 0);
                }

                // Passing -1 keeps each clip's existing ZOrder.
                CalcClipPosition(clipData, -1);
            }

            return GetLastPageIndex() + 1;
        }

        /// <summary>
        /// クリップ座標計算
        /// </summary>
        /// <param name="clipData">クリップ</param>
        /// <param name="zOrder">Zオーダ</param>
        private static bool CalcClipPosition(ClipData clipData, int zOrder)
        {
            // Returns true only when the clip was placed. Hidden or restored clips leave the
            // cursor unchanged.
            if (!clipData.EditedData.Visible)
            {
                return false;
            }

            if (clipData.Restore)
            {
                return false;
            }

            // 条件内にズーム調整
            AdjustZoom(clipData);

            // Text用サイズ調整
            AdjustTextSize(clipData);

            // 仮想エリア
            Size virtualClipSize = clipData.EditedData.EditedSize;
            Size clipSize;

            // The size the clip occupies on the page is its edited size times its zoom, taken
            // after AdjustZoom and AdjustTextSize have clamped them.
            clipSize = new Size(
                virtualClipSize.Width * clipData.EditedData.ClipZoom,
                clipData.EditedData.EditedSize.Height * clipData.EditedData.ClipZoom);

            double widthRest = editorialSize.Width - startPoint.X;
            // Image clips only wrap to a new row when they do not fit. The comparison truncates
            // both sides to int. For example, width 800, cursor X 700 and clip width 150 give 100
            // < 150, so the clip moves to X 0 and Y = lastEndPoint.Y + 10. Image clips are never
            // pushed past a page boundary here.
            if (clipData.GetClipType() != ClipTypes.Text)
            {
                if ((int)widthRest < (int)(clipSize.Width))
                {
                    startPoint.X = 0;
                    startPoint.Y = lastEndPoint.Y + clipInterval;
                }
            }
            else
            {
                calcTextClipPosition(clipSize, widthRest);
            }

            // lastEndPoint.Y tracks the lowest bottom edge seen so far, so the next wrapped row
            // starts below the tallest clip.
            lastEndPoint.X = startPoint.X + clipSize.Width;
            if (startPoint.Y + clipSize.Height > lastEndPoint.Y)
            {
                lastEndPoint.Y = startPoint.Y + clipSize.Height;
            }

            SetClipData(clipData, zOrder);

            // The cursor moves right by the clip width plus the gap for the next clip.
            startPoint.X =
                startPoint.X + clipSize.Width + clipInterval;

            return true;
        }

        /// <summary>
        /// textClip座標計算
        /// </summary>
        /// <param name="clipSize">クリップサイズ</param>
        /// <param name="widthRest">残り幅</param>
        private static void calcTextClipPosition(Size clipSize, double widthRest)
        {
            // For a text clip that fits on the current row, it only checks whether the clip would
            // cross the bottom of the page. idx is the page the cursor is on, and restHeight is
            // the distance to that page's bottom. For example, with page height 1000, Y 900 and
            // clip height 150: idx is 0, restHeight is 100, and 100 <= 150, so the clip moves to
            // the next page.
            if (widthRest >= clipSize.Width)
            {
                int idx = (int)(startPoint.Y / editorialSize.Height);
                double restHeight = Math.Abs(startPoint.Y - editorialSize.Height * (idx + 1));
                if (restHeight <= clipSize.Height)
                {
                    startPoint.X = 0;
                    offsetTextClipToNextPage(idx, clipSize);
                }
            }
            else
            {
                // For a text clip that does not fit on the row, it wraps first and then applies
                // the same page-bottom check.
                startPoint.X = 0;
                startPoint.Y = lastEndPoint.Y + clipInterval;
                int idx = (int)(startPoint.Y / editorialSize.Height);
                double restHeight = Math.Abs(startPoint.Y - editorialSize.Height * (idx + 1));
                if (restHeight <= clipSize.Height)
                {
                    offsetTextClipToNextPage(idx, clipSize);
                }
            }
        }

        /// <summary>
        /// 次ページに移動する
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="clipSize"></param>
        private static void offsetTextClipToNextPage(int pageIndex, Size clipSize)
        {
            // 次ページに移動する
            pageIndex++;
            // Moves the cursor to the top of the next page. If an earlier clip already extends
            // into that page, the clip goes below that clip when the rest of the page can hold it,
            // and otherwise goes to the page after. For example, with height 1000, target page 1
            // and lastEndPoint.Y 1300, 700 remains. A clip 150 high goes to Y 1310, and one 800
            // high goes to Y 2000.
            startPoint.Y = editorialSize.Height * pageIndex;
            if (lastEndPoint.Y - editorialSize.Height * pageIndex > 0)
            {
                if (clipSize.Height > editorialSize.Height - (lastEndPoint.Y - startPoint.Y))
                {
                    pageIndex++;
                    startPoint.Y = editorialSize.Height * pageIndex;
                }
                else
                {
                    startPoint.Y = lastEndPoint.Y + clipInterval;
                }
            }
        }

        /// <summary>
        /// クリップデータセット
        /// </summary>
        /// <param name="clipData">クリップデータ</param>
        /// <param name="zOrder">Zオーダ</param>
        private static void SetClipData(ClipData clipData, int zOrder)
        {
            clipData.PageLeftTop = startPoint;
            // The page number is the whole number of page heights above the clip's top. For
            // example, Y 1310 with height 1000 is page 1.
            clipData.PageNumber = (int)(startPoint.Y / editorialSize.Height);
            clipData.SetClipControlData(editorialSize);

            if (zOrder != -1)
            {
                clipData.ZOrder = zOrder;
            }
        }

        /// <summary>
        /// ズーム調整
        /// </summary>
        /// <param name="clipData">クリップ</param>
        /// <returns>許容ズーム率</returns>
        private static double AdjustZoom(ClipData clipData)
        {
            // Text clips are never rescaled here. An image wider than the editor gets a zoom that
            // makes it exactly editor-wide. For example, 1600 wide in an 800-wide editor gives a
            // zoom of 0.5.
            double zoom = clipData.EditedData.ClipZoom;

            if (clipData.EditedData.SourceData.Type == ClipTypes.Text)
            {
                return zoom;
            }

            Size editSize = clipData.EditedData.EditedSize;

            if ((editSize.Width * zoom) <= editorialSize.Width)
            {
                return zoom;
            }

            clipData.EditedData.ClipZoom = editorialSize.Width / editSize.Width;

            return clipData.EditedData.ClipZoom;
        }

        /// <summary>
        /// Textサイズ調整
        /// </summary>
        /// <param name="clipData">クリップ</param>
        private static void AdjustTextSize(ClipData clipData)
        {
            // Applies to text clips. Width and height are clamped to one unit less than the editor
            // size. For example, 900x50 in an 800x1000 editor becomes 799x50. The clamped size
            // also overwrites the source's original size, so a later reset by ForcedAutoArrange
            // starts from it.
            if (clipData.EditedData.SourceData.Type == ClipTypes.Image)
            {
                return;
            }

            Size editSize = clipData.EditedData.EditedSize;

            if (editSize.Width >= editorialSize.Width)
            {
                editSize.Width = editorialSize.Width - 1;
            }

            if (editSize.Height >= editorialSize.Height)
            {
                editSize.Height = editorialSize.Height - 1;
            }

            clipData.EditedData.EditedSize = editSize;
            clipData.EditedData.SourceData.OriginalSize = editSize;
        }

        /// <summary>
        /// リストア済みクリップの最下部のpageIndexを設定し、リストアクリップの最大ZOrderを返す
        /// </summary>
        /// <returns>リストアクリップの最大ZOrder</returns>
        private static int GetStartPos()
        {
            // Moves startPoint.Y to the lowest bottom edge of any visible restored clip, plus the
            // gap if any exists. It returns the highest restored ZOrder + 1, which is 0 when none
            // is restored.
            int cnt = clipListHelper.GetClipCount();
            int maxZOrder = -1;

            bool isRestoreClip = false;

            for (int i = 0; i < cnt; i++)
            {
                ClipData clipData = clipListHelper.GetClipDataFromIndex(i);
                if (clipData.EditedData.Visible && clipData.Restore)
                {
                    isRestoreClip = true;
                    double clipPos = GetBottomPos(clipData);
                    if (startPoint.Y < clipPos)
                    {
                        startPoint.Y = clipPos;
                    }

                    if (maxZOrder < clipData.ZOrder)
                    {
                        maxZOrder = clipData.ZOrder;
                    }
                }
            }

            if (isRestoreClip)
            {
                startPoint.Y += clipInterval;
            }

            return ++maxZOrder;
        }

        /// <summary>
        /// クリップの下端を返す
        /// </summary>
        /// <param name="clipData"></param>
        /// <returns></returns>
        private static double GetBottomPos(ClipData clipData)
        {
            // The bottom edge is the clip's top plus the summed heights of the entries in its
            // EvictionControlDataList.
            double bottomPos = clipData.PageLeftTop.Y;
            foreach (ClipControlData clipControlData in clipData.EvictionControlDataList)
            {
                bottomPos += clipControlData.Height;
            }

            return bottomPos;
        }

        /// <summary>
        /// クリップ配置の結果であるページ数を返す。
        /// </summary>
        /// <returns></returns>
        private static int GetLastPageIndex()
        {
            // Returns the highest page index any visible clip reaches. A clip whose
            // ControlDataList has n entries spans n pages from its PageNumber. Callers add 1 to
            // turn this into a page count, and the result is 0 when nothing is visible.
            int pageNum = 0;
            foreach (ClipData clipData in clipListHelper.ClipList)
            {
                if (clipData.EditedData.Visible)
                {
                    int idx = clipData.PageNumber;
                    idx += clipData.ControlDataList.Count - 1;

                    if (pageNum < idx)
                    {
                        pageNum = idx;
                    }
                }
            }

            return pageNum;
        }
    }
}
