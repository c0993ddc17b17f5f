/*
 * Moves the active clip, together with the other captured selected clips, in response to arrow
 * keys, working through the shared MainCanvasData and its EditManager. The first key-down of a
 * press only sets up the move: timer, move mode, EditManager, start position and captured clips.
 * Each repeated key-down shifts the tracked position and calls TrackClip, and key-up applies one
 * last step and finishes the track. A one-shot one-second DispatcherTimer sets OneSecondPressed,
 * so a held key switches from 1.0 steps to larger steps. Listeners learn of changes through the
 * two events, raised after key-down and after key-up.
 */
namespace TalvoNo.Editor
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Windows.Input;
    using TalvoNo.Utility;

    /// <summary>
    /// 矢印キーのMove処理関連のユーティリティクラス
    /// </summary>
    class ArrowKeyMoveHelper
    {
        #region メンバ変数定義
        /// <summary>
        /// Shared canvas state; this class reads and writes its move flags, running position,
        /// EditManager and PageCount instead of keeping its own copies.
        /// </summary>
        private MainCanvasData data;
        /// <summary>
        /// One-shot timer for the current press; null when no press is being timed or after it has
        /// fired.
        /// </summary>
        private DispatcherTimer timer;
        #endregion

        public event EventHandler OnUpdataPageDataCollection
        {
            // Lock-free subscription: combine with the current list and publish with
            // CompareExchange, retrying with the returned value if another thread replaced the
            // delegate in between, so no concurrent add is lost.
            add
            {
                EventHandler inst = this.onUpdataPageDataCollection;
                EventHandler cmp;
                do
                {
                    cmp = inst;
                    EventHandler newValue = (EventHandler)Delegate.Combine(cmp, value);
                    inst = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.onUpdataPageDataCollection, newValue, cmp);
                } while (inst != cmp);
            }
            // Same retry loop as add, using Delegate.Remove; removing a handler that was never
            // added leaves the list unchanged.
            remove
            {
                EventHandler inst = this.onUpdataPageDataCollection;
                EventHandler cmp;
                do
                {
                    cmp = inst;
                    EventHandler newValue = (EventHandler)Delegate.Remove(cmp, value);
                    inst = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.onUpdataPageDataCollection, newValue, cmp);
                } while (inst != cmp);
            }
        }

        /// <summary>
        /// Starts as a no-op delegate that no caller can reach to remove, so the field never
        /// becomes null and ArrowKeyDown can invoke it without a null check.
        /// </summary>
        private EventHandler onUpdataPageDataCollection = delegate(object sender, EventArgs args)
        {
            return;
        };

        /// <summary>
        /// Same lock-free add/remove pattern as OnUpdataPageDataCollection; raised only by
        /// ArrowKeyUp.
        /// </summary>
        public event EventHandler OnRefreshClips
        {
            add
            {
                EventHandler inst = this.onRefreshClips;
                EventHandler cmp;
                do
                {
                    cmp = inst;
                    EventHandler newValue = (EventHandler)Delegate.Combine(cmp, value);
                    inst = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.onRefreshClips, newValue, cmp);
                } while (inst != cmp);
            }
            remove
            {
                EventHandler inst = this.onRefreshClips;
                EventHandler cmp;
                do
                {
                    cmp = inst;
                    EventHandler newValue = (EventHandler)Delegate.Remove(cmp, value);
                    inst = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.onRefreshClips, newValue, cmp);
                } while (inst != cmp);
            }
        }

        /// <summary>
        /// No-op default so ArrowKeyUp can raise the event even with no subscribers.
        /// </summary>
        private EventHandler onRefreshClips = delegate(object sender, EventArgs args)
        {
            return;
        };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="canvasData">キャンバスのデータ</param>
        public ArrowKeyMoveHelper(MainCanvasData canvasData)
        {
            this.data = canvasData;
        }

        /// <summary>
        /// 矢印キー Down時 のMove開始処理
        /// </summary>
        /// <param name="e">カーソル移動キーの情報</param>
        /// <param name="canvasSize">キャンバス情報</param>
        public void ArrowKeyDown(KeyEventArgs e, Size canvasSize)
        {
            // Does nothing without an active clip, or while a mouse move is in progress.
            if (this.data.ClipListHelper.GetActiveClip() == null
                 || ClipMoveMode.Mouse == this.data.MoveMode)
            {
                return;
            }

            // ClipMoving false means this is the first key-down of a press, so the move is set up
            // and the clip is not stepped yet; when true, the key is repeating and the clip is
            // stepped.
            if (false == this.data.EditorElement.ClipMoving)
            {
                // A timer left from an earlier press is discarded and the fast-step flag cleared,
                // so every press starts with 1.0 steps.
                if (null != this.timer)
                {
                    this.timer.Stop();
                    this.timer = null;
                    this.data.OneSecondPressed = false;
                }
                this.timer = new DispatcherTimer(DispatcherPriority.Normal);
                // Due after one second; keyMoveTimer_Tick stops it, so it fires once and marks the
                // key as held long enough for larger steps.
                this.timer.Interval = new TimeSpan(0, 0, 0, 1);
                this.timer.Tick += new EventHandler(this.keyMoveTimer_Tick);
                this.timer.Start();

                // Setting ClipMoving and MoveMode here routes later repeats to the else branch and
                // lets ArrowKeyUp act.
                this.data.EditorElement.ClipMoving = true;
                this.data.MoveMode = ClipMoveMode.ArrowKey;
                // A fresh EditManager is built for each press, in Move mode, from the current page
                // manager, canvas size and move range.
                this.data.EditManager = new EditManager(this.data.ClipListHelper, this.data.PageManager, canvasSize, GripTypes.Move, this.data.MoveRange, this.data.EditorElement);

                // The active clip's PageLeftTop becomes the running position that each repeat and
                // the final key-up adjust.
                this.data.ActiveClipPosition = this.data.ClipListHelper.GetActiveClip().PageLeftTop;

                this.data.EditManager.SetTrackStartInfo(this.data.ActiveClipPosition, true, false);

                // Every selected clip not in the Nomal state is captured for the move, so it
                // travels with the active clip.
                List<ClipData> clipList = this.data.ClipListHelper.GetSelectedClipList();
                foreach (ClipData clipData in clipList)
                {
                    if (ClipSelectedState.Nomal != clipData.SelectedState)
                    {
                        this.data.ClipListHelper.SetCaptured(GripTypes.Move, clipData.GetID());
                    }
                }
            }
            else
            {
                // Repeats that arrive while no EditManager exists are ignored.
                if(null == this.data.EditManager)
                {
                    return;
                }
                // The normal repeat step is 1.0 in canvas units; once the timer has fired it
                // becomes 5 mm times PaperZoom converted at ApplicationXDpi, e.g. PaperZoom 2.0
                // passes 10 mm to the converter.
                double moveDelta = 1.0;
                if (true == this.data.OneSecondPressed)
                {
                    moveDelta = UnitConverter.MillimeterToPixel(5.0 * this.data.PageManager.PaperZoom, ApplicationConfigurations.ApplicationXDpi) ;
                }
                // Keys other than the four arrows leave the position unchanged but still reach
                // TrackClip below with their key.
                switch (e.Key)
                {
                    case Key.Left: // ←
                        this.data.ActiveClipPosition = new Point(this.data.ActiveClipPosition.X - moveDelta,
                                                                        this.data.ActiveClipPosition.Y);
                        break;
                    case Key.Up: // ↑
                        this.data.ActiveClipPosition = new Point(this.data.ActiveClipPosition.X,
                                                                        this.data.ActiveClipPosition.Y - moveDelta);
                        break;
                    case Key.Right: // →
                        this.data.ActiveClipPosition = new Point(this.data.ActiveClipPosition.X + moveDelta,
                                                                        this.data.ActiveClipPosition.Y);
                        break;
                    case Key.Down: // ↓
                        this.data.ActiveClipPosition = new Point(this.data.ActiveClipPosition.X,
                                                                        this.data.ActiveClipPosition.Y + moveDelta);

                        break;
                }
                // false marks an intermediate track step; TrackClip's return value becomes the
                // shared PageCount.
                this.data.PageCount = this.data.EditManager.TrackClip(this.data.ActiveClipPosition, e.Key, false);
            }
            // Raised after both the setup branch and the repeat branch.
            this.onUpdataPageDataCollection(this, EventArgs.Empty);
        }

        /// <summary>
        /// 矢印キー Upの時のMove の終了処理
        /// </summary>
        /// <param name="e">カーソル移動キーの情報</param>
        /// <param name="canvasSize">キャンバス情報</param>
        public void ArrowKeyUp(KeyEventArgs e, Size canvasSize)
        {
            // Proceeds for any MoveMode other than None, including Mouse.
            if (this.data.ClipListHelper.GetActiveClip() == null
                || ClipMoveMode.None == this.data.MoveMode)
            {
                return;
            }

            if (null == this.data.EditManager)
            {
                return;
            }

            // Releasing the key ends the press: the pending timer is dropped and the fast-step
            // flag cleared, so the next press starts at 1.0 steps.
            if (null != this.timer)
            {
                this.timer.Stop();
                this.timer = null;
            }
            this.data.OneSecondPressed = false;

            // Key-up always adds one final 1.0 step in the key's direction, whatever
            // OneSecondPressed was.
            switch (e.Key)
            {
                case Key.Left: // ←
                    this.data.ActiveClipPosition = new Point(this.data.ActiveClipPosition.X - 1.0,
                                                                    this.data.ActiveClipPosition.Y);
                    break;
                case Key.Up: // ↑
                    this.data.ActiveClipPosition = new Point(this.data.ActiveClipPosition.X,
                                                                    this.data.ActiveClipPosition.Y - 1.0);
                    break;
                case Key.Right: // →
                    this.data.ActiveClipPosition = new Point(this.data.ActiveClipPosition.X + 1.0,
                                                                    this.data.ActiveClipPosition.Y);
                    break;
                case Key.Down: // ↓
                    this.data.ActiveClipPosition = new Point(this.data.ActiveClipPosition.X,
                                                                    this.data.ActiveClipPosition.Y + 1.0);

                    break;
            }
            // true marks the final track call for this press; listeners are then told to refresh
            // clips.
            this.data.PageCount = this.data.EditManager.TrackClip(this.data.ActiveClipPosition, e.Key, true);
            onRefreshClips(this, EventArgs.Empty);

        }

        /// <summary>  timerTick関数  </summary>
        /// <param name="sender">e</param>
        void keyMoveTimer_Tick(object sender, EventArgs e)
        {
            // Stopping and discarding the timer makes it fire only once per press; the flag then
            // stays set until ArrowKeyUp or the next first key-down clears it.
            if (null != this.timer)
            {
                this.timer.Stop();
                this.timer = null;
            }
            this.data.OneSecondPressed = true;
        }
    }
}
