/*
 * Draws a paper rectangle with an inner printable rectangle and four grips, lets the user drag a
 * grip to move one margin edge, and reports the result. PaperSize and ShowMarginControl lay out
 * rectIn, the grips and the labels from PrintMargin. A drag works the other way: the preview mouse
 * handlers move rectIn and one grip, and UpdateMargin rebuilds PrintMargin from the rectangles. A
 * left press on a grip sets SizeChanging and gripPos and captures the mouse, each move raises
 * DragMarginChanging, and release converts PrintMargin to hundredths of an inch and raises
 * DragMarginChanged. PrintMargin is kept in control pixels at the current ViewZoom.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using TalvoNo.Utility;

namespace TalvoNo.Preview
{
    /// <summary>
    /// 印刷マージン設定
    /// </summary>
    public sealed class DragMarginChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 印刷マージン(１インチ比で設定)
        /// </summary>
        Thickness printMargin;

        /// <summary>
        /// 印刷マージン設定
        /// </summary>
        /// <param name="margin">印刷マージン</param>
        public DragMarginChangedEventArgs(Thickness margin)
        {
            // The control builds this from the result of UnitConverter.PixelToOnePercentOfInch, so
            // the value is in hundredths of an inch, not control pixels.
            printMargin = margin;
        }

        /// <summary>
        /// 印刷マージン
        /// </summary>
        public Thickness PrintMargin
        {
            get { return printMargin; }
        }
    }

    /// <summary>
    /// プレビューにより明示される印刷マージンエリアを示すUserControl
    /// </summary>
    public partial class PreviewMarginControl : UserControl
    {
        /// <summary>
        /// プレビューエリアに印刷マージンのエリアを明示するかの設定
        /// </summary>
        private bool _IsShowMarginArea;

        /// <summary>
        /// グリップ位置
        /// </summary>
        enum GripPos { Left, Top, Right, Bottom, None }

        /// <summary>
        /// 変更中か
        /// </summary>
        bool SizeChanging;

        /// <summary>
        /// ドラッグ開始時の座標
        /// マウス移動方向を取得するために使用
        /// </summary>
        Point ptMoveStart;

        /// <summary>
        /// ドラッグ開始時の座標
        /// 変更を行うか判断するために使用
        /// </summary>
        Point ptDragStart;

        /// <summary>
        /// グリップ位置
        /// </summary>
        GripPos gripPos = GripPos.None;

        /// <summary>
        /// 確保可能印刷エリアの最小値
        /// 単位：ピクセル
        /// </summary>
        double MinPrintArea = 100;

        /// <summary>
        /// 矢印の大きさ
        /// </summary>
        double ArrowSize = 22;

        /// <summary>
        /// プレビューエリアの大きさ
        /// </summary>
        Size _PaperSize = new Size(400, 600);
        /// <summary>
        /// プレビューエリアの大きさ
        /// 実際に表示されているコントロール上の大きさを示唆しているのではなく、
        /// 既に指定されているプレビューエリアの大きさを指定する。
        /// </summary>
        public Size PaperSize
        {
            get { return _PaperSize; }
            // Lays out the whole control from the new size and the current PrintMargin. rectOut
            // sits ArrowSize in from the top-left, and the control gets room for the arrow bands
            // around it.
            set
            {
                _PaperSize = value;
                // The extra pixel on the width is matched by the +1 in UpdateGeometry, so the clip
                // covers the same width as rectOut.
                rectOut.Width = value.Width + 1;
                rectOut.Height = value.Height;
                rectOut.Margin = new Thickness(ArrowSize, ArrowSize, 0, 0);
                // Example: a 400x600 paper gives a 488x644 control (400 + 4*22, 600 + 2*22).
                this.Width = value.Width + ArrowSize * 4;
                this.Height = value.Height + ArrowSize * 2;

                // If the margins do not fit in the new paper, rectIn, the grips and PrintMargin
                // keep their previous layout and no DragMarginChanging is raised.
                if (rectOut.Width - PrintMargin.Left - PrintMargin.Right < 0
                || rectOut.Height - PrintMargin.Top - PrintMargin.Bottom < 0)
                    return;

                // Example: width 401 and 10 px margins give rectIn 381 wide at left 32 (10 + 22).
                rectIn.Width = rectOut.Width - PrintMargin.Left - PrintMargin.Right;
                rectIn.Height = rectOut.Height - PrintMargin.Top - PrintMargin.Bottom;
                rectIn.Margin = new Thickness(PrintMargin.Left + ArrowSize, PrintMargin.Top + ArrowSize, 0, 0);

                // Grips are placed in control coordinates, about 10 px outside the edge of rectIn
                // they move.
                gripLeft.Margin = new Thickness(rectIn.Margin.Left - 10, 0, 0, 0);
                gripRight.Margin = new Thickness(rectIn.Margin.Left + 11 + rectIn.Width - ArrowSize, 0, 0, 0);
                gripTop.Margin = new Thickness(0, rectIn.Margin.Top - 10, 0, 0);
                gripBottom.Margin = new Thickness(0, rectIn.Margin.Top - 11 + rectIn.Height, 0, 0);

                // Rebuilds PrintMargin from the layout just set, refreshes the labels and raises
                // DragMarginChanging.
                UpdateMargin();
            }
        }

        /// <summary>
        /// 印刷マージン
        /// </summary>
        Thickness _PrintMargin = new Thickness(10);
        /// <summary>
        /// 印刷マージン
        /// </summary>
        public Thickness PrintMargin
        {
            get { return _PrintMargin; }
            // Only stores the value; rectIn and the grips move only when PaperSize is set or
            // ShowMarginControl is called.
            set { _PrintMargin = value; }
        }

        /// <summary>
        /// 最小印刷マージン
        /// </summary>
        Thickness _MinPrintMargin = new Thickness(5);
        /// <summary>
        /// 最小印刷マージン
        /// 変更する時にこれより小さくする事は出来ない
        /// </summary>
        public Thickness MinPrintMargin
        {
            get { return _MinPrintMargin; }
            // Used unscaled by the drag clamps, as control pixels between the edge of rectOut and
            // the edge of rectIn.
            set { _MinPrintMargin = value; }
        }

        /// <summary>
        /// マージンが変更された時のイベント
        /// マージンの変更が決定されてよる直前に発生する。
        /// </summary>
        public event EventHandler<DragMarginChangedEventArgs>
                DragMarginChanged = delegate { };

        /// <summary>
        /// マージン変更時のイベントである。
        /// ユーザがドラッグして印刷マージンを変更する時に発生する。
        /// すなわちツールバーからの変更ではこのイベントが発生しない。
        /// </summary>
        public event EventHandler DragMarginChanging = delegate { };

        /// <summary>
        /// 印刷マージンを変更可能かの設定
        /// 同じパネル上に印刷設定パネルが存在する時に、
        /// 重なった時にマージンラインが重なるのを防ぐために使用します。
        /// </summary>
        bool _IsActivate = true;

        /// <summary>
        /// 印刷マージンを変更可能かの設定
        /// 同じパネル上に印刷設定パネルが存在する時に、
        /// 重なった時にマージンラインが重なるのを防ぐために使用します。
        /// </summary>
        public bool IsActivate
        {
            get { return _IsActivate; }
            set
            {
                _IsActivate = value;
                // Hidden rather than Collapsed, so the grips keep their place in layout and can be
                // shown again without moving.
                if (_IsActivate)
                {
                    gripLeft.Visibility = Visibility.Visible;
                    gripTop.Visibility = Visibility.Visible;
                    gripRight.Visibility = Visibility.Visible;
                    gripBottom.Visibility = Visibility.Visible;
                }
                else
                {
                    gripLeft.Visibility = Visibility.Hidden;
                    gripTop.Visibility = Visibility.Hidden;
                    gripRight.Visibility = Visibility.Hidden;
                    gripBottom.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// 印刷マージンエリアの表示
        /// </summary>
        public bool IsShowMarginArea
        {
            get { return _IsShowMarginArea; }
            set
            {
                // The same semi-transparent black fill is set at the start of a drag, so the
                // shaded margin band looks alike in both cases.
                _IsShowMarginArea = value;
                if (_IsShowMarginArea)
                {
                    rectOut.Visibility = Visibility.Visible;
                    rectIn.Visibility = Visibility.Visible;

                    rectOut.Fill = new SolidColorBrush(Color.FromArgb(100, 00, 00, 00));
                }
                else
                {
                    // Hiding also hides the four labels, which a drag may have left visible.
                    rectOut.Visibility = Visibility.Hidden;
                    rectIn.Visibility = Visibility.Hidden;
                    labelLeft.Visibility = Visibility.Hidden;
                    labelTop.Visibility = Visibility.Hidden;
                    labelRight.Visibility = Visibility.Hidden;
                    labelBottom.Visibility = Visibility.Hidden;
                    rectOut.Fill = null;
                }
            }
        }

        /// <summary>
        /// ズーム値
        /// </summary>
        double viewZoom = 1.0;

        /// <summary>
        /// Viewer側で設定されているズーム値を与える必要がある。
        /// </summary>
        public double ViewZoom
        {
            get { return viewZoom; }
            // The value is also handed to ConvertorPixelToMilliMargin, so other users of that
            // class work at the same zoom.
            set
            {
                viewZoom = value;
                ConvertorPixelToMilliMargin.ViewZoom = value;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PreviewMarginControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// グリップからのイベントで変更モードを開始する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a press on a grip starts a drag, and nothing is done while IsActivate has
            // hidden them, since a hidden grip is never under the mouse.
            if (gripLeft.IsMouseOver || gripTop.IsMouseOver ||
                gripRight.IsMouseOver || gripBottom.IsMouseOver)
            {
                SizeChanging = true;
            }
            else return;
            // The checks run in order without else, so if grips overlap the last one under the
            // mouse decides gripPos.
            if (gripLeft.IsMouseOver)
            {
                gripPos = GripPos.Left;
                this.Cursor = Cursors.SizeWE;
            }
            if (gripTop.IsMouseOver)
            {
                gripPos = GripPos.Top;
                this.Cursor = Cursors.SizeNS;
            }
            if (gripRight.IsMouseOver)
            {
                gripPos = GripPos.Right;
                this.Cursor = Cursors.SizeWE;
            }
            if (gripBottom.IsMouseOver)
            {
                gripPos = GripPos.Bottom;
                this.Cursor = Cursors.SizeNS;
            }
            // SizeChanging is always true here, because the method returned above otherwise.
            if (SizeChanging)
                // 設定画面に表示されたイメージのフィトバック
                rectOut.Fill = new SolidColorBrush(Color.FromArgb(100, 00, 00, 00));
            
            if (SizeChanging)
            {
                // Both start points are taken in the same frame as later GetPosition(null) calls;
                // only differences between them are used, so the origin does not matter.
                ptDragStart = ptMoveStart = e.GetPosition(null);
                // Capturing keeps move and up events coming to this control when the mouse leaves
                // it during the drag.
                this.CaptureMouse();
                // 印刷範囲と印刷マージンを明示
                rectOut.Visibility = Visibility.Visible;
                rectIn.Visibility = Visibility.Visible;
                labelLeft.Visibility = Visibility.Visible;
                labelTop.Visibility = Visibility.Visible;
                labelRight.Visibility = Visibility.Visible;
                labelBottom.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// サイズ変更が発生したか判断する。
        /// 変更が発生していない場合は、メッセージを送付する必要がない。
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        bool IsSizeChanged(MouseButtonEventArgs e)
        {
            // Compares the release point with ptDragStart along the axis the grip moves, so
            // movement across that axis does not count as a change.
            bool ret = false;
            Point pt = e.GetPosition(null);
            switch (gripPos)
            {
                case GripPos.Left:
                case GripPos.Right:
                    if (pt.X != ptDragStart.X) ret = true;
                    break;
                case GripPos.Top:
                case GripPos.Bottom:
                    if (pt.Y != ptDragStart.Y) ret = true;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// グリップ上でマウスのドラッグが終了したイベント
        /// グリップの移動を終了する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release that did not start on a grip is ignored and leaves capture and cursor
            // alone.
            if (!SizeChanging)
                return;
            if (SizeChanging)
            {
                // 画面上のサイズをポイント+１インチ基準で変換する

                // 枠部分を除いたサイズ
                Thickness temp = PrintMargin;
                // Undoes the zoom first, so the reported margin does not depend on how far the
                // preview is zoomed.
                temp.Left /= ViewZoom;
                temp.Top /= ViewZoom;
                temp.Right /= viewZoom;
                temp.Bottom /= viewZoom;

                // １／１００インチ比に変換する
                Thickness pos = UnitConverter.PixelToOnePercentOfInch(temp,
                    ApplicationConfigurations.ApplicationXDpi, ApplicationConfigurations.ApplicationYDpi);

                // With no movement along the grip axis the event is still raised but with null
                // arguments, so every handler must accept a null e.
                if (IsSizeChanged(e))
                {
                    DragMarginChangedEventArgs ev = new DragMarginChangedEventArgs(pos);
                    DragMarginChanged((this), ev);
                }
                else DragMarginChanged((this), null);
            }
            // Releasing capture and clearing the fill end the drag state set by the press handler.
            if (this.IsMouseCaptured)
                this.ReleaseMouseCapture();
            rectOut.Fill = null;
            SizeChanging = false;
            this.Cursor = null;

            // 印刷範囲の明示を戻す
            rectOut.Visibility = Visibility.Hidden;
            rectIn.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// ドラグ中の移動時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moves outside a drag are ignored.
            if (!SizeChanging)
                return;
            Point pt = e.GetPosition(null);

            // Thickness is a struct, so the Set methods get a copy and must assign rectIn.Margin
            // back for a change to take effect.
            Thickness outMargin = rectIn.Margin;

            // gripPos selects one edge, and each Set method returns the point after clamping.
            switch (gripPos)
            {
                case GripPos.Left:
                    pt = SetLeftMargin(gripPos, pt, outMargin);
                    break;
                case GripPos.Top:
                    pt = SetTopMargin(gripPos, pt, outMargin);
                    break;
                case GripPos.Right:
                    pt = SetRightMargin(gripPos, pt, outMargin);
                    break;
                case GripPos.Bottom:
                    pt = SetBottomMargin(gripPos, pt, outMargin);
                    break;
            }
            
            // Reclips rectOut so the shaded band follows the new position of rectIn.
            UpdateGeometry();
            // Storing the clamped point makes each move apply only the change since the last
            // accepted position, so motion past a limit moves nothing.
            ptMoveStart = pt;   // 一回分のマウス移動は行った。
            // Recomputes PrintMargin from the moved rectangle, refreshes the labels and raises
            // DragMarginChanging on every move.
            UpdateMargin();
        }

        /// <summary>
        /// エリアのサイズが変更されたら図形の描画を更新する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the clip in step when layout changes the control size.
            UpdateGeometry();
        }

        /// <summary>
        /// 初期化の時に破線を描く
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // 印刷可能エリア（破線と印刷範囲）の初期化
            rectIn.Stroke = new SolidColorBrush(Color.FromRgb(0, 0, 0));
            // A dashed outline of three pixels on, three pixels off with round caps marks the
            // printable edge.
            rectIn.StrokeDashArray = new DoubleCollection() { 3, 3 };
            rectIn.StrokeDashCap = PenLineCap.Round;
        }

        /// <summary>
        /// コントロール外でマウスのキャプチャが失われた時
        /// 通常であれはここが使用されることはないが、動作継続が不能になったら
        /// グラフィックエリアの色を戻すようにする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Resets the drag state and hides the labels, without raising DragMarginChanged.
            rectOut.Fill = null;
            SizeChanging = false;
            this.Cursor = null;
            // 印刷範囲と印刷マージンの明示を戻す
            rectOut.Visibility = Visibility.Hidden;
            rectIn.Visibility = Visibility.Hidden;

            labelLeft.Visibility = Visibility.Hidden;
            labelTop.Visibility = Visibility.Hidden;
            labelRight.Visibility = Visibility.Hidden;
            labelBottom.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 左マージンをドラグで変更する時の処理
        /// </summary>
        /// <param name="pos">グリップ位置</param>
        /// <param name="pt">マウスのドロップ位置</param>
        /// <param name="tk">Rectangleの位置と外周</param>
        /// <returns>調整後の変更位置</returns>
        Point SetLeftMargin(GripPos pos, Point pt, Thickness tk)
        {
            // 指定範囲以下の白紙部分の大きさになる場合は調整
            if (rectIn.Width - (pt.X - ptMoveStart.X) < MinPrintArea * ViewZoom)
                pt.X = rectIn.Width + ptMoveStart.X - MinPrintArea * ViewZoom;
            // 外周と設定マージンの差を計算
            if (tk.Left + (pt.X - ptMoveStart.X) < rectOut.Margin.Left + MinPrintMargin.Left)
            {
                Thickness outTk = rectOut.Margin;
                pt.X = outTk.Left + MinPrintMargin.Left + ptMoveStart.X - tk.Left;
            }
            // Two clamps run first: the width of rectIn may not fall below MinPrintArea scaled by
            // ViewZoom, and the left edge may not come nearer rectOut than MinPrintMargin.Left.
            // Example: width 150, zoom 1, ptMoveStart.X 200 and pt.X 260 would leave 90, so pt.X
            // becomes 250 and the width 100. When both clamps apply, the margin clamp runs last
            // and wins.
            tk.Left += pt.X - ptMoveStart.X;
            // Moving the left edge right shrinks the width by the same amount, so the right edge
            // stays put.
            rectIn.Width -= pt.X - ptMoveStart.X;
            // 座標位置を変更する（移動した座標位置を置いておくだけ、各モジュールあそれなりに行う）
            rectIn.Margin = tk;
            // ピンポジションも変更する
            Thickness gm = gripLeft.Margin;
            // The grip moves by the same clamped amount as the edge.
            gm.Left += (pt.X - ptMoveStart.X);

            gripLeft.Margin = gm;

            // The clamped point goes back to the mouse handler, which keeps it as ptMoveStart.
            return pt;
        }

        /// <summary>
        /// 上マージンをドラグで変更する時の処理
        /// </summary>
        /// <param name="pos">グリップ位置</param>
        /// <param name="pt">マウスのドロップ位置</param>
        /// <param name="tk">Rectangleの位置と外周</param>
        /// <returns>調整後の変更位置</returns>
        Point SetTopMargin(GripPos pos, Point pt, Thickness tk)
        {
            // 指定範囲以下の白紙部分の大きさになる場合は調整
            if (rectIn.Height - (pt.Y - ptMoveStart.Y) < MinPrintArea * ViewZoom)
                pt.Y = rectIn.Height + ptMoveStart.Y - MinPrintArea * ViewZoom;

            // 外周と設定マージンの差を計算
            if (tk.Top + (pt.Y - ptMoveStart.Y) < rectOut.Margin.Top + MinPrintMargin.Top)
            {
                Thickness outTk = rectOut.Margin;
                pt.Y = outTk.Top + MinPrintMargin.Top + ptMoveStart.Y - tk.Top;
            }

            // Works like SetLeftMargin on the vertical axis: the height is kept at least
            // MinPrintArea times ViewZoom and the top stays MinPrintMargin.Top below rectOut, then
            // the top edge moves and the height shrinks by the same amount.
            tk.Top += pt.Y - ptMoveStart.Y;
            rectIn.Height -= pt.Y - ptMoveStart.Y;
            // 座標位置を変更する（移動した座標位置を置いておくだけ、各モジュールあそれなりに行う）
            rectIn.Margin = tk;
            // ピンポジションも変更する
            Thickness gm = gripTop.Margin;
            // The top grip follows the clamped move.
            gm.Top += (pt.Y - ptMoveStart.Y);
            gripTop.Margin = gm;

            return pt;
        }

        /// <summary>
        /// 右マージンをドラグで変更する時の処理
        /// </summary>
        /// <param name="pos">グリップ位置</param>
        /// <param name="pt">マウスのドロップ位置</param>
        /// <param name="tk">Rectangleの位置と外周</param>
        /// <returns>調整後の変更位置</returns>
        Point SetRightMargin(GripPos pos, Point pt, Thickness tk)
        {
            // 指定範囲以下の白紙部分の大きさになる場合は調整
            if (rectIn.Width + (pt.X - ptMoveStart.X) < MinPrintArea * ViewZoom)
                pt.X = MinPrintArea * ViewZoom - rectIn.Width + ptMoveStart.X;

            // 外周と設定マージンの差を計算
            Thickness inTk = rectIn.Margin;

            // Only the width grows or shrinks here, so the left edge of rectIn stays put. This
            // clamp keeps the right edge at least MinPrintMargin.Right inside the right side of
            // rectOut. It runs after the minimum-width clamp and wins over it.
            if (inTk.Left + rectIn.Width + (pt.X - ptMoveStart.X) > (rectOut.Margin.Left + rectOut.Width) - MinPrintMargin.Right)
            {
                Thickness outTk = rectOut.Margin;
                // Solving the test for pt.X puts the right edge exactly on the limit.
                pt.X = outTk.Left + rectOut.Width - MinPrintMargin.Right - rectIn.Margin.Left - rectIn.Width + ptMoveStart.X;
            }
            // The right grip then moves by the same clamped delta.
            rectIn.Width += pt.X - ptMoveStart.X;
            // ピンポジションも変更する
            Thickness gm = gripRight.Margin;
            gm.Left += (pt.X - ptMoveStart.X);
            gripRight.Margin = gm;

            return pt;
        }

        /// <summary>
        /// 下マージンをドラグで変更する時の処理
        /// </summary>
        /// <param name="pos">グリップ位置</param>
        /// <param name="pt">マウスのドロップ位置</param>
        /// <param name="tk">Rectangleの位置と外周</param>
        /// <returns>調整後の変更位置</returns>
        Point SetBottomMargin(GripPos pos, Point pt, Thickness tk)
        {
            // 指定範囲以下の白紙部分の大きさになる場合は調整
            if (rectIn.Height + (pt.Y - ptMoveStart.Y) < MinPrintArea * ViewZoom)
                pt.Y = MinPrintArea * ViewZoom - rectIn.Height + ptMoveStart.Y;

            // 外周と設定マージンの差を計算
            Thickness inTk = rectIn.Margin;

            // Works like SetRightMargin vertically: after the minimum-height clamp, this keeps the
            // bottom edge at least MinPrintMargin.Bottom inside the bottom of rectOut, and only
            // the height changes.
            if (inTk.Top + rectIn.Height + (pt.Y - ptMoveStart.Y) > (rectOut.Margin.Top + rectOut.Height) - MinPrintMargin.Bottom)
            {
                Thickness outTk = rectOut.Margin;
                pt.Y = outTk.Top + rectOut.Height - MinPrintMargin.Bottom - rectIn.Margin.Top - rectIn.Height + ptMoveStart.Y;
            }
            // The top of rectIn is unchanged, so the bottom edge moves by the clamped delta.
            rectIn.Height += pt.Y - ptMoveStart.Y;

            // ピンポジションも変更する
            Thickness gm = gripBottom.Margin;
            // The bottom grip follows the same delta.
            gm.Top += (pt.Y - ptMoveStart.Y);
            gripBottom.Margin = gm;

            return pt;
        }

        /// <summary>
        /// PrintMarginの値を更新する
        /// </summary>
        void UpdateMargin()
        {
            // PrintMarginを作る
            PrintMargin = new Thickness(
                rectIn.Margin.Left - rectOut.Margin.Left,
                rectIn.Margin.Top - rectOut.Margin.Top,
                rectOut.Width - rectIn.Width - rectIn.Margin.Left + ArrowSize,
                rectOut.Height - rectIn.Height - rectIn.Margin.Top + ArrowSize);

            // The margins are measured from the edges of rectIn, with ArrowSize cancelling the
            // offset of rectOut. Example: rectOut 401 wide, rectIn 381 wide at left 32 gives right
            // = 401 - 381 - 32 + 22 = 10.
            SetLabelPos();
            // 呼び出し元に更新することを教える
            DragMarginChanging(this, EventArgs.Empty);
        }

        /// <summary>
        /// 印刷範囲をユーザに明示するためのGemetoryクラスを作る。
        /// </summary>
        void UpdateGeometry()
        {
            // Exclude subtracts Geometry2 from Geometry1, so only the band between the two
            // rectangles keeps the fill of rectOut.
            CombinedGeometry combGeo = new CombinedGeometry();
            combGeo.GeometryCombineMode = GeometryCombineMode.Exclude;

            // 全エリアを一致
            combGeo.Geometry1 = new RectangleGeometry(new Rect(0, 0, rectOut.Width + 1, rectOut.Height));
            // rectIn.Margin is in control coordinates but the clip is in rectOut coordinates, so
            // ArrowSize is subtracted to shift the inner rectangle into them.
            combGeo.Geometry2 = new RectangleGeometry(
                new Rect(rectIn.Margin.Left - ArrowSize, rectIn.Margin.Top - ArrowSize, rectIn.Width, rectIn.Height));
            rectOut.Clip = combGeo;
        }


        /// <summary>
        /// PrintMarginで計算された位置を元に座標位置を直す
        /// </summary>
        void UpdateControlPos()
        {
            // Margins that do not fit the paper leave the whole layout as it was.
            if (rectOut.Width - PrintMargin.Left - PrintMargin.Right < 0
            || rectOut.Height - PrintMargin.Top - PrintMargin.Bottom < 0)
                return;

            // Rebuilds rectIn from PrintMargin, the reverse of UpdateMargin.
            rectIn.Width = rectOut.Width - PrintMargin.Left - PrintMargin.Right;
            rectIn.Height = rectOut.Height - PrintMargin.Top - PrintMargin.Bottom;
            rectIn.Margin = new Thickness(PrintMargin.Left + ArrowSize, PrintMargin.Top + ArrowSize, 0, 0);

            // PrintMargin is not recomputed and no DragMarginChanging is raised here, unlike in
            // the PaperSize setter.
            SetLabelPos();

            // The 10 px and ArrowSize offsets put each grip just outside its edge and in the arrow band.
            // These differ from the offsets the PaperSize setter uses.
            gripLeft.Margin = new Thickness(rectIn.Margin.Left - 10, rectOut.Margin.Top - ArrowSize, 0, 0);
            // The top and bottom grips sit at the left of the arrow band, and the left and right
            // grips at its top.
            gripTop.Margin = new Thickness(rectOut.Margin.Left - ArrowSize, rectIn.Margin.Top - 10, 0, 0);
            gripRight.Margin = new Thickness(rectIn.Margin.Left + rectIn.Width - 10, rectOut.Margin.Top - ArrowSize, 0, 0);
            gripBottom.Margin = new Thickness(rectOut.Margin.Left - ArrowSize, rectIn.Margin.Top + rectIn.Height - 10, 0, 0);
        
            // Reclips so the shaded band matches the rebuilt rectangles.
            UpdateGeometry();
        }

        /// <summary>
        /// ラベルの位置を再設定し、外周エリアのサイズを計算する
        /// </summary>
        private void SetLabelPos()
        {
            // 外周エリアのサイズを再計算する
            rectMarginLeft.Width = PrintMargin.Left;
            // The four margin rectangles are sized from PrintMargin and rectIn: side strips as
            // tall as rectIn, top and bottom strips as wide as it.
            rectMarginLeft.Height = rectIn.Height;

            rectMarginTop.Width = rectIn.Width;
            rectMarginTop.Height = PrintMargin.Top;

            rectMarginRight.Width = PrintMargin.Right;
            rectMarginRight.Height = rectIn.Height;

            rectMarginBottom.Width = rectIn.Width;
            rectMarginBottom.Height = PrintMargin.Bottom;

            // ActualWidth and ActualHeight come from the last layout pass, so before the labels
            // are laid out they are zero and the wide-margin branches are chosen.
            double vx, vy;

            // Left
            Size size = new Size(labelLeft.ActualWidth, labelLeft.ActualHeight);
            // A label wider than the band is centred on it; otherwise it sits 5 px to the left of
            // rectIn. Example: band 10, label 30 gives vx = (10 - 30) / 2 + 22 = 12, centred on 22
            // to 32.
            if (rectMarginLeft.Width < size.Width)
                vx = (rectMarginLeft.Width - size.Width) / 2 + ArrowSize;
            else
                vx = rectIn.Margin.Left - size.Width - 5;

            // Side labels are centred vertically on rectIn.
            vy = rectIn.Margin.Top + (rectIn.Height - size.Height) / 2;
            labelLeft.Margin = new Thickness(vx, vy, 0, 0);

            // Right
            size = new Size(labelRight.ActualWidth, labelLeft.ActualHeight);
            // Like the left label, centred on the band when it does not fit, else 5 px right of
            // rectIn.
            if (rectMarginRight.Width < size.Width)
                vx = (rectMarginRight.Width - size.Width) / 2 + rectIn.Margin.Left + rectIn.Width;
            else
                vx = rectIn.Margin.Left + rectIn.Width + 5;

            vy = rectIn.Margin.Top + (rectIn.Height - size.Height) / 2;
            labelRight.Margin = new Thickness(vx, vy, 0, 0);

            // Top
            size = new Size(labelTop.ActualWidth, labelTop.ActualHeight);
            // Top and bottom labels are centred horizontally on rectIn.
            vx = (rectIn.Width - size.Width) / 2 + rectIn.Margin.Left;
            // Too low a band, one that cannot hold the label height plus 5 px, centres the label
            // on it; otherwise the label sits ArrowSize above rectIn.
            if (rectMarginTop.Height < size.Height + 5)
                vy = (rectMarginTop.Height - size.Height) / 2 + ArrowSize;
            else
                vy = rectIn.Margin.Top - ArrowSize;

            labelTop.Margin = new Thickness(vx, vy, 0, 0);

            // Bottom
            size = new Size(labelBottom.ActualWidth, labelRight.ActualHeight);
            vx = (rectIn.Width - size.Width) / 2 + rectIn.Margin.Left;
            // Centred in a band too low for the label plus 5 px, otherwise 5 px below rectIn.
            if (rectMarginBottom.Height < size.Height + 5)
                vy = (rectMarginBottom.Height - size.Height) / 2 + rectIn.Margin.Top + rectIn.Height;
            else
                vy = rectIn.Margin.Top + rectIn.Height + 5;

            labelBottom.Margin = new Thickness(vx, vy, 0, 0);
        }
   
        /// <summary>
        /// プレビューマージンが表示され状態になる時に、
        /// エリア値をPrintMarginで与えられた物理座標に位置する事をイメージにあわせ
        /// </summary>
        public void ShowMarginControl()
        {
            // Lays out rectIn, the grips and the labels from the current PrintMargin, so a value
            // set through PrintMargin becomes visible.
            UpdateControlPos();
        }
    }
}
