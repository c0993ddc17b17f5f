/*
 * Applies one trim-handle drag to a clip. The constructor snapshots the clip's edit rectangle, its
 * page-space top-left and the page cell under the dragged edge, with the cell's column and step
 * taken from a grid of line pages per row. Trim converts the current pointer position to absolute
 * page coordinates, pins it to the start page's column and row, and subtracts the start edge
 * position to get a delta. One of four edge handlers then resizes the clip within its minimum and
 * maximum sizes, with left and top also moving its origin, and Trim recomputes the clip's page
 * number and control data. Each call measures from the constructor's snapshot, so repeated calls
 * during one drag don't accumulate.
 */
using System.Windows;


namespace TalvoNo.Editor
{
    /// <summary>
    /// クリップトリム(切り取り)クラス
    /// </summary>
    class ClipTrim
    {
        /// <summary>
        /// Position of the dragged edge at the start; for edge grips the coordinate across the edge
        /// comes from the clip rather than the mouse, so the delta measures how far that edge
        /// moved.
        /// </summary>
        private Point startPosition;
        
        /// <summary>
        /// トリム操作開始時のマウス位置（印刷領域(白地含む)を原点とした座標）
        /// </summary>       
        private Point startPrintPosition;
        /// <summary>
        /// トリム操作に使用されるトリムハンドル種別
        /// </summary>
        private GripTypes gripType;
        /// <summary>
        /// Page size used to turn a Y coordinate into a page index and to pin positions to page
        /// edges.
        /// </summary>
        private Size editorialSize;
        /// <summary>
        /// トリム操作対象のクリップ保持
        /// </summary>
        private ClipData clipData;
        /// <summary>
        /// EditLeftTop and EditedSize at the start; all four edge handlers compute from this
        /// snapshot, not from the clip's current values.
        /// </summary>
        private Rect editStartRect;

        /// <summary>
        /// クリップ移動前（トリム前）座標
        /// </summary>
        private Point pageStartPoint;
        /// <summary>
        /// Index of the page containing startPosition; column and step are derived from it.
        /// </summary>
        private int startPageIndex;
        /// <summary>
        /// クリップ登録段数
        /// </summary>
        int line;

        /// <summary>
        /// クリップトリム開始時のマウス位置が含まれるページの列位置
        /// </summary>
        private int startColumn;

        /// <summary>
        /// クリップトリム開始時のマウス位置が含まれるページのステップ位置
        /// </summary>
        private int startStep;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="start">トリム操作に使用されるトリムハンドルをマウス左クリックした際のマウス位置</param>
        /// <param name="clip">トリム対象のクリップ</param>
        /// <param name="type">トリム操作に使用されたトリムハンドル種別</param>
        /// <param name="line">1段に配置できる最大ページ数</param>
        public ClipTrim(Point start, ClipData clip, Size editSize, GripTypes type, int line)
        {
            startPrintPosition = start;
            gripType = type;
            clipData = clip;
            this.editorialSize = editSize;
            this.line = line;
            switch (type)
            {
                case GripTypes.TrimLeft:
                    startPosition = new Point(clip.PageLeftTop.X, start.Y);
                    break;
                case GripTypes.TrimTop:
                    startPosition = new Point(start.X, clip.PageLeftTop.Y);
                    break;
                case GripTypes.TrimRight:
                    // The right edge is the left position plus the zoomed width; e.g.
                    // PageLeftTop.X 100, width 200 and ClipZoom 1.5 give 400.
                    startPosition = new Point(clip.PageLeftTop.X + clip.EditedData.EditedSize.Width * clipData.EditedData.ClipZoom, start.Y);
                    break;
                case GripTypes.TrimBottom:
                    startPosition = new Point(start.X, clip.PageLeftTop.Y + clip.EditedData.EditedSize.Height * clipData.EditedData.ClipZoom);
                    break;
                default:
                    startPosition = start;
                    break;
            }
            
            
            startPageIndex = ( int )( startPosition.Y / editorialSize.Height );
            startColumn = startPageIndex % this.line;
            startStep = startPageIndex / this.line;
            // トリム開始位置の座標記憶

            Point position = clipData.EditLeftTop;
            Size size = clipData.EditedData.EditedSize;
            editStartRect = new Rect(position, size);
            pageStartPoint = clipData.PageLeftTop;
        }
        /// <summary>
        /// 段縺れの下端のＹ座標を取得します。
        /// </summary>
        private double GetClipBottom(PositionConverter.PagePositionPoint pagePosition)
        {

            // Converts the pointer's page position at zoom 1.0 and adds the clip's edit-area top
            // and height, giving the Y that limits a bottom drag.
            Point nowPagePosition= PositionConverter.ConvertPageToPrintPoint(editorialSize, pagePosition, 1.0);

            return nowPagePosition.Y + clipData.EditLeftTop.Y + clipData.EditedData.EditedSize.Height;
        }
        /// <summary>
        /// クリップトリム処理
        /// </summary>
        /// <param name="pagePosition">クリップトリム終了ポイント、クリップトリムハンドルを離した際のマウス位置</param>
        
