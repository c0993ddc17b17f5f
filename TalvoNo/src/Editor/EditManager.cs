/*
 * Drives one drag or arrow-key edit of clips on the preview canvas. The constructor fixes the grip
 * type, zoom and page count, and builds the page rectangles in preview coordinates.
 * SetTrackStartInfo creates the move, magnify or trim operation for that grip, and TrackClip
 * passes each later position to it, so SetTrackStartInfo must run first. Preview points become
 * print or page coordinates through PositionConverter, using the page rectangles, the count of
 * pages in the first row, and whether the cursor aligns to the upper edge. After every step
 * TrackClip returns the number of pages needed to hold all visible clips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using TalvoNo.Utility;

namespace TalvoNo.Editor
{
    /// <summary>
    /// gripType is assigned only in the constructor, so one instance handles one kind of operation,
    /// and only the matching one of move, magnify or trim is ever created.
    /// </summary>
    class EditManager
    {
        /// <summary>
        /// 開始地点の座標を取得設定します。
        /// </summary>
        public Point MoveStartPos
        {
            get;
            set;
        }

        /// <summary>
        /// 操作種別を取得設定します。
        /// </summary>
        GripTypes gripType = GripTypes.None;

        /// <summary>
        /// クリップリストを取得設定します。
        /// </summary>
        ClipListHelper clipList = new ClipListHelper();

        /// <summary>
        /// 移動操作を取得設定します。
        /// </summary>
        ClipMove move;

        /// <summary>
        /// 拡大縮小操作を取得設定します。
        /// </summary>
        ClipMagnify magnify;

        /// <summary>
        /// トリミング操作を取得設定します。
        /// </summary>
        ClipTrim trim;

        /// <summary>
        /// ページ情報を取得設定します。
        /// </summary>
        List<Rect> pageAreas = new List<Rect>();

        /// <summary>
        /// 配置元のズーム率を取得設定します。
        /// </summary>
        double viewZoom = 0f;

        /// <summary>
        /// 配置元ページの枚数を取得設定します。
        /// </summary>
        int currentPage = 0;

        /// <summary>
        /// 編集サイズ情報を取得設定します。
        /// </summary>
        Size editorialSize;

        /// <summary>
        /// 表示領域を計算する座標基準数を取得設定します。
        /// </summary>
        int line = 0;

        public EditManager(ClipListHelper clipListHelper, PageManager pageManager, Size canvasSize, GripTypes type, Size editSize, EditorElement editorElement)
        {
            gripType = type;
            viewZoom = pageManager.PaperZoom;
            clipList = clipListHelper;
            currentPage = pageManager.PageList.Count;
            editorialSize = editSize;
            // Runs last because CreatePageArea reads gripType, currentPage and viewZoom, which are
            // assigned just above.
            line = CreatePageArea(pageManager.ViewZoomMode, canvasSize, pageManager.IsLandscape, editorialSize, editorElement);

        }

        /// <summary>
        /// 軌跡の始点座標を設定します。
        /// </summary>
        /// <param name="canvasPoint"></param>
        public void SetTrackStartInfo(Point canvasPoint, Boolean isArrow = false, bool isPaste = false)
        {
            // MoveStartPos keeps the raw point as passed, before any conversion.
            MoveStartPos = canvasPoint;

            Point cvsPoint = canvasPoint;
            // Arrow-key input is used as given; pointer input is converted from preview to print
            // coordinates first.
            if (!isArrow)
            {
                cvsPoint = PreviewToPoint(canvasPoint);
            }
            switch (gripType)
            {
                // All selected clips move together, while the zoom and trim grips below act only
                // on the active clip.
                case GripTypes.Move:
                    List<ClipData> selectedClipDataList = clipList.GetSelectedClipList();
                    foreach (var value in selectedClipDataList)
                    {
                        value.SetStartZoom();
                    }
                    move = new ClipMove(cvsPoint, selectedClipDataList, editorialSize, currentPage, isPaste);
                    break;

                case GripTypes.ZoomLeftTop:
                case GripTypes.ZoomRightTop:
                case GripTypes.ZoomLeftBottom:
                case GripTypes.ZoomRightBottom:
                    ClipData clip = clipList.GetActiveClip();
                    clip.SetStartZoom();
                    magnify = new ClipMagnify(cvsPoint, clip, editorialSize, gripType, line);
                    break;
                case GripTypes.TrimTop:
                case GripTypes.TrimLeft:
                case GripTypes.TrimRight:
                case GripTypes.TrimBottom:
                    ClipData clip2 = clipList.GetActiveClip();
                    clip2.SetStartZoom();
                    trim = new ClipTrim(cvsPoint, clip2, editorialSize, gripType, line);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// カーソル軌跡を演算します。
        /// </summary>
        /// <returns>配置元ページの枚数</returns>
        public int TrackClip(Point currentPoint, Key arrowKey, Boolean isMouseUp = false)
        {
            Point cvsPoint = currentPoint;
            switch (gripType)
            {
                case GripTypes.Move:
                    // A non-None arrowKey means the point is already in print coordinates and is
                    // passed on unchanged.
                    if (arrowKey == Key.None)
                    {
                        cvsPoint = PreviewToPoint(currentPoint);
                    }
                    move.MoveClips(cvsPoint, arrowKey);
                    break;
                case GripTypes.ZoomLeftTop:
                case GripTypes.ZoomRightTop:
                case GripTypes.ZoomLeftBottom:
                case GripTypes.ZoomRightBottom:
                    magnify.MagnifyClip(PreviewToPage(currentPoint));
                    break;
                case GripTypes.TrimTop:
                case GripTypes.TrimLeft:
                case GripTypes.TrimRight:
                case GripTypes.TrimBottom:
                    trim.Trim(PreviewToPage(currentPoint));
                    break;
                default:
                    break;
            }
            return GetTotalPageCount();
        }

        /// <summary>
        /// ズーム率を変更したかを確認します。
        /// </summary>
        /// <returns>true:変更した false:変更していない</returns>
        public bool IsChangedZoom()
        {
            // Move and trim grips never report a zoom change. For other grips, the first control
            // entry's StartZoom is compared with the current ClipZoom, so an active clip with at
            // least one control entry must exist.
            if (gripType == GripTypes.Move
                || gripType == GripTypes.TrimBottom
                || gripType == GripTypes.TrimLeft
                || gripType == GripTypes.TrimRight
                || gripType == GripTypes.TrimTop)
            {
                return false;
            }

            ClipData trimData = clipList.GetActiveClip();
            if (trimData.ControlDataList[0].StartZoom != trimData.EditedData.ClipZoom)
            {
                return true;
            }
            return false;
        }

        public PositionConverter.PagePositionPoint PreviewToPage(Point previewPoint)
        {
            // The converter result is still scaled by the preview zoom; dividing by viewZoom gives
            // unscaled page units, e.g. (100, 40) at zoom 0.5 becomes (200, 80).
            PositionConverter.PagePositionPoint temp = PositionConverter.ConvertViewToPagePoint(pageAreas.ToArray(), previewPoint, line, IsAdjustCursorUpper());
            temp.PagePoint.X /= viewZoom;
            temp.PagePoint.Y /= viewZoom;
            return temp;
        }

        private int CreatePageArea(PageViewZoomMode zoomMode, Size canvasSize, bool isLandscape, Size editSize, EditorElement editorElement)
        {
            int pageCount = currentPage;
            // A move gets one page beyond the current count, so a clip can be dragged onto a new
            // page.
            if (gripType == GripTypes.Move)
            {
                pageCount++;
            }
            else if (gripType == GripTypes.TrimBottom)
            {
                // Bottom trims add the ceiling of 10000 / editSize.Height pages: for a height of
                // 3000, the cast gives 3, the remainder 1000 is nonzero, so 4 pages are added.
                pageCount += (int)(10000 / editSize.Height);
                if (10000 % editSize.Height != 0)
                {
                    pageCount++;
                }
            }
            PageManager pageMng = new PageManager(pageCount, zoomMode, canvasSize, isLandscape);

            foreach (var value in pageMng.PageList)
            {
                Rect editArea = value.EditorialArea;
                // Each rectangle starts at the page's editorial area shifted by the content
                // margin, and is sized (editSize - 1) in each direction, all scaled by viewZoom; a
                // width of 600 at zoom 0.5 gives 299.5.
                Rect page = new Rect(editArea.Left + (editorElement.ContentMargin.Left * viewZoom), value.EditorialArea.Top + (editorElement.ContentMargin.Top * viewZoom), (editSize.Width - 1) * viewZoom, (editSize.Height - 1) * viewZoom);
                pageAreas.Add(page);
            }
            // Counts the leading rectangles that share the first one's Top, stopping at the first
            // that differs; this count is stored in line. At least one page area must exist.
            double top = pageAreas[0].Top;
            int cnt = 0;
            foreach (var value in pageAreas)
            {
                if (top != value.Top)
                {
                    break;
                }
                cnt++;
            }
            return cnt;
        }

        public Point PreviewToPoint(Point previewPoint)
        {
            // Unlike PreviewToPage, the converter itself applies viewZoom and the editorial size
            // here, yielding print coordinates.
            return PositionConverter.ConvertViewToPrintPoint(pageAreas.ToArray(), previewPoint, line, viewZoom, IsAdjustCursorUpper(), editorialSize);
        }

        private bool IsAdjustCursorUpper()
        {
            // Bottom-edge grips (both lower zoom corners and the bottom trim) align the cursor to
            // the lower edge; every other grip aligns it upward.
            switch (gripType)
            {
                case GripTypes.ZoomLeftBottom:
                case GripTypes.TrimBottom:
                case GripTypes.ZoomRightBottom:
                    return false;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// 配置元ページの枚数を取得します。
        /// </summary>
        /// <param name="isMouseUp"></param>
        /// <returns></returns>
        private int GetTotalPageCount(Boolean isMouseUp)
        {
            // Takes the highest last page over visible clips, PageNumber + ControlDataList.Count -
            // 1, plus one; PageNumber 2 with 3 control entries gives 5. A larger currentPage is
            // kept unless isMouseUp is set.
            int max = 0;
            foreach (var data in this.clipList.ClipList)
            {
                if (data.EditedData.Visible)
                {
                    int pageCount = data.PageNumber;
                    pageCount += data.ControlDataList.Count - 1;
                    if (max < pageCount)
                    {
                        max = pageCount;
                    }
                }
            }
            max++;

            if (currentPage > max && !isMouseUp)
            {
                return currentPage;
            }
            return max;
        }

        private int GetTotalPageCount()
        {
            IEnumerable<ClipData> result = this.clipList.ClipList.Where(n => n.EditedData.Visible == true);
            double maxBottom = 0;
            foreach (var data in result)
            {
                // A clip's bottom is its page top plus its edited height scaled by its zoom.
                double bottom = data.PageLeftTop.Y + data.EditedData.EditedSize.Height * data.EditedData.ClipZoom;
                if (maxBottom < bottom)
                {
                    maxBottom = bottom;
                }
            }
            // Ceiling division by the editorial height: with height 1000, a bottom of 2000 gives 2
            // pages and 2500 gives 3. No visible clips gives 0.
            if (maxBottom % editorialSize.Height == 0)
            {
                return (int)(maxBottom / editorialSize.Height);
            }
            return (int)(maxBottom / editorialSize.Height) + 1;
        }
    }
}
