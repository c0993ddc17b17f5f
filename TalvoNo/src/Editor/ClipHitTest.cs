/*
 * Finds which clip, and which of its grippers, lies under a point or inside a selection rectangle
 * on the main canvas. Each clip part's rectangle is mapped from page coordinates to canvas
 * coordinates using the page areas, the zoom ratio and a margin converted to pixels at
 * construction. Gripper rectangles are then laid around that mapped rectangle. Point tests walk
 * clips from the highest ZOrder down so the topmost hit wins, and test grippers only for the clip
 * in the Active state. The clip list is held by reference and sorted in place, so callers see its
 * order change.
 */
namespace TalvoNo.Editor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using TalvoNo.Utility;

    /// <summary>クリップHitTest情報の格納用クラス</summary>
    class ClipHitTest
    {
        #region メンバ変数定義

        /// <summary>
        /// Holds the caller's list itself, not a copy; ClipIdFromPosition and
        /// GetClipIndexesFromRect reorder it.
        /// </summary>
        List<ClipData> clipList = new List<ClipData>();
        /// <summary>
        /// Indexed by ClipControlData.PageNumber to find each part's page area.
        /// </summary>
        PageDataCollection pageDataList;
        /// <summary>
        /// Corner gripper size in canvas pixels; unlike the part rectangles, it is not scaled by
        /// the zoom ratio.
        /// </summary>
        Size zoomGripperSize;
        /// <summary>
        /// Edge gripper size: Width is the thin side and Height the long side; the two are swapped
        /// for the top and bottom grippers.
        /// </summary>
        Size trimGripperSize;
        /// <summary>
        /// Distance that corner grippers are pushed outward from the part's corners.
        /// </summary>
        Thickness gripperOffset;
        /// <summary>
        /// Margin already in pixels; it is multiplied by pageZoomRatio when applied to a part
        /// rectangle.
        /// </summary>
        Thickness marginOffset;
        double pageZoomRatio;
        /// <summary>
        /// When either flag is set, clips whose IsLoading is true cannot be hit.
        /// </summary>
        bool evictionImage;
        bool evictionText;

        /// <summary>グリッパの種類と矩形を保持する構造体</summary>
        private struct GripRect
        {
            public GripTypes type;
            public Rect rect;

            public GripRect(GripTypes type, Rect rect)
            {
                this.type = type;
                this.rect = rect;
            }
        };

        #endregion

        #region コンストラクタ

        /// <summary>クラスのインスタンスを初期化します。</summary>
        /// <param name="clipList">クリップリストの情報</param>
        /// <param name="pageDataList">表示しているページの情報</param>
        /// <param name="pageZoomRatio">ページの拡大・縮小比</param>
        /// <param name="margin">限界領域の情報</param>
        /// <param name="image">画像の編集が可能かどうか</param>
        /// <param name="text">テキストの編集が可能かどうか</param>
        public ClipHitTest(List<ClipData> clipList, PageDataCollection pageDataList,
            double pageZoomRatio, Thickness margin, bool image, bool text)
        {
            this.clipList = clipList;

            this.pageDataList = pageDataList;

            // Fixed pixel sizes, so gripper rectangles keep the same size at every zoom.
            this.zoomGripperSize = new Size(8.0, 8.0);
            this.trimGripperSize = new Size(5.0, 10.0);
            this.gripperOffset = new Thickness(5.0, 5.0, 0.0, 0.0);

            this.pageZoomRatio = pageZoomRatio;

            // All four margin sides are converted with UnitConverter.OnePercentOfInchToPixel at
            // the application's X DPI.
            double dpi = ApplicationConfigurations.ApplicationXDpi;
            this.marginOffset.Left = UnitConverter.OnePercentOfInchToPixel(margin.Left, dpi);
            this.marginOffset.Top = UnitConverter.OnePercentOfInchToPixel(margin.Top, dpi);
            this.marginOffset.Right = UnitConverter.OnePercentOfInchToPixel(margin.Right, dpi);
            this.marginOffset.Bottom = UnitConverter.OnePercentOfInchToPixel(margin.Bottom, dpi);
               
            this.evictionImage = image;
            this.evictionText = text;
        }
        #endregion

        #region メソッド

        /// <summary>
        /// カーソル位置からクリップID及びグリップ種別を特定する
        /// </summary>
        /// <param name="cursorPosition">カーソル位置</param>
        /// <param name="gripType">グリップ種別を返す</param>
        /// <returns>クリップID</returns>
        public int ClipIdFromPosition(Point cursorPosition, out GripTypes gripType,bool eviction)
        {
            // Returns -1 when nothing is hit. The eviction argument chooses between each clip's
            // EvictionControlDataList and ControlDataList; it is separate from the evictionImage
            // and evictionText fields used for the loading checks.
            int id = -1;
            gripType = GripTypes.None;
            //クリップの数だけループし、クリップ情報を走査する
            int clipCount = this.clipList.Count;
            int i;

            // An ascending sort followed by a backward loop visits the highest ZOrder first, so
            // the topmost clip under the cursor wins.
            ClipSort.SortByZOrderAscending(this.clipList);

            for (i = clipCount - 1; i >= 0; i--)
            {
                ClipData clipData = this.clipList[i];
                if (clipData.EditedData.Visible)
                {
                    List<ClipControlData> clipControlDataList = null;
                    if (eviction == true)
                    {
                        // Copied before sorting, so the clip's own part list keeps its order.
                        clipControlDataList = new List<ClipControlData>(clipData.EvictionControlDataList);
                    }
                    else
                    {
                        clipControlDataList = new List<ClipControlData>(clipData.ControlDataList);
                    }
                    // Within a clip, parts are tried from the highest ZOrder down.
                    ClipSort.SortByZOrderControlData(clipControlDataList);
                    foreach (ClipControlData clipControlData in clipControlDataList)
                    {
                        Rect clipPartRect = ClipPartRectToMainCanvasCoordinates(clipControlData);
                        //編集中を判断する
                        if (clipData.SelectedState == ClipSelectedState.Active)
                        {
                            // Only the Active clip exposes grippers.
                            // GripRectsToMainCanvasCoordinates ends with a Move entry covering the
                            // whole part, so for the Active clip a point inside a part is reported
                            // through this path.
                            gripType = this.GripHitTest(clipPartRect, cursorPosition, clipControlData.ClipPartType);
                            //gripのhittestを行う
                            if (GripTypes.None != gripType)
                            {
                                // A gripper hit on a loading clip is skipped when an eviction flag
                                // is set; continue moves on to the next part and also skips the
                                // body test below for this part.
                                if ((this.evictionImage == true || this.evictionText == true) && clipData.IsLoading == true)
                                {
                                    continue;
                                }
                                id = clipData.GetID();
                                return (id);
                            }
                        }
                        //grip以外のhittestを行う
                        if (this.ClipPartHitTest(clipPartRect, cursorPosition))
                        {
                            // Same rule as the gripper check, reversed: the hit counts unless an
                            // eviction flag is set while the clip is loading. A body hit always
                            // reports GripTypes.Move.
                            if ((this.evictionImage == false && this.evictionText == false) || clipData.IsLoading == false)
                            {
                                gripType = GripTypes.Move;
                                id = clipData.GetID();
                                return (id);
                            }
                        }
                    }
                }
            }

            return id;
        }

        /// <summary>
        /// 作成済みのクリップから選択範囲に含まれているクリップを返す
        /// </summary>
        /// <param name="selectionRect">選択範囲情報</param>
        /// <returns>選択範囲に含まれているクリップのID配列</returns>
        public int[] GetClipIndexesFromRect(Rect selectionRect)
        {
            // Each clip ID is added at most once, because of the break below, and IDs come out in
            // descending ZOrder order.
            List<int> hitClipIdList = new List<int>();

            ClipSort.SortByZOrderDescending(this.clipList);

            foreach (ClipData clipData in this.clipList)
            {
                if (clipData.EditedData.Visible)
                {
                    // Only the eviction part list is used here, whatever list the point test uses.
                    foreach (ClipControlData clipControlData in clipData.EvictionControlDataList)
                    {
                        Rect clipPartRect = this.ClipPartRectToMainCanvasCoordinates(clipControlData);
                        Point clipPartRectCenter = this.GetCenterPoint(clipPartRect);
                        // A clip is selected when the centre of any of its parts lies inside
                        // selectionRect, edges included; a partly covered part whose centre lies
                        // outside does not count. Example: a part spanning 100 to 200 horizontally
                        // has centre 150 and is caught by a selection from 140 to 300.
                        if (selectionRect.Left <= clipPartRectCenter.X
                            && selectionRect.Right >= clipPartRectCenter.X
                            && selectionRect.Top <= clipPartRectCenter.Y
                            && selectionRect.Bottom >= clipPartRectCenter.Y)
                        {
                            hitClipIdList.Add(clipData.GetID());
                            break;
                        }
                    }
                }
            }

            return (hitClipIdList.ToArray());
        }

        /// <summary>
        /// 渡されたクリップパートの中心位置を返します。
        /// </summary>
        /// <param name="rect">クリップパートの矩形</param>
        /// <returns>クリップパートの中心位置</returns>
        private Point GetCenterPoint(Rect rect)
        {
            // Rect.IsEmpty is true only for Rect.Empty, not for zero-size rectangles; the (-1, -1)
            // result lies outside any selection whose Left and Top are not negative.
            if (rect.IsEmpty)
            {
                return (new Point(-1.0, -1.0));
            }

            return (new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2));
        }

        /// <summary>
        /// クリップパートに対してカーソル（ポインタ）がヒットしているかのテスト
        /// </summary>
        /// <param name="canvasClipPartRect">キャンバス座標系のクリップパートの矩形情報(ExpandRect)</param>
        /// <param name="cursorPosition">カーソル位置</param>
        /// <returns>クリップパートがヒットしているか否か</returns>
        private bool ClipPartHitTest(Rect canvasClipPartRect, Point cursorPosition)
        {
            // Rect.Contains includes the edges, so a point on the border counts as a hit.
            return (canvasClipPartRect.Contains(cursorPosition));
        }

        /// <summary>
        /// グリップに対してカーソルがヒットしているかのテスト
        /// </summary>
        /// <param name="canvasClipPartRect">キャンバス座標系の選択情報</param>
        /// <param name="cursorPosition">カーソル位置</param>
        /// <param name="type">クリップが画像か文字列か</param>
        /// <returns>グリッパ種別(hit判定の無いグリッパは操作主体が変更になるため，GripTypes.Moveを返す)</returns>
        private GripTypes GripHitTest(Rect canvasClipPartRect, Point cursorPosition, ClipPartTypes type)
        {
            // Gripper rectangles are tried in list order and the first one containing the point
            // wins, so corners beat edge grippers where they overlap, and Move is reached last.
            GripRect[] gripRects = this.GripRectsToMainCanvasCoordinates(type, canvasClipPartRect);
            foreach (GripRect gripRect in gripRects)
            {
                Rect gripperRect = gripRect.rect;
                if (gripperRect.Contains(cursorPosition))
                {
                    return (gripRect.type);
                }
            }

            return (GripTypes.None);
        }

        /// <summary>
        /// クリップパート座標系の矩形情報をメインキャンバス座標系に変換する
        /// </summary>
        /// <param name="controlData">変換対象のクリップパート情報</param>
        /// <returns>Rect</returns>
        public Rect ClipPartRectToMainCanvasCoordinates(ClipControlData controlData)
        {
            // A part whose page is not in pageDataList gets a zero-size rectangle at the canvas
            // origin.
            if (controlData.PageNumber >= pageDataList.Count)
            {
                return (new Rect(0.0, 0.0, 0.0, 0.0));
            }

            Rect clipPartRect;
            PageData pageData = this.pageDataList[controlData.PageNumber];
            // The part's page-relative margin and size are scaled by pageZoomRatio and placed at
            // the page's canvas origin, then the converted margin is added, also scaled. Example:
            // PageArea.Left 100, Margin.Left 20, marginOffset.Left 40 and ratio 0.5 give Left 100
            // + 10 + 20 = 130.
            clipPartRect = new Rect(pageData.PageArea.Left + controlData.Margin.Left * this.pageZoomRatio,
                                        pageData.PageArea.Top + controlData.Margin.Top * this.pageZoomRatio,
                                        controlData.Width * this.pageZoomRatio,
                                        controlData.Height * this.pageZoomRatio);
            clipPartRect.Offset(this.marginOffset.Left * this.pageZoomRatio, this.marginOffset.Top * this.pageZoomRatio);
            return (clipPartRect);

        }

        /// <summary>グリップ配置用の処理</summary>
        /// <param name="type">クリップが画像か文字列か</param>
        /// <param name="canvasClipPartRect">グリップの矩形</param>
        /// <returns>グリップ配置用の矩形情報</returns>
        private GripRect[] GripRectsToMainCanvasCoordinates(ClipPartTypes type, Rect canvasClipPartRect)
        {
            // The part type decides which grippers exist: Middle parts get only the left and right
            // edge grippers, Top parts lack the bottom ones and Bottom parts lack the top ones;
            // every type gets the final Move entry.
            List<GripRect> gripRects = new List<GripRect>();


            //左上
            if (type != ClipPartTypes.Middle && type != ClipPartTypes.Bottom)
            {
                // Each corner gripper is 8 by 8; this one spans Left-5 to Left+3 and Top-5 to
                // Top+3.
                Rect rect = new Rect(canvasClipPartRect.Left - this.gripperOffset.Left,
                                        canvasClipPartRect.Top - this.gripperOffset.Top,
                                        this.zoomGripperSize.Width,
                                        this.zoomGripperSize.Height);
                GripRect gripRect = new GripRect(GripTypes.ZoomLeftTop, rect);
                gripRects.Add(gripRect);
            }

            //右上
            if (type != ClipPartTypes.Middle && type != ClipPartTypes.Bottom)
            {
                // Aligned to the right edge, then shifted 5 right and 5 up, so it spans Right-3 to
                // Right+5 and Top-5 to Top+3.
                Rect rect = new Rect(canvasClipPartRect.Right - this.zoomGripperSize.Width,
                                        canvasClipPartRect.Top,
                                        this.zoomGripperSize.Width,
                                        this.zoomGripperSize.Height);
                rect.Offset(new Vector(this.gripperOffset.Left, -this.gripperOffset.Top));
                GripRect gripRect = new GripRect(GripTypes.ZoomRightTop, rect);
                gripRects.Add(gripRect);
            }

            //左下
            if (type != ClipPartTypes.Middle && type != ClipPartTypes.Top)
            {
                // Aligned to the bottom edge, then shifted 5 left and 5 down, so it spans Left-5
                // to Left+3 and Bottom-3 to Bottom+5.
                Rect rect = new Rect(canvasClipPartRect.Left,
                                        canvasClipPartRect.Bottom - this.zoomGripperSize.Height,
                                        this.zoomGripperSize.Width,
                                        this.zoomGripperSize.Height);
                rect.Offset(new Vector(-this.gripperOffset.Left, this.gripperOffset.Top));
                GripRect gripRect = new GripRect(GripTypes.ZoomLeftBottom, rect);
                gripRects.Add(gripRect);
            }

            //右下
            if (type != ClipPartTypes.Middle && type != ClipPartTypes.Top)
            {
                // Shifted 5 right and 5 down, so it spans Right-3 to Right+5 and Bottom-3 to
                // Bottom+5.
                Rect rect = new Rect(canvasClipPartRect.Right - this.zoomGripperSize.Width,
                                        canvasClipPartRect.Bottom - this.zoomGripperSize.Height,
                                        this.zoomGripperSize.Width,
                                        this.zoomGripperSize.Height);
                rect.Offset(new Vector(this.gripperOffset.Left, this.gripperOffset.Top));
                GripRect gripRect = new GripRect(GripTypes.ZoomRightBottom, rect);
                gripRects.Add(gripRect);
            }

            //上もどき
            if (type != ClipPartTypes.Middle && type != ClipPartTypes.Bottom)
            {
                // Width and Height are swapped to make a bar 10 wide and 5 tall, centred
                // horizontally on the top edge and one pixel higher. Example: a part at Left 100,
                // Top 50, Width 200 gives a gripper from (195, 46.5) to (205, 51.5).
                Rect rect = new Rect(canvasClipPartRect.Left,
                                        canvasClipPartRect.Top - 1.0,
                                        this.trimGripperSize.Height,
                                        this.trimGripperSize.Width);
                rect.Offset(new Vector(canvasClipPartRect.Width / 2 - this.trimGripperSize.Height / 2, -this.trimGripperSize.Width / 2));
                GripRect gripRect = new GripRect(GripTypes.TrimTop, rect);
                gripRects.Add(gripRect);
            }

            //左もどき
            {
                // A bar 5 wide and 10 tall, centred vertically; shifted 4.5 left, so it spans
                // Left-4.5 to Left+0.5.
                Rect rect = new Rect(canvasClipPartRect.Left,
                                        canvasClipPartRect.Top,
                                        this.trimGripperSize.Width,
                                        this.trimGripperSize.Height);

                rect.Offset(new Vector(-this.trimGripperSize.Width / 2 - 2.0, canvasClipPartRect.Height / 2 - this.trimGripperSize.Height / 2));
                GripRect gripRect = new GripRect(GripTypes.TrimLeft, rect);
                gripRects.Add(gripRect);
            }

            //右もどき
            {
                // Centred on the right edge, spanning Right-2.5 to Right+2.5, and centred
                // vertically.
                Rect rect = new Rect(canvasClipPartRect.Right,
                                        canvasClipPartRect.Top,
                                        this.trimGripperSize.Width,
                                        this.trimGripperSize.Height);

                rect.Offset(new Vector(-this.trimGripperSize.Width / 2, canvasClipPartRect.Height / 2 - this.trimGripperSize.Height / 2));
                GripRect gripRect = new GripRect(GripTypes.TrimRight, rect);
                gripRects.Add(gripRect);
            }

            //下もどき
            if (type != ClipPartTypes.Middle && type != ClipPartTypes.Top)
            {
                // Same 10 by 5 bar as the top gripper, centred on the bottom edge without the
                // one-pixel lift.
                Rect rect = new Rect(canvasClipPartRect.Left,
                                        canvasClipPartRect.Bottom,
                                        this.trimGripperSize.Height,
                                        this.trimGripperSize.Width);
                rect.Offset(new Vector(canvasClipPartRect.Width / 2 - this.trimGripperSize.Height / 2, -this.trimGripperSize.Width / 2));
                GripRect gripRect = new GripRect(GripTypes.TrimBottom, rect);
                gripRects.Add(gripRect);
            }

            {
                // This last entry covers the whole part, so a point inside it that misses every
                // gripper is reported as Move.
                GripRect gripRect = new GripRect(GripTypes.Move, canvasClipPartRect);
                gripRects.Add(gripRect);
            }
            return (gripRects.ToArray());
        }
        #endregion
    }
}
