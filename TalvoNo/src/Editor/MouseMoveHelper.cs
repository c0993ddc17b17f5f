/*
 * Turns left-button mouse input on the editor canvas into clip selection, move and resize edits,
 * rubber-band range selection and drag auto-scroll, keeping shared state in the given
 * MainCanvasData. A press on empty space stores a range anchor in data.MousePosition. A press on a
 * clip builds an EditManager and captures the mouse. Moves then call TrackClip or grow the
 * selection rectangle. Release frees the capture, and the resulting LostMouseCapture commits the
 * final TrackClip or clears the rectangle. A double click only sets a flag, which the next
 * button-up turns into a text-clip notification.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace TalvoNo.Editor
{
    /// <summary>
    /// クリップ移動ヘルパー
    /// </summary>
    internal class MouseMoveHelper
    {
        #region   追加 の開始 2009/11/14

        /// <summary>
        /// Raised with the current selected clip list as sender, or null when the selection was
        /// cleared; the event args are always null.
        /// </summary>
        public event EventHandler OnActiveClip = delegate { };

        /// <summary>
        /// Raised from MouseLeftButtonUp after a double click, with the hit text ClipData as
        /// sender.
        /// </summary>
        public event EventHandler OnDoubleClickTextClip = delegate { };

        /// <summary>
        /// Raised on each drag-scroll timer tick with how far the pointer is past the ScrollViewer
        /// edge.
        /// </summary>
        public event EventHandler<DragScrollEventArgs> DragScroll = delegate { };

        /// <summary>
        /// Raised after each intermediate TrackClip during a drag, once data.PageCount has been
        /// updated.
        /// </summary>
        public event EventHandler OnUpdataPageDataCollection = delegate { };

        #endregion 追加 の終了 2009/11/14
        #region フィールド

        /// <summary>
        /// メインデータ
        /// </summary>
        private MainCanvasData data;

        /// <summary>
        /// キャンバス
        /// </summary>
        private UserControl mainCanvas;

        /// <summary>
        /// ドラッグスクロール用タイマー
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// ダブルクリック判定用フラグ
        /// </summary>
        private bool isDoubleClick;

        /// <summary>
        /// マウスボタン押下位置
        /// </summary>
        private Point leftButtonDownPos;

        #endregion フィールド

        #region プロパティ

        #endregion プロパティ

        #region パブリック メソッド

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="canvasData">キャンバスデータ</param>
        public MouseMoveHelper(MainCanvasData canvasData, UserControl control)
        {
            this.data = canvasData;
            // All positions are taken relative to this control, and it is the element that
            // captures the mouse.
            this.mainCanvas = control;
        }

        /// <summary>
        /// マウス左クリック マウスボタン押下時の処理
        /// </summary>
        /// <param name="e">イベント引数</param>
        /// <param name="canvasSize">キャンバスのサイズ</param>
        public void MouseLeftButtonDown(MouseButtonEventArgs e, Size canvasSize, bool eviction)
        {
            // While an arrow-key move is running, presses are ignored so the two move modes never
            // overlap.
            if (this.data.MoveMode == ClipMoveMode.ArrowKey)
            {
                return;
            }

            // Kept so LostMouseCapture can tell a plain click, released at the same point, from a
            // real drag.
            this.leftButtonDownPos = e.GetPosition(this.mainCanvas);

            // マウスボタン押下フラグ
            this.data.LButtonDown = true;

            // 挿入文字・画像の場合
            if (this.data.TempClipCreator != null)
            {
                // An in-progress insertion gets the press first; if the call left TempClipCreator
                // null, the press ends here.
                this.data.TempClipCreator.OnMouseLeftButtonDown(e.GetPosition(this.mainCanvas), this.data.MoveRange);

                if (this.data.TempClipCreator == null)
                {
                    return;
                }
            }

            // 文字・画像の挿入処理の場合
            if (this.data.TempClipCreator != null)
            {
                // While text or an image is being placed, the press belongs to the insertion and
                // no clip is hit-tested.
                if (this.data.TempClipCreator.IsInsertingText || this.data.TempClipCreator.IsInsertingImage)
                {
                    return;
                }
            }

            GripTypes gripType = GripTypes.None;
            // Yields -1 for empty space, missing helpers or a selected clip still loading;
            // gripType tells which part of the clip was hit.
            int clipId = this.GetActiveClipID(e, out gripType, eviction);

            // An empty-space press clears the selection and starts rubber-band selection. A
            // MousePosition other than (-1,-1) marks this mode for MouseMove and LostMouseCapture.
            if (clipId == -1)
            {
                this.data.ClipListHelper.ClearSelection();
                this.OnActiveClip(null, null);
                this.mainCanvas.InvalidateVisual();
                //キャプチャー開始
                this.data.MousePosition = e.GetPosition(this.mainCanvas);
                this.mainCanvas.CaptureMouse();
                return;
            }

            // Ctrlキーが押されている場合
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // Ctrl toggles: Nomal becomes Active and demotes the previous Active clip to
                // Selected. Active becomes Nomal and another selected clip is promoted. Selected
                // becomes Active.
                var clipData = this.data.ClipListHelper.GetClipDataFromID(clipId);
                if (clipData != null)
                {
                    // 非選択状態の画像クリップ
                    if (clipData.SelectedState == ClipSelectedState.Nomal)
                    {
                        // 現在アクティブなクリップをactiveからselectへ
                        var activeClip = this.data.ClipListHelper.GetActiveClip();
                        if (activeClip != null)
                        {
                            activeClip.SelectedState = ClipSelectedState.Selected;
                        }

                        // クリックした画像クリップをactiveに
                        this.data.ClipListHelper.SetSelectedState(clipId, ClipSelectionMode.Normal, ClipSelectedState.Active);
                    }
                    // Activeなクリップ
                    else if (clipData.SelectedState == ClipSelectedState.Active)
                    {
                        this.data.ClipListHelper.SetSelectedState(clipId, ClipSelectionMode.Normal, ClipSelectedState.Nomal);

                        var oldActiveClips = this.data.ClipListHelper.GetSelectedClipList();
                        if (oldActiveClips.Count > 0)
                        {
                            // Z軸が小さい選択状態のクリップをアクティブにする
                            ClipSort.SortByZOrderAscending(oldActiveClips);
                            // After the ascending Z sort, the last entry is the selected clip with
                            // the highest Z order, and it becomes Active. Example: Z orders 2, 5,
                            // 3 sort to 2, 3, 5, so the clip at 5 wins.
                            int newActiveClipId = oldActiveClips[oldActiveClips.Count - 1].GetID();
                            this.data.ClipListHelper.SetSelectedState(newActiveClipId, ClipSelectionMode.Normal, ClipSelectedState.Active);
                        }
                    }
                    // 選択状態の画像クリップ
                    else if (clipData.SelectedState == ClipSelectedState.Selected)
                    {
                        // 現在アクティブなクリップをselectからactiveへ
                        var oldActiveClip = this.data.ClipListHelper.GetActiveClip();
                        if (oldActiveClip != null)
                        {
                            oldActiveClip.SelectedState = ClipSelectedState.Selected;
                        }

                        // クリックした画像クリップをactiveに
                        this.data.ClipListHelper.SetSelectedState(clipId, ClipSelectionMode.Normal, ClipSelectedState.Active);
                    }
                }

                // アクティブクリップIDの更新を通知
                this.OnActiveClip(this.data.ClipListHelper.GetSelectedClipList(), null);
            }
            else
            {
                // Without Ctrl, pressing an unselected clip replaces the selection. Pressing an
                // already selected clip keeps the whole selection so it can be dragged as a group.
                if (this.data.ClipListHelper.GetClipSelectedState(clipId) == ClipSelectedState.Nomal)
                {
                    this.data.ClipListHelper.ClearSelection();
                    this.data.ClipListHelper.SetSelectedState(clipId, ClipSelectionMode.Normal, ClipSelectedState.Active);
                    this.OnActiveClip(this.data.ClipListHelper.GetSelectedClipList(), null);
                }
            }

            // A resize or trim handle acts on one clip only, so the selection is narrowed to the
            // clip that owns the handle.
            if (gripType != GripTypes.Move)
            {
                if (gripType != GripTypes.None)
                {
                    this.data.ClipListHelper.ClearSelection();
                    this.data.ClipListHelper.SetSelectedState(clipId, ClipSelectionMode.Normal, ClipSelectedState.Active);
                    this.OnActiveClip(this.data.ClipListHelper.GetSelectedClipList(), null);
                }
            }

            // Stored for MouseMove, which marks selected clips as captured with this grip type.
            this.data.ClipGripType = gripType;

            // 移動を管理するマネージャクラスを生成
            this.data.EditManager = new EditManager(this.data.ClipListHelper, this.data.PageManager, canvasSize, gripType, this.data.MoveRange, this.data.EditorElement);
            // A new EditManager is built on every press. MouseMove skips tracking while the
            // pointer is still at its MoveStartPos.
            this.data.EditManager.SetTrackStartInfo(e.GetPosition(this.mainCanvas), false, false);
            this.data.EditorElement.ClipMoving = true;
            // Mouse mode lets MouseMove track the drag; ArrowKey mode would make both handlers
            // return early.
            this.data.MoveMode = ClipMoveMode.Mouse;

            this.ChangeCursor(e.MouseDevice, e.Timestamp, MouseButton.Left, eviction);

            // Capture keeps moves and the release coming to this control even off the canvas,
            // which drag scrolling depends on.
            this.mainCanvas.CaptureMouse();

            this.mainCanvas.InvalidateVisual();
        }

        /// <summary>
        /// マウス左クリック ダブルクリック時の処理
        /// </summary>
        /// <param name="e">イベント引数</param>
        public void MouseDoubleClick(MouseButtonEventArgs e, bool eviction)
        {
            // Only flags the double click; the text-clip handling runs in the next
            // MouseLeftButtonUp, after the button is released.
            this.isDoubleClick = true;

            GripTypes gripType = GripTypes.None;
            int clipId = this.GetActiveClipID(e, out gripType, eviction);

            // Ctrl plus double click deselects the clip under the pointer and promotes the
            // highest-Z remaining selected clip, as in the Ctrl press branch.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                this.data.ClipListHelper.SetSelectedState(clipId, ClipSelectionMode.Normal, ClipSelectedState.Nomal);

                var oldActiveClips = this.data.ClipListHelper.GetSelectedClipList();
                if (oldActiveClips.Count > 0)
                {
                    // Z軸が小さい選択状態のクリップをアクティブにする
                    ClipSort.SortByZOrderAscending(oldActiveClips);
                    int newActiveClipId = oldActiveClips[oldActiveClips.Count - 1].GetID();
                    this.data.ClipListHelper.SetSelectedState(newActiveClipId, ClipSelectionMode.Normal, ClipSelectedState.Active);
                    this.OnActiveClip(this.data.ClipListHelper.GetSelectedClipList(), null);
                }
            }
        }

        /// <summary>
        /// マウス左クリック マウスボタン解放時の処理
        /// </summary>
        /// <param name="e">イベント引数</param>
        public void MouseLeftButtonUp(MouseButtonEventArgs e, bool eviction)
        {
            // The flag is consumed whether or not a text clip was hit, so only the release right
            // after a double click is treated specially.
            if (this.isDoubleClick)
            {
                GripTypes gripType = GripTypes.None;
                int clipId = this.GetActiveClipID(e, out gripType, eviction);
                if (clipId != -1)
                {
                    var clipData = this.data.ClipListHelper.GetClipDataFromID(clipId);
                    // Only text clips react here; the clip becomes the sole Active clip before
                    // listeners receive OnDoubleClickTextClip.
                    if (clipData.GetClipType() == ClipTypes.Text)
                    {
                        // クリックしたクリップをActiveに
                        this.data.ClipListHelper.ClearSelection();
                        this.data.ClipListHelper.SetSelectedState(clipId, ClipSelectionMode.Normal, ClipSelectedState.Active);
                        this.OnActiveClip(this.data.ClipListHelper.GetSelectedClipList(), null);

                        // ダブルクリック（テキストクリップ）を通知
                        this.OnDoubleClickTextClip(clipData, null);
                    }
                }
                this.isDoubleClick = false;
            }

            // LButtonDown is set only by presses that got past the ArrowKey check, so releases of
            // ignored presses stop here.
            if (!this.data.LButtonDown)
            {
                return;
            }

            // Image insertion does not take the release; other creator states do.
            if (this.data.TempClipCreator != null && !this.data.TempClipCreator.IsInsertingImage)
            {
                this.data.TempClipCreator.OnMouseLeftButtonUp(e.GetPosition(this.mainCanvas), this.data.MoveRange);
            }

            if (this.mainCanvas.IsMouseCaptured)
            {
                // Releasing capture raises LostMouseCapture, where the drag is committed or the
                // range rectangle is cleared.
                this.mainCanvas.ReleaseMouseCapture();
            }

            this.data.LButtonDown = false;
        }

        /// <summary>
        /// キャプチャーが外れたときの処理
        /// </summary>
        /// <param name="e">イベント引数</param>
        public bool LostMouseCapture(MouseEventArgs e, bool eviction)
        {
            // Any loss of capture first ends the clip-moving state. Returns false for range
            // selection or when no EditManager exists, and true when an EditManager handled the
            // gesture.
            this.data.EditorElement.ClipMoving = false;

            // このクラスによってマウスがキャプチャーされている場合（範囲選択時）
            if (this.data.MousePosition != new Point(-1, -1))
            {
                // Resetting the anchor to the (-1,-1) sentinel stops MouseMove from drawing or
                // applying the rectangle.
                this.data.MousePosition = new Point(-1, -1);

                // 範囲選択矩形を消す
                this.data.CanvasRender.RangeSelectionRect = new Rect(0, 0, 0, 0);

                // キャンバスを再描画
                this.mainCanvas.InvalidateVisual();

                return false;
            }

            // 挿入文字・画像の場合
            if (this.data.TempClipCreator != null)
            {
                this.data.TempClipCreator.OnLostMouseCapture();
            }

            // With an EditManager, a release away from the press point triggers a final TrackClip
            // called with true, unlike the per-move calls. Its page count replaces data.PageCount,
            // and the screen position is reset to (-1,-1).
            if (this.data.EditManager != null)
            {
                // A release at the press point is a plain click, so no final tracking is done.
                if (this.leftButtonDownPos == e.GetPosition(this.mainCanvas))
                {
                    return true;
                }

                // クリップ移動後のページを取得
                this.data.PageCount = this.data.EditManager.TrackClip(e.GetPosition(this.mainCanvas), Key.None, true);
                this.data.MousePositionFromScreen = new Point(-1, -1);

                // The cursor is recomputed for whatever now lies under the pointer.
                this.ChangeCursor(e.MouseDevice, e.Timestamp, MouseButton.Left, eviction);
                return true;
            }

            return false;
        }

        /// <summary>
        /// マウス移動時の処理
        /// </summary>
        /// <param name="e">イベント引数</param>
        public void MouseMove(MouseEventArgs e, bool eviction)
        {
            // 挿入文字・画像の場合
            if (this.data.TempClipCreator != null)
            {
                // During insertion, each move only updates the creator and redraws; selection,
                // tracking and scrolling are skipped.
                this.data.TempClipCreator.OnMouseMove(e.GetPosition(this.mainCanvas));
                this.mainCanvas.InvalidateVisual();
                return;
            }

            if (this.data.MoveMode == ClipMoveMode.ArrowKey)
            {
                return;
            }

            if (this.data.EditorElement.ClipMoving)
            {
                // Nothing is tracked until the pointer leaves the press point, so a click without
                // movement never changes the clip.
                if (this.data.EditManager != null && this.data.EditManager.MoveStartPos != e.GetPosition(this.mainCanvas))
                {
                    List<ClipData> clipList = this.data.ClipListHelper.GetSelectedClipList();

                    foreach (ClipData clip in clipList)
                    {
                        // Each selected clip that is Active or Selected is marked captured with
                        // the grip type stored at press time.
                        if (clip.SelectedState != ClipSelectedState.Nomal)
                        {
                            this.data.ClipListHelper.SetCaptured(this.data.ClipGripType, clip.GetID());
                        }
                    }

                    // クリップ情報を目標座標まで更新
                    this.data.PageCount = this.data.EditManager.TrackClip(e.GetPosition(this.mainCanvas), Key.None, false);

                    #region 追加 の開始 2009/11/14

                    this.OnUpdataPageDataCollection(this, EventArgs.Empty);

                    #endregion 追加 の終了 2009/11/14                  
                }
            }

            // With no EditManager, moving only updates the hover cursor.
            if (this.data.EditManager == null)
            {
                this.ChangeCursor(e.MouseDevice, e.Timestamp, MouseButton.Left, eviction);
            }

            // In range mode the rectangle spans from the press anchor to the pointer. Rect(Point,
            // Point) orders the corners, so dragging up or left also works. The selection is
            // recomputed on every move.
            if (this.data.MousePosition != new Point(-1, -1))
            {
                // 範囲選択矩形を生成
                Rect selectedRange = new Rect(this.data.MousePosition, e.GetPosition(this.mainCanvas));

                // 範囲選択矩形を渡す
                this.data.CanvasRender.RangeSelectionRect = selectedRange;

                // 範囲に含まれているクリップを選択
                this.RangeSelectedClip(selectedRange);
            }

            // クリップのドラッグスクロールの処理
            this.DragClipScroll(e);
        }

        #endregion パブリック メソッド

        #region プライベート メソッド

        /// <summary>
        /// クリックした位置の座標からアクティブなクリップのIDを取得
        /// </summary>
        /// <param name="e">イベント引数</param>
        /// <param name="gripType">つかんでいる位置</param>
        /// <param name="eviction">不正なクリップを除去するか</param>
        /// <returns>アクティブなクリップのID.非アクティブの場合は-1</returns>
        public int GetActiveClipID(MouseButtonEventArgs e, out GripTypes gripType, bool eviction)
        {
            // つかんでいる位置の初期化
            gripType = GripTypes.None;

            // 必要なデータがなければ抜ける.
            if (this.data.ClipListHelper == null || this.data.PageManager == null)
            {
                // Missing list or page helpers mean nothing can be hit; this returns -1 with
                // gripType None.
                return -1;
            }

            // The hit tester is rebuilt on each call from the current zoom, margin and eviction
            // settings.
            var hitTestHelper = new ClipHitTest(
                this.data.ClipListHelper.ClipList,
                this.data.PageManager.PageList,
                this.data.PageManager.PaperZoom,
                this.data.EditorElement.ContentMargin,
                this.data.EvictionImage,
                this.data.EvictionText);

            List<ClipData> selectedClips = this.data.ClipListHelper.GetSelectedClipList();
            foreach (ClipData clip in selectedClips)
            {
                // While any selected clip is loading, every hit test returns -1, so presses take
                // the empty-space path.
                if (clip.IsLoading)
                {
                    return -1;
                }
            }
            // The eviction argument is passed per call, separately from the EvictionImage and
            // EvictionText flags given to the constructor.
            return hitTestHelper.ClipIdFromPosition(e.GetPosition(this.mainCanvas), out gripType, eviction);
        }

        /// <summary>
        /// クリップのドラッグスクロールの処理
        /// </summary>
        /// <param name="e">イベント引数</param>
        private void DragClipScroll(MouseEventArgs e)
        {
            // 座標変換理しマウスの絶対座標(スクリーン)を取得する
            this.data.MousePositionFromScreen = new Point(
                e.GetPosition(null).X + this.data.ScrollViewerRect.Left,
                e.GetPosition(null).Y + (this.data.ScrollViewerRect.Top - this.data.ToolbarHeight * this.data.ToolbarLine));

            // マウスがキャプチャされていない（つまりクリップを掴んでいない）場合は、処理しない
            if (!this.mainCanvas.IsMouseCaptured)
            {
                // The screen position is updated even without capture, but scrolling runs only
                // while the mouse is captured.
                return;
            }

            // Example: a window position of (50, 120), with ScrollViewerRect at left 10 and top 80
            // and two toolbar lines of height 24, gives (60, 152), which is then tested against
            // ScrollViewerRect.
            if (this.isPointInRect(this.data.MousePositionFromScreen))
            {
                // マウスがScrollViewer上にある場合
                if (this.timer != null)
                {
                    // Back inside the viewer, the timer is stopped and dropped, which ends
                    // auto-scroll.
                    this.timer.Stop();
                    this.timer = null;
                }
                return;
            }
            else
            {
                // ScrollViewer上にマウスがない場合
                if (this.timer == null)
                {
                    // タイマーが停止している場合は開始する
                    this.timer = new DispatcherTimer(DispatcherPriority.Normal);
                    // Only one timer exists at a time. While the pointer stays outside, it fires
                    // every 100 ms and the tick reads the latest MousePositionFromScreen.
                    this.timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    this.timer.Tick += this.dragScrollTimer_Tick;
                    this.timer.Start();
                }
            }
        }

        /// <summary>
        /// 範囲選択矩形に含まれているクリップを選択状態にする
        /// </summary>
        /// <param name="selectedRange">選択された矩形</param>
        private void RangeSelectedClip(Rect selectedRange)
        {
            // クリップのヒットテストオブジェクトを生成
            ClipHitTest hitTestObject = new ClipHitTest(
                this.data.ClipListHelper.ClipList,
                this.data.PageManager.PageList,
                this.data.PageManager.PaperZoom,
                this.data.EditorElement.ContentMargin,
                this.data.EvictionImage,
                this.data.EvictionText);

            // 範囲選択矩形と交差するクリップIDのリストを得る
            int[] pickedUpIndexes = hitTestObject.GetClipIndexesFromRect(selectedRange);
            // If the rectangle hits nothing, the whole selection is cleared and listeners are
            // notified with null.
            if (pickedUpIndexes.Length == 0)
            {
                this.data.ClipListHelper.ClearSelection();
                this.OnActiveClip(null, null);
                return;
            }

            bool isExist;

            // 交差したクリップを変更し、交差しないクリップ状態はnomalステータスに移行する
            foreach (ClipData clipData in this.data.ClipListHelper.ClipList)
            {
                isExist = false;

                foreach (var item in pickedUpIndexes)
                {
                    if (clipData.GetID() == (int)item)
                    {
                        isExist = true;
                        break;
                    }
                }

                // Each clip outside the rectangle drops to Nomal. Clips inside keep their state
                // here and are selected by SelectClips below.
                if (!isExist)
                {
                    clipData.SelectedState = ClipSelectedState.Nomal;
                }
            }

            // Activeなクリップが存在しなければ、最後に選ばれたクリップをActiveにする
            if (this.data.ClipListHelper.GetActiveClip() == null || !this.IsExistActiveClip(pickedUpIndexes))
            {
                // The || short-circuit matters: IsExistActiveClip reads the Active clip's ID, so
                // it runs only when an Active clip exists. Example: Active clip 3 and a rectangle
                // hitting 1 and 2 make 3 Nomal, and the first ID, 1, becomes Active.
                this.data.ClipListHelper.SetSelectedState((int)pickedUpIndexes.GetValue(0), ClipSelectionMode.Normal, ClipSelectedState.Active);
            }

            // 交差したクリップの背景色を、選択状態に変更する
            this.data.ClipListHelper.SelectClips(pickedUpIndexes, ClipSelectionMode.Normal);
            // Listeners get the final selected list after all state changes are applied.
            this.OnActiveClip(this.data.ClipListHelper.GetSelectedClipList(), null);
        }

        /// <summary>
        /// ActiveであるクリップIDが配列の中に含まれているかチェックする
        /// </summary>
        /// <param name="clipIDs">クリップIDの配列</param>
        /// <returns>チェックする結果</returns>
        private bool IsExistActiveClip(int[] clipIDs)
        {
            // Precondition: an Active clip exists, because its ID is read without a null check.
            ClipData activeClip = this.data.ClipListHelper.GetActiveClip();

            int activeClipID = activeClip.GetID();

            for (int i = 0; i < clipIDs.Length; i++)
            {
                if (activeClipID == clipIDs[i])
                {
                    return true;
                }
            }

            // Side effect: an Active clip not found in clipIDs is demoted to Nomal before false is
            // returned.
            activeClip.SelectedState = ClipSelectedState.Nomal;
            return false;
        }

        /// <summary>
        /// 指定した座標はScrollViewerの某処に存在するかを判定
        /// </summary>
        /// <param name="point">判定しようとする座標</param>
        /// <returns></returns>
        private bool isPointInRect(Point point)
        {
            // Edges count as inside; a point is outside only when it lies strictly beyond a side.
            if (point.X < this.data.ScrollViewerRect.Left ||
                point.X > this.data.ScrollViewerRect.Right ||
                point.Y < this.data.ScrollViewerRect.Top ||
                point.Y > this.data.ScrollViewerRect.Bottom)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// クリップのドラッグスクロール用タイマーイベント
        /// </summary>
        /// <param name="sender">Object型</param>
        /// <param name="e">EventArgs型</param>
        private void dragScrollTimer_Tick(object sender, EventArgs e)
        {
            // マウスがキャプチャされていない場合は処理しない
            if (!this.mainCanvas.IsMouseCaptured)
            {
                // Once capture has ended, ticks send no scroll request.
                return;
            }

            // ScrollViewerのスクロール処理
            Point dir = new Point(0, 0);
            #region 修改 の開始 2009/11/14
            // Only one axis scrolls per tick, and vertical is checked first. Example: Top 80 with
            // pointer Y 60 gives dir (0, -20); Bottom 500 with Y 530 gives (0, 30). X is used only
            // when Y lies within Top..Bottom.
            if (this.data.MousePositionFromScreen.Y < this.data.ScrollViewerRect.Top)
            {
                dir.Y = this.data.MousePositionFromScreen.Y - this.data.ScrollViewerRect.Top;
            }
            else if (this.data.MousePositionFromScreen.Y > this.data.ScrollViewerRect.Bottom)
            {
                dir.Y = this.data.MousePositionFromScreen.Y - this.data.ScrollViewerRect.Bottom;
            }
            else if (this.data.MousePositionFromScreen.X < this.data.ScrollViewerRect.Left)
            {
                dir.X = this.data.MousePositionFromScreen.X - this.data.ScrollViewerRect.Left;
            }
            else if (this.data.MousePositionFromScreen.X > this.data.ScrollViewerRect.Right)
            {
                dir.X = this.data.MousePositionFromScreen.X - this.data.ScrollViewerRect.Right;
            }

            #endregion 修改 の終了 2009/11/14
            DragScrollEventArgs e1 = new DragScrollEventArgs(dir);
            // Sent even when dir stays (0, 0), which happens when the pointer is back inside the
            // bounds.
            this.DragScroll(this, e1);
        }

        /// <summary>
        /// マウスカーソルの形を変更する
        /// </summary>
        /// <param name="mouseDevice"></param>
        /// <param name="timestamp"></param>
        /// <param name="mouseButton"></param>
        private void ChangeCursor(MouseDevice mouseDevice, int timestamp, MouseButton mouseButton, bool eviction)
        {
            GripTypes gripType = GripTypes.None;
            // A synthetic event is built only so GetActiveClipID can read the pointer position
            // from the mouse device.
            MouseButtonEventArgs mbea = new MouseButtonEventArgs(mouseDevice, timestamp, mouseButton);
            int activeClipID = this.GetActiveClipID(mbea, out gripType, eviction);
            if (activeClipID != -1)
            {
                var clipData = this.data.ClipListHelper.GetClipDataFromID(activeClipID);
                // Handles are shown only on selected clips, so hovering an unselected clip keeps
                // the arrow cursor.
                if (clipData.SelectedState == ClipSelectedState.Nomal)
                {
                    gripType = GripTypes.None;
                }
            }
            else
            {
                gripType = GripTypes.None;
            }

            if (gripType == GripTypes.None)
            {
                this.mainCanvas.Cursor = Cursors.Arrow;
                return;
            }

            // Corner zooms get diagonal cursors, edge trims get horizontal or vertical ones, and
            // Move gets the four-way cursor.
            switch (gripType)
            {
                case GripTypes.Move:
                    this.mainCanvas.Cursor = Cursors.SizeAll;
                    break;
                case GripTypes.ZoomLeftTop:
                case GripTypes.ZoomRightBottom:
                    this.mainCanvas.Cursor = Cursors.SizeNWSE;
                    break;
                case GripTypes.ZoomRightTop:
                case GripTypes.ZoomLeftBottom:
                    this.mainCanvas.Cursor = Cursors.SizeNESW;
                    break;
                case GripTypes.TrimLeft:
                case GripTypes.TrimRight:
                    this.mainCanvas.Cursor = Cursors.SizeWE;
                    break;
                case GripTypes.TrimTop:
                case GripTypes.TrimBottom:
                    this.mainCanvas.Cursor = Cursors.SizeNS;
                    break;
                default:
                    this.mainCanvas.Cursor = Cursors.Arrow;
                    break;
            }
        }

        #endregion プライベート メソッド
    }
}
