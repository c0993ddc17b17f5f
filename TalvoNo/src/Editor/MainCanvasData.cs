using System.Windows;
using TalvoNo.Utility;

namespace TalvoNo.Editor
{
    /// <summary>
    /// The state of the editor canvas, shared by EditorMainCanvas and its mouse, arrow-key and
    /// copy helpers.
    /// </summary>
    class MainCanvasData
    {
        /// <summary>
        /// Height of one toolbar row, the same as in the toolbar and the main window.
        /// </summary>
        private const int toolbarHeight = 34;

        #region Objects

        /// <summary>
        /// Gets the renderer of the canvas.
        /// </summary>
        public EditorMainCanvasRender CanvasRender { get; private set; }

        /// <summary>
        /// Gets the margins and moving state shared with the pages.
        /// </summary>
        public EditorElement EditorElement { get; private set; }

        /// <summary>
        /// Gets the view models of the pages.
        /// </summary>
        public EditorPageViewModelCollection PageViewModelCollection { get; private set; }

        /// <summary>
        /// Gets or sets the grid.
        /// </summary>
        public GridData GridData { get; set; }

        /// <summary>
        /// Gets or sets the clip list; null until the clips are set.
        /// </summary>
        public ClipListHelper ClipListHelper { get; set; }

        /// <summary>
        /// Gets or sets the page manager; null until the canvas is initialized.
        /// </summary>
        public PageManager PageManager { get; set; }

        /// <summary>
        /// Gets or sets the manager of the current drag or key move; null when none runs.
        /// </summary>
        public EditManager EditManager { get; set; }

        /// <summary>
        /// Gets or sets the creator of the clip being inserted; null when none is inserted.
        /// </summary>
        public TemporaryClipCreater TempClipCreator { get; set; }

        /// <summary>
        /// Gets or sets the enabled state of the commands.
        /// </summary>
        public EditorCommandStateData CommandState { get; set; }

        #endregion

        #region View

        /// <summary>
        /// Gets or sets the zoom mode of the view.
        /// </summary>
        public PageViewZoomMode ZoomMode { get; set; }

        /// <summary>
        /// Gets or sets the number of pages.
        /// </summary>
        public int PageCount { get; set; }

        /// <summary>
        /// Gets or sets whether the paper is landscape.
        /// </summary>
        public bool IsLandscape { get; set; }

        /// <summary>
        /// Gets or sets the editable size of one page, the range clips move in.
        /// </summary>
        public Size MoveRange { get; set; }

        /// <summary>
        /// Gets or sets the viewport size of the scroll viewer.
        /// </summary>
        public Size ScrollViewSize { get; set; }

        /// <summary>
        /// Gets or sets the scroll position.
        /// </summary>
        public Point ScrollPos { get; set; }

        /// <summary>
        /// Gets or sets the screen rectangle of the scroll viewer.
        /// </summary>
        public Rect ScrollViewerRect { get; set; }

        /// <summary>
        /// Gets or sets the number of toolbar rows.
        /// </summary>
        public uint ToolbarLine { get; set; }

        /// <summary>
        /// Gets the height of one toolbar row.
        /// </summary>
        public int ToolbarHeight
        {
            get { return toolbarHeight; }
        }

        /// <summary>
        /// Gets or sets whether image clips are shown from their eviction images.
        /// </summary>
        public bool EvictionImage { get; set; }

        /// <summary>
        /// Gets or sets whether text clips are shown from their eviction images.
        /// </summary>
        public bool EvictionText { get; set; }

        /// <summary>
        /// Gets or sets whether PNG images are being created.
        /// </summary>
        public bool IsCreatePng { get; set; }

        /// <summary>
        /// Gets or sets whether the commands are enabled.
        /// </summary>
        public bool CommandsEnable { get; set; }

        #endregion

        #region Editing

        /// <summary>
        /// Gets or sets the ID of the active clip; -1 for none.
        /// </summary>
        public int CurrentActiveClipId { get; set; }

        /// <summary>
        /// Gets or sets the page under the cursor; -1 for none.
        /// </summary>
        public int CurrentPageNumber { get; set; }

        /// <summary>
        /// Gets or sets where the context menu was opened; (-1, -1) when unset.
        /// </summary>
        public Point ContextMenuPosition { get; set; }

        /// <summary>
        /// Gets or sets whether clips are copied or cut for a paste.
        /// </summary>
        public ClipCopyState CopyState { get; set; }

        /// <summary>
        /// Gets or sets how clips are being moved.
        /// </summary>
        public ClipMoveMode MoveMode { get; set; }

        /// <summary>
        /// Gets or sets the grip of the clip being dragged.
        /// </summary>
        public GripTypes ClipGripType { get; set; }

        /// <summary>
        /// Gets or sets the top-left of the active clip during an arrow-key move.
        /// </summary>
        public Point ActiveClipPosition { get; set; }

        /// <summary>
        /// Gets or sets whether an arrow key has been held for a second.
        /// </summary>
        public bool OneSecondPressed { get; set; }

        /// <summary>
        /// Gets or sets whether the left mouse button is down.
        /// </summary>
        public bool LButtonDown { get; set; }

        /// <summary>
        /// Gets or sets the anchor of the range selection; (-1, -1) when none is drawn.
        /// </summary>
        public Point MousePosition { get; set; }

        /// <summary>
        /// Gets or sets the mouse position on the screen during a drag; (-1, -1) when none runs.
        /// </summary>
        public Point MousePositionFromScreen { get; set; }

        #endregion

        /// <summary>
        /// Creates the objects the canvas reads before anything sets them, and sets the unset
        /// values to their "none" markers.
        /// </summary>
        public MainCanvasData()
        {
            this.CanvasRender = new EditorMainCanvasRender();
            this.EditorElement = new EditorElement();
            this.PageViewModelCollection = new EditorPageViewModelCollection();
            this.GridData = new GridData();

            // Images and text start evicted, as in the saved settings and the renderer.
            this.EvictionImage = true;
            this.EvictionText = true;

            this.CurrentActiveClipId = -1;
            this.CurrentPageNumber = -1;
            this.ContextMenuPosition = new Point(-1, -1);
            this.CopyState = ClipCopyState.Normal;
            this.MoveMode = ClipMoveMode.None;
            this.ClipGripType = GripTypes.None;
            this.MousePosition = new Point(-1, -1);
            this.MousePositionFromScreen = new Point(-1, -1);
        }
    }
}