        public void Trim(PositionConverter.PagePositionPoint pagePosition)
        {

            // 始点と終点が同位置だったら、終了
            Point nowPosition = PositionConverter.ConvertPageToPrintPoint(editorialSize, pagePosition, 1.0);
            // A release at the exact start point leaves the clip unchanged.
            if (startPrintPosition == nowPosition)
            {
                return;
            }
            double clipBottom = GetClipBottom(pagePosition);
            if (nowPosition.Y > clipBottom && gripType == GripTypes.TrimBottom)
            {
                nowPosition.Y = clipBottom;
            }
            int pageIndex = pagePosition.PageNumber;
            Point position = pagePosition.PagePoint;
            int columnIndex = pageIndex % line;
            int stepIndex = pageIndex / line;

            // A pointer in a different column from the start page is pinned to the left edge (0)
            // or right edge (width - 1) of its page, so X can't jump across columns.
            if (columnIndex < startColumn)
            {
                position.X = 0;
            }
            else if (columnIndex > startColumn)
            {
                position.X = editorialSize.Width - 1;
            }

            //変形実施したクリップがイメージクリップの場合 
            if (clipData.GetClipType() == ClipTypes.Image)
            {
                //上下方向のトリムは現在のページを維持
                if (gripType == GripTypes.TrimTop || gripType == GripTypes.TrimBottom)
                {
                    // Vertical trims of an image use the pointer's own page to make Y absolute.
                    position.Y += (pageIndex * editorialSize.Height);
                }
                //左右方向のトリムは３ｘ３エリアから外れないように制限かける
                else
                {
                    if (stepIndex < startStep)
                    {
                        // Horizontal trims of an image take Y on the start page, or on the page
                        // one row (line pages) above or below it when the pointer's row differs.
                        position.Y += ((startPageIndex - line) * editorialSize.Height);
                    }
                    else if (stepIndex > startStep)
                    {
                        position.Y += ((startPageIndex + line) * editorialSize.Height);
                    }
                    else
                    {
                        position.Y += (startPageIndex * editorialSize.Height);
                    }
                }
            }
            //変形した結果がテキストの場合
            else
            {
                // Text clips keep Y on the start page: an earlier page pins to that page's top and
                // a later one to its last row; e.g. page height 1000 and start page 2 give 2000 or
                // 2999.
                if (pageIndex < startPageIndex)
                {
                    position.Y = (startPageIndex) * editorialSize.Height;
                }
                else if (pageIndex > startPageIndex)
                {
                    position.Y = (startPageIndex + 1) * editorialSize.Height - 1;
                }
                else
                {
                    position.Y += (startPageIndex * editorialSize.Height);
                }

            }

            // 移動差分検出
            Point difPoint = new Point();
            // The delta is absolute from the start edge, which is why each Trim call restarts from
            // the snapshot.
            difPoint.X = position.X - startPosition.X;
            difPoint.Y = position.Y - startPosition.Y;

            // クリップトリムハンドルの種別（左、上、下、右）で処理を振り分け
            switch (gripType)
            {
                case GripTypes.TrimLeft:
                    trimLeft(difPoint);
                    break;
                case GripTypes.TrimRight:
                    trimRight(difPoint);
                    break;
                case GripTypes.TrimTop:
                    trimTop(difPoint);
                    break;
                case GripTypes.TrimBottom:
                    trimBottom(difPoint);
                    break;
                default:
                    // Non-trim grips change nothing.
                    difPoint.X = 0;
                    difPoint.Y = 0;
                    break;
            }

            // クリップがテキストクリップならトリム後、SourceDataのOriginalSizeにサイズ情報を再設定します
            // （クリップに合成されるビットマップの基準にクリップサイズを使用していた影響を排除するため）
            if (clipData.GetClipType() == ClipTypes.Text)
            {
                clipData.EditedData.SourceData.OriginalSize = clipData.EditedData.EditedSize;
            }

            // クリップコントロールデータのページ情報を更新
            Size size = new Size(editorialSize.Width, editorialSize.Height);
            // The page number is recomputed from the new top, e.g. PageLeftTop.Y 2050 with page
            // height 1000 gives page 2, before control data is rebuilt for that page.
            clipData.PageNumber = (int)(clipData.PageLeftTop.Y / size.Height);
            clipData.SetClipControlData(size);
        }
        /// <summary>
        /// 左トリム処理
        /// </summary>
        /// <param name="difPoint">移動差分値</param>
        private void trimLeft(Point difPoint)
        {
            // _difPoint keeps the delta in page units for PageLeftTop, while difPoint is divided
            // by ClipZoom into edit units for EditLeftTop and size; e.g. a page delta of 30 at
            // ClipZoom 1.5 becomes 20.
            Point _difPoint = difPoint;
            difPoint.X /= clipData.EditedData.ClipZoom;
            difPoint.Y /= clipData.EditedData.ClipZoom;
            ClipTypes clipType = clipData.GetClipType();
            double minWidth = 0;
            if (clipType == ClipTypes.Text)
            {
                minWidth = ClipMinMaxInfo.minTextWidth;
            }
            else
            {
                minWidth = ClipMinMaxInfo.minImageWidth;
            }

            // 計算後のＸ座標
            double calcPosition = editStartRect.X + difPoint.X;
            // Ｘ座標の最大値を保持
            double maximum = editStartRect.Width + editStartRect.X - minWidth;

            // 検査対象値が最大・最小値の範囲外へ行かないように差分値を補正する
            if (maximum < calcPosition)
            {
                _difPoint.X = maximum - editStartRect.X;
                _difPoint.X *= clipData.EditedData.ClipZoom;
                difPoint.X = maximum - editStartRect.X;
            }
            // Image clips cannot extend left of the source's X = 0; text clips have no lower limit
            // here.
            if (0 > calcPosition && clipType != ClipTypes.Text)
            {
                difPoint.X = (-1.0) * (editStartRect.X);
                _difPoint.X = difPoint.X * clipData.EditedData.ClipZoom;
            }

            // For text clips EditLeftTop stays put; only the page position and width change.
            if (clipType != ClipTypes.Text)
            {
                // クリップのロケーションを差分値分だけ移動
                Point location = editStartRect.Location;
                location.X += difPoint.X;
                clipData.EditLeftTop = location;
            }
            
            Point position = pageStartPoint;
            position.X += _difPoint.X;
            clipData.PageLeftTop = position;

                            
            // クリップのサイズを差分値分だけ変更
            Size size = editStartRect.Size;
            if (clipType != ClipTypes.Text)
                size.Width -= difPoint.X;
            else
                size.Width -= difPoint.X;

            clipData.EditedData.EditedSize = size;
        }
        /// <summary>
        /// 上トリム処理
        /// </summary>
        /// <param name="difPoint">移動差分値</param>
        private void trimTop(Point difPoint)
        {
            // Works like the left trim on the vertical axis, with page-unit and edit-unit deltas
            // kept apart.
            Point _difPoint = difPoint;
            difPoint.X /= clipData.EditedData.ClipZoom;
            difPoint.Y /= clipData.EditedData.ClipZoom;
            ClipTypes clipType = clipData.GetClipType();
            double minHeight = 0;
            if (clipType == ClipTypes.Text)
            {
                minHeight = ClipMinMaxInfo.minTextHeight;
            }
            else
            {
                minHeight = ClipMinMaxInfo.minImageHeight;
            }

            // 検査値を取得する
            double calcPosition = editStartRect.Y + difPoint.Y;
            // The top may move down only until minHeight remains.
            double maximum = editStartRect.Height + editStartRect.Y - minHeight;

            // 検査対象値が最大・最小値の範囲外へ行かないように差分値を補正する
            if (maximum < calcPosition)
            {
                _difPoint.Y = maximum - editStartRect.Y;
                _difPoint.Y *= clipData.EditedData.ClipZoom;
                difPoint.Y = maximum - editStartRect.Y;
            }
            // Image clips cannot extend above the source's Y = 0.
            if (0 > calcPosition && clipType != ClipTypes.Text)
            {
                difPoint.Y = (-1.0) * (editStartRect.Y);
                _difPoint.Y = difPoint.Y * clipData.EditedData.ClipZoom;
            }

            if (clipType != ClipTypes.Text)
            {
                // クリップのロケーションを差分値分だけ移動
                Point location = editStartRect.Location;
                location.Y += difPoint.Y;
                clipData.EditLeftTop = location;
            }

            // The page-space top moves by the zoomed delta so the bottom edge stays where it was
            // on the page.
            Point position = pageStartPoint;
            position.Y += _difPoint.Y;
            clipData.PageLeftTop = position;

                  
            // クリップのサイズを差分値分だけ変更
            Size size = editStartRect.Size;
            if (clipType != ClipTypes.Text)
                size.Height -= difPoint.Y;
            else
                size.Height -= difPoint.Y;

            clipData.EditedData.EditedSize = size;
        }
        /// <summary>
        /// 右トリム処理
        /// </summary>
        /// <param name="difPoint">移動差分値</param>
        private void trimRight(Point difPoint)
        {
            // Only the width changes; the clip's position is untouched when the right edge moves.
            difPoint.X /= clipData.EditedData.ClipZoom;
            difPoint.Y /= clipData.EditedData.ClipZoom;
            ClipTypes clipType = clipData.GetClipType();
            double minWidth = 0;
            if (clipType == ClipTypes.Text)
            {
                minWidth = ClipMinMaxInfo.minTextWidth;
            }
            else
            {
                minWidth = ClipMinMaxInfo.minImageWidth;
            }
            double lim = 2560;

            // 検査対象の値取得
            double calcPosition = editStartRect.Width + difPoint.X;
            double maximum = 0;
            // Text width is capped at 2560; an image is capped so its right edge stays inside the
            // source, e.g. OriginalSize width 800 and EditLeftTop.X 100 allow at most 700.
            if (clipType == ClipTypes.Text)
            {
                maximum = lim;
            }
            else
            {
                maximum = clipData.EditedData.SourceData.OriginalSize.Width - clipData.EditLeftTop.X;
            }

            // 検査対象値が最大・最小値の範囲外へ行かないように差分値を補正する
            if (maximum < calcPosition)
            {
                difPoint.X = maximum - editStartRect.Width;
            }
            else if (minWidth > calcPosition)
            {
                // Below the minimum the delta is set so the width ends at exactly minWidth; e.g.
                // width 100, minWidth 20 and a delta of -120 become -80.
                difPoint.X = (-1.0) * (editStartRect.Width - minWidth);
            }

            // クリップのサイズを差分値分だけ変更
            Size size = editStartRect.Size;
            size.Width += difPoint.X;
            clipData.EditedData.EditedSize = size;
        }
        /// <summary>
        /// 下トリム処理
        /// </summary>
        /// <param name="difPoint">移動差分値</param>
        private void trimBottom(Point difPoint)
        {
            // ズームによってキャプチャされるポインタが変化するので、元のスケールにする
            difPoint.X /= clipData.EditedData.ClipZoom;
            difPoint.Y /= clipData.EditedData.ClipZoom;
            ClipTypes clipType = clipData.GetClipType();
            double minHeight = 0;
            if (clipType == ClipTypes.Text)
            {
                minHeight = ClipMinMaxInfo.minTextHeight;
            }
            else
            {
                minHeight = ClipMinMaxInfo.minImageHeight;
            }

            // Text height is capped at 10000, while image height is limited by the source height
            // below EditLeftTop.Y.
            double lim = 10000;

            // 検査対象の値取得
            double calcPosition = editStartRect.Height + difPoint.Y;
            double maximum = 0;
            if (clipType == ClipTypes.Text)
            {
                maximum = lim;
            }
            else
            {
                maximum = clipData.EditedData.SourceData.OriginalSize.Height - clipData.EditLeftTop.Y;
            }

            // 検査対象値が最大・最小値の範囲外へ行かないように差分値を補正する
            if (maximum < calcPosition)
            {
                difPoint.Y = maximum - editStartRect.Height;
            }
            else if (minHeight > calcPosition)
            {
                // A drag that would go under minHeight leaves the height at exactly minHeight.
                difPoint.Y = (-1.0) * (editStartRect.Height - minHeight);
            }

            // クリップのサイズを差分値分だけ変更
            Size size = editStartRect.Size;
            size.Height += difPoint.Y;
            clipData.EditedData.EditedSize = size;
        }
    }
}
