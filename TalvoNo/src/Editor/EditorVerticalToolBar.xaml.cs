/*
 * A floating vertical toolbar that turns each button click into a matching public event and can be
 * dragged by its top strip. Callers enable buttons, and check the two insert buttons, through the
 * index enum. Dragging is driven by the preview mouse handlers: a left press within the top 20
 * units starts a move, pointer movement shifts the control's Margin by the pointer's travel, and a
 * release or loss of capture ends it. Every margin change goes through AdjustPos, which keeps the
 * toolbar inside MovableRect, and setting MovableRect re-clamps the current position.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;


namespace TalvoNo.Editor
{
    public partial class EditorVerticalToolBar : UserControl
    {
        const int
                HorizonalToolBarHeight = 34;

        /// <summary>
        /// True only between a left press in the drag strip and the matching release or capture
        /// loss.
        /// </summary>
        bool    bMovind;

        /// <summary>
        /// Pointer position at grab time, relative to the control.
        /// </summary>
        Point ptMoveStart;

        public enum VTBButtonIndex
	    {
		    Undo,
		    Redo,
		    Dekete,
		    Cut,
		    Copy,
		    Paste,
		    AutoArrange,
		    InsertText,
		    EditText,
		    InsertImage,
	    };

        /// <summary>
        /// Each event starts with an empty handler, so raising it with no subscribers does nothing.
        /// </summary>
        public event EventHandler<EventArgs> ClipUndoRequired = (sender, args) => { };
	    public event EventHandler<EventArgs> ClipRedoRequired = (sender, args) => { };
	    public event EventHandler<EventArgs> ClipDeleteRequired = (sender, args) => { };
	    public event EventHandler<EventArgs> ClipCutRequired = (sender, args) => { };
	    public event EventHandler<EventArgs> ClipCopyRequired = (sender, args) => { };
	    public event EventHandler<EventArgs> ClipPasteRequired = (sender, args) => { };
	    public event EventHandler<EventArgs> ClipAutoArrangeRequired = (sender, args) => { };
	    public event EventHandler<EventArgs> ClipInsertTextRequired = (sender, args) => { };
	    public event EventHandler<EventArgs> ClipEditTextRequired = (sender, args) => { };
	    public event EventHandler<EventArgs> ClipInsertLocalImageRequired = (sender, args) => { };

        public EditorVerticalToolBar()
        {
            InitializeComponent();

            btnEditText.ChangedChecked += btnEditText_ChangedChecked;
        }

        void btnEditText_ChangedChecked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Values outside the enum reach the default branch and change nothing.
        /// </summary>
        public void EnableButton(VTBButtonIndex Index, bool bEnable)
        {
            switch (Index)
            {
            case VTBButtonIndex.Undo:
                this.btnUndo.IsEnabled = bEnable;
                break;
            case VTBButtonIndex.Redo:
                this.btnRedo.IsEnabled = bEnable;
                break;
            case VTBButtonIndex.Dekete:
                this.btnDelete.IsEnabled = bEnable;
                break;
            case VTBButtonIndex.Cut:
                this.btnCut.IsEnabled = bEnable;
                break;
            case VTBButtonIndex.Copy:
                this.btnCopy.IsEnabled = bEnable;
                break;
            case VTBButtonIndex.Paste:
                this.btnPaste.IsEnabled = bEnable;
                break;
            case VTBButtonIndex.AutoArrange:
                this.btnAutoArrange.IsEnabled = bEnable;
                break;
            case VTBButtonIndex.InsertText:
                this.btnInsertText.IsEnabled = bEnable;
                break;
            case VTBButtonIndex.EditText:
                this.btnEditText.IsEnabled = bEnable;
                break;
            case VTBButtonIndex.InsertImage:
                this.btnLocalImage.IsEnabled = bEnable;
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Only the insert-text and insert-image buttons take a checked state here, and other
        /// indices are ignored.
        /// </summary>
        public void CheckButton(VTBButtonIndex Index, bool bCheck)
        {
            switch (Index)
            {
            case VTBButtonIndex.InsertText:
                this.btnInsertText.IsChecked = bCheck;
                break;
            
            case VTBButtonIndex.InsertImage:
                this.btnLocalImage.IsChecked = bCheck;
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Each click handler raises its event with this toolbar as sender and no data.
        /// </summary>
        void btnUndo_Click(object sender, EventArgs e)
        {
            if (this.ClipUndoRequired != null)
            {
                this.ClipUndoRequired(this, EventArgs.Empty);
            }
        }

        void btnRedo_Click(object sender, EventArgs e)
        {
            if (this.ClipRedoRequired != null)
            {
                this.ClipRedoRequired(this, EventArgs.Empty);
            }
        }

        void btnDelete_Click(object sender, EventArgs e)
        {
            if (this.ClipDeleteRequired != null)
            {
                this.ClipDeleteRequired(this, EventArgs.Empty);
            }
        }

        void btnCut_Click(object sender, EventArgs e)
        {
            if (this.ClipCutRequired != null)
            {
                this.ClipCutRequired(this, EventArgs.Empty);
            }
        }

        void btnCopy_Click(object sender, EventArgs e)
        {
            if (this.ClipCopyRequired != null)
            {
                this.ClipCopyRequired(this, EventArgs.Empty);
            }
        }

        void btnPaste_Click(object sender, EventArgs e)
        {
            if (this.ClipPasteRequired != null)
            {
                this.ClipPasteRequired(this, EventArgs.Empty);
            }
        }

        void btnAutoArrange_Click(object sender, EventArgs e)
        {
            if (this.ClipAutoArrangeRequired != null)
            {
                this.ClipAutoArrangeRequired(this, EventArgs.Empty);
            }
        }

        void btnInsertText_Click(object sender, EventArgs e)
        {
            if (this.ClipInsertTextRequired != null)
            {
                this.ClipInsertTextRequired(this, EventArgs.Empty);
            }
        }

        void btnEditText_Click(object sender, EventArgs e)
        {
            if (this.ClipEditTextRequired != null)
            {
                this.ClipEditTextRequired(this, EventArgs.Empty);
            }
        }

        void btnLocalImage_Click(object sender, EventArgs e)
        {
            if (this.ClipInsertLocalImageRequired != null)
            {
                this.ClipInsertLocalImageRequired(this, new EventArgs());
            }
        }

        void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capture is taken on every left press, even outside the drag strip, so the matching
            // button-up still reaches this control.
            this.CaptureMouse();
            Point pt = e.MouseDevice.GetPosition(this);
            if (pt.Y <= 20)
            {
                this.bMovind = true;
                this.ptMoveStart = pt;
            }
        }

        void UserControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.ReleaseMouseCapture();
            this.bMovind = false;
        }

        void UserControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!this.bMovind)
            {
                return;
            }

            // The pointer is measured relative to the control, which moves with its margin, so
            // after each step the grab point sits under the pointer again and the start point
            // never needs updating. For example, grabbed at (10,5) with the pointer now at (15,8),
            // Left grows by 5 and Top by 3.
            Point pt = e.MouseDevice.GetPosition(this);
            Thickness tk = this.Margin;
            tk.Left += pt.X - this.ptMoveStart.X;
            tk.Top += pt.Y - this.ptMoveStart.Y;
            AdjustPos(tk);
        }

        /// <summary>
        /// Lower bounds always apply: Left at least 0 and Top at least MovableRect.Top. Upper
        /// bounds apply only when MovableRect has nonzero width and height, and they run last, so
        /// they win when both conflict.
        /// </summary>
        private void AdjustPos(Thickness tk)
        {
            if (tk.Left < 0)
            {
                tk.Left = 0;
            }

            if (tk.Top < this.MovableRect.Top)
            {
                tk.Top = this.MovableRect.Top;
            }

            if (this.MovableRect.Width != 0 && this.MovableRect.Height != 0)
            {
                // The right edge is measured against MovableRect.Width from 0. For example, width
                // 800, border 40 and a proposed Left of 790 give Left 760.
                if (this.borderMain.Width + tk.Left > this.MovableRect.Width)
                {
                    tk.Left = this.MovableRect.Width - this.borderMain.Width;
                }
                // For example, rect Top 34 and Height 500 with border height 200 and a proposed
                // Top of 400 gives 600 > 534, so Top becomes 334.
                if (this.borderMain.Height + tk.Top > this.MovableRect.Height + this.MovableRect.Top)
                {
                    tk.Top = this.MovableRect.Height + this.MovableRect.Top - this.borderMain.Height;
                }
            }
            this.Margin = tk;
        }

        /// <summary>
        /// Ends the drag if capture is taken away without a button-up, so later moves no longer
        /// shift the toolbar.
        /// </summary>
        void UserControl_LostMouseCapture(object sender, MouseEventArgs e)
        {
            this.bMovind = false;
        }

        /// <summary>
        /// An all-zero rect turns off the right and bottom limits in AdjustPos.
        /// </summary>
        Rect _MovableRect = new Rect(0, 0, 0, 0);

        public Rect MovableRect
        {
            get { return this._MovableRect; }
            // Re-clamps the current margin, so a smaller area pulls the toolbar back inside at
            // once.
            set 
            {
                this._MovableRect = value;
                Thickness tk = this.Margin;
                AdjustPos(tk);
            }
        }
    }
}
