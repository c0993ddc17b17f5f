/*
 * Lays out, draws and edits the pages of a clip editor inside a WPF user control, and raises
 * events so the host window can act on what happens here. All working state sits in one
 * MainCanvasData object, which the constructor hands to the arrow key, mouse and copy helpers;
 * they report back through events that this control either relays or answers by laying out the
 * pages again and repainting. The clip list is supplied through SetClipList and InitCanvas is
 * called after it. InitCanvas sorts and arranges the clips, builds the PageManager, picks a zoom,
 * builds one view model and one print check box per page, and initializes CanvasRender. Later
 * changes to page count, zoom or view size go through UpdatePageDataCollection, and OnRender asks
 * CanvasRender to draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using System.ComponentModel;
using TalvoNo.Utility;
using System.Windows.Resources;
using System.Printing;
using System.Windows.Controls.Primitives;

namespace TalvoNo.Editor
{
    internal partial class EditorMainCanvas : UserControl
    {
        #region Private Variables

        /// <summary>
        /// Holds one print check box per page, in page order, so entry i belongs to PageList[i] and
        /// PageViewModelCollection[i]; UpdatePageViewModels grows and shrinks it together with the
        /// view model collection.
        /// </summary>
        List<CheckBox> checkBoxList = new List<CheckBox>();

        /// <summary>
        /// The single state object for the canvas, passed to all three helpers in the constructor;
        /// most properties below only forward to it.
        /// </summary>
        private MainCanvasData data = new MainCanvasData();

        private ArrowKeyMoveHelper arrowKeyMoveHelper;
        private MouseMoveHelper mouseMoveHelper;
        private ClipCopyHelper clipCopyHelper;

        /// <summary>
        /// While true, scrollViewer_PreviewKeyDown and mainCanvas_ContextMenuOpening mark their
        /// events handled and return without doing anything.
        /// </summary>
        private bool isClipLoading;

        #endregion
        #region EventHandler
        /// <summary>
        /// Each event starts with a do-nothing handler, so its invocation list is never empty and
        /// raising it with no outside subscriber does nothing.
        /// </summary>
        public event EventHandler MainCanvasLoaded = (sender, args) => { return; };
        public event EventHandler<InsertTemporaryClipEventArgs> CompleteInsertTemporaryClip = (sender, args) => { return; };
        public event EventHandler OnActiveClip = (sender, args) => { return; };
        public event EventHandler OnDoubleClickTextClip = (sender, args) => { return; };
        public event EventHandler AddUndoEvent = (sender, args) => { return; };
        public event EventHandler ClearUndoRequired = (sender, args) => { return; };
        public event EventHandler<UpdataClipImageEventArgs> UpdataClipImage = (sender, args) => { return; };
        public event EventHandler StartCreatePng = (sender, args) => { return; };
        public event EventHandler CompleteCreatePng = (sender, args) => { return; };
        public event EventHandler<DragScrollEventArgs> DragScroll = (sender, args) => { return; };
        public event EventHandler<ScrollToClipEventArgs> ScrollToClip = (sender, args) => { return; };
        public event EventHandler<PrintEnableChangedEventArgs> PrintEnableChanged = (sender, args) => { return; };
        public event EventHandler ClipUndoRequired = (sender, args) => { return; };
        public event EventHandler ClipRedoRequired = (sender, args) => { return; };
        public event EventHandler ClipInsertImageRequired = (sender, args) => { return; };
        public event EventHandler ClipEditTextRequired = (sender, args) => { return; };
        public event EventHandler ShowGridRequired = (sender, args) => { return; };
        public event EventHandler HelpViewingRequired = (sender, args) => { return; };
        public event EventHandler ChangePaperOrientRequired = (sender, args) => { return; };
        public event EventHandler<ZoomEventArgs> ZoomChangingRequired = (sender, args) => { return; };
        public event EventHandler<EventArgs> CreatePdfRequired = (sender, args) => { return; };
        public event EventHandler<EventArgs> SetToolberViewZoomRequired = (sender, args) => { return; };
        public event EventHandler<EventArgs> FixTextClipRequired = (sender, args) => { return; };
        public event EventHandler<EventArgs> ShortCutPrintClips = (sender, args) => { return; };
        public event EventHandler<EventArgs> ShortCutAutoArrange = (sender, args) => { return; };
        public event EventHandler CheckClipExists = (sender, args) => { return; };
        #endregion
        #region Properties
        public PageViewZoomMode ZoomMode
        {
            get { return data.ZoomMode; }
            set
            {
                // The check is made on the current mode, not the new one. When the current mode is
                // PageWhole, PageWidth, TwoPages or Thumbnail, the setter always runs in full,
                // even for the same value. For any other mode it runs only on a real change.
                // Example: Percent100 set to Percent100 returns at once, while PageWhole set to
                // PageWhole recomputes the zoom.
                if (data.ZoomMode != PageViewZoomMode.PageWhole &&
                    data.ZoomMode != PageViewZoomMode.PageWidth &&
                    data.ZoomMode != PageViewZoomMode.TwoPages &&
                    data.ZoomMode != PageViewZoomMode.Thumbnail &&
                    data.ZoomMode == value)
                {
                    return;
                }


                data.ZoomMode = value;
                if (data.PageManager != null)
                {
                    // The PageManager gets the mode first, so the PaperZoom read on the next line
                    // already reflects it and the clips are scaled to match.
                    data.PageManager.ViewZoomMode = data.ZoomMode;
                    data.ClipListHelper.SetViewZoom(data.PageManager.PaperZoom);
                    // Each margin is assigned back to itself, so its property setter runs again
                    // after the zoom change.
                    data.EditorElement.ContentMargin = data.EditorElement.ContentMargin;
                    data.EditorElement.HardMargin = data.EditorElement.HardMargin;
                }
            }
        }
        public int PageCount
        {
            get { return data.PageCount; }
            set
            {
                // Only PageManager's own count is updated here. Callers such as DeletePage and
                // InsertPage follow this with UpdatePageDataCollection to lay the pages out and
                // resync the view models.
                data.PageCount = value;
                if (data.PageManager != null)
                {
                    data.PageManager.SetPageCount(data.PageCount);
                }
            }
        }
        public Size ScrollViewSize
        {
            get { return data.ScrollViewSize; }
            set
            {
                data.ScrollViewSize = value;
                if (data.PageManager != null)
                {
                    // The PageManager is told the new size first, because SetMainCanvasSize reads
                    // its page positions to size the canvas.
                    data.PageManager.SetMainCanvasSize(data.ScrollViewSize);
                }
                SetMainCanvasSize();
                if (data.CanvasRender != null)
                {
                    data.CanvasRender.ScrollViewSize = value;
                }
            }
        }
        public EditorPageViewModelCollection PageDataCollection
        {
            get { return data.PageViewModelCollection; }
        }
        public GridData GridData
        {
            get { return data.GridData; }
            set { data.GridData = value; }
        }
        public Point ScrollPos
        {
            get { return data.ScrollPos; }
            set
            {
                data.ScrollPos = value;
                // Before CanvasRender exists the position is only stored; no repaint is asked for.
                if (data.CanvasRender != null)
                {
                    data.CanvasRender.ScrollPos = value;
                    InvalidateVisual();
                }
            }
        }
        public Rect ScrollViewerRect
        {
            // Write-only: the value is stored in data for code that reads it from there.
            set { data.ScrollViewerRect = value; }
        }
        public uint ToolbarLine
        {
            set { data.ToolbarLine = value; }
        }
        internal EditorCommandStateData CommandState
        {
            // This is the object bound as mainCanvas.DataContext in Initialize, and the key and
            // context menu handlers read and set its enable flags.
            get { return data.CommandState; }
            set { data.CommandState = value; }
        }
        /// <summary>
        /// action選択クリップ
        /// </summary>
        public int CurrentActiveClipId
        {
            get { return data.CurrentActiveClipId; }
            set { data.CurrentActiveClipId = value; }
        }
        /// <summary>
        /// PNG作成中
        /// </summary>
        public bool IsCreatePng
        {
            get { return data.IsCreatePng; }
            // While true, mainCanvas_ContextMenuOpening turns off every command flag.
            set { data.IsCreatePng = value; }
        }
        /// <summary>
		/// クリップ読込中
		/// </summary>
		public bool IsClipLoading
		{
			get { return isClipLoading; }
			set { isClipLoading = value; }
		}
        #endregion
        #region Constructor
        public EditorMainCanvas()
        {
            // The data field initializer has already run at this point, so each helper below
            // receives the same live state object.
            InitializeComponent();

            arrowKeyMoveHelper = new ArrowKeyMoveHelper(data);
            arrowKeyMoveHelper.OnUpdataPageDataCollection += new EventHandler(arrowKeyMoveHelper_OnUpdataPageDataCollection);
            arrowKeyMoveHelper.OnRefreshClips += new EventHandler(arrowKeyMoveHelper_OnRefreshClips);

            mouseMoveHelper = new MouseMoveHelper(data, this);
            mouseMoveHelper.OnUpdataPageDataCollection += new EventHandler(mouseMoveHelper_OnUpdataPageDataCollection);
            mouseMoveHelper.OnActiveClip += new EventHandler(mouseMoveHelper_OnActiveClip);
            mouseMoveHelper.OnDoubleClickTextClip += new EventHandler(mouseMoveHelper_OnDoubleClickTextClip);
            mouseMoveHelper.DragScroll += new EventHandler<DragScrollEventArgs>(mouseMoveHelper_DragScroll);

            clipCopyHelper = new ClipCopyHelper(data, this);
            clipCopyHelper.OnUpdataPageDataCollection += new EventHandler(clipCopyHelper_OnUpdataPageDataCollection);
            clipCopyHelper.AddUndoEvent += new EventHandler(clipCopyHelper_AddUndoEvent);
            clipCopyHelper.StartCreatePng += new EventHandler(clipCopyHelper_StartCreatePng);
        }
        #endregion

        #region Public Method
        /// <param name="updateXps"></param>
        public void InvalidateMainCanvas(bool updateXps)
        {
            // When updateXps is false, the four fitting modes still go through
            // CanvasRender.UpdateView, just as updateXps true does. Only the other zoom modes get
            // away with a plain InvalidateVisual repaint.
            if (updateXps)
            {
                data.CanvasRender.UpdateView(data.MoveRange, false);
            }
            else
            {
                if (data.ZoomMode == PageViewZoomMode.PageWhole ||
                    data.ZoomMode == PageViewZoomMode.PageWidth ||
                    data.ZoomMode == PageViewZoomMode.TwoPages ||
                    data.ZoomMode == PageViewZoomMode.Thumbnail)
                {
                    data.CanvasRender.UpdateView(data.MoveRange, false);
                }
                else
                {
                    InvalidateVisual();
                }
            }
        }
        public void SetEviction(bool image, bool text)
        {
            data.EvictionImage = image;
            data.EvictionText = text;
            // Either eviction flag switches bitmap scaling to nearest neighbour; with both off,
            // high quality scaling is used. UserControl_Loaded applies the same choice.
            if (data.EvictionImage || data.EvictionText)
            {
                RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            }
            else
            {
                RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
            }

            if (data.CanvasRender != null)
            {
                data.CanvasRender.SetEviction(image, text);
            }
        }
        #region event
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (data.EvictionImage || data.EvictionText)
            {
                RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            }
            else
            {
                RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
            }
            // CanvasRender must already exist when Loaded fires, since its events are hooked here
            // without a null check.
            data.CanvasRender.InvalidateMainCanvas += new EventHandler(canvasRender_InvalidateMainCanvas);
            data.CanvasRender.CompleteCreatePng += new EventHandler(canvasRender_CompleteCreatePng);
            data.CanvasRender.RecalcPage += new EventHandler(CanvasRender_RecalcPage);
        }
        private void CanvasRender_RecalcPage(object sender, EventArgs e)
        {
            // The new page count arrives boxed in sender and is unboxed as an int. The work is
            // queued through RENVANEXInvoker like the other CanvasRender handlers, and does
            // nothing when the count has not changed.
            RENVANEXInvoker.BeginInvoke(new MethodInvoker(() =>
            {
                if (this.PageCount != (int)sender)
                {
                    // The PageCount setter passes the count to PageManager.
                    // UpdatePageDataCollection then lays the pages out, and
                    // canvasRender_InvalidateMainCanvas queues the repaint.
                    this.PageCount = (int)sender;
                    this.UpdatePageDataCollection();
                    canvasRender_InvalidateMainCanvas(this, EventArgs.Empty);
                }
            }));
        }

        private void canvasRender_CompleteCreatePng(object sender, EventArgs e)
        {
            // Queued rather than called directly: the render workers raise this, and a UI thread
            // that joins a worker must not wait while that worker waits for the UI thread.
            RENVANEXInvoker.BeginInvoke(new MethodInvoker(() => { CompleteCreatePng(this, new EventArgs()); }));
        }

        private void canvasRender_InvalidateMainCanvas(object sender, EventArgs e)
        {
            // The repaint is queued through the invoker rather than run on the caller's stack, in
            // the same way as the other CanvasRender callbacks.
            TalvoNo.Utility.RENVANEXInvoker.BeginInvoke(new TalvoNo.Utility.MethodInvoker(() => { InvalidateVisual(); }));
        }
        #endregion
        public void InitCanvas()
        {

            // Initialize must come first, because it creates the PageManager and sets the page
            // count that CanvasRender.Initialize receives. MainCanvasLoaded is raised between the
            // two calls.
            this.Initialize();
            this.NotifyMainCanvasLoaded();


            data.CanvasRender.Initialize(data.PageManager, data.ClipListHelper, this.data.GridData, data.EditorElement, data.MoveRange);
        }

        /// <summary>
        /// Initialize MainCanvas
        /// </summary>
        private void Initialize()
        {
            // sort m_ClipList by Z-order（open: no auto arrange）
            List<ClipData> clipList = data.ClipListHelper.ClipList;
            // The same list object is sorted, arranged in place and then written back through the
            // ClipList setter. AutoArrange returns the number of pages the arranged clips need,
            // and that count becomes the page count.
            ClipSort.SortStartEditor(clipList);
            // comfirm scroll viewer size and page number
            data.PageCount = ClipAutoArrange.AutoArrange(clipList, data.MoveRange);
            data.ClipListHelper.ClipList = clipList;

            // The PageManager is built at Percent100. The ZoomMode setter below then sees a
            // different value, so it always goes through and applies the fitting mode to
            // PageManager. Example: three pages open in TwoPages, and one page opens in PageWhole.
            data.ZoomMode = PageViewZoomMode.Percent100;
            data.PageManager = new PageManager(
                data.PageCount, data.ZoomMode, new Size(this.ScrollViewSize.Width, this.ScrollViewSize.Height),
                data.IsLandscape);

            if (data.PageCount > 1)
            {
                this.ZoomMode = PageViewZoomMode.TwoPages;
            }
            else
            {
                this.ZoomMode = PageViewZoomMode.PageWhole;
            }

            // Raised after the zoom is chosen, so the host can show the mode that is now in use.
            this.SetToolberViewZoomRequired(this, EventArgs.Empty);

            this.UpdatePageDataCollection();
            // The freshly opened layout is recorded as the first undo state.
            this.AddUndoEvent(this, EventArgs.Empty);
            mainCanvas.DataContext = data.CommandState;
        }
        #region Overrides(OnRender)
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);


            // Nothing is drawn until Initialize has created a PageManager.
            if (data.PageManager == null)
            {
                return;
            }

            // MainCanvas draw
            data.CanvasRender.Draw(dc, new Size(ActualWidth, ActualHeight));
        }
        #endregion
        /// <param name="isAutoArrange">default:true</param>
        public void UpdatePrinterConfiguration(PrinterInformation information, bool isAutoArrange = true)
        {
            // Only the paper orientation is taken from the printer information here. OnActiveClip
            // is raised with a null sender to report no active clip.
            data.IsLandscape = information.Direction == PrinterInformation.PrintDirection.Landscape;
            this.OnActiveClip(null, null);
            if (isAutoArrange)
            {
                // A printer change resets clips to the top left corner and clears the undo
                // history; see ForcedAutoArrange.
                ForcedAutoArrange(true, true);
            }
        }
        public void UpdateView()
        {
            if (data.PageManager == null)
            {
                return;
            }
            // Only PageWhole and TwoPages are recomputed here; every other zoom mode returns
            // without any change.
            if (data.ZoomMode != PageViewZoomMode.PageWhole &&
                data.ZoomMode != PageViewZoomMode.TwoPages)
            {
                return;
            }

            data.PageManager.ViewZoomMode = data.ZoomMode;
            // UpdatePageDataCollection lays the pages out again before PaperZoom is read, so the
            // clips are scaled to the new page size.
            this.UpdatePageDataCollection();
            this.data.ClipListHelper.SetViewZoom(data.PageManager.PaperZoom);
            data.EditorElement.ContentMargin = data.EditorElement.ContentMargin;
            data.EditorElement.HardMargin = data.EditorElement.HardMargin;
        }
        /// <summary>
        /// auto arrange
        /// </summary>
        /// <param name="resetClip">clip move to top left corner of MainCanvas</param>
        /// <param name="clearUndoInfo">default:true</param>
        public void ForcedAutoArrange(bool resetClip, bool clearUndoInfo = true)
        {
            List<ClipData> clipList = data.ClipListHelper.ClipList;
            // Unlike Initialize, this path sorts for arranging and then forces a full arrange.
            // resetClip chooses whether clips are moved back to the top left corner, and the
            // returned page count replaces the old one.
            ClipSort.SortAutoArrange(clipList);
            data.PageCount = ClipAutoArrange.ForcedAutoArrange(clipList, data.MoveRange, resetClip);
            data.ClipListHelper.ClipList = clipList;

            this.UpdatePageDataCollection();

            // Copy state, paste permission and selection are all dropped after the arrange.
            this.data.ClipListHelper.ClearCopyState();
            this.data.CopyState = ClipCopyState.Normal;
            this.data.CommandState.IsPasteEnable = false;
            this.data.ClipListHelper.ClearSelection();


            data.CanvasRender.UpdateView(data.MoveRange, true);
            InvalidateVisual();
            // Undo bookkeeping happens only when at least one visible clip exists. clearUndoInfo
            // true wipes the undo history, as UpdatePrinterConfiguration does; false records the
            // arrange as an undo step, as the context menu does.
            if (this.data.ClipListHelper.GetVisibleClipCount() > 0)
            {
                if (clearUndoInfo)
                {
                    this.ClearUndoRequired(this, EventArgs.Empty);
                }
                else
                {
                    this.AddUndoEvent(this, EventArgs.Empty);
                }
            }
        }
        void SetMainCanvasSize()
        {
            if (data.PageManager == null)
            {
                return;
            }

            // Each page's print check box stands under the page and its shadow, wherever the pages
            // have just been laid out: a page count change, a zoom or a resize.
            for (int i = 0; i < checkBoxList.Count && i < data.PageManager.PageList.Count; i++)
            {
                Rect pageArea = data.PageManager.PageList[i].PageArea;
                Canvas.SetLeft(checkBoxList[i], pageArea.Left);
                Canvas.SetTop(checkBoxList[i], pageArea.Bottom + 8);
            }

            // In each dimension the canvas is as large as the laid-out pages but never smaller
            // than the scroll view. Example: pages needing 800 x 2400 in a 1000 x 700 view give a
            // 1000 x 2400 canvas.
            Size calcSize = data.PageManager.GetCanvasSizeFromPagePosition();
            if (calcSize.Height < data.ScrollViewSize.Height)
            {
                this.mainCanvas.Height = data.ScrollViewSize.Height;
            }
            else
            {
                this.mainCanvas.Height = calcSize.Height;
            }

            if (calcSize.Width < data.ScrollViewSize.Width)
            {
                this.mainCanvas.Width = data.ScrollViewSize.Width;
            }
            else
            {
                this.mainCanvas.Width = calcSize.Width;
            }

        }
        void SetPageData(int pageIndex)
        {
            // This refreshes a single page's view model, which is used after a temporary clip
            // lands on that page, without rebuilding every page.
            ClipControlDataCollection clipList = data.ClipListHelper.GetClipDataCollectionOfPage(pageIndex, false);

            EditorPageViewModel pageDataContext = this.PageDataCollection[pageIndex];

            pageDataContext.SetPageViewModelData(data.PageManager.PageList[pageIndex], clipList, data.PageManager.PaperZoom);
            // GridData is one shared object, so its start point moves to this page's editorial
            // area for every page that holds it.
            this.GridData.GridStartPoint = pageDataContext.EditorialArea.Location;
            pageDataContext.GridData = this.GridData;
            pageDataContext.EditorElement = data.EditorElement;
        }
        public double GetViewZoom()
        {
            // Before InitCanvas has created a PageManager, a zoom of 1.0 is reported.
            if (data.PageManager != null)
            {
                return data.PageManager.PaperZoom;
            }
            return 1.0;
        }
        public void UpdatePageDataCollection()
        {
            if (data.PageManager == null)
            {
                return;
            }
            // Page positions are recomputed from the page count, zoom mode, view size and
            // orientation. View models and check boxes are then synced, and the canvas is sized
            // last because it reads the new page areas.
            data.PageManager.SetPageInformation(
                data.PageCount,
                data.ZoomMode,
                new Size(ScrollViewSize.Width, ScrollViewSize.Height),
                data.IsLandscape);
            UpdatePageViewModels();
            this.SetMainCanvasSize();
        }
        private void UpdatePageViewModels()
        {
            int pageCount = data.PageManager.PageList.Count;
            int dataCount = data.PageViewModelCollection.Count;
            // The view model collection and checkBoxList grow and shrink together. Example: 3
            // models and 5 pages add models 3 and 4, each with its own check box; 5 models and 2
            // pages remove 4, 3 and 2.
            if (pageCount > dataCount)
            {
                for (int i = dataCount; i < pageCount; i++)
                {
                    EditorPageViewModel pageModel = new EditorPageViewModel();
                    data.PageViewModelCollection.Add(pageModel);

                    // The page's print check box; its index in checkBoxList is the page index
                    // that printCheckBox_Checked and printCheckBox_Unchecked look up.
                    CheckBox printCheckBox = new CheckBox();
                    checkBoxList.Add(printCheckBox);
                    mainCanvas.Children.Add(printCheckBox);
                    printCheckBox.DataContext = pageModel;
                    // The check box label and check state are bound to the page view model's
                    // CheckBoxContent and Print properties, through the DataContext set just
                    // above.
                    printCheckBox.SetBinding(CheckBox.ContentProperty, "CheckBoxContent");
                    printCheckBox.SetBinding(CheckBox.IsCheckedProperty, "Print");
                    printCheckBox.Checked += new RoutedEventHandler(printCheckBox_Checked);
                    printCheckBox.Unchecked += new RoutedEventHandler(printCheckBox_Unchecked);
                }
            }

            if (pageCount < dataCount)
            {
                // Items are removed from the end backwards, so the indexes still to be removed
                // stay valid, and the canvas child and list entry go together.
                for (int i = dataCount - 1; i > pageCount - 1; i--)
                {
                    data.PageViewModelCollection.RemoveAt(i);
                    mainCanvas.Children.Remove(checkBoxList[i]);
                    checkBoxList.RemoveAt(i);
                }
            }

            // Each view model takes its page again, as the page list has just been laid out anew.
            for (int i = 0; i < pageCount; i++)
            {
                data.PageViewModelCollection[i].PageData = data.PageManager.PageList[i];
            }

            // The grid scales with the paper. Its start point is the content margin converted to
            // pixels with ApplicationXDpi, which is used for both the left and the top value.
            // ContentMargin holds hundredths of an inch, as the System.Drawing.Printing.Margins
            // copied into it in SetPaperMargin do.
            this.data.GridData.GridZoom = data.PageManager.PaperZoom;
            if (data.PageManager.PageList.Count > 0)
            {
                this.data.GridData.GridStartPoint = new Point(UnitConverter.OnePercentOfInchToPixel(
                    data.EditorElement.ContentMargin.Left, ApplicationConfigurations.ApplicationXDpi), UnitConverter.OnePercentOfInchToPixel(
                    data.EditorElement.ContentMargin.Top, ApplicationConfigurations.ApplicationXDpi));
            }
        }
        /// <summary>
        /// Returns the page index of the check box that raised an event, found by its position in
        /// checkBoxList, or -1 when the sender is not in the list.
        /// </summary>
        int GetNotifyCheckBox(object sender)
        {
            int i = 0;
            foreach (CheckBox cb in checkBoxList)
            {
                if (cb.Equals(sender))
                {
                    return i;
                }
                i++;
            }
            return -1;
        }
        private void printCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            int i = GetNotifyCheckBox(sender);
            // Checking any page makes printing possible, so PrintEnableChanged(true) is raised
            // every time.
            data.PageManager.PageList[i].Print = true;
            PrintEnableChanged(this, new PrintEnableChangedEventArgs(true));
            InvalidateVisual();
        }
        private void printCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            int i = GetNotifyCheckBox(sender);
            data.PageManager.PageList[i].Print = false;

            // Printing is reported as unavailable only once no page is left marked for printing.
            if (!data.PageManager.IsPrintPageExists())
            {
                PrintEnableChanged(this, new PrintEnableChangedEventArgs(false));
            }

            InvalidateVisual();
        }
        private void NotifyMainCanvasLoaded()
        {
            if (MainCanvasLoaded != null)
            {
                MainCanvasLoaded(this, new EventArgs());
            }
        }
        public void SetClipList(List<ClipData> clipList)
        {
            // A new ClipListHelper wraps the given list and replaces the previous helper, along
            // with whatever selection and copy state it held.
            data.ClipListHelper = new ClipListHelper(clipList);
        }
        public List<ClipData> GetClipList()
        {
            return data.ClipListHelper.ClipList;
        }
        public List<int> GetTempClipID()
        {
            return data.ClipListHelper.TempClipIDList;
        }
        public void setUndoRedoList(List<ClipData> clipList, int pageCount)
        {
            // Restores an undo or redo snapshot: the clips are put back in the given order, paste,
            // copy state and selection are reset, and the stored page count is laid out again. The
            // count is written straight to data; UpdatePageDataCollection hands it to PageManager
            // through SetPageInformation.
            data.ClipListHelper.Clear();
            foreach (ClipData clipData in clipList)
            {
                this.data.ClipListHelper.AddTail(clipData);
            }
            this.CommandState.IsPasteEnable = false;
            data.CopyState = ClipCopyState.Normal;
            data.ClipListHelper.ClearSelection();
            this.data.PageCount = pageCount;
            this.UpdatePageDataCollection();

            this.OnActiveClip(null, EventArgs.Empty);
            data.CanvasRender.UpdateView(this.data.MoveRange, false);
        }
        /// <summary>
        /// create clip（image）
        /// </summary>
        public void InsertImage(string FilePath)
        {
            // A new TemporaryClipCreater is made for each insertion, and the completion handler is
            // attached before InsertImage runs.
            data.TempClipCreator = new TemporaryClipCreater(
                data.ClipListHelper,
                data.PageManager,
                (UserControl)this, mainCanvas,
                data.EditorElement, data.CanvasRender);
            data.TempClipCreator.CompleteInsertTemporaryClip += new EventHandler<InsertTemporaryClipEventArgs>(tempClipCreator_CompleteInsertTemporaryClip);

            // When the insert fails, listeners get CompleteInsertTemporaryClip with null arguments
            // and clip moving mode is never entered.
            if (!data.TempClipCreator.InsertImage(FilePath))
            {
                this.CompleteInsertTemporaryClip(this, null);
                return;
            }
            // While ClipMoving is true, the mouse handlers pass false to mouseMoveHelper, and the
            // completion handler turns the flag off again.
            data.EditorElement.ClipMoving = true;
        }

        /// <summary>
        /// create clip （text）
        /// </summary>
        public void InsertText()
        {
			// Any pending copy or cut is dropped before a text clip starts to be placed.
			ClearCopyState();
			data.TempClipCreator = new TemporaryClipCreater(data.ClipListHelper, data.PageManager,
                (UserControl)this, mainCanvas, data.EditorElement, data.CanvasRender);
            data.TempClipCreator.InsertText();
            data.TempClipCreator.CompleteInsertTemporaryClip += new EventHandler<InsertTemporaryClipEventArgs>(tempClipCreator_CompleteInsertTemporaryClip);
            data.EditorElement.ClipMoving = true;
        }

        #region キーダウン イベント
        /// <summary>
        /// scrollViewer PreviewKeyDown event
        /// </summary>
        public void scrollViewer_PreviewKeyDown(KeyEventArgs e)
        {

            if (this.IsClipLoading)
            {
                e.Handled = true;
                return;
            }
                
                switch (e.Key)
                {
                    case Key.Tab:
                        if (Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            this.SelectClipByTabKey(ClipSelectionMode.ShiftTab);
                        }
                        else
                        {
                            this.SelectClipByTabKey(ClipSelectionMode.Tab);
                        }
                        break;
                    case Key.Left:
                    case Key.Right:
                    case Key.Up:
                    case Key.Down:
                        // The helper receives a copy of the current view size along with the key
                        // event.
                        arrowKeyMoveHelper.ArrowKeyDown(e, new Size(data.ScrollViewSize.Width, data.ScrollViewSize.Height));
                        break;
                    case Key.Delete:
                        if (this.data.CommandState.IsClipDeleteEnable)
                        {
                            DeleteClips();
                        }
                        break;
                    case Key.D:
                        if (Keyboard.Modifiers == ModifierKeys.Control && this.data.CommandState.IsClipDeleteEnable)
                        {
                            DeleteClips();
                        }
                        break;
                    case Key.M:
                        if (Keyboard.Modifiers == ModifierKeys.Control && this.data.CommandState.IsAutoArrangeEnable == true)
                        {
                            this.ShortCutAutoArrange(this, EventArgs.Empty);
                        }
                        break;
                    case Key.L:
                        if (Keyboard.Modifiers == ModifierKeys.Control && ChangePaperOrientRequired != null)
                        {
                            ChangePaperOrientRequired(this, EventArgs.Empty);
                        }
                        break;
                    case Key.G:
                        if (Keyboard.Modifiers == ModifierKeys.Control && ShowGridRequired != null)
                        {
                            ShowGridRequired(this, EventArgs.Empty);
                        }
                        break;
                    case Key.F1:
                        HelpViewingRequired(this, EventArgs.Empty);
                        break;
                    case Key.J:

                        if (Keyboard.Modifiers == ModifierKeys.Control && ClipInsertImageRequired != null
                            && this.data.CommandState.IsImageInsertEnable)
                        {
                            ClipInsertImageRequired(this, EventArgs.Empty);
                        }
                        break;
                    case Key.T:
                        if (Keyboard.Modifiers == ModifierKeys.Control && this.data.CommandState.IsTextInsertEnable)
                        {
                            InsertText();
                        }
                        break;
                    case Key.P:
                        if (Keyboard.Modifiers == ModifierKeys.Control)
                        {
                            ShortCutPrintClips(this, EventArgs.Empty);
                        }
                        break;
                    case Key.R:
                    case Key.Y:
                        if (Keyboard.Modifiers == ModifierKeys.Control && ClipRedoRequired != null
                            && this.data.CommandState.IsRedoEnable)
                        {
                            ClipRedoRequired(this, EventArgs.Empty);
                        }
                        break;
                    case Key.S:

                        if (Keyboard.Modifiers == ModifierKeys.Control)
                        {
                            CreatePdfRequired(this, EventArgs.Empty);
                        }
                        break;
                    case Key.U:
                    case Key.Z:
                        if (Keyboard.Modifiers == ModifierKeys.Control
                                     && this.data.CommandState.IsUndoEnable && ClipUndoRequired != null)
                        {
                            ClipUndoRequired(this, EventArgs.Empty);
                        }
                        break;
                    case Key.I://ズーム開き
                        if (Keyboard.Modifiers == ModifierKeys.Control)
                        {
                            ZoomChangingRequired(this, new ZoomEventArgs(true));
                        }
                        break;
                    case Key.O://ズーム閉じる
                        if (Keyboard.Modifiers == ModifierKeys.Control)
                        {
                            ZoomChangingRequired(this, new ZoomEventArgs(false));
                        }
                        break;
                    case Key.C:
                        if (Keyboard.Modifiers == ModifierKeys.Control && this.data.CommandState.IsCopyEnable)
                        {
                            CopyClips();
                        }
                        break;
                    case Key.X:
                        if (Keyboard.Modifiers == ModifierKeys.Control && this.data.CommandState.IsCutEnable)
                        {
                            CutClips();
                        }
                        break;
                    case Key.V:
                        if (Keyboard.Modifiers == ModifierKeys.Control && this.data.CommandState.IsPasteEnable)
                        {
                            PasteClips();
                        }
                        break;
                }
        }

        #endregion
        public void scrollViewer_PreviewKeyUp(KeyEventArgs e)
        {

            // Only arrow keys are passed on, matching the keys that ArrowKeyDown receives.
            if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
            {
                arrowKeyMoveHelper.ArrowKeyUp(e, new Size(data.ScrollViewSize.Width, data.ScrollViewSize.Height));
            }
        }


        private void tempClipCreator_CompleteInsertTemporaryClip(object sender, InsertTemporaryClipEventArgs e)
        {
            // temp clip mode end
            data.EditorElement.ClipMoving = false;
            // Temporary clip mode ends before anything else, so the host's handler already sees
            // the canvas in normal mode.
            data.TempClipCreator = null;

            // invalidate commandState
            if (this.CompleteInsertTemporaryClip != null)
            {
                this.CompleteInsertTemporaryClip(this, e);
            }


            // When no clip was created, nothing on the page changes and no undo step is recorded.
            if (e.IsCreateClip)
            {
                SetPageData(e.PageIndex);
            }
            else
            {
                return;
            }

            List<ClipData> clipdatalist = GetClipList();
            bool istext = false;
            // The first Active clip decides what happens next. A text clip raises
            // FixTextClipRequired instead of adding an undo step, while an image clip, or no
            // active clip at all, adds one.
            foreach (ClipData clipdata in clipdatalist)
            {
                if (clipdata.SelectedState == ClipSelectedState.Active)
                {
                    if (clipdata.GetClipType() == ClipTypes.Text)
                    {
                        istext = true;
                    }
                    
                    OnActiveClip(data.ClipListHelper.GetSelectedClipList(), EventArgs.Empty);
                    break;
                }
            }

            // add Undo list
            if (!istext)
            {
                this.AddUndoEvent(this, EventArgs.Empty);
            }
            else
            {
                FixTextClipRequired(this, EventArgs.Empty);
            }

        }

        private void UserControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The flag passed is false while a temporary clip is being placed, and the same
            // applies to the other mouse handlers here.
            mouseMoveHelper.MouseMove(e, !data.EditorElement.ClipMoving);
        }

        private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseMoveHelper.MouseLeftButtonDown(e, new Size(data.ScrollViewSize.Width, data.ScrollViewSize.Height), !data.EditorElement.ClipMoving);

            if (data.TempClipCreator != null)
            {
                // When a text clip is being placed and the click falls on no page (HitTest gives
                // -1), placement is cancelled and listeners get CompleteInsertTemporaryClip with
                // null sender and arguments.
                data.CurrentPageNumber = data.PageManager.HitTest(e.GetPosition(mainCanvas));
                if (data.CurrentPageNumber == -1)
                {
                    data.TempClipCreator.CancelInsertTextClip();
                    data.TempClipCreator = null;
                    data.EditorElement.ClipMoving = false;
                    this.CompleteInsertTemporaryClip(null, null);
                }
            }

        }

        private void mainCanvasControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            mouseMoveHelper.MouseDoubleClick(e, !data.EditorElement.ClipMoving);
        }

        private void UserControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            mouseMoveHelper.MouseLeftButtonUp(e, !data.EditorElement.ClipMoving);
        }

        private void UserControl_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Clips are refreshed only when the helper reports true for the lost capture.
            if (mouseMoveHelper.LostMouseCapture(e, !data.EditorElement.ClipMoving))
            {
                RefreshClips();
                InvalidateVisual();
            }
        }

        private void RefreshClips()
        {

            // All move and grip state is reset and the pages are laid out again before the
            // selection is examined.
            data.EditorElement.ClipMoving = false;
            data.MoveMode = ClipMoveMode.None;
            data.EditManager = null;
            data.ClipGripType = GripTypes.None;
            UpdatePageDataCollection();

            List<ClipData> clipList = data.ClipListHelper.GetSelectedClipList();
            bool isChanged = false;
            // New images are produced only when at least one selected clip that is not in the
            // Nomal state has a Capture type other than None; only then is an undo step added.
            foreach (ClipData value in clipList)
            {
                if (value.SelectedState != ClipSelectedState.Nomal)
                {
                    if (value.Capture != CaptureTypes.None)
                    {
                        isChanged = true;
                        break;
                    }
                }
            }

            if (isChanged)
            {
                this.StartCreatePng(this, EventArgs.Empty);
                data.CanvasRender.RefreshClipXps(clipList);
                this.AddUndoEvent(this, EventArgs.Empty);
            }
            clipList.Clear();
        }
        public void SetPaperMargin(System.Drawing.Printing.PageSettings pageSettings, PrinterConfigurator configur)
        {
            System.Drawing.Printing.Margins hardMargin = PrinterConfigurator.GetHardMargin(configur);
            // The printer's hard margin is stored, and each content margin is raised to at least
            // that value, written back into configur.PrinterInfo. Example: a left margin of 25
            // with a hard margin of 40 becomes 40.
            data.EditorElement.HardMargin = new Thickness(hardMargin.Left, hardMargin.Top, hardMargin.Right, hardMargin.Bottom);
            if (configur.PrinterInfo.LeftMargin < hardMargin.Left)
            {
                configur.PrinterInfo.LeftMargin = hardMargin.Left;
            }
            if (configur.PrinterInfo.TopMargin < hardMargin.Top)
            {
                configur.PrinterInfo.TopMargin = hardMargin.Top;
            }
            if (configur.PrinterInfo.RightMargin < hardMargin.Right)
            {
                configur.PrinterInfo.RightMargin = hardMargin.Right;
            }
            if (configur.PrinterInfo.BottomMargin < hardMargin.Bottom)
            {
                configur.PrinterInfo.BottomMargin = hardMargin.Bottom;
            }
            data.EditorElement.ContentMargin = new Thickness(configur.PrinterInfo.LeftMargin,
                configur.PrinterInfo.TopMargin, configur.PrinterInfo.RightMargin, configur.PrinterInfo.BottomMargin);
            double xdpi = ApplicationConfigurations.ApplicationXDpi;
            // MoveRange is the media size, which System.Printing gives in 1/96-inch units, less
            // the two converted margins on each axis. Landscape swaps the media width and height
            // first.
            if (configur.PrinterInfo.Direction == PrinterInformation.PrintDirection.Portrait)
            {
                data.MoveRange = new Size(configur.PrinterInfo.SettingPrintTicket.PageMediaSize.Width.Value
                        - UnitConverter.OnePercentOfInchToPixel(configur.PrinterInfo.LeftMargin, xdpi)
                        - UnitConverter.OnePercentOfInchToPixel(configur.PrinterInfo.RightMargin, xdpi),
                        configur.PrinterInfo.SettingPrintTicket.PageMediaSize.Height.Value
                        - UnitConverter.OnePercentOfInchToPixel(configur.PrinterInfo.TopMargin, xdpi)
                        - UnitConverter.OnePercentOfInchToPixel(configur.PrinterInfo.BottomMargin, xdpi));
            }
            else
            {
                data.MoveRange = new Size(configur.PrinterInfo.SettingPrintTicket.PageMediaSize.Height.Value
                   - UnitConverter.OnePercentOfInchToPixel(configur.PrinterInfo.LeftMargin, xdpi)
                   - UnitConverter.OnePercentOfInchToPixel(configur.PrinterInfo.RightMargin, xdpi),
                   configur.PrinterInfo.SettingPrintTicket.PageMediaSize.Width.Value
                   - UnitConverter.OnePercentOfInchToPixel(configur.PrinterInfo.TopMargin, xdpi)
                   - UnitConverter.OnePercentOfInchToPixel(configur.PrinterInfo.BottomMargin, xdpi));
            }
        }
        /// <summary>
        /// delete clip
        /// </summary>
        public void DeleteClips()
        {
            // off paste command
            this.ClearCopyState();
            // Copy state is cleared and no active clip is reported before the deletion.
            this.OnActiveClip(null, EventArgs.Empty);
            // delete selected clip.
            bool isAddUndo = false;
            List<ClipData> clipList = data.ClipListHelper.GetSelectedClipList();
            // An undo step is recorded when more than one clip is selected. Otherwise it is
            // recorded whenever the selected list is non-null, unless the clip at
            // CurrentActiveClipId is still unconfirmed. Example: a single text clip that has just
            // been inserted and is still unconfirmed is deleted without an undo step.
            if (clipList != null && clipList.Count > 1)
            {
                isAddUndo = true;
            }
            else if (clipList != null && !IsClipUnconfirmed(this.CurrentActiveClipId))
            {
                isAddUndo = true;
            }
            clipCopyHelper.DeleteClips(isAddUndo);

            this.CheckClipExists(this, EventArgs.Empty);
            // The page count is recomputed from the clips that remain, so trailing pages that are
            // now empty drop away.
            data.PageCount = CalcPageCount();
            this.UpdatePageDataCollection();
            this.InvalidateVisual();
        }
        /// <summary>
        /// clear copy state
        /// </summary>
        public void ClearCopyState()
        {
            // Turns off paste and forgets which clips were marked for copy or cut.
            data.CopyState = ClipCopyState.Normal;
            this.data.CommandState.IsPasteEnable = false;
            data.ClipListHelper.ClearCopyState();
        }
        /// <summary>
        /// copy clip
        /// </summary>
        public void CopyClips()
        {
            clipCopyHelper.CopyClips();
        }
        public void CutClips()
        {
            // After a cut, listeners are told no clip is active and that the clip count may have
            // changed.
            clipCopyHelper.CutClips();
            this.OnActiveClip(null, null);
            this.CheckClipExists(this, EventArgs.Empty);
        }
        public void PasteClips()
        {
            // Pasting is given the current view size, and afterwards listeners are told no clip is
            // active.
            clipCopyHelper.PasteClips(new Size(data.ScrollViewSize.Width, data.ScrollViewSize.Height));

            this.OnActiveClip(null, null);
        }

        public void PrintClips(PrinterInformation info, Window progressOwner)
        {
            EditorPrint print = new EditorPrint(info);

            // Every page in PageList is passed to the printer together with the current paper
            // zoom.
            print.Print(data.PageManager.PageList, data.ClipListHelper, data.EditorElement,
                data.PageManager.PaperZoom, progressOwner, false);

            try
            {
                // A running count of page count times copies is written to the ini file. Example:
                // 3 pages with 2 copies writes 6. No copy count means nothing is written, and any
                // exception in this block is swallowed, so printing itself is unaffected.
                int? copyCount = info.SettingPrintTicket.CopyCount;
                if (copyCount.HasValue)
                {
                    ApplicationConfigurations.WriteIniFile(IniKeyType.PrintPageEdit,
                        (uint)(data.PageCount * copyCount.Value));
                }
            }
            catch { }

        }

        /// <summary>
        /// select clip
        /// </summary>
        public void SelectClipByTabKey(ClipSelectionMode mode)
        {
            // Normal mode is not a Tab move and returns at once; -1 from GetNextSelectionClipId
            // means there is no clip to move to.
            if (mode == ClipSelectionMode.Normal)
            {
                return;
            }

            int nextId = data.ClipListHelper.GetNextSelectionClipId(mode);
            if (nextId == -1)
            {
                return;
            }

            ClipData activeclip = data.ClipListHelper.GetActiveClip();//some clip selected.
            if (activeclip == null)
            {
                // When nothing is active yet, the clip is set active in Normal mode instead of the
                // Tab mode that was asked for.
                mode = ClipSelectionMode.Normal;
            }
            // clear selecting state
            data.ClipListHelper.ClearSelection();

            // next selecting clip set to active state
            data.ClipListHelper.SetSelectedState(nextId, mode, ClipSelectedState.Active);

            // Move page
            ClipHitTest clipHitTest = new ClipHitTest(data.ClipListHelper.ClipList,
               data.PageManager.PageList, data.PageManager.PaperZoom, data.EditorElement.ContentMargin,
               data.EvictionImage, data.EvictionText);
            // The view is scrolled so that the clip's first part sits 20 pixels in from the left
            // and top. Example: a part at (300, 500) in canvas coordinates scrolls to (280, 480).
            Rect clipRect = clipHitTest.ClipPartRectToMainCanvasCoordinates(data.ClipListHelper.GetClipDataFromID(nextId).ControlDataList[0]);
            ScrollToClipEventArgs e = new ScrollToClipEventArgs(
                new Point(clipRect.Left - 20, clipRect.Top - 20));
            this.ScrollToClip(this, e);

            this.InvalidateVisual();
        }
        public void DeletePage(int pageNumber)
        {
            // A page is removed only when a page was hit, it holds no clip, and PageManager agrees
            // to remove it.
            if (pageNumber == -1)
            {
                return;
            }
            if (data.ClipListHelper.IsClipExistsOnPage(pageNumber))
            {
                return;
            }
            if (!data.PageManager.RemovePage(pageNumber))
            {
                return;
            }
            // The count goes down before the clips are shifted, so OffsetPageNumber receives the
            // new count.
            this.PageCount -= 1;
            data.ClipListHelper.OffsetPageNumber(pageNumber, this.PageCount, ClipPageOffsetMode.PageDelete, data.MoveRange);
            this.UpdatePageDataCollection();
            InvalidateMainCanvas(true);
            this.AddUndoEvent(this, EventArgs.Empty);
        }
        public void InsertPage(int pageNumber)
        {
            if (pageNumber == -1)
            {
                return;
            }
            // The page count goes up first, then PageManager adds the page, and only then are clip
            // page numbers shifted to the new count.
            PageCount += 1;
            data.PageManager.InsertPage();
            data.ClipListHelper.OffsetPageNumber(pageNumber, this.PageCount, ClipPageOffsetMode.PageInsert, data.MoveRange);
            this.UpdatePageDataCollection();
            InvalidateMainCanvas(true);
            this.AddUndoEvent(this, EventArgs.Empty);
        }

        #region event
        /// <summary>
        /// double click
        /// </summary>
        private void mouseMoveHelper_OnDoubleClickTextClip(object sender, EventArgs e)
        {
            this.OnDoubleClickTextClip(sender, e);
        }

        private void mouseMoveHelper_OnActiveClip(object sender, EventArgs e)
        {
            this.OnActiveClip(sender, e);
        }

        private void mouseMoveHelper_OnUpdataPageDataCollection(object sender, EventArgs e)
        {
            // A move by the mouse or the arrow keys can change the page layout, so the pages are
            // laid out again and the canvas repainted.
            UpdatePageDataCollection();
            this.InvalidateVisual();
        }

        private void mouseMoveHelper_DragScroll(object sender, DragScrollEventArgs e)
        {
            DragScroll(sender, e);
        }

        private void arrowKeyMoveHelper_OnUpdataPageDataCollection(object sender, EventArgs e)
        {
            UpdatePageDataCollection();
            this.InvalidateVisual();
        }

        private void arrowKeyMoveHelper_OnRefreshClips(object sender, EventArgs e)
        {
            RefreshClips();
            this.InvalidateVisual();
        }

        private void clipCopyHelper_StartCreatePng(object sender, EventArgs e)
        {
            this.StartCreatePng(sender, e);
        }

        private void clipCopyHelper_AddUndoEvent(object sender, EventArgs e)
        {
            this.AddUndoEvent(sender, e);
        }

        private void clipCopyHelper_OnUpdataPageDataCollection(object sender, EventArgs e)
        {
            // This only lays the pages out again; no repaint is asked for here.
            UpdatePageDataCollection();
        }

        /// <summary>
        /// MenuItem Undo
        /// </summary>
        private void undo_Click(object sender, RoutedEventArgs e)
        {
            this.ClipUndoRequired(this, null);
        }

        /// <summary>
        /// menuItem Redo
        /// </summary>
        private void redo_Click(object sender, RoutedEventArgs e)
        {
            this.ClipRedoRequired(this, null);
        }

        /// <summary>
        /// menuItem Delete
        /// </summary>
        private void remove_Click(object sender, RoutedEventArgs e)
        {
            this.DeleteClips();
        }

        /// <summary>
        /// menuItem cut
        /// </summary>
        private void cut_Click(object sender, RoutedEventArgs e)
        {
            this.CutClips();
        }

        /// <summary>
        /// menuItem copy
        /// </summary>
        private void copy_Click(object sender, RoutedEventArgs e)
        {
            this.CopyClips();
        }

        /// <summary>
        /// menuItem Paste
        /// </summary>
        private void paste_Click(object sender, RoutedEventArgs e)
        {
            this.PasteClips();
        }

        /// <summary>
        /// menuItem PageInsert
        /// </summary>
        private void insertPage_Click(object sender, RoutedEventArgs e)
        {
            // Page insert and remove act on the page found under the cursor when the context menu
            // opened.
            InsertPage(data.CurrentPageNumber);
        }
        /// <summary>
        /// menuItem PageRemove
        /// </summary>
        private void removePage_Click(object sender, RoutedEventArgs e)
        {
            DeletePage(data.CurrentPageNumber);
        }

        /// <summary>
        /// menuItem AutoArrange
        /// </summary>
        private void autoArrange_Click(object sender, RoutedEventArgs e)
        {
            // The menu arrange keeps clip positions and records an undo step instead of clearing
            // the history.
            ForcedAutoArrange(false, false);
        }

        /// <summary>
        /// menuItem editText
        /// </summary>
        private void editText_Click(object sender, RoutedEventArgs e)
        {
            this.ClipEditTextRequired(this, null);
        }

        /// <summary>
        /// menuItem insertText
        /// </summary>
        private void insertText_Click(object sender, RoutedEventArgs e)
        {
			InsertText();
		}

        /// <summary>
        /// menuItem insertImage
        /// </summary>
        private void insertImage_Click(object sender, RoutedEventArgs e)
        {
            this.ClipInsertImageRequired(this, null);
        }
        /// <summary>
        /// コンテキストメニュー起動
        /// </summary>
        private void mainCanvas_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

            if (this.IsClipLoading)
            {
                e.Handled = true;
                return;
            }

            // The hit-tested page is kept in CurrentPageNumber for the page insert and page remove
            // menu items.
            data.ContextMenuPosition = new Point(e.CursorLeft, e.CursorTop);
            data.CurrentPageNumber = data.PageManager.HitTest(data.ContextMenuPosition);
            if (this.IsCreatePng)
            {
                // While PNG creation is in progress, every command in the menu is turned off.
                this.data.CommandState.IsAutoArrangeEnable = false;
                this.data.CommandState.IsClipDeleteEnable = false;
                this.data.CommandState.IsCopyEnable = false;
                this.data.CommandState.IsCutEnable = false;
                this.data.CommandState.IsEditTextChecked = false;
                this.data.CommandState.IsImageInsertEnable = false;
                this.data.CommandState.IsPageInsertEnable = false;
                this.data.CommandState.IsPageRemoveEnable = false;
                this.data.CommandState.IsPasteEnable = false;
                this.data.CommandState.IsRedoEnable = false;
                this.data.CommandState.IsTextEditEnable = false;
                this.data.CommandState.IsTextInsertEnable = false;
                this.data.CommandState.IsUndoEnable = false;
            }
            else if(data.CurrentPageNumber == -1)
            {
                // Outside every page, page insert, page remove and paste are turned off; the other
                // flags keep their values.
                data.CommandState.IsPageRemoveEnable = false;
                data.CommandState.IsPageInsertEnable = false;
                data.CommandState.IsPasteEnable = false;
            }
            else
            {
                // A page can be removed only when more than one page exists and no clip lies on
                // the page under the cursor. Paste is turned on whenever a copy or cut is pending.
                if (data.PageCount < 2)
                {
                    data.CommandState.IsPageRemoveEnable = false;
                }
                else
                {
                    data.CommandState.IsPageRemoveEnable =
                        !data.ClipListHelper.IsClipExistsOnPage(data.CurrentPageNumber);
                }

                data.CommandState.IsPageInsertEnable = true;

                if (data.CopyState != ClipCopyState.Normal)
                {
                    data.CommandState.IsPasteEnable = true;
                }
            }
        }
        #endregion

        private void mainCanvasControl_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // During temporary clip placement, the right click goes to the creator and mouse
            // capture is released, with no selection change.
            if (data.TempClipCreator != null)
            {
                data.TempClipCreator.OnMouseRightButtonDown();
                this.ReleaseMouseCapture();
                return;
            }
            if (data.EditorElement.ClipMoving)
            {
                return;
            }
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                return;
            }
            GripTypes gripType;
            int clipId = mouseMoveHelper.GetActiveClipID(e, out gripType, !data.EditorElement.ClipMoving);
            if (clipId != -1)
            {
                ClipData clipData = data.ClipListHelper.GetClipDataFromID(clipId);
                // Right clicking an unselected clip makes it the only active one. Right clicking a
                // clip that is already selected keeps the current selection for the context menu,
                // and a click on empty space clears the selection.
                if (clipData.SelectedState == ClipSelectedState.Nomal)
                {
                    data.ClipListHelper.ClearSelection();
                    data.ClipListHelper.SetSelectedState(clipId, ClipSelectionMode.Normal, ClipSelectedState.Active);
                    OnActiveClip(data.ClipListHelper.GetSelectedClipList(), EventArgs.Empty);
                }
            }
            else
            {
                data.ClipListHelper.ClearSelection();
                OnActiveClip(null, EventArgs.Empty);
            }

            // Repaint immediately
            InvalidateVisual();
        }
        /// <summary>
        /// Check whether new clip is addable or not
        /// </summary>
        /// <returns>If clip addable return false else return true</returns>
        public bool IsClipCountMax()
        {
            return data.ClipListHelper.IsClipCountMax();
        }
        public bool IsTextClipFromId(int id)
        {
            // An unknown id gives false, as it does for IsClipUnconfirmed below.
            ClipData clipdata = data.ClipListHelper.GetClipDataFromID(id);
            if (clipdata == null)
            {
                return false;
            }
            if (clipdata.GetClipType() == ClipTypes.Text)
            {
                return true;
            }
            return false;
        }
        public void SetClipUnconfirmedFlag(int id, bool unconfirmed)
        {
            ClipData clipdata = data.ClipListHelper.GetClipDataFromID(id);
            if (clipdata == null)
            {
                return;
            }

            // The unconfirmed flag is read by DeleteClips to decide whether deleting the active
            // clip records an undo step.
            clipdata.EditedData.UnConfirmed = unconfirmed;
        }

        public bool IsClipUnconfirmed(int id)
        {
            ClipData clipdata = data.ClipListHelper.GetClipDataFromID(id);
            if (clipdata == null)
            {
                return false;
            }

            return clipdata.EditedData.UnConfirmed;
        }

        public void SetCommandsEnable(bool enable)
        {
            // The value is only stored in data here.
            data.CommandsEnable = enable;
        }

        public void CreatePDF(PrinterInformation info, String fileName, PrinterConfigurator conf)
        {
            EditorPrint print = new EditorPrint(info);
            // The window that hosts this control is passed as the owner window.
            print.CreatePdf(data.PageManager.PageList, data.ClipListHelper, data.EditorElement,
                data.PageManager.PaperZoom, fileName, Window.GetWindow(this), info, conf);
        }

        private int CalcPageCount()
        {
            // Finds the lowest bottom edge among the visible clips, measured as if the pages were
            // stacked at MoveRange.Height each. Example: with a height of 1000 and a lowest bottom
            // of 2350, 2350 / 1000 truncates to 2 and one is added, giving 3 pages. With no
            // visible clips the count is 1.
            var query = data.ClipListHelper.ClipList.Where(n => n.EditedData.Visible);
            double ybtm = 0;
            foreach (ClipData clipdata in query)
            {
                double y = clipdata.PageLeftTop.Y
                      + clipdata.EditedData.EditedSize.Height * clipdata.EditedData.ClipZoom;
                if (ybtm < y)
                {
                    ybtm = y;
                }
            }

            return (int)(ybtm / data.MoveRange.Height) + 1;
        }

        public bool IsSelectedClipExists()
        {
            List<ClipData> clipList = data.ClipListHelper.GetSelectedClipList();
            // A null list and an empty list both count as having no selection.
            if (clipList == null || clipList.Count < 1)
            {
                return false;
            }
            return true;
        }

        public bool IsVisibleClipExists()
        {
            if (data.ClipListHelper.GetVisibleClipCount() <= 0)
            {
                return false;
            }
            return true;
        }

        public void WasteAbnormalClipsForPrinting()
        {
            // Clips are discarded with true passed, and CheckClipExists is then raised so the host
            // can react to the new clip count.
            data.ClipListHelper.WasteAbnormalClips(true);
            this.CheckClipExists(this, EventArgs.Empty);
        }
        #endregion
    }
}
