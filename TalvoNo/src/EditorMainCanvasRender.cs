/*
 * Renders the editor's page canvas with WPF drawing calls and, on background threads, cuts each
 * image clip's XPS source into per-page slices whose PNG files the renderer then draws. Initialize
 * stores the page, clip, grid and resource objects and starts PngThreadTask, RefreshClipXps starts
 * SelectedClipPngThreadTask for a given set of clips, and UpdateView and SetEviction stop both
 * workers through StopConversionThreads before initializing again. Draw reads the clips' part
 * lists under partListLock, the same lock the workers hold while they split, resize or move clips.
 * Workers report through InvalidateMainCanvas, RecalcPage and CompleteCreatePng, and stop early
 * once threadCancel is set. The evictionImage and evictionText flags, both true at start, choose
 * between one PNG per clip part and a single Original.png per clip.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Threading;
using System.Windows.Media.Imaging;
using System.IO;

using TalvoNo.Utility;
using TalvoNo.Editor;

using XPSControls;
using TalvoNo.Properties;
using System.Linq;

namespace TalvoNo
{
    /// <summary>
    /// Renderer of EditorMainCanvas.
    /// </summary>
    internal class EditorMainCanvasRender
    {
        /// <summary>
        /// Delegate type that indicates event handler for InvalidateMainCanvas.
        /// </summary>
        public event EventHandler InvalidateMainCanvas = (sender, args) => { return; };
        /// <summary>
        /// Delegate type that indicates event handler for CompleteCreatePNG.
        /// </summary>
        public event EventHandler CompleteCreatePng = (sender, args) => { return; };
        /// <summary>
        /// Delegate type that indicates event handler for RecalcPage.
        /// </summary>
        public event EventHandler RecalcPage = (sender, args) => { return; };

        /// <summary>
        /// Grid data.
        /// </summary>
        private GridData gridData;
        /// <summary>
        /// Page manager.
        /// </summary>
        private PageManager pageManager;
        /// <summary>
        /// Clip list helper.
        /// </summary>
        private ClipListHelper clipListHelper;
        /// <summary>
        /// Element of resource.
        /// </summary>
        private EditorElement editorElement;

        /// <summary>
        /// The indicatior of evictionImage.
        /// </summary>
        private bool evictionImage = true;
        /// <summary>
        /// The indicatior of evictionText.
        /// </summary>
        private bool evictionText = true;
        /// <summary>
        /// Pen for grid (outer line).
        /// </summary>
        private Pen gridOuterPen = new Pen(new SolidColorBrush(Color.FromRgb(77, 115, 153)), 1);
        /// <summary>
        /// Pen for grid (inner line).
        /// </summary>
        private Pen gridInnerPen = new Pen(new SolidColorBrush(Color.FromRgb(188, 188, 188)), 1);
        /// <summary>
        /// Pen for clip.
        /// </summary>
        private Pen trimPen = new Pen(new SolidColorBrush(Colors.Black), 1);
        /// <summary>
        /// Brush for clip.
        /// </summary>
        private SolidColorBrush trimBrush = new SolidColorBrush(Color.FromRgb(64, 64, 64));
        /// <summary>
        /// Pen for grip.
        /// </summary>
        private Pen zoomPen = new Pen(new SolidColorBrush(Color.FromRgb(115, 120, 128)), 1);
        /// <summary>
        /// Brush for grip.
        /// </summary>
        private SolidColorBrush zoomBrush = new SolidColorBrush(Color.FromRgb(202, 234, 237));
        /// <summary>
        /// Pen for grip's dash.
        /// </summary>
        private Pen dashPen = new Pen(new SolidColorBrush(Color.FromRgb(0, 0, 255)), 1);
        /// <summary>
        /// Brush for range selection rectangle.
        /// </summary>
        private SolidColorBrush rangeSelectionBrush = new SolidColorBrush(Color.FromArgb(70, 49, 106, 197));
        /// <summary>
        /// Pen for range selection rectangle.
        /// </summary>
        private Pen rangeSelectionPen = new Pen(new SolidColorBrush(Color.FromRgb(49, 106, 197)), 1);
        /// <summary>
        /// Brush for temporary clip.
        /// </summary>
        private Brush temporaryBrush = new SolidColorBrush(Color.FromArgb(50, 0, 0, 255));
        /// <summary>
        /// Pen for grid lines.
        /// </summary>
        private Pen gridPen = new Pen(new SolidColorBrush(Color.FromRgb(228, 228, 228)), 1);
        /// <summary>
        /// Brush for loading image.
        /// </summary>
        private Brush loadingIamgeBrush = new SolidColorBrush(Color.FromArgb(20, 0, 0, 255));
        /// <summary>
        /// Brush for invalid page.
        /// </summary>
        private Brush invalidPageBrush = new SolidColorBrush(Color.FromArgb(220, 255, 250, 200));

        /// <summary>
        /// Thread for convert.
        /// </summary>
        private Thread pngThread;
        /// <summary>
        /// Thread for convert refresh.
        /// </summary>
        private Thread refreshPngThread;
        /// <summary>
        /// If true, the processing of thread is forced to stop.
        /// </summary>
        private bool threadCancel;
        /// <summary>
        /// Clip list which raised refresh.
        /// </summary>
        private List<ClipData> refreshClipList;
        /// <summary>
        /// Held while a worker changes the clips' part lists and while Draw reads them.
        /// </summary>
        private readonly object partListLock = new object();
        /// <summary>
        /// If true, it means that EditorMainCanvasRender is initilized.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Old page count.
        /// </summary>
        private int oldPageCount;
        /// <summary>
        /// Old grid width.
        /// </summary>
        private int oldGridWidth;
        /// <summary>
        /// Old grid data.
        /// </summary>
        private DrawingGroup gridDrawingGropu;
        /// <summary>
        /// True for use auto arrange.
        /// </summary>
        private bool autoArrange;

        /// <summary>
        /// scroll pos.
        /// </summary>
        private Point scrollPos = new Point(0, 0);
        /// <summary>
        /// Gets and sets the scroll pos.
        /// </summary>
        public Point ScrollPos
        {
            get
            {
                return scrollPos;
            }
            set
            {
                // DrawPaper compares each page against this offset and the view height to skip
                // pages outside the visible area.
                scrollPos = value;
            }
        }

        /// <summary>
        /// View size of scrollviewer.
        /// </summary>
        private Size scrollViewSize = new Size(0, 0);
        /// <summary>
        /// Gets and sets the view size of scrollviewer.
        /// </summary>
        public Size ScrollViewSize
        {
            get
            {
                return scrollViewSize;
            }
            set
            {
                scrollViewSize = value;
                // The cached grid drawing is dropped whenever the view size changes, so DrawGrid
                // rebuilds it on the next Draw.
                gridDrawingGropu = null;
            }
        }

        /// <summary>
        /// Editorial size (without margin).
        /// </summary>
        private Size editionalSize;
        /// <summary>
        /// Old heights.
        /// </summary>
        private List<double> oldHeights;
        /// <summary>
        /// List of same line clips.
        /// </summary>
        private List<ClipData> sameLineClips;
        /// <summary>
        /// List of auto arrange bottom position.
        /// </summary>
        private List<double> autoArrangeBottomPos;

        /// <summary>
        /// If true, it means that now the temporary clip(new cid) is inserting.
        /// </summary>
        private bool isInsertingTemporaryClip;
        /// <summary>
        /// Gets and sets the indicator of inserting temporary clip.
        /// </summary>
        public bool IsInsertingTemporaryClip
        {
            get
            {
                return isInsertingTemporaryClip;
            }
            set
            {
                isInsertingTemporaryClip = value;
            }
        }

        /// <summary>
        /// If true, it means that now the temporary clip(new text) is inserting.
        /// </summary>
        private bool isInsertingText;
        /// <summary>
        /// Gets and sets the indicator of inserting temporary clip.
        /// </summary>
        public bool IsinsertingText
        {
            get
            {
                return isInsertingText;
            }
            set
            {
                isInsertingText = value;
            }
        }

        /// <summary>
        /// If true, it means that now the temporary clip(new image) is inserting.
        /// </summary>
        private bool isInsertingImage;
        /// <summary>
        /// Gets and sets the indicator of inserting temporary clip.
        /// </summary>
        public bool IsInsertingImage
        {
            get
            {
                return isInsertingImage;
            }
            set
            {
                isInsertingImage = value;
            }
        }

        /// <summary>
        /// List of temporary clip rect (inserting new cid).
        /// </summary>
        private List<Rect> temporaryClipRects = new List<Rect>();
        /// <summary>
        /// Gets and sets the list of temporary clip rect (inserting new cid).
        /// </summary>
        public List<Rect> TemporaryClipRects
        {
            get
            {
                return temporaryClipRects;
            }
            set
            {
                temporaryClipRects = value;
                // Raising the event right after the swap lets the new insertion preview show
                // without waiting for another redraw request.
                InvalidateMainCanvas(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Old temporary clip page index.
        /// </summary>
        private int temporaryClipPageIndex;
        /// <summary>
        /// Gets and sets the temporary clip page index.
        /// </summary>
        public int TemporaryClipPageIndex
        {
            get
            {
                return temporaryClipPageIndex;
            }
            set
            {
                // DrawTemporaryImage adds each preview rect's index to this value to pick the
                // content rect of the page that rect is clipped to.
                temporaryClipPageIndex = value;
            }
        }

        /// <summary>
        /// Image path of copy target.
        /// </summary>
        private string temporaryImagePath;
        /// <summary>
        /// Gets and sets the image path of copy target.
        /// </summary>
        public string TemporaryImagePath
        {
            get
            {
                return temporaryImagePath;
            }
            set
            {
                // DrawTemporaryImage loads this path into a new BitmapImage on every Draw while
                // IsInsertingImage is set.
                temporaryImagePath = value;
            }
        }

        /// <summary>
        /// Rect of range selection.
        /// </summary>
        private Rect rangeSelectionRect;
        /// <summary>
        /// Gets and sets the rect of range selection.
        /// </summary>
        public Rect RangeSelectionRect
        {
            get
            {
                return rangeSelectionRect;
            }
            set
            {
                rangeSelectionRect = value;
                // DrawRangeSelectionRect skips an empty rect, so assigning Rect.Empty hides the
                // selection on this redraw.
                InvalidateMainCanvas(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Constructor of EditorMainCanvasRender.
        /// </summary>
        public EditorMainCanvasRender()
        {
            // dashPen is the dashed outline used for loading placeholders, moving frames and text
            // insertion previews; its round caps and dash style are set once here.
            dashPen.DashCap = PenLineCap.Round;
            dashPen.DashStyle = DashStyles.Dash;
        }

        /// <summary>
        /// Initializes member.
        /// </summary>
        /// <param name="manager">Page mamanger.</param>
        /// <param name="helper">Clip list helper</param>
        /// <param name="grid">Grid data.</param>
        /// <param name="element">Element of resource.</param>
        /// <param name="EditionalSize">Editorial size (without margin).</param>
        public void Initialize(PageManager manager, ClipListHelper helper, GridData grid, EditorElement element, Size EditionalSize)
        {
            // The references kept here are shared with the worker threads started below, which
            // read the clip list and the page manager while they run.
            pageManager = manager;
            clipListHelper = helper;
            gridData = grid;
            editorElement = element;
            editionalSize = EditionalSize;

            // Every clip's temporary files are cleared, and when either eviction flag is set image
            // clips are flagged as loading until a worker finishes their parts and clears the
            // flag.
            foreach (ClipData clip in clipListHelper.ClipList)
            {
                TemporaryFileRemover.RemoveTemporaryFiles(clip);
                if (evictionImage || evictionText)
                {
                    if (clip.GetClipType() == ClipTypes.Image)
                    {
                        clip.IsLoading = true;
                    }
                }
            }

            // The first redraw shows the cleared state before any conversion starts.
            InvalidateMainCanvas(this, EventArgs.Empty);

            // Both branches start the same worker. Initialize itself does not stop a running
            // pngThread; UpdateView and SetEviction call StopConversionThreads before they come
            // here.
            if (!evictionImage && !evictionText)
            {
                InvalidateMainCanvas(this, EventArgs.Empty);
                pngThread = new Thread(new ThreadStart(PngThreadTask));
                pngThread.IsBackground = true;
                // The worker is a background thread, so it does not keep the process alive, and it
                // runs in a single-threaded apartment.
                pngThread.SetApartmentState(ApartmentState.STA);
                pngThread.Start();
            }
            else
            {
                pngThread = new Thread(new ThreadStart(PngThreadTask));
                pngThread.IsBackground = true;
                pngThread.SetApartmentState(ApartmentState.STA);
                pngThread.Start();
            }

            // UpdateView does nothing until this flag is set, so Initialize has to be the first
            // call.
            isInitialized = true;
        }

        /// <summary>
        /// Raises update view.
        /// </summary>
        /// <param name="EditionalSize"> Editorial size (without margin).</param>
        /// <param name="auto">True for auto arrange mode.</param>
        public void UpdateView(Size EditionalSize, bool auto = false)
        {
            // Before Initialize has supplied the page manager and helpers there is nothing to
            // redraw or convert.
            if (!isInitialized)
            {
                return;
            }

            editionalSize = EditionalSize;
            // The auto-arrange mode stays in effect until PngThreadTask completes a whole pass and
            // clears it.
            autoArrange = auto;

            // Dropping the grid cache makes DrawGrid rebuild its lines for the new editorial size.
            gridDrawingGropu = null;

            // Both workers are stopped and joined before Initialize starts a new one, so only one
            // pass changes clip positions and part lists at a time.
            StopConversionThreads();
            if (pageManager != null)
            {
                Initialize(pageManager, clipListHelper, gridData, editorElement, editionalSize);
            }
        }

        /// <summary>
        /// Stops both conversion workers by setting threadCancel and joining; a live worker is
        /// always awaited, whether running, sleeping or waiting. The flag is cleared before the
        /// refresh thread is checked, so a stop request reaches one worker at a time.
        /// </summary>
        private void StopConversionThreads()
        {
            if (pngThread != null && pngThread.IsAlive)
            {
                threadCancel = true;
                pngThread.Join();
            }

            threadCancel = false;
            if (refreshPngThread != null && refreshPngThread.IsAlive)
            {
                threadCancel = true;
                refreshPngThread.Join();
            }

            // Leaving the flag false lets the next worker run; a worker that was never started or
            // has already ended is skipped without setting the flag.
            threadCancel = false;
        }

        /// <summary>
        /// Refresh XPS.
        /// </summary>
        /// <param name="clipList">Clip data list.</param>
        public void RefreshClipXps(List<ClipData> clipList)
        {
            // Only a previous refresh worker is cancelled and joined here; pngThread keeps
            // running.
            if (refreshPngThread != null)
            {
                if (refreshPngThread.IsAlive)
                {
                    threadCancel = true;
                    refreshPngThread.Join();
                }
            }

            threadCancel = false;

            // The clips are copied into a new list, so the worker iterates a snapshot that later
            // changes to the caller's list do not reach; the worker clears it after a completed
            // pass.
            refreshClipList = new List<ClipData>();

            // WasteAbnormalClips is called with false before processing, as DrawClips and
            // PngThreadTask also do.
            clipListHelper.WasteAbnormalClips(false);

            foreach (ClipData clip in clipList)
            {
                refreshClipList.Add(clip);
            }

            // For each clip in a non-normal selected state that still has a capture, SetCaptured
            // is called with GripTypes.None and the clip's ID before conversion starts.
            foreach (ClipData clip in refreshClipList)
            {
                if (clip.SelectedState != ClipSelectedState.Nomal)
                {

                    if (clip.Capture != CaptureTypes.None)
                    {
                        clipListHelper.SetCaptured(GripTypes.None, clip.GetID());
                    }
                }
            }

            // As in Initialize, temporary files are cleared and image clips are flagged as loading
            // when either eviction flag is set, but only for the clips in the snapshot.
            foreach (ClipData clip in refreshClipList)
            {
                TemporaryFileRemover.RemoveTemporaryFiles(clip);

                if (evictionImage || evictionText)
                {
                    if (clip.GetClipType() == ClipTypes.Image)
                    {
                        clip.IsLoading = true;
                    }
                }
            }

            InvalidateMainCanvas(this, EventArgs.Empty);

            // As in Initialize, both branches start the same worker, here
            // SelectedClipPngThreadTask over refreshClipList.
            if (!evictionImage && !evictionText)
            {
                InvalidateMainCanvas(this, EventArgs.Empty);

                refreshPngThread = new Thread(new ThreadStart(SelectedClipPngThreadTask));
                refreshPngThread.IsBackground = true;
                refreshPngThread.SetApartmentState(ApartmentState.STA);
                refreshPngThread.Start();
            }
            else
            {
                refreshPngThread = new Thread(new ThreadStart(SelectedClipPngThreadTask));
                refreshPngThread.IsBackground = true;
                refreshPngThread.SetApartmentState(ApartmentState.STA);
                refreshPngThread.Start();
            }
        }

        /// <summary>
        /// Draw element.
        /// </summary>
        /// <param name="dc">DrawingContext.</param>
        /// <param name="canvasSize">Canvas size.</param>
        public void Draw(DrawingContext dc, System.Windows.Size canvasSize)
        {
            // Each margin side is converted by UnitConverter.OnePercentOfInchToPixel at the
            // application X dpi, the one dpi used for both axes, and then multiplied by the paper
            // zoom, so margins grow with zoom.
            double zoom = pageManager.PaperZoom;
            double xpsXDpi = ApplicationConfigurations.ApplicationXDpi;
            Rect[] pageRectList;
            Rect[] contentRectList;
            Thickness hm = editorElement.HardMargin;
            Thickness hardMargin = new Thickness(
                    UnitConverter.OnePercentOfInchToPixel(hm.Left, xpsXDpi) * zoom,
                    UnitConverter.OnePercentOfInchToPixel(editorElement.HardMargin.Top, xpsXDpi) * zoom,
                    UnitConverter.OnePercentOfInchToPixel(editorElement.HardMargin.Right, xpsXDpi) * zoom,
                    UnitConverter.OnePercentOfInchToPixel(editorElement.HardMargin.Bottom, xpsXDpi) * zoom);

            Thickness cm = editorElement.ContentMargin;
            Thickness contentMargin = new Thickness(
                UnitConverter.OnePercentOfInchToPixel(cm.Left, xpsXDpi) * zoom,
                UnitConverter.OnePercentOfInchToPixel(editorElement.ContentMargin.Top, xpsXDpi) * zoom,
                UnitConverter.OnePercentOfInchToPixel(editorElement.ContentMargin.Right, xpsXDpi) * zoom,
                UnitConverter.OnePercentOfInchToPixel(editorElement.ContentMargin.Bottom, xpsXDpi) * zoom);

            // DrawPaper fills pageRectList and contentRectList with one entry per page and leaves
            // default zero rects for pages scrolled out of view; the clip and preview steps skip
            // those zero rects.
            DrawPaper(dc, out pageRectList, out contentRectList, hardMargin, contentMargin);
            // The grid is drawn over the white paper and below the clips.
            DrawGrid(dc, pageRectList, contentRectList, contentMargin);
            // The lock keeps a worker from splitting or moving clip parts while they are being
            // drawn; a worker that holds it delays this frame until it releases it.
            lock (partListLock)
            {
                DrawClips(dc, pageRectList, contentRectList, contentMargin);
            }
            // Insertion previews and the range selection are drawn last so they appear on top of
            // the clips.
            DrawTemporaryClipArea(dc, pageRectList, contentRectList);
            DrawTemporaryText(dc, pageRectList);
            DrawTemporaryImage(dc, contentRectList);
            DrawRangeSelectionRect(dc);

            // Page count and grid size are remembered so the next DrawGrid can tell whether its
            // cached drawing is out of date.
            oldPageCount = pageRectList.Length;
            oldGridWidth = gridData.GridSize;
        }

        /// <summary>
        /// Draws grid.
        /// </summary>
        /// <param name="dc">DrawingContext.</param>
        /// <param name="pageRectList">List of page rect.</param>
        /// <param name="contentRectList">List of content rect (for grid).</param>
        /// <param name="contentMargin">Margin of content.</param>
        private void DrawGrid(DrawingContext dc, Rect[] pageRectList, Rect[] contentRectList, Thickness contentMargin)
        {
            // A change in page count or grid size since the previous Draw drops the cached lines;
            // ScrollViewSize and UpdateView also clear the cache.
            if (pageRectList.Length != oldPageCount || gridData.GridSize != oldGridWidth)
            {
                gridDrawingGropu = null;
            }

            // The grid for all pages is recorded once into a DrawingGroup and replayed on later
            // frames, so the lines are not recomputed on every redraw.
            if (gridDrawingGropu == null)
            {
                gridDrawingGropu = new DrawingGroup();
                DrawingContext dcGrid = gridDrawingGropu.Open();

                // Lines are built from each page's PageArea, grown by 3 pixels in width and height
                // like the page rects in DrawPaper, and cover every page, including pages outside
                // the view.
                for (int i = 0; i < pageManager.PageList.Count; i++)
                {
                    PageData page = pageManager.PageList[i];
                    Rect pageArea = new Rect(page.PageArea.Left, page.PageArea.Top, page.PageArea.Width + 3, page.PageArea.Height + 3);

                    Rect contentRect = new Rect(
                        pageArea.Left + contentMargin.Left,
                        pageArea.Top + contentMargin.Top,
                        pageArea.Width - contentMargin.Left - contentMargin.Right,
                        pageArea.Height - contentMargin.Top - contentMargin.Bottom);

                    DrawGridLine(dcGrid, pageArea, contentRect);
                }

                dcGrid.Close();
            }

            // The cache is built even while the grid is hidden, so making it visible needs no
            // rebuild.
            if (gridData.GridVisible == Visibility.Visible)
            {
                dc.DrawDrawing(gridDrawingGropu);
            }
        }

        /// <summary>
        /// Draws range selection rect.
        /// </summary>
        /// <param name="dc">DrawingContext.</param>
        private void DrawRangeSelectionRect(DrawingContext dc)
        {
            // Only a non-empty rect is drawn, filled with translucent blue and outlined in solid
            // blue.
            if (RangeSelectionRect.IsEmpty == false)
            {
                DrawGuidelinesRect(dc, RangeSelectionRect, rangeSelectionBrush, rangeSelectionPen);
            }
        }

        /// <summary>
        /// Draws temporaty text.
        /// </summary>
        /// <param name="dc">DrawingContext.</param>
        /// <param name="pageRectList">List of page rect</param>
        private void DrawTemporaryText(DrawingContext dc, Rect[] pageRectList)
        {
            // A null list is possible here because the property setter accepts null.
            if (TemporaryClipRects == null)
            {
                return;
            }
            // Text previews are dashed translucent rects; they appear only while IsinsertingText
            // is set and at least one rect exists.
            if (IsinsertingText == true && TemporaryClipRects.Count != 0)
            {
                foreach (Rect rect in TemporaryClipRects)
                {
                    DrawGuidelinesRect(dc, rect, temporaryBrush, dashPen);
                }
            }
        }

        /// <summary>
        /// Draws temporaty image.
        /// </summary>
        /// <param name="dc">DrawingContext.</param>
        /// <param name="contentRectList">List of content rect</param>
        private void DrawTemporaryImage(DrawingContext dc, Rect[] contentRectList)
        {
            // The preview image is decoded on each Draw with OnLoad caching, so the whole file is
            // read into memory when EndInit runs.
            if (IsInsertingImage == true && TemporaryClipRects != null)
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(TemporaryImagePath);
                image.EndInit();

                // Rect idx belongs to page temporaryClipPageIndex + idx. For example, with index
                // 2, three rects and four pages, rects 0 and 1 draw on pages 2 and 3, and the
                // method returns at rect 2 because page 4 does not exist.
                for (int idx = 0; idx < TemporaryClipRects.Count; idx++)
                {
                    Rect rect = TemporaryClipRects[idx];
                    if (contentRectList.Length <= temporaryClipPageIndex + idx)
                    {
                        return;
                    }

                    RectangleGeometry contentRectGeometry = new RectangleGeometry(
                        contentRectList[temporaryClipPageIndex + idx]);

                    // Each preview is clipped to its page's content area and drawn at half
                    // opacity; a page that is off screen has a zero content rect, so its preview
                    // is clipped away. The two Pops remove the opacity and then the clip, in
                    // reverse order of the pushes.
                    dc.PushClip(contentRectGeometry);
                    dc.PushOpacity(0.5);
                    dc.DrawImage(image, rect);
                    dc.Pop();
                    dc.Pop();
                }
            }

        }

        /// <summary>
        /// Draws grid lines.
        /// </summary>
        /// <param name="dc">DrawingContext.</param>
        /// <param name="pageRect">Page rect.</param>
        /// <param name="contentRect">Content rect.</param>
        private void DrawGridLine(DrawingContext dc, Rect pageRect, Rect contentRect)
        {
            // The page rect is shrunk by one pixel on each side and used as a clip, so grid bars
            // do not draw over the page border.
            Rect contentPageRect = pageRect;
            contentPageRect.Inflate(-1, -1);
            RectangleGeometry contentPageRectGeometry = new RectangleGeometry(contentPageRect);
            dc.PushClip(contentPageRectGeometry);

            // GridSize times the paper zoom goes through UnitConverter.MillimeterToPixel at the
            // application X dpi, giving one grid step in pixels.
            double gridSize = UnitConverter.MillimeterToPixel(gridData.GridSize * pageManager.PaperZoom,
                ApplicationConfigurations.ApplicationXDpi);


            // Vertical bars start at the content's left edge, one step wide and as tall as the
            // page.
            Rect gridBarRect = new Rect(contentRect.Left, pageRect.Top, gridSize, pageRect.Height);

            // The start is walked left by whole steps while a full step still fits inside the
            // page, so the pattern stays aligned to the content edge. Example: page left 0,
            // content left 50 and step 20 move the start from 50 to 30 to 10, then stop because 10
            // - 20 lies left of the page.
            while (gridBarRect.Left > pageRect.Left)
            {
                if (gridBarRect.Left - gridSize < pageRect.Left)
                {
                    break;
                }

                gridBarRect.Offset(-gridSize, 0);
            }
            // Only every other bar is drawn, two steps apart, but each bar's outline has a left
            // and a right edge, so a line appears at every step: bars at 10, 50 and 90 give lines
            // at 10, 30, 50, 70, 90 and 110. The do-while draws at least one bar even on a narrow
            // page.
            do
            {
                DrawGuidelinesRect(dc, gridBarRect, null, gridPen);
                gridBarRect.Offset(gridSize * 2, 0);
            } while (gridBarRect.Left <= pageRect.Left + pageRect.Width);

            // Horizontal lines repeat the same walk upward from the content top and the same
            // two-step pattern down the page.
            gridBarRect = new Rect(pageRect.Left, contentRect.Top, pageRect.Width, gridSize);

            while (gridBarRect.Top > pageRect.Top)
            {
                if (gridBarRect.Top - gridSize < pageRect.Top)
                {
                    break;
                }

                gridBarRect.Offset(0, -gridSize);
            }
            do
            {
                DrawGuidelinesRect(dc, gridBarRect, null, gridPen);
                gridBarRect.Offset(0, gridSize * 2);
            } while (gridBarRect.Top <= pageRect.Top + pageRect.Height);

            // Removes the page clip pushed at the start.
            dc.Pop();
        }

        /// <summary>
        /// Draws temporary clip.
        /// </summary>
        /// <param name="dc">DrawingContext.</param>
        /// <param name="pageRectList">List of page rect.</param>
        /// <param name="contentRectList">List of content rect.</param>
        private void DrawTemporaryClipArea(DrawingContext dc, Rect[] pageRectList, Rect[] contentRectList)
        {
            // Corner marks show only while a new clip is being inserted or an existing clip is
            // being moved.
            if (IsInsertingTemporaryClip == false && editorElement.ClipMoving == false)
            {
                return;
            }

            for (int i = 0; i < pageRectList.Length; i++)
            {
                Rect pageRect = pageRectList[i];
                Rect contentRect = contentRectList[i];

                // Zero rects stand for pages that DrawPaper skipped as off screen.
                if (pageRect.Width != 0 && pageRect.Height != 0)
                {
                    double zoom = pageManager.PaperZoom;
                    // Pen, mark length and gap all scale with zoom; at zoom 1 the pen is 2 pixels,
                    // each mark square is 25 and the gap is 5.
                    double penThickness = 2 * zoom;
                    Pen penClip = new Pen(new SolidColorBrush(Colors.Black), penThickness);
                    // Half the pen thickness is passed as the guideline offset for this thicker
                    // pen, in place of the 0.5 used for 1-pixel pens.
                    double offset = penClip.Thickness / 2;
                    double length = 25 * zoom;
                    double lineOffset = 5 * zoom;

                    // The square is placed so that its bottom-right corner sits on the top-left
                    // corner of the content area.
                    Rect tuneRect = new Rect(pageRect.Left, pageRect.Top, length, length);
                    tuneRect.Offset(contentRect.Left - pageRect.Left - length, contentRect.Top - pageRect.Top - length);


                    // The clip is the square moved 5 * zoom toward the content, which hides its
                    // outer top and left edges. Only the two edges on the content's left and top
                    // lines remain, forming an L that points away from the corner; at zoom 1 each
                    // arm is 20 long.
                    RectangleGeometry cRG = new RectangleGeometry(
                        new Rect(tuneRect.Left + lineOffset, tuneRect.Top + lineOffset, tuneRect.Width, tuneRect.Height));
                    dc.PushClip(cRG);
                    DrawGuidelinesRect(dc, tuneRect, null, penClip, offset);
                    dc.Pop();


                    // The square moves across the content width plus one mark length to the
                    // top-right corner, and the clip is shifted left instead of right to mirror
                    // the mark.
                    tuneRect.Offset(contentRect.Width + length, 0);
                    cRG = new RectangleGeometry(
                        new Rect(tuneRect.Left - lineOffset, tuneRect.Top + lineOffset, tuneRect.Width, tuneRect.Height));
                    dc.PushClip(cRG);
                    DrawGuidelinesRect(dc, tuneRect, null, penClip, offset);
                    dc.Pop();


                    // Next comes the bottom-right corner, with the clip shifted left and up.
                    tuneRect.Offset(0, contentRect.Height + length);
                    cRG = new RectangleGeometry(
                        new Rect(tuneRect.Left - lineOffset, tuneRect.Top - lineOffset, tuneRect.Width, tuneRect.Height));
                    dc.PushClip(cRG);
                    DrawGuidelinesRect(dc, tuneRect, null, penClip, offset);
                    dc.Pop();


                    // Last comes the bottom-left corner, with the clip shifted right and up.
                    tuneRect.Offset(0 - contentRect.Width - length, 0);
                    cRG = new RectangleGeometry(
                        new Rect(tuneRect.Left + lineOffset, tuneRect.Top - lineOffset, tuneRect.Width, tuneRect.Height));
                    dc.PushClip(cRG);
                    DrawGuidelinesRect(dc, tuneRect, null, penClip, offset);
                    dc.Pop();
                }
            }
        }

        /// <summary>
        /// Draws paper.
        /// </summary>
        /// <param name="dc">DrawingContext.</param>
        /// <param name="pageRectList">List of page rect.</param>
        /// <param name="contentRectList">List of content rect (for grid).</param>
        /// <param name="hardMargin">Hard margin.</param>
        /// <param name="contentMargin">Margin of content.</param>
        private void DrawPaper(DrawingContext dc, out Rect[] pageRectList, out Rect[] contentRectList, Thickness hardMargin, Thickness contentMargin)
        {
            // Both arrays have one slot per page, indexed like PageList; a skipped page keeps a
            // default Rect with zero width and height.
            pageRectList = new Rect[pageManager.PageList.Count];
            contentRectList = new Rect[pageManager.PageList.Count];

            int count = 0;

            foreach (PageData page in pageManager.PageList)
            {
                Rect paperRect = page.PageArea;
                // The page rect is 3 pixels wider and taller than PageArea, matching the page rect
                // that the grid uses.
                Rect pageRect = new Rect(paperRect.Left, page.PageArea.Top, page.PageArea.Width + 3, page.PageArea.Height + 3);

                // Pages entirely above the scroll offset or below the bottom of the view are not
                // drawn; count still advances so the later pages keep their indexes.
                if (pageRect.Bottom < scrollPos.Y ||
                    pageRect.Top > this.ScrollViewSize.Height + scrollPos.Y)
                {
                    count++;
                    continue;
                }

                // The shadow starts 5 pixels down and right and steps back one pixel per layer
                // while the gray darkens from 176 through 134, 92 and 50 to 8, each layer drawn
                // over the previous one. After five steps the rect is back at its original
                // position.
                pageRect.Offset(5, 5);
                for (int i = 0; i < 5; i++)
                {
                    byte color = (byte)(176 - i * 42);
                    DrawGuidelinesRect(dc, pageRect, new SolidColorBrush(Color.FromRgb(color, color, color)), null);
                    pageRect.Offset(-1, -1);
                }

                // The page itself covers most of the shadow and leaves a graded fringe at the
                // right and bottom.
                DrawGuidelinesRect(dc, pageRect, new SolidColorBrush(Colors.White),
                    new Pen(new SolidColorBrush(Colors.Black), 1));

                // Both inner areas are the page rect shrunk by the given margins; the content rect
                // is also stored for clips and previews.
                Rect hardRect = new Rect(
                    pageRect.Left + hardMargin.Left,
                    pageRect.Top + hardMargin.Top,
                    pageRect.Width - hardMargin.Left - hardMargin.Right,
                    pageRect.Height - hardMargin.Top - hardMargin.Bottom);

                dc.DrawRectangle(new SolidColorBrush(Colors.White), null, hardRect);



                contentRectList[count] = new Rect(
                    pageRect.Left + contentMargin.Left,
                    pageRect.Top + contentMargin.Top,
                    pageRect.Width - contentMargin.Left - contentMargin.Right,
                    pageRect.Height - contentMargin.Top - contentMargin.Bottom);

                dc.DrawRectangle(new SolidColorBrush(Colors.White), null, contentRectList[count]);

                // A page that is not marked for printing gets a translucent pale yellow overlay,
                // drawn from PageArea moved by one pixel.
                if (page.Print == false)
                {
                    Rect rect = page.PageArea;
                    rect.Offset(1, 1);
                    DrawGuidelinesRect(dc, rect, invalidPageBrush, null);
                }

                pageRectList[count] = pageRect;

                count++;
            }
        }

        /// <summary>
        /// Draws loading image.
        /// </summary>
        /// <param name="dc">DrawingContext.</param>
        /// <param name="clipRect">Clip rect for xps.</param>
        private void DrawLoadingImage(DrawingContext dc, Rect clipRect)
        {
            // The placeholder is a faint blue dashed rect with the localized loading label
            // centered in it at a font size of 34 times the zoom.
            DrawGuidelinesRect(dc, clipRect, loadingIamgeBrush, dashPen);
            string loadingText = Resources.labelPngLoading;
            DrawText(dc, loadingText, 34 * pageManager.PaperZoom,
                Colors.Black, false, clipRect);
        }

        /// <summary>
        /// Gets the image rect.
        /// </summary>
        /// <param name="clipData">Clip data.</param>
        /// <param name="ctrlData">Clip control data.</param>
        /// <param name="pageRect">Page rect.</param>
        /// <param name="contentMargin">Content margin.</param>
        /// <param name="image">Image data.</param>
        /// <returns>Returns image rect`.</returns>
        private Rect GetImageRect(ClipData clipData, ClipControlData ctrlData,
          Rect pageRect, Thickness contentMargin,
            BitmapImage image = null)
        {
            Rect imageRect;
            // A captured clip, or any clip when both eviction flags are off, uses the single whole
            // image. The rect spans the full original size times clip and paper zoom, shifted left
            // by the edit origin and up by the part's XPS start, so the part's slice lines up
            // under the clip rect that DrawImageClips clips to.
            if (clipData.Capture != CaptureTypes.None || (evictionImage || evictionText) == false)
            {
                imageRect = new Rect(pageRect.Left + ctrlData.Margin.Left * pageManager.PaperZoom + contentMargin.Left -
                clipData.EditLeftTop.X * ctrlData.ClipZoom * pageManager.PaperZoom, pageRect.Top + ctrlData.Margin.Top * pageManager.PaperZoom + contentMargin.Top,
                clipData.EditedData.SourceData.OriginalSize.Width * pageManager.PaperZoom * clipData.EditedData.ClipZoom,
                clipData.EditedData.SourceData.OriginalSize.Height * pageManager.PaperZoom * clipData.EditedData.ClipZoom);
                imageRect.Offset(0, -ctrlData.XpsStartPosition.Y * pageManager.PaperZoom * clipData.EditedData.ClipZoom);
            }
            else if (image != null)
            {
                // Otherwise the per-part PNG is drawn at its pixel size from the clip rect's
                // top-left corner; DrawImageClips decodes it to the clip rect's size, so the two
                // match.
                imageRect = new Rect(pageRect.Left + ctrlData.Margin.Left * pageManager.PaperZoom + contentMargin.Left, pageRect.Top + ctrlData.Margin.Top * pageManager.PaperZoom + contentMargin.Top, image.PixelWidth, image.PixelHeight);
            }
            else
            {
                // Without an image the result is a zero-size rect at the origin.
                imageRect = new Rect();
            }

            return imageRect;
        }

        /// <summary>
        /// Gets the png image rect.
        /// </summary>
        /// <param name="clipData">Clip data.</param>
        /// <param name="ctrlData">Clip control data.</param>
        /// <param name="pageRect">Page rect.</param>
        /// <param name="contentMargin">Content margin.</param>
        /// <returns>Returns image rect`.</returns>
        private Rect GetPngImageRect(ClipData clipData, ClipControlData ctrlData,
          Rect pageRect, Thickness contentMargin)
        {
            // Same as the whole-image branch of GetImageRect, but without the upward shift by the
            // part's XPS start.
            Rect imageRect = new Rect(pageRect.Left + ctrlData.Margin.Left * pageManager.PaperZoom + contentMargin.Left -
                clipData.EditLeftTop.X * ctrlData.ClipZoom * pageManager.PaperZoom, pageRect.Top + ctrlData.Margin.Top * pageManager.PaperZoom + contentMargin.Top,
                clipData.EditedData.SourceData.OriginalSize.Width * pageManager.PaperZoom * clipData.EditedData.ClipZoom,
                clipData.EditedData.SourceData.OriginalSize.Height * pageManager.PaperZoom * clipData.EditedData.ClipZoom);

            return imageRect;
        }

        /// <summary>
        /// Gets the clip rect.
        /// </summary>
        /// <param name="clipData">Clip data.</param>
        /// <param name="ctrlData">Clip control data.</param>
        /// <param name="pageRect">Page rect.</param>
        /// <param name="contentMargin">Content margin.</param>
        /// <returns>Returns clip rect`.</returns>
        private Rect GetClipRect(ClipData clipData, ClipControlData ctrlData,
          Rect pageRect, Thickness contentMargin)
        {
            // Example: page left 10, part margin left 50, paper zoom 2 and content margin left 30
            // give a clip left of 10 + 100 + 30 = 140; width and height are the part's size times
            // the zoom.
            Rect clipRect = new Rect(pageRect.Left + ctrlData.Margin.Left * pageManager.PaperZoom + contentMargin.Left,
               pageRect.Top + ctrlData.Margin.Top * pageManager.PaperZoom + contentMargin.Top,
               ctrlData.Width * pageManager.PaperZoom,
               ctrlData.Height * pageManager.PaperZoom);
            return clipRect;
        }

        /// <summary>
        /// Gets the image path.
        /// </summary>
        /// <param name="clipData">Clip data.</param>
        /// <param name="ctrlNumber">Number of clip control data.</param>
        /// <returns>Returns image path.</returns>
        private string GetImagePath(ClipData clipData, int ctrlNumber)
        {
            string path = ApplicationConfigurations.DataFolderPath;

            // Captured clips, and clips converted without eviction, read one Original.png per
            // clip; otherwise each part has its own file numbered by its position. With ID 7 and
            // part 3 the names are 0007\Original.png or 0007\Original3.png under the data folder.
            if (clipData.Capture != CaptureTypes.None || (evictionImage || evictionText) == false)
            {
                path += string.Format("\\{0:D4}\\Original.png", clipData.GetID());
            }
            else
            {
                path += string.Format("\\{0:D4}\\Original{1}.png", clipData.GetID(), ctrlNumber);
            }

            return path;
        }

        /// <summary>
        /// Draws image clip.
        /// </summary>
        /// <param name="dc">DrawingContext.</param>
        /// <param name="clipData">Clip data.</param>
        /// <param name="pageAreaList">Page list.</param>
        /// <param name="contentRectList">Content rect list.</param>
        /// <param name="contentMargin">Content margin.</param>
        private void DrawImageClips(DrawingContext dc, ClipData clipData,
            Rect[] pageAreaList, Rect[] contentRectList, Thickness contentMargin)
        {
            // ctrlNumber follows the part's position in EvictionControlDataList and advances even
            // for skipped parts, so it matches the file index that CreateSeparateImage wrote.
            int ctrlNumber = 0;
            foreach (ClipControlData ctrlData in clipData.EvictionControlDataList)
            {
                // Parts on pages beyond the current page list, or on pages that DrawPaper left as
                // zero rects, are skipped.
                if (pageAreaList.Length <= ctrlData.PageNumber)
                {
                    ctrlNumber++;
                    continue;
                }

                Rect pageRect = pageAreaList[ctrlData.PageNumber];
                if (pageRect.Width == 0 || pageRect.Height == 0)
                {
                    ctrlNumber++;
                    continue;
                }

                Rect clipRect = GetClipRect(clipData, ctrlData, pageRect, contentMargin);

                string imagePath = GetImagePath(clipData, ctrlNumber);
                ctrlNumber++;

                // Until the worker has written the file, a loading placeholder is drawn in the
                // part's place.
                if (File.Exists(imagePath) == false)
                {
                    DrawLoadingImage(dc, clipRect);
                    continue;
                }

                Uri uri = new Uri(imagePath);
                BitmapImage image;
                // The whole image is loaded with the default cache. A per-part file is loaded with
                // IgnoreImageCache and OnLoad, so a file the worker rewrote under the same path is
                // read again and is fully read into memory when EndInit runs.
                if (clipData.Capture != CaptureTypes.None || (evictionImage || evictionText) == false)
                {
                    image = new BitmapImage(uri);
                }
                else
                {
                    image = new BitmapImage();
                    try
                    {
                        image.BeginInit();
                        image.UriSource = new Uri(imagePath);
                        image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        // Per-part images are decoded straight to the clip rect's integer size, so
                        // drawing them at PixelWidth by PixelHeight in GetImageRect fills the clip
                        // rect.
                        if (clipData.Capture == CaptureTypes.None)
                        {
                            if (evictionImage || evictionText)
                            {
                                image.DecodePixelWidth = (int)clipRect.Width;
                                image.DecodePixelHeight = (int)clipRect.Height;
                            }
                        }

                        image.EndInit();
                    }
                    catch
                    {
                        // A load failure draws the placeholder and leaves the loop, so the
                        // remaining parts of this clip are not drawn in this frame.
                        DrawLoadingImage(dc, clipRect);
                        break;
                    }
                }

                RectangleGeometry clipGeometry = new RectangleGeometry(clipRect);

                // The image is clipped to the part's rect, and a captured clip is drawn at half
                // opacity; the two Pops remove the opacity and then the clip.
                dc.PushClip(clipGeometry);

                if (clipData.Capture != CaptureTypes.None)
                {
                    dc.PushOpacity(0.5);
                }
                else
                {
                    dc.PushOpacity(1);
                }

                Rect imageRect = GetImageRect(clipData, ctrlData, pageRect, contentMargin, image);

                dc.DrawImage(image, imageRect);
                dc.Pop();
                dc.Pop();

                // A captured clip gets the dashed moving frame, while a selected clip that is not
                // captured gets the selection frame and handles, so the two never appear together.
                if (clipData.Capture != CaptureTypes.None)
                {
                    DrawMovingFrame(dc, clipData, ctrlData, pageRect, clipRect, contentRectList);
                }

                if (clipData.SelectedState != ClipSelectedState.Nomal)
                {
                    if (clipData.Capture == CaptureTypes.None)
                    {
                        DrawGripper(dc, ctrlData, pageRect, clipRect, contentRectList, clipData.SelectedState);
                    }
                }
            }
        }

        /// <summary>
        /// Draws text.
        /// </summary>
        /// <param name="dc">DrawingContext.</param>
        /// <param name="text">Text.</param>
        /// <param name="fontSize">Font size.</param>
        /// <param name="color">Font color.</param>
        /// <param name="bold">True for bold.</param>
        /// <param name="clipRect">Rect of clip.</param>
        private void DrawText(DrawingContext dc, string text,
            double fontSize, Color color, bool bold, Rect clipRect)
        {
            // Text uses the main window's font family and the current culture.
            FormattedText fText = new FormattedText(text,
                System.Globalization.CultureInfo.GetCultureInfo(
                    System.Globalization.CultureInfo.CurrentCulture.Name),
                FlowDirection.LeftToRight,
                new Typeface(System.Windows.Application.Current.MainWindow.FontFamily.Source),
                fontSize,
                new SolidColorBrush(color));

            if (bold)
            {
                fText.SetFontWeight(FontWeights.Bold);
            }

            // The text is centered in the rect: with a rect width of 200 and a text width of 80 it
            // starts 60 to the right of the rect's left edge. The same holds vertically, and text
            // larger than the rect starts before its edge.
            dc.DrawText(fText, new Point(clipRect.Left + (clipRect.Width - fText.Width) / 2,
                                                clipRect.Top + (clipRect.Height - fText.Height) / 2));
        }

        /// <summary>
        /// Draws text clip.
        /// </summary>
        /// <param name="dc">DrawingContext.</param>
        /// <param name="clipData">Clip data.</param>
        /// <param name="pageAreaList">Page list.</param>
        /// <param name="contentRectList">Content rect list.</param>
        /// <param name="contentMargin">Content margin.</param>
        private void DrawTextClips(DrawingContext dc, ClipData clipData,
            Rect[] pageAreaList, Rect[] contentRectList, Thickness contentMargin)
        {
            // Text clips iterate ControlDataList rather than the eviction list used for images,
            // and they render live text instead of a PNG.
            int ctrlNumber = 0;
            foreach (ClipControlData ctrlData in clipData.ControlDataList)
            {
                if (pageAreaList.Length <= ctrlData.PageNumber)
                {
                    ctrlNumber++;
                    continue;
                }

                Rect pageRect = pageAreaList[ctrlData.PageNumber];
                if (pageRect.Width == 0 || pageRect.Height == 0)
                {
                    ctrlNumber++;
                    continue;
                }

                // Placement is the same as in GetClipRect.
                Rect clipRect = new Rect(pageRect.Left + ctrlData.Margin.Left * pageManager.PaperZoom + contentMargin.Left,
                   pageRect.Top + ctrlData.Margin.Top * pageManager.PaperZoom + contentMargin.Top,
                   ctrlData.Width * pageManager.PaperZoom,
                   ctrlData.Height * pageManager.PaperZoom);

                // A captured text clip is drawn at half opacity over a white backing; either
                // branch pushes one opacity that the second Pop below removes.
                if (clipData.Capture != CaptureTypes.None)
                {
                    dc.PushOpacity(0.5);
                    dc.DrawRectangle(new SolidColorBrush(Colors.White), null, clipRect);
                }
                else
                {
                    dc.PushOpacity(1);
                }

                // Under the page.
                PageData pageData = pageManager.PageList[ctrlData.PageNumber];
                // The color comes from the clip's font. PageList is indexed by the part's page
                // number, which the check above bounds by pageAreaList, an array of the same
                // length.
                Color color = clipData.EditedData.FontInfo.FontColor;

                // On a page that is not printed, each channel is mapped into a pale band: red 225
                // to 255, green about 220 to 250 and blue about 176 to 206, so black text becomes
                // (225, 220, 176). Captured clips keep their color.
                if (pageData.Print == false && clipData.Capture == CaptureTypes.None)
                {
                    byte r = (byte)(color.R * 30.0 / 255 + 225);
                    byte g = (byte)(color.G * 30.0 / 255 + 250 * 225.0 / 255);
                    byte b = (byte)(color.B * 30.0 / 255 + 200 * 225.0 / 255);
                    color = Color.FromRgb(r, g, b);
                }

                // The font size is FontSize divided by 10 times the paper zoom, so 120 draws at 12
                // at zoom 1.
                FormattedText fText = new FormattedText(clipData.EditedData.Text,
                    System.Globalization.CultureInfo.GetCultureInfo(
                        System.Globalization.CultureInfo.CurrentCulture.Name),
                    FlowDirection.LeftToRight,
                    new Typeface(clipData.EditedData.FontInfo.FontName),
                    clipData.EditedData.FontInfo.FontSize / 10 * pageManager.PaperZoom,
                    new SolidColorBrush(color));
                // Text wraps at the clip width with no trimming; lines past the clip height are
                // hidden by the clip pushed below.
                fText.Trimming = TextTrimming.None;
                fText.MaxTextWidth = clipRect.Width;
                fText.TextAlignment = clipData.EditedData.TextAlign;

                if (clipData.EditedData.FontInfo.Bold)
                {
                    fText.SetFontWeight(FontWeights.Bold);
                }
                if (clipData.EditedData.FontInfo.Italic)
                {
                    fText.SetFontStyle(FontStyles.Italic);
                }
                if (clipData.EditedData.FontInfo.UnderLine)
                {
                    fText.SetTextDecorations(TextDecorations.Underline);
                }

                // After the clip is pushed, the first Pop removes it and the second removes the
                // opacity pushed above.
                RectangleGeometry textRectGeometry = new RectangleGeometry(clipRect);

                dc.PushClip(textRectGeometry);

                dc.DrawText(fText, clipRect.TopLeft);

                dc.Pop();
                dc.Pop();

                if (clipData.Capture != CaptureTypes.None)
                {
                    DrawMovingFrame(dc, clipData, ctrlData, pageRect, clipRect, contentRectList);
                }

                if (clipData.SelectedState != ClipSelectedState.Nomal)
                {
                    if (clipData.Capture == CaptureTypes.None)
                    {
                        DrawGripper(dc, ctrlData, pageRect, clipRect, contentRectList, clipData.SelectedState);
                    }
                }
            }
        }

        /// <summary>
        /// Draws clip.
        /// </summary>
        /// <param name="dc">DrawingContext.</param>
        /// <param name="pageAreaList">Page list.</param>
        /// <param name="contentRectList">Content rect list.</param>
        /// <param name="contentMargin">Content margin.</param>
        private void DrawClips(DrawingContext dc, Rect[] pageAreaList, Rect[] contentRectList, Thickness contentMargin)
        {
            // Abnormal clips are discarded before drawing, and a null entry for a z-order index is
            // skipped.
            clipListHelper.WasteAbnormalClips(false);
            // Clips are drawn by increasing z-order index, so each one paints over those drawn
            // before it. Text clips draw live text; every other type goes through the image path.
            for (int i = 0; i < clipListHelper.GetClipCount(); i++)
            {
                ClipData clipData = clipListHelper.GetClipDataFromZOrder(i);
                if (clipData == null)
                {
                    continue;
                }

                if (clipData.GetClipType() == ClipTypes.Text)
                {
                    DrawTextClips(dc, clipData, pageAreaList, contentRectList, contentMargin);
                }
                else
                {
                    DrawImageClips(dc, clipData, pageAreaList, contentRectList, contentMargin);
                }
            }
        }

        /// <summary>
        /// Draws gripper.
        /// </summary>
        /// <param name="dc">DrawingContext.</param>
        /// <param name="ctrlData">Clip control data.</param>
        /// <param name="pageRect">Page rect.</param>
        /// <param name="clipRect">Clip rect.</param>
        /// <param name="clipState"> Clip selection state.</param>
        private void DrawGripper(DrawingContext dc,
           ClipControlData ctrlData, Rect pageRect, Rect clipRect, Rect[] contentRectList, ClipSelectedState clipState)
        {
            // The outer frame lies one pixel outside the clip rect and the inner frame sits on its
            // edge, giving a two-tone border.
            Rect outerFrame = new Rect(clipRect.Left - 1, clipRect.Top - 1,
                clipRect.Width + 2, clipRect.Height + 2);

            DrawGuidelinesRect(dc, outerFrame, null, gridOuterPen);

            Rect inerFrame = new Rect(outerFrame.Left + 1, outerFrame.Top + 1,
                outerFrame.Width - 2, outerFrame.Height - 2);

            DrawGuidelinesRect(dc, inerFrame, null, gridInnerPen);

            // A plain Selected clip gets only the border; the other non-normal states also get
            // resize handles.
            if (clipState == ClipSelectedState.Selected)
            {
                return;
            }

            // Side handles are 5 by 10, straddle the left and right edges and are centred
            // vertically; with a clip left of 100 and a height of 40 the left handle spans x 97 to
            // 102 and starts 15 below the top. Every part gets them.
            Rect tLHStopFrame = new Rect(clipRect.Left - 3, clipRect.Top + (clipRect.Height - 10) / 2, 5, 10);
            DrawGuidelinesRect(dc, tLHStopFrame, trimBrush, trimPen);

            tLHStopFrame.Offset(clipRect.Width + 1, 0);
            DrawGuidelinesRect(dc, tLHStopFrame, trimBrush, trimPen);

            // The top handle belongs only to a part that holds the clip's top (Alone or Top) and
            // the bottom handle only to a part that holds its bottom (Alone or Bottom), so a
            // Middle part has only side handles.
            if (ctrlData.ClipPartType == ClipPartTypes.Alone ||
                ctrlData.ClipPartType == ClipPartTypes.Top)
            {
                Rect tTHStopFrame = new Rect(clipRect.Left + (clipRect.Width - 10) / 2, clipRect.Top - 3, 10, 5);
                DrawGuidelinesRect(dc, tTHStopFrame, trimBrush, trimPen);
            }

            if (ctrlData.ClipPartType == ClipPartTypes.Alone ||
                ctrlData.ClipPartType == ClipPartTypes.Bottom)
            {
                Rect tBHStopFrame = new Rect(clipRect.Left + (clipRect.Width - 10) / 2,
                   clipRect.Top - 3 + clipRect.Height + 1, 10, 5);
                DrawGuidelinesRect(dc, tBHStopFrame, trimBrush, trimPen);
            }

            // Round 7 by 7 corner handles follow the same rule: top corners for Alone or Top
            // parts, and bottom corners for Alone or Bottom parts.
            if (ctrlData.ClipPartType != ClipPartTypes.Middle)
            {
                if (ctrlData.ClipPartType == ClipPartTypes.Alone ||
                    ctrlData.ClipPartType == ClipPartTypes.Top)
                {
                    Rect zoomFrame = new Rect(clipRect.Left - 4, clipRect.Top - 4, 7, 7);
                    SetRectGuidelines(dc, zoomFrame);
                    EllipseGeometry zoomFrameGeometry = new EllipseGeometry(zoomFrame);
                    dc.DrawGeometry(zoomBrush, zoomPen, zoomFrameGeometry);

                    zoomFrame.Offset(clipRect.Width + 1, 0);
                    SetRectGuidelines(dc, zoomFrame);
                    zoomFrameGeometry = new EllipseGeometry(zoomFrame);
                    dc.DrawGeometry(zoomBrush, zoomPen, zoomFrameGeometry);
                }

                if (ctrlData.ClipPartType == ClipPartTypes.Alone ||
                    ctrlData.ClipPartType == ClipPartTypes.Bottom)
                {
                    Rect zoomFrame = new Rect(clipRect.Left - 4, clipRect.Bottom - 3, 7, 7);
                    SetRectGuidelines(dc, zoomFrame);
                    EllipseGeometry zoomFrameGeometry = new EllipseGeometry(zoomFrame);
                    dc.DrawGeometry(zoomBrush, zoomPen, zoomFrameGeometry);

                    zoomFrame.Offset(clipRect.Width + 1, 0);
                    SetRectGuidelines(dc, zoomFrame);
                    zoomFrameGeometry = new EllipseGeometry(zoomFrame);
                    dc.DrawGeometry(zoomBrush, zoomPen, zoomFrameGeometry);
                }
            }
        }

        /// <summary>
        /// Draws moving frame.
        /// </summary>
        /// <param name="dc">DrawingContext.</param>
        /// <param name="clipData">Clip data.</param>
        /// <param name="ctrlData">Clip control data.</param>
        /// <param name="pageRect">Page rect.</param>
        /// <param name="clipRect">Clip rect.</param>
        private void DrawMovingFrame(DrawingContext dc, ClipData clipData,
            ClipControlData ctrlData, Rect pageRect, Rect clipRect, Rect[] contentRectList)
        {
            // The dashed frame lies one pixel outside the clip rect.
            Rect moveFrame = clipRect;
            moveFrame.Inflate(1, 1);

            Rect contentRect = contentRectList[ctrlData.PageNumber];

            DrawGuidelinesRect(dc, moveFrame, null, dashPen);

            if (clipData.GetClipType() == ClipTypes.Image)   // For image clips, the display of magnification rate.
            {
                // While an image clip is being zoomed, its zoom is shown as a percentage centred
                // in the frame, so a ClipZoom of 1.5 reads 150%.
                if (clipData.Capture == CaptureTypes.Zooming)
                {
                    string valText = string.Format("{0}%", ctrlData.ClipZoom * 100);

                    // The label is drawn in white at the four diagonal one-pixel offsets (-1,-1),
                    // (1,-1), (1,1) and (-1,1), then in blue at the centre, which gives blue text
                    // with a white outline.
                    moveFrame.Offset(-1, -1);
                    DrawText(dc, valText, 12, Colors.White, true, moveFrame);
                    moveFrame.Offset(2, 0);
                    DrawText(dc, valText, 12, Colors.White, true, moveFrame);
                    moveFrame.Offset(0, 2);
                    DrawText(dc, valText, 12, Colors.White, true, moveFrame);
                    moveFrame.Offset(-2, 0);
                    DrawText(dc, valText, 12, Colors.White, true, moveFrame);

                    moveFrame.Offset(1, -1);
                    DrawText(dc, valText, 12, Colors.Blue, true, moveFrame);
                }
            }
        }

        /// <summary>
        /// Draws guidelines Rect.
        /// </summary>
        /// <param name="dc">DrawingContext.</param>
        /// <param name="rect">Rect.</param>
        /// <param name="brush">Brush</param>
        /// <param name="pen">Pen.</param>
        /// <param name="width">Width(Default=0.5).</param>
        private void DrawGuidelinesRect(DrawingContext dc, Rect rect, Brush brush, Pen pen, double width = 0.5)
        {
            // Guidelines are pushed for this one rectangle and popped right after it is drawn, so
            // they do not affect later drawing.
            SetRectGuidelines(dc, rect, width);
            dc.DrawRectangle(brush, pen, rect);
            dc.Pop();
        }

        /// <summary>
        /// Set the gideline rect.
        /// </summary>
        /// <param name="dc">DrawingContext.</param>
        /// <param name="rect">Rect.</param>
        /// <param name="width">Width(Default=0.5).</param>
        private void SetRectGuidelines(DrawingContext dc, Rect rect, double width = 0.5)
        {
            // Guidelines sit width past each edge. With the default 0.5, a rect at x 10 and 20
            // wide gets guidelines at 10.5 and 30.5, the centres of its 1-pixel strokes, which
            // keeps those strokes on whole pixels. The set stays pushed; DrawGuidelinesRect pops
            // it after drawing.
            GuidelineSet guidelines = new GuidelineSet();
            guidelines.GuidelinesX.Add(rect.Left + width);
            guidelines.GuidelinesX.Add(rect.Width + rect.Left + width);
            guidelines.GuidelinesY.Add(rect.Top + width);
            guidelines.GuidelinesY.Add(rect.Height + rect.Top + width);
            dc.PushGuidelineSet(guidelines);
        }

        /// <summary>
        /// Gets the gideline rect.
        /// </summary>
        /// <param name="rect">Rect.</param>
        /// <param name="width">Width(Default=0.5).</param>
        /// <returns>Returns gideline rect.</returns>
        private GuidelineSet GetRectGuidelines(Rect rect, double width = 0.5)
        {
            // Builds the same set as SetRectGuidelines but returns it without pushing it onto a
            // DrawingContext.
            GuidelineSet guidelines = new GuidelineSet();
            guidelines.GuidelinesX.Add(rect.Left + width);
            guidelines.GuidelinesX.Add(rect.Width + rect.Left + width);
            guidelines.GuidelinesY.Add(rect.Top + width);
            guidelines.GuidelinesY.Add(rect.Height + rect.Top + width);
            return guidelines;
        }

        /// <summary>
        /// Set evictions.
        /// </summary>
        /// <param name="image">If true, it is valid for picture.</param>
        /// <param name="text">If true, it is valid for text.</param>
        public void SetEviction(bool image, bool text)
        {
            // Workers are stopped before the flags change, because both read the flags throughout
            // a pass.
            StopConversionThreads();

            evictionImage = image;
            evictionText = text;

            // Before Initialize has run, only the flags are stored.
            if (pageManager == null)
            {
                return;
            }

            // With either flag on, Initialize marks image clips as loading again and rebuilds
            // every per-part image.
            if (evictionImage || evictionText)
            {
                Initialize(pageManager, clipListHelper, gridData, editorElement, editionalSize);
                return;
            }

            // With both flags off, the page count needed is taken from the visible clips' parts
            // after their part sizes are recomputed: the largest page number plus one, and never
            // below 1. Parts on pages 0 and 2 give 3.
            int pageCount = 1;
            IEnumerable<ClipData> visibleClips =
              clipListHelper.ClipList.Where(n => (n.EditedData.Visible == true));

            foreach (ClipData clip in visibleClips)
            {
                clip.SetClipControlSizeData(editionalSize);
                foreach (ClipControlData ctrlData in clip.ControlDataList)
                {
                    if (ctrlData.PageNumber + 1 > pageCount)
                    {
                        pageCount = ctrlData.PageNumber + 1;
                    }
                }
            }

            // RecalcPage is raised with the count as its sender, not this, and only when fewer
            // pages are needed than currently exist.
            if (pageCount < pageManager.PageList.Count)
            {
                RecalcPage((object)pageCount, EventArgs.Empty);
            }

            InvalidateMainCanvas(this, EventArgs.Empty);

            // Initialize then starts PngThreadTask with both flags off, which skips the per-part
            // PNG rendering in CreateSeparateImage.
            Initialize(pageManager, clipListHelper, gridData, editorElement, editionalSize);
        }

        /// <summary>
        /// Calc and adjust bottom clip pos.
        /// </summary>
        /// <param name="clipData">Clip data.</param>
        /// <param name="ctrlData">Clip control data.</param>
        /// <param name="ctrlEviction">Eviction clip control data.</param>
        /// <param name="ctrlNumber">Number of control data.</param>
        /// <param name="remain">Remain length.</param>
        /// <param name="addCtrlData">True for add clip control data.</param>
        private void AdjustEvictionBottomClipPos(ClipData clipData, ClipControlData ctrlData, ClipControlData ctrlEviction, int ctrlNumber, double remain, ref bool addCtrlData)
        {
            // Only the clip's last part is grown; earlier parts keep their heights.
            if (ctrlNumber == clipData.ControlDataList.Count - 1)
            {
                // The height grows by remain times the part's zoom. Example: page height 1000,
                // part height 900 and remain 150 at zoom 1 give 1050.
                ctrlEviction.Height = ctrlData.Height + remain * ctrlData.ClipZoom;

                // A part taller than one editorial page spills into a new Bottom part on the next
                // page.
                if (ctrlEviction.Height > editionalSize.Height)
                {
                    // add page.
                    addCtrlData = true;
                    ClipControlData newCtrl = new ClipControlData();

                    newCtrl.ClipPartNumber = ctrlNumber + 1;
                    // The new part takes the overflow, capped at one page: 1050 leaves 50, while
                    // 2500 would give a full 1000.
                    if (ctrlEviction.Height - editionalSize.Height < editionalSize.Height)
                    {
                        // it is enough.
                        newCtrl.Height = ctrlEviction.Height - editionalSize.Height;
                    }
                    else
                    {
                        newCtrl.Height = editionalSize.Height;
                    }

                    newCtrl.Width = ctrlEviction.Width;
                    newCtrl.PageNumber = ctrlEviction.PageNumber + 1;

                    // The new part starts at the top of its page and keeps only the left margin.
                    newCtrl.Margin = new Thickness(ctrlEviction.Margin.Left, 0, 0, 0);
                    // The new part's PNG path uses the source ID in four digits followed by
                    // original.png.
                    newCtrl.PngPath = ApplicationConfigurations.DataFolderPath + "\\" +
                        string.Format("{0:D4}", clipData.EditedData.SourceData.ID) + "\\original.png";

                    newCtrl.Text = clipData.EditedData.Text;
                    newCtrl.FontInfo = clipData.EditedData.FontInfo;
                    newCtrl.TextAlign = clipData.EditedData.TextAlign;
                    newCtrl.Type = clipData.EditedData.SourceData.Type;
                    newCtrl.Visible = clipData.EditedData.Visible;
                    newCtrl.ZOrder = clipData.ZOrder;
                    newCtrl.ClipID = clipData.EditedData.SourceData.ID;

                    newCtrl.ClipPartType = ClipPartTypes.Bottom;

                    Point xpsStartPos = clipData.EditLeftTop;
                    xpsStartPos = new Point(xpsStartPos.X, clipData.EditLeftTop.Y);
                    Point renderLeftTop = clipData.EditLeftTop;
                    renderLeftTop = new Point(renderLeftTop.X * clipData.EditedData.ClipZoom * clipData.ViewZoom,
                        clipData.EditLeftTop.Y * clipData.EditedData.ClipZoom * clipData.ViewZoom);
                    Point pagePos = clipData.PageLeftTop;

                    // The grown clip's whole rect in page coordinates is split into per-page
                    // pieces; the piece at ctrlNumber + 1 is the one the new part covers.
                    Rect result = new Rect(pagePos.X, clipData.PageLeftTop.Y,
                        clipData.EditedData.EditedSize.Width * clipData.EditedData.ClipZoom,
                        clipData.GetClipHeight() + remain * ctrlData.ClipZoom);

                    PositionConverter.PagePositionRect[] convertRects =
                        PositionConverter.ConvertPrintToPageRect(editionalSize, result);

                    // Without such a piece the method returns before the part is added, with
                    // addCtrlData already true.
                    if (convertRects.Length <= ctrlNumber + 1)
                    {
                        // It is empty.
                        return;
                    }

                    newCtrl.XpsStartPosition = xpsStartPos;
                    xpsStartPos.Y += convertRects[ctrlNumber + 1].ClipRect.Height / clipData.EditedData.ClipZoom;

                    newCtrl.RenderLeftTop = renderLeftTop;
                    renderLeftTop.Y += convertRects[ctrlNumber + 1].ClipRect.Height * clipData.EditedData.ClipZoom *
                        clipData.ViewZoom;

                    newCtrl.EditorialHeight = editionalSize.Height;
                    newCtrl.ClipZoom = clipData.EditedData.ClipZoom;
                    newCtrl.ViewZoom = clipData.ViewZoom;

                    if (newCtrl.Capture != CaptureTypes.Zooming)
                    {
                        newCtrl.StartZoom = clipData.EditedData.ClipZoom;
                    }

                    newCtrl.State = clipData.SelectedState;
                    // The part is appended to both lists together, keeping ControlDataList and
                    // EvictionControlDataList the same length, which the workers' parallel
                    // indexing depends on.
                    clipData.ControlDataList.Add(newCtrl);
                    clipData.EvictionControlDataList.Add(newCtrl);

                    // The old last part becomes Top if it was the first part and Middle otherwise,
                    // and is clamped to a full page, so DrawGripper puts end handles only on the
                    // clip's outer parts.
                    if (ctrlNumber == 0)
                    {
                        ctrlData.ClipPartType = ClipPartTypes.Top;
                        ctrlEviction.ClipPartType = ClipPartTypes.Top;
                    }
                    else
                    {
                        ctrlData.ClipPartType = ClipPartTypes.Middle;
                        ctrlEviction.ClipPartType = ClipPartTypes.Middle;
                    }

                    ctrlData.Height = editionalSize.Height;
                    ctrlEviction.Height = editionalSize.Height;
                }
            }
        }

        /// <summary>
        /// Offset next clips.
        /// </summary>
        /// <param name="pageNumList">Page number list.</param>
        /// <param name="clipNumber">Clip number.</param>
        /// <param name="offsetHeight">Offset height.</param>
        private void OffsetNextClips(List<ClipData> pageNumList, int clipNumber, double offsetHeight)
        {
            // Runs from clipNumber to the end of the list and moves only clips that are not yet
            // restored, or every clip in auto-arrange mode.
            for (int i = clipNumber; i < pageNumList.Count; i++)
            {
                ClipData clipData = pageNumList[i];

                if (autoArrange == true || clipData.Restore == false)
                {
                    // Non-text clips move down by offsetHeight and their page is recomputed from
                    // the new top: a top of 2350 with a page height of 1000 gives page 2.
                    // SetClipControlData then rebuilds the parts.
                    if (clipData.GetClipType() != ClipTypes.Text)
                    {
                        clipData.PageLeftTop = new Point(clipData.PageLeftTop.X, clipData.PageLeftTop.Y + offsetHeight);
                        clipData.PageNumber = (int)(clipData.PageLeftTop.Y / editionalSize.Height);
                        clipData.SetClipControlData(editionalSize);
                    }
                    else
                    {
                        double height;
                        // A text clip at the left edge is placed 10 below the lowest bottom
                        // recorded so far; any other text clip is moved by offsetHeight.
                        if (clipData.PageLeftTop.X == 0)
                        {
                            height = GetAutoArrangeBottomPos() + 10;
                        }
                        else
                        {
                            height = clipData.PageLeftTop.Y + offsetHeight;
                        }

                        int pageNumber = (int)(height / editionalSize.Height);

                        double oldY = clipData.PageLeftTop.Y;

                        // If the clip no longer ends within its page, it moves to the top of the
                        // next page at the left edge. Example: top 950, height 80 and page height
                        // 1000 give 1030, which is past 1000, so it moves to page 1 at 1000.
                        if ((height + clipData.GetClipHeight()) < (editionalSize.Height * (pageNumber + 1)))
                        {
                            clipData.PageLeftTop = new Point(clipData.PageLeftTop.X, height);
                        }
                        else
                        {
                            clipData.PageNumber = pageNumber + 1;

                            if (clipData.PageLeftTop.X != 0)
                            {
                                clipData.PageLeftTop = new Point(0, editionalSize.Height * clipData.PageNumber);
                            }
                            else
                            {
                                clipData.PageLeftTop = new Point(clipData.PageLeftTop.X,
                                    editionalSize.Height * clipData.PageNumber);
                            }
                        }

                        clipData.SetClipControlData(editionalSize);

                        // offsetHeight becomes the text clip's actual move, so the clips after it
                        // follow that move rather than the original one.
                        offsetHeight = clipData.PageLeftTop.Y - oldY;
                    }

                    // Each moved clip's bottom is recorded for later placement of text clips at
                    // the left edge.
                    autoArrangeBottomPos.Add(clipData.PageLeftTop.Y + clipData.GetClipHeight());
                }
            }
        }

        /// <summary>
        /// Creates images separating the xps clips.
        /// </summary>
        /// <param name="folderPath">Folder path of clip.</param>
        /// <param name="clipData">Clip data.</param>
        /// <param name="ctrlData">Clip control data.</param>
        /// <param name="ctrlEviction">Eviction clip control data.</param>
        /// <param name="editXps">Instance of XPSLib.</param>
        /// <param name="ctrlNumber">Number of clip control data.</param>
        /// <param name="offsetY">Y offset.</param>
        /// <param name="remain">Length of remain.</param>
        /// <param name="front">Y front position.</param>
        /// <returns>True for success.</returns>
        private bool CreateSeparateImage(string folderPath, ClipData clipData, ClipControlData ctrlData,
            ClipControlData ctrlEviction, EditXPS editXps, ref int ctrlNumber,
            ref int offsetY, ref int remain, ref int front)
        {
            // Returns false on cancellation or on any conversion failure, which ends the calling
            // worker's whole pass.
            if (threadCancel == true)
            {
                return false;
            }

            // For the first part the source offset starts at the part's XPS start; later parts
            // continue from the offset returned for the previous part.
            if (ctrlNumber == 0)
            {
                offsetY += (int)ctrlData.XpsStartPosition.Y;
            }

            string origianelPng = folderPath + string.Format("Original{0}.png", ctrlNumber);
            bool addCtrlData = false;

            // Under eviction the last part may be grown or split first, under the lock that Draw
            // also takes.
            if (evictionImage || evictionText)
            {
                lock (partListLock)
                {
                    AdjustEvictionBottomClipPos(clipData, ctrlData, ctrlEviction, ctrlNumber, remain, ref addCtrlData);
                }
            }

            // The first two values are in the XPS's unzoomed units and the last two in output
            // pixels. Example: part width 400, ClipZoom 2 and paper zoom 1.5 give y = 200 and
            // width = 600.
            int y = (int)(ctrlEviction.Width / ctrlData.ClipZoom);
            int height = (int)(ctrlEviction.Height / ctrlData.ClipZoom);
            int width = (int)(ctrlEviction.Width / ctrlData.ClipZoom * pageManager.PaperZoom * ctrlData.ClipZoom);
            int heigt = (int)(ctrlEviction.Height / ctrlData.ClipZoom * pageManager.PaperZoom * ctrlData.ClipZoom);

            // The output height is kept at one pixel or more.
            if (heigt < 1)
            {
                heigt = 1;
            }

            int dif = 0;
            try
            {
                // CreateSeparateXPS is asked for the range from offsetY to offsetY + height, and
                // its return value becomes the next part's starting offset; the PNG step below
                // reads temp{ctrlNumber}.xps from the same folder.
                dif = (int)editXps.CreateSeparateXPS(
                            folderPath + "0-0.xps",
                            offsetY,
                            offsetY + height,
                            front,
                            editionalSize.Height / ctrlData.ClipZoom,
                            0,
                            ctrlData.XpsStartPosition.X,
                            (int)clipData.EditLeftTop.Y,
                            y,
                            (int)clipData.EditedData.EditedSize.Height,
                            1d, evictionText, evictionImage, ctrlNumber);
            }
            catch
            {
                return false;
            }

            // front records where this slice ended.
            front = offsetY + height;

            // remain accumulates the difference between the requested end and the returned offset;
            // after a new part was added it restarts from this part's difference.
            if (evictionImage || evictionText)
            {
                if (addCtrlData == false)
                {
                    remain += (offsetY + height - dif);
                }
                else
                {
                    remain = (offsetY + height - dif);
                }
            }

            offsetY = dif;

            // Only under eviction is the slice rendered to Original{ctrlNumber}.png at the output
            // size, after which the canvas is redrawn so the part's image takes the place of its
            // loading placeholder.
            if (evictionImage || evictionText)
            {
                string convertFile = string.Format("temp{0}.xps", ctrlNumber);
                try
                {
                    editXps.CreatePNGImageFromXPS(folderPath + convertFile,
                        0, 0, y, height,
                        origianelPng,
                        width, heigt);
                }
                catch
                {
                    return false;
                }

                InvalidateMainCanvas(this, EventArgs.Empty);
            }

            // The part counter advances only after a successful slice.
            ctrlNumber++;

            if (threadCancel == true)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Thread method of selected filter task.
        /// </summary>
        private void SelectedClipPngThreadTask()
        {
            // Works like PngThreadTask, but only over the refreshClipList snapshot and without
            // line grouping or moving clips.
            EditXPS editXps = new EditXPS();

            List<ClipData> visibleClips = new List<ClipData>();
            foreach (ClipData clip in refreshClipList)
            {
                if (clip.EditedData.Visible == true)
                {
                    visibleClips.Add(clip);
                }
            }

            // Clips are sorted with ClipSort, as in PngThreadTask.
            ClipSort.SortClips(visibleClips);
            foreach (ClipData clip in visibleClips)
            {
                if (threadCancel)
                {
                    return;
                }

                if (clip == null)
                {
                    continue;
                }

                if (clip.GetClipType() != ClipTypes.Image)
                {
                    continue;
                }

                string folderPath = ApplicationConfigurations.DataFolderPath + string.Format("\\{0:D4}\\", clip.GetID());

                // An image clip without its source 0-0.xps is skipped and keeps its loading flag.
                if (File.Exists(folderPath + "0-0.xps") == false)
                {
                    continue;
                }

                int orgWidth = 0;
                int orgHeight = 0;
                editXps.GetXPSSize(folderPath + "0-0.xps", ref orgWidth, ref orgHeight);

                // The four counters are passed by reference and carry state from one part to the
                // next; they restart at zero for each clip.
                int ctrlNumber = 0;
                int offsetY = 0;
                int front = 0;
                int remain = 0;
                // Count is read on every iteration, so a Bottom part appended by
                // CreateSeparateImage during the loop is processed as well.
                for (int i = 0; i < clip.ControlDataList.Count; i++)
                {
                    if (threadCancel)
                    {
                        return;
                    }

                    bool ret = CreateSeparateImage(folderPath, clip, clip.ControlDataList[i],
                        clip.EvictionControlDataList[i], editXps, ref ctrlNumber, ref offsetY, ref front, ref remain);
                    if (ret == false)
                    {
                        return;
                    }
                }

                // The pages needed are the clip's first page plus its part count; RecalcPage is
                // raised with that number when the page list is shorter.
                int numberOfPages = clip.PageNumber + clip.ControlDataList.Count;
                if (pageManager.PageList.Count < numberOfPages)
                {
                    RecalcPage((object)numberOfPages, EventArgs.Empty);
                }

                clip.IsLoading = false;
            }

            if (threadCancel)
            {
                return;
            }

            // CompleteCreatePng is raised and the snapshot cleared only after a pass that was not
            // cancelled.
            CompleteCreatePng(this, EventArgs.Empty);
            refreshClipList.Clear();
        }

        /// <summary>
        /// Gets the height of offset.
        /// </summary>
        /// <returns>Returns height of offset.</returns>
        private double GetOffsetHeight()
        {
            // Returns the largest growth among the current line's clips, never below 0. Old
            // heights 100 and 120 with new heights 130 and 110 give 30; if every clip shrank, the
            // result is 0.
            int idx = 0;
            double outgoingHeight = 0;
            foreach (ClipData clipData in sameLineClips)
            {
                // oldHeights and sameLineClips are filled together by AddSameLineClips, so one
                // index pairs a clip with its height before conversion.
                double oldHeight = oldHeights[idx];
                double height = clipData.GetClipHeight();

                if (outgoingHeight < height - oldHeight)
                {
                    outgoingHeight = height - oldHeight;
                }
                idx++;
            }

            return outgoingHeight;
        }

        /// <summary>
        /// Gets the bottom postion of auto arrange.
        /// </summary>
        /// <returns>Returns bottom postion of auto arrange.</returns>
        private double GetAutoArrangeBottomPos()
        {
            // Returns the largest recorded bottom, or 0 when nothing has been recorded.
            double bottom = 0;
            foreach (double testBottom in autoArrangeBottomPos)
            {
                if (bottom < testBottom)
                {
                    bottom = testBottom;
                }
            }

            return bottom;
        }

        /// <summary>
        /// Adds the same line clips.
        /// </summary>
        /// <param name="pageNumList">Page number list.</param>
        /// <param name="clipData">Clip data.</param>
        /// <param name="oldHeight">Old height for calc.</param>
        /// <param name="clipNumber">Clip number.</param>
        private void AddSameLineClips(List<ClipData> pageNumList, ClipData clipData, double oldHeight, int clipNumber)
        {
            // A line is a run of consecutive clips sharing the top Y of the line's first clip;
            // each member's previous height and current bottom are recorded.
            if (oldHeights.Count == 0)
            {
                oldHeights.Add(oldHeight);
                sameLineClips.Add(clipData);
                autoArrangeBottomPos.Add(clipData.PageLeftTop.Y + clipData.GetClipHeight());
            }
            else
            {
                ClipData sameLineClip = sameLineClips[0];
                // A clip whose Y differs from that of the line's first clip is not recorded.
                if (sameLineClip.PageLeftTop.Y != clipData.PageLeftTop.Y)
                {
                    return;
                }

                oldHeights.Add(oldHeight);
                sameLineClips.Add(clipData);
                autoArrangeBottomPos.Add(clipData.PageLeftTop.Y + clipData.GetClipHeight());
            }

            // When the next clip starts a new row, the line is closed: its growth is pushed down
            // onto every following clip, and the three lists restart for the next line. The last
            // clip in the list never closes a line, since no clip follows it.
            if ((clipNumber + 1) <= (pageNumList.Count - 1))
            {
                ClipData nextClipData = pageNumList[clipNumber + 1];
                if (clipData.PageLeftTop.Y != nextClipData.PageLeftTop.Y)
                {
                    double diffHeight = GetOffsetHeight();
                    // Clips are shifted when the line grew, or when the next clip is not yet
                    // restored, so that its page and parts are recomputed even with a zero offset.
                    if (diffHeight != 0 || nextClipData.Restore == false)
                    {
                        lock (partListLock)
                        {
                            OffsetNextClips(pageNumList, (clipNumber + 1), diffHeight);
                        }
                    }

                    oldHeights = new List<double>();
                    sameLineClips = new List<ClipData>();
                    autoArrangeBottomPos = new List<double>();
                }
            }
        }

        /// <summary>
        /// Thread task of image conversion.
        /// </summary>
        private void PngThreadTask()
        {
            // The line-grouping lists are reset at the start of every pass, because
            // AddSameLineClips and OffsetNextClips keep their state in them.
            oldHeights = new List<double>();
            sameLineClips = new List<ClipData>();
            autoArrangeBottomPos = new List<double>();

            EditXPS editXps = new EditXPS();

            List<ClipData> visibleClips = new List<ClipData>();

            clipListHelper.WasteAbnormalClips(false);

            foreach (ClipData clip in clipListHelper.ClipList)
            {
                if (clip.EditedData.Visible == true)
                {
                    visibleClips.Add(clip);
                }
            }

            // Visible clips are sorted with ClipSort; line grouping compares each clip with its
            // neighbours in this order.
            ClipSort.SortClips(visibleClips);
            foreach (ClipData clip in visibleClips)
            {
                // Under eviction, the part sizes of image clips are recomputed first, under the
                // lock, so Draw does not read part lists while they change.
                if (evictionImage || evictionText)
                {
                    if (clip.GetClipType() == ClipTypes.Image)
                    {
                        lock (partListLock)
                        {
                            clip.SetClipControlSizeData(editionalSize);
                        }
                    }
                }
            }

            // noDrawCount counts the leading clips that are already restored, up to the first one
            // that is not; idx tracks each clip's position in visibleClips.
            int idx = 0;
            int noDrawCount = 0;

            foreach (ClipData clip in visibleClips)
            {
                if (clip.Restore == false)
                {
                    break;
                }

                noDrawCount++;
            }

            foreach (ClipData clip in visibleClips)
            {
                if (threadCancel)
                {
                    return;
                }

                // Non-image clips do no conversion; they only join line grouping with their
                // current height, so they add no growth but can still close a line and push later
                // clips.
                if (clip == null ||
                    clip.GetClipType() != ClipTypes.Image)
                {
                    if (clip != null)
                    {
                        AddSameLineClips(visibleClips, clip, clip.GetClipHeight(), idx);
                    }

                    if (clip.Restore == false)
                    {
                        clip.Restore = true;
                    }
                    idx++;
                    continue;
                }

                // The clip's folder is its ID in four digits under the data folder, holding the
                // source 0-0.xps.
                string folderPath = ApplicationConfigurations.DataFolderPath + string.Format("\\{0:D4}\\", clip.GetID());

                if (File.Exists(folderPath + "0-0.xps") == false)
                {
                    idx++;
                    continue;
                }

                int orgWidth = 0;
                int orgHeight = 0;
                editXps.GetXPSSize(folderPath + "0-0.xps", ref orgWidth, ref orgHeight);

                // As in SelectedClipPngThreadTask, the counters carry state across this clip's
                // parts and restart for each clip.
                int ctrlNumber = 0;
                int offsetY = 0;
                int front = 0;
                int remain = 0;
                // The height before conversion is kept so the line's growth can be measured
                // afterwards.
                double oldHeight = clip.GetClipHeight();
                for (int i = 0; i < clip.ControlDataList.Count; i++)
                {
                    if (threadCancel)
                    {
                        return;
                    }

                    bool ret = CreateSeparateImage(folderPath, clip, clip.ControlDataList[i],
                        clip.EvictionControlDataList[i], editXps, ref ctrlNumber, ref offsetY, ref front, ref remain);
                    if (ret == false)
                    {
                        return;
                    }
                }

                clip.IsLoading = false;

                if (evictionImage || evictionText)
                {
                    // Line grouping, and with it pushing later clips down, happens for every clip
                    // in auto-arrange mode, for clips not yet restored, and for the last clip of
                    // the leading restored run; other restored clips keep their positions. With
                    // noDrawCount 0 the last condition never holds.
                    if (autoArrange == true || clip.Restore == false || noDrawCount - 1 == idx)
                    {
                        AddSameLineClips(visibleClips, clip, oldHeight, idx);
                    }
                }

                // The pages needed come from the last visible clip's first page plus its part
                // count, checked after every converted clip because moving clips can change that
                // clip's page.
                ClipData lastClip = visibleClips[visibleClips.Count - 1];

                int numberOfPages = lastClip.PageNumber + lastClip.ControlDataList.Count;
                if (pageManager.PageList.Count < numberOfPages)
                {
                    RecalcPage((object)numberOfPages, EventArgs.Empty);
                }

                // Once processed, a clip counts as restored, so later passes keep its position
                // unless auto-arrange is on.
                if (clip.Restore == false)
                {
                    clip.Restore = true;
                }

                idx++;
            }

            if (threadCancel)
            {
                return;
            }

            // Only a pass that was not cancelled raises completion and ends auto-arrange mode.
            CompleteCreatePng(this, EventArgs.Empty);

            autoArrange = false;
        }
    }
}
