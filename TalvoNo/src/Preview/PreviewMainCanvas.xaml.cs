/*
 * Lays out preview pages on a canvas. It keeps one CustomPageData per page, bound to
 * pageItemsControl, and a matching list of PreviewMarginControl overlays, both kept in page order.
 * UpdatePreviewData, UpdateZoomMode and UpdateSize feed initializeView, which takes page areas and
 * a scale from PageManager, reuses or appends entries, carries each index's Print flag over, moves
 * or adds overlays and resizes the canvas. UpdatePrintDirection and UpdateMargin only store values
 * that later rebuilds or new overlays read. For printing, getPageControls opens XPS files, kept
 * open until ReleasePageControls, and pumps events until every viewer reports it has loaded.
 */
using TalvoNo.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using XPSControls;

namespace TalvoNo.Preview
{
    /// <summary>
    /// Main layout of preview window.
    /// </summary>
    partial class PreviewMainCanvas : UserControl
    {
        /// <summary>
        /// Exposed read-only through PaperMargin; setMainCanvasSize uses its own literal column gap
        /// rather than this constant.
        /// </summary>
        private const int paperMargin = 30;
        public int PaperMargin
        {
            get { return paperMargin; }
        }
        /// <summary>
        /// Passed to every PageManager built here; UpdatePrintDirection changes it, and the layout
        /// follows only on the next rebuild.
        /// </summary>
        private bool isLandscape = false;
        /// <summary>
        /// Reset to 0 on each rebuild and set to the clicked page's index in
        /// UserControl_PreviewMouseLeftButtonDown.
        /// </summary>
        private int ActiveMarginIndex;
        /// <summary>
        /// The three margin parts are summed per side for an overlay's PrintMargin, while its
        /// MinPrintMargin leaves out contentMargin.
        /// </summary>
        private Thickness contentMargin;
        private Thickness hardMargin;
        private Thickness optionMargin;

        /// <summary>
        /// ドラッグでマージンコントロールを移動後にEWP過誤と通信するためにイベント発生
        /// </summary>
        public event EventHandler<DragMarginChangedEventArgs> DragMarginChanged = delegate (object sender, DragMarginChangedEventArgs args) { };

        /// <summary>
        /// 印刷有無設定変更でイベント発生
        /// </summary>
        public event EventHandler<EventArgs> PrintStatusChanged = delegate (object sender, EventArgs args) { };

        /// <summary>
        /// Never null: UpdatePreviewData swaps a null argument for an empty PreviewData.
        /// </summary>
        private PreviewData previewData = new PreviewData();
        private TalvoNo.Utility.PageViewZoomMode zoomMode = TalvoNo.Utility.PageViewZoomMode.Percent100;
        /// <summary>
        /// Holds one entry per laid-out page in page order, and index i here matches index i in
        /// previewMarginList. Layout, hit testing and print building all read it, and several loops
        /// lock on it.
        /// </summary>
        private ObservableCollection<CustomPageData> customPageDataList = new ObservableCollection<CustomPageData>();
        /// <summary>
        /// Content smaller than these sizes is widened to them in getPageControls and shifted by a
        /// negative offset so that it stays centred.
        /// </summary>
        private double minimumDocumentWidth = 300;
        private double minimumDocumentHeight = 300;
        /// <summary>
        /// Parallel to customPageDataList: overlay i sits over page i, and RemoveBlankPage removes
        /// from both lists at the same index.
        /// </summary>
        private List<PreviewMarginControl> previewMarginList = new List<PreviewMarginControl>();
        /// <summary>
        /// Stays at a zero Size until UpdateSize is first called, and that value is what every
        /// PageManager here receives.
        /// </summary>
        private Size logicalWindowSize = new Size();
        /// <summary>
        /// Holds one entry per content element of each page being built for printing, and each
        /// completion event removes one. getPageControls waits until the list is empty.
        /// </summary>
        private List<PreviewPageControlForPrinting> loadingItemList = new List<PreviewPageControlForPrinting>();
        /// <summary>
        /// Print flags by page index, written before surplus entries are trimmed. Entries are
        /// overwritten but never cleared, so an index that drops out keeps its last flag and passes
        /// it to a page that later returns at that index.
        /// </summary>
        Dictionary<int, bool> printFlagCache = new Dictionary<int, bool>();
        /// <summary>
        /// XPS documents opened by getPageControls; they stay open until ReleasePageControls closes
        /// them.
        /// </summary>
        List<XpsDocument> xpsDocumentList = new List<XpsDocument>();

        public PreviewMainCanvas()
        {
            InitializeComponent();
            // The binding is set while the list is still empty; initializeView fills it in place
            // and the ObservableCollection notifies the items control.
            pageItemsControl.DataContext = customPageDataList;
        }

        public void UpdatePreviewData(PreviewData data)
        {
            // With an empty PreviewData, initializeView returns at once, so pages and overlays
            // from earlier data stay on screen.
            if (data == null)
            {
                data = new PreviewData();
            }
            this.previewData = data;
            this.initializeView();
        }

        public void UpdateZoomMode(TalvoNo.Utility.PageViewZoomMode zoomMode)
        {
            // The enum is compared through IComparable; asking for the mode already in use causes
            // no rebuild.
            if (((IComparable)this.zoomMode).CompareTo(zoomMode) == 0)
            {
                return;
            }
            this.zoomMode = zoomMode;
            this.updateView();
        }

        /// <summary>
        /// 再描画
        /// </summary>
        private void updateView()
        {
            // With no pages there is neither a rebuild nor a repaint.
            PageElement[] contents = this.previewData.GetAllPages();
            if (contents.Length == 0)
            {
                return;
            }
            // The page areas and the canvas size are rebuilt from the current layout, then a
            // repaint follows.
            this.initializeView();
            this.InvalidateVisual();
        }

        /// <summary>
        /// 表示しているページINDEX取得
        /// </summary>
        public int[] GetVisiblePageIndexes(Rect rect)
        {
            // Pages whose area lies inside rect or overlaps it are returned in ascending index
            // order; both branches add the same index, and a page is added at most once.
            List<int> pageIndexes = new List<int>();
            lock (customPageDataList)
            {
                for (int i = 0; i < customPageDataList.Count; i++)
                {
                    if (rect.Contains(customPageDataList[i].PageArea))
                    {
                        pageIndexes.Add(i);
                    }
                    else if (rect.IntersectsWith(customPageDataList[i].PageArea))
                    {
                        pageIndexes.Add(i);
                    }
                }
            }
            return pageIndexes.ToArray();
        }

        public Point GetPagePosition(int pageNumber)
        {
            // An out-of-range page number gives the origin rather than an exception.
            if (pageNumber < 0 || pageNumber >= customPageDataList.Count)
            {
                return new Point(0, 0);
            }

            Point point = new Point();
            Rect rect = customPageDataList[pageNumber].PageArea;
            point.X = rect.X;
            point.Y = rect.Y;

            return point;
        }

        public Rect GetPageRect(int pageNumber)
        {
            if (pageNumber < 0 || pageNumber >= customPageDataList.Count)
            {
                // An out-of-range page number gives a zero-size rectangle at the origin.
                return new Rect(0, 0, 0, 0);
            }

            return customPageDataList[pageNumber].PageArea;
        }

        public Rect GetPageRect()
        {
            // Returns the first page's area, which the code takes as standing for every page; with
            // no pages the result is a zero-size Rect at the origin.
            if (customPageDataList.Count == 0)
            {
                return new Rect();
            }

            Rect rect = customPageDataList[0].PageArea;
            return rect;
        }

        /// <summary>
        /// Initialize
        /// </summary>
        private void initializeView()
        {
            // With no pages the method returns before touching the list, the overlays or the
            // canvas size.
            PageElement[] pages = this.previewData.GetAllPages();
            if (pages.Length == 0)
            {
                return;
            }

            // Only the index is reset here; no overlay's IsActivate flag changes in this method.
            this.ActiveMarginIndex = 0;
            Size size = new Size(logicalWindowSize.Width, logicalWindowSize.Height);
            // PageManager supplies the page areas (PageList) and the display scale (PaperZoom)
            // from the page count, zoom mode, window size and orientation.
            TalvoNo.Utility.PageManager pageManager = new TalvoNo.Utility.PageManager(pages.Length, this.zoomMode, size, isLandscape);

            int index = 0;
            // Counts surplus entries. With 5 entries and 3 pages it is 2, and the last two are
            // removed; with 3 entries and 5 pages it is -2, nothing is removed, and two entries
            // are appended below.
            int tailPageCount = this.customPageDataList.Count - pages.Length;
            lock (customPageDataList)
            {
                // The flags are saved by index before trimming, so the survivors and any later
                // re-added index keep their Print setting.
                for (int i = 0; i < customPageDataList.Count; i++)
                {
                    if (this.printFlagCache.ContainsKey(i))
                    {
                        this.printFlagCache.Remove(i);
                    }
                    this.printFlagCache.Add(i, this.customPageDataList[i].Print);
                }
                for (int i = 0; i < tailPageCount; i++)
                {
                    // The handler is detached first so that a removed entry can no longer raise
                    // PrintStatusChanged.
                    this.customPageDataList[this.customPageDataList.Count - 1].PropertyChanged -= this.data_PropertyChanged;
                    this.customPageDataList.RemoveAt(this.customPageDataList.Count - 1);
                }
                // After trimming the list holds no more entries than pages, so index reaches Count
                // exactly where appending has to begin.
                foreach (TalvoNo.Utility.PageData aPageData in pageManager.PageList)
                {
                    CustomPageData customPageData = null;
                    bool printFlgT = true;
                    // An index never seen before defaults to being printed.
                    if (printFlagCache.ContainsKey(index))
                    {
                        printFlgT = printFlagCache[index];
                    }
                    if (index == this.customPageDataList.Count)
                    {
                        customPageData = new CustomPageData(aPageData);
                        customPageData.PropertyChanged += this.data_PropertyChanged;
                        customPageData.Print = printFlgT;
                        customPageData.PageElement = pages[index];
                        customPageData.PageElement.ScaleRatio = pageManager.PaperZoom;
                        this.customPageDataList.Add(customPageData);
                    }
                    else
                    {
                        customPageData = this.customPageDataList[index];
                        customPageData.PageData = aPageData;
                        customPageData.Print = printFlgT;
                        customPageData.PageElement = pages[index];
                        customPageData.PageElement.ScaleRatio = pageManager.PaperZoom;
                    }
                    // Existing overlays are moved onto the new area; overlays beyond the page
                    // count are not removed here.
                    if (index < this.previewMarginList.Count)
                    {
                        this.previewMarginList[index].Margin = new Thickness(aPageData.PageArea.Left - 22, aPageData.PageArea.Top - 22, 0, 0);
                        this.previewMarginList[index].PaperSize = new Size(aPageData.PageArea.Width + 1, aPageData.PageArea.Height + 2);
                    }
                    index++;
                    // Adds at most one margin control per call. Controls that already exist are
                    // repositioned above, and their count stays equal to the number of pages
                    // handled so far.
                    AddMarginControl();
                }
            }
            // This reassigns the same collection that the constructor bound.
            this.pageItemsControl.DataContext = customPageDataList;

            // The canvas is sized from the areas just assigned.
            this.setMainCanvasSize();
        }

        public UIElement[] GetPageControls(PreviewData data)
        {
            // Lays out the given data on a separate list, with every page marked for printing, and
            // leaves the displayed pages untouched; it still sets ScaleRatio on that data's
            // PageElements.
            PageElement[] pages = data.GetAllPages();
            if (pages.Length == 0)
            {
                return new UIElement[0];
            }
            Size size = new System.Windows.Size(logicalWindowSize.Width, logicalWindowSize.Height);
            TalvoNo.Utility.PageManager pageManager = new TalvoNo.Utility.PageManager(pages.Length, this.zoomMode, size, isLandscape);

            int index = 0;
            Collection<CustomPageData> customPageDatas = new Collection<CustomPageData>();
            foreach (TalvoNo.Utility.PageData aPageData in pageManager.PageList)
            {
                CustomPageData customPageData = null;
                customPageData = new CustomPageData(aPageData);
                // The temporary entries are wired to data_PropertyChanged, so changing their Print
                // flag also raises PrintStatusChanged.
                customPageData.PropertyChanged += this.data_PropertyChanged;
                customPageData.Print = true;
                customPageData.PageElement = pages[index];
                customPageData.PageElement.ScaleRatio = pageManager.PaperZoom;
                customPageDatas.Add(customPageData);
                index++;
            }
            return getPageControls(customPageDatas);
        }

        /// <summary>
        /// ページのRectプロパティが変更されたとき発生するイベントのdelegate
        /// 印刷有無の変更を検知してイベント発生
        /// </summary>
        private void data_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the Print property matters; every other property change is ignored.
            if (e.PropertyName.CompareTo("Print") == 0)
            {
                this.PrintStatusChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// マージンコントロール削除
        /// </summary>
        public void DeleteMarginControl()
        {
            // Once the list is empty, the next rebuild recreates one overlay per page, because
            // AddMarginControl appends at index previewMarginList.Count on each loop pass.
            foreach (PreviewMarginControl marginControl in previewMarginList)
            {
                this.mainCanvas.Children.Remove(marginControl);
            }
            previewMarginList.Clear();
        }

        /// <summary>
        /// Reload Margin
        /// </summary>
        private void AddMarginControl()
        {
            // This PageManager is built from the same inputs as initializeView's, and here it
            // serves only to look up the area at the next overlay index.
            PageElement[] pages = this.previewData.GetAllPages();
            Size size = new System.Windows.Size(logicalWindowSize.Width, logicalWindowSize.Height);
            TalvoNo.Utility.PageManager pageManager = new TalvoNo.Utility.PageManager(pages.Length, this.zoomMode, size, isLandscape);

            // Margins are scaled by the one-page ratio from GetPageZoomRatio, while ViewZoom below
            // takes this layout's PaperZoom.
            double zoom = GetPageZoomRatio();
            // No overlay is added when there is already one per entry or PageManager has no area
            // for the next index; with 3 entries and 1 overlay, an overlay for page 1 is created.
            if (this.previewMarginList.Count == this.customPageDataList.Count || pageManager.PageList.Count - 1 < this.previewMarginList.Count)
            {
                return;
            }
            PageData aPageData = pageManager.PageList[this.previewMarginList.Count];
            if (this.customPageDataList.Count - 1 < this.previewMarginList.Count)
            {
                return;
            }
            var customPageData = this.customPageDataList[this.previewMarginList.Count];

            PreviewMarginControl marginControl = new PreviewMarginControl();
            // The control is shifted left and up by its arrow size, 22, so that its paper lies on
            // the page. Its PaperSize gets the same +1 width and +2 height as the white sheet drawn
            // in OnRender.
            marginControl.Margin = new Thickness(aPageData.PageArea.Left - 22, aPageData.PageArea.Top - 22, 0, 0);
            marginControl.Visibility = Visibility.Visible;
            // Each side is the sum of the three margin parts times zoom; content 10, hard 5,
            // option 2 at zoom 0.5 give 8.5, and the minimum for that side is (5 + 2) × 0.5 = 3.5.
            marginControl.PrintMargin = new Thickness((contentMargin.Left + hardMargin.Left + optionMargin.Left) * zoom, (contentMargin.Top + hardMargin.Top + optionMargin.Top) * zoom, (contentMargin.Right + hardMargin.Right + optionMargin.Right) * zoom, (contentMargin.Bottom + hardMargin.Bottom + optionMargin.Bottom) * zoom);
            marginControl.MinPrintMargin = new Thickness((hardMargin.Left + optionMargin.Left) * zoom, (hardMargin.Top + optionMargin.Top) * zoom, (hardMargin.Right + optionMargin.Right) * zoom, (hardMargin.Bottom + optionMargin.Bottom) * zoom);
            marginControl.ViewZoom = pageManager.PaperZoom;
            marginControl.PaperSize = new Size(aPageData.PageArea.Width + 1, aPageData.PageArea.Height + 2);
            this.mainCanvas.Children.Add(marginControl);
            this.previewMarginList.Add(marginControl);
            // The first overlay created is the one shown as active.
            if (this.previewMarginList.Count == 1)
            {
                marginControl.IsActivate = true;
            }
            marginControl.DragMarginChanging += this.previewMarginControl_DragMarginChanging;
            marginControl.DragMarginChanged += this.previewMarginControl_DragMarginChanged;
        }

        /// <summary>
        /// ドラッグ変更後に、全ページのマージン領域のハイライト表示を解除してイベント発生
        /// </summary>
        private void previewMarginControl_DragMarginChanged(object sender, DragMarginChangedEventArgs e)
        {
            // Ending a drag clears the margin highlight on every overlay, the dragged one
            // included.
            foreach (PreviewMarginControl each in this.previewMarginList)
            {
                each.IsShowMarginArea = false;
            }

            // A null argument still clears the highlights but is not forwarded.
            if (e != null) { this.DragMarginChanged(this, e); }
        }

        /// <summary>
        /// ドラッグ変更中に、同じ印刷有無の全ページのコンバインをハイライト表示する
        /// </summary>
        private void previewMarginControl_DragMarginChanging(object sender, EventArgs e)
        {

            // Every overlay shows its margin area, and the others take the sender's PrintMargin;
            // ShowMarginControl runs only on overlays whose margin actually changed, so the live
            // drag is mirrored on every page.
            foreach (PreviewMarginControl each in this.previewMarginList)
            {
                each.IsShowMarginArea = true;

                // Reset every PreviewMarginControl's Margin to pointed mouse-dragging position
                if (!each.Equals(sender))
                {
                    PreviewMarginControl sendObject = (PreviewMarginControl)sender;
                    if (!each.PrintMargin.Equals(sendObject.PrintMargin))
                    {
                        each.PrintMargin = sendObject.PrintMargin;
                        each.ShowMarginControl();
                    }
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The page template is applied on Loaded rather than in the constructor.
            this.setPageDataTemplate();
        }

        /// <summary>
        /// Loads a data template for user data.
        /// </summary>
        private void setPageDataTemplate()
        {
            ResourceDictionary dictionary = new ResourceDictionary();
            // The pack URI names a resource compiled into the application assembly.
            dictionary.Source = new Uri("pack://application:,,,/Preview/PreviewResources.xaml", UriKind.RelativeOrAbsolute);

            // An "as" cast, so a resource under this key that is not a DataTemplate gives null.
            DataTemplate template = dictionary["previewPageDataTemplate"] as DataTemplate;

            this.pageItemsControl.SetDataTemplate(template);
        }

        /// <summary>
        /// ページが追加されたらプレビュー表示域MainCanvasのサイズ拡大
        /// </summary>
        private void setMainCanvasSize()
        {
            Size size = new System.Windows.Size(logicalWindowSize.Width, logicalWindowSize.Height);
            double width = 0.0;
            double height = 0.0;
            lock (customPageDataList)
            {
                // The column count is the number of pages sharing the first page's Top. The width
                // is that count times the first page's width, plus its left inset on both sides,
                // plus 30 per gap between columns.
                double y = 0;
                int columnCount = 0;
                double x = 0;
                double firstLeft = 0;

                foreach (CustomPageData customPageData in customPageDataList)
                {
                    if (columnCount == 0)
                    {
                        columnCount = 1;
                        y = customPageData.PageArea.Top;
                        x = customPageData.PageArea.Width;
                        firstLeft = customPageData.PageArea.Left;
                    }
                    else if (y == customPageData.PageArea.Top)
                    {
                        columnCount++; //横の列数
                    }

                    if (height < (customPageData.PageArea.Bottom + 50))
                    {
                        height = customPageData.PageArea.Bottom + 50;
                    }

                    // A repaint is requested once per page; the shadows drawn in OnRender follow
                    // the page areas.
                    this.InvalidateVisual();
                }
                // Example: first page at left 20 and width 200, with three pages in the top row,
                // gives 200×3 + 40 + 60 = 700. With no pages the count is 0 and the result is -30,
                // so the width is left unchanged.
                width = ((x * columnCount) + firstLeft * 2) + ((columnCount - 1) * 30);
            }

            // The height is the lowest page bottom plus 50, and never less than the window height.
            if (size.Height >= height)
            {
                this.mainCanvas.Height = size.Height;
            }
            else
            {
                this.mainCanvas.Height = height;
            }
            if (width > 0)
            {
                this.mainCanvas.Width = width;
            }

        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (customPageDataList != null)
            {
                foreach (var customPageData in customPageDataList)
                {
                    Rect rectBase = customPageData.PageArea;
                    // Each page gets a drop shadow of five layers and then a white sheet. rect1
                    // starts one pixel right of the area and 5 pixels down and right, moves up and
                    // left one pixel per layer, and so ends at (Left+1, Top) for the sheet.
                    Rect rect1 = new Rect(rectBase.Left + 1, customPageData.PageArea.Top, customPageData.PageArea.Width + 1, customPageData.PageArea.Height + 2);
                    rect1.Offset(5, 5);

                    const int maxCount = 5;
                    for (int i = 0; i < maxCount; i++)
                    {
                        SetRectGuidelines(dc, rect1);
                        // Grey steps from 176 at i=0 down to 8 at i=4, so the darkest layer is
                        // drawn last and nearest the sheet.
                        var l = (byte)(176 - (i * 42));

                        dc.DrawRectangle(
                            new SolidColorBrush(Color.FromRgb(l, l, l)),
                            null,
                            rect1);

                        rect1.Offset(-1, -1);
                        // Each Pop matches the guideline set pushed at the start of the same pass,
                        // keeping the drawing context balanced.
                        dc.Pop();
                    }

                    SetRectGuidelines(dc, rect1);
                    dc.DrawRectangle(
                        new SolidColorBrush(Colors.White),
                        new Pen(new SolidColorBrush(Colors.Black), 1), rect1);
                    dc.Pop();
                }
            }
        }

        /// <summary>
        /// Puts guidelines half a unit inside each edge so that the 1-pixel edges snap to device
        /// pixels; the caller must Pop after drawing.
        /// </summary>
        private void SetRectGuidelines(DrawingContext dc, Rect rect, double width = 0.5)
        {
            var guidelineSet = new GuidelineSet();
            guidelineSet.GuidelinesX.Add(rect.Left + width);
            guidelineSet.GuidelinesX.Add(rect.Width + rect.Left + width);

            guidelineSet.GuidelinesY.Add(rect.Top + width);
            guidelineSet.GuidelinesY.Add(rect.Height + rect.Top + width);
            dc.PushGuidelineSet(guidelineSet);
        }

        /// <summary>
        /// Layout setting of each page depend on the zoom mode and window size.
        /// </summary>
        private void paperArrangement()
        {
            // The early exit tests GetPageCount, and initializeView then runs its own check on
            // GetAllPages.
            int contentCount = this.previewData.GetPageCount();

            if (contentCount <= 0)
            {
                return;
            }

            this.initializeView();
        }

        public void UpdateSize(Size size)
        {
            // The size is stored even when there are no pages; in that case updateView does
            // nothing, but the repaint below still runs.
            logicalWindowSize = size;
            this.updateView();
            this.InvalidateVisual();
        }

        public void UpdatePrintDirection(TalvoNo.Utility.PrinterInformation information)
        {
            // Only stores the orientation; nothing moves until a later rebuild from new data, zoom
            // or size.
            this.isLandscape = information.Direction == TalvoNo.Utility.PrinterInformation.PrintDirection.Landscape;
        }

        public void UpdateMargin(Thickness content, Thickness hard, Thickness option)
        {
            // Only AddMarginControl reads these values, so overlays that already exist keep their
            // earlier PrintMargin.
            this.contentMargin = content;
            this.hardMargin = hard;
            this.optionMargin = option;
        }

        public UIElement[] GetPageControls()
        {
            // The lock is held for the whole build, including the event pumping inside
            // getPageControls.
            lock (this.customPageDataList)
            {
                return this.getPageControls(this.customPageDataList);
            }
        }

        public void ReleasePageControls()
        {
            // Content elements still hold sequences taken from these documents, so this belongs
            // after the print controls are finished with.
            foreach (XpsDocument xpsDocument in this.xpsDocumentList)
            {
                xpsDocument.Close();
            }
            xpsDocumentList.Clear();
        }

        private UIElement[] getPageControls(Collection<CustomPageData> customPages)
        {
            List<PreviewPageControlForPrinting> pageControls = new List<PreviewPageControlForPrinting>();
            // A single EditXPS instance measures every content file in this call.
            EditXPS xps = new EditXPS();

            foreach (CustomPageData customPage in customPages)
            {
                if (customPage.Print)
                {
                    int index = 0;
                    // index counts content elements within the page and restarts at 0 for each
                    // printed page.
                    foreach (ContentElement contentElement in customPage.PageElement.ContentSourceList)
                    {
                        // The delegate runs through RENVANEXInvoker with the running content index as
                        // its argument. docIndex is 0 when that argument is null or not an int.
                        TalvoNo.Utility.RENVANEXInvoker.Invoke(new TalvoNo.Utility.MothodInvoker2(delegate (object args)
                            {
                                int docIndex = 0;
                                if (args != null && args is int)
                                {
                                    docIndex = (int)args;
                                }
                                double leftMargin = 0, topMargin = 0;
                                int iWidth = 0, iHeight = 0;
                                string path = contentElement.XpsPath;
                                // The document size is read before the file is opened for display.
                                xps.GetXPSSize(path, ref iWidth, ref iHeight);
                                XpsDocument xpsDocument = new XpsDocument(path, FileAccess.Read);
                                contentElement.DocumentSequence = xpsDocument.GetFixedDocumentSequence();
                                this.xpsDocumentList.Add(xpsDocument);
                                // Only the first FixedDocument's page count is checked; it decides
                                // below whether the first element keeps a zero top offset.
                                int sequenceCount = xpsDocument.FixedDocumentSequenceReader.FixedDocuments[0].FixedPages.Count;

                                // XpsZoomRatio is a percentage: a height of 400 at ratio 50
                                // becomes 200.
                                contentElement.XpsFixHeight = (iHeight * contentElement.XpsZoomRatio / 100d);
                                contentElement.XpsContentFixHeight = (iHeight * contentElement.XpsZoomRatio / 100d);
                                contentElement.XpsContentFixWidth = (iWidth * contentElement.XpsZoomRatio / 100d);
                                // A nonzero XpsSourceFixWidth overrides the computed width.
                                if (contentElement.XpsSourceFixWidth == 0)
                                {
                                    contentElement.XpsFixWidth = iWidth * contentElement.XpsZoomRatio / 100d;
                                }
                                else
                                {
                                    contentElement.XpsFixWidth = contentElement.XpsSourceFixWidth;
                                }
                                if (contentElement.XpsContentFixHeight < this.minimumDocumentHeight)
                                {
                                    // Centres short content: height 200 against the minimum 300
                                    // gives -50. With several fixed pages, element 0 gets 0 and
                                    // later elements get -50 + 100 = 50.
                                    topMargin = (this.minimumDocumentHeight - contentElement.XpsContentFixHeight) / -2;
                                    if (sequenceCount > 1)
                                    {
                                        if (docIndex == 0)
                                        {
                                            topMargin = 0;
                                        }
                                        else
                                        {
                                            topMargin += (contentElement.XpsContentFixHeight / 2);
                                        }
                                    }
                                    contentElement.XpsContentFixHeight = this.minimumDocumentHeight;
                                }
                                if (contentElement.XpsContentFixWidth < this.minimumDocumentWidth)
                                {
                                    // Width 250 gives a left offset of (300 - 250) / -2 = -25, and
                                    // the width is then raised to 300.
                                    leftMargin = (this.minimumDocumentWidth - contentElement.XpsContentFixWidth) / -2;
                                    contentElement.XpsContentFixWidth = this.minimumDocumentWidth;
                                }
                                contentElement.OffsetMargin = new Thickness(leftMargin, topMargin, 0, 0);
                            }), index);
                        index++;
                    }
                    PreviewPageControlForPrinting page = new PreviewPageControlForPrinting();

                    page.DocumentLoadingCompleted += this.previewPageControl_DocumentLoadingCompleted;
                    lock (this.loadingItemList)
                    {
                        // The page shows each content element's document in a viewer of its own,
                        // and each viewer raises a completion once its page is loaded, so one is
                        // awaited per element.
                        foreach (ContentElement contentElement in customPage.PageElement.ContentSourceList)
                        {
                            this.loadingItemList.Add(page);
                        }
                    }

                    // Multiplying by 100 / (ScaleRatio × 100) divides by ScaleRatio, undoing the
                    // preview zoom: an area 210 wide at scale 0.5 becomes 420.
                    page.Width = customPage.PageData.PageArea.Width * (100 / (customPage.PageElement.ScaleRatio * 100));
                    page.Height = customPage.PageData.PageArea.Height * (100 / (customPage.PageElement.ScaleRatio * 100));
                    page.BaseGrid.Width = customPage.PageData.PageArea.Width * (100 / (customPage.PageElement.ScaleRatio * 100));
                    page.BaseGrid.Height = customPage.PageData.PageArea.Height * (100 / (customPage.PageElement.ScaleRatio * 100));

                    page.DataContext = customPage.PageElement;

                    // Measure, Arrange and UpdateLayout lay the page out even though it is not
                    // placed in any window here.
                    page.Measure(new Size(page.Width, page.Height));
                    page.Arrange(new Rect(new Size(page.Width, page.Height)));
                    page.UpdateLayout();
                    pageControls.Add(page);
                }
            }

            // The loop ends only when every awaited completion has arrived; DoEvents lets the
            // viewers load on this thread, and Sleep(0) yields between passes.
            while (this.loadingItemList.Count > 0)
            {
                RENVANEXInvoker.DoEvents();
                Thread.Sleep(0);
            }
            return pageControls.ToArray();
        }

        private void previewPageControl_DocumentLoadingCompleted(object sender, EventArgs e)
        {
            PreviewPageControlForPrinting page = (PreviewPageControlForPrinting)sender;
            lock (loadingItemList)
            {
                // Remove takes out one occurrence per event, so a page with three content elements
                // needs three events before it is gone.
                this.loadingItemList.Remove(page);
            }
        }

        private void UserControl_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The point is taken in canvas coordinates, the same space as the page areas.
            Point dragStartPoint = e.GetPosition(mainCanvas);

            int index = -1; int intCount = 0;
            lock (customPageDataList)
            {
                foreach (var item in customPageDataList)
                {
                    Point point = new Point(item.PageData.PageArea.Left, item.PageData.PageArea.Top);
                    Point point2 = new Point(point.X + item.PageData.PageArea.Width, point.Y + item.PageData.PageArea.Height);
                    // Edges count as inside; the first page that contains the point wins.
                    if (dragStartPoint.X >= point.X && dragStartPoint.X <= point2.X && dragStartPoint.Y >= point.Y && dragStartPoint.Y <= point2.Y)
                    {
                        index = intCount;
                        break;
                    }
                    intCount++;
                }
            }

            // A click outside every page leaves the active overlay unchanged.
            if (index != -1)
            {
                int activeIndex = 0;
                // Every overlay is deactivated, and only the one at the clicked page's index is
                // activated again.
                foreach (PreviewMarginControl marginControl in previewMarginList)
                {
                    marginControl.IsActivate = false;
                    if (activeIndex == index)
                    {
                        ActiveMarginIndex = index;
                        marginControl.IsActivate = true;
                    }
                    activeIndex++;
                }
            }
        }

        public double GetPageZoomRatio()
        {
            Size size = new Size(logicalWindowSize.Width, logicalWindowSize.Height);
            // A one-page PageManager is built just for its scale, using the current zoom mode,
            // window size and orientation.
            TalvoNo.Utility.PageManager pageManager = new TalvoNo.Utility.PageManager(1, this.zoomMode, size, isLandscape);
            return pageManager.PaperZoom;
        }

        public bool IsTherePrintPage()
        {
            lock (this.customPageDataList)
            {
                // Returns true as soon as one page is marked for printing, and false for an empty
                // list.
                foreach (CustomPageData customPageData in customPageDataList)
                {
                    if (customPageData.Print)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Remove blank page.
        /// </summary>
        /// <returns>flag</returns>
        public bool RemoveBlankPage(int column)
        {
            PageElement[] pages = this.previewData.GetAllPages();
            bool flag = false;
            // Pages are scanned from last to first so that RemoveAt never shifts an index still to
            // be checked.
            for (int pageNo = pages.Length - 1; pageNo >= 0; pageNo--)
            {
                bool isBlank = true;
                // A page counts as blank only if every content element's image is empty, and a
                // page with no content elements counts as blank too.
                for (int i = 0; i < pages[pageNo].ContentSourceList.Count; i++)
                {
                    // The image number is pageNo × column + i, so with column 2, element 1 of page
                    // 3 reads "7-0.png" in the data folder.
                    string imagePath = Path.Combine(TalvoNo.Utility.ApplicationConfigurations.DataFolderPath, string.Format(CultureInfo.CurrentCulture, "{0}-0.png", pageNo * column + i));
                    if (!PngChecker.IsEmptyImage(imagePath))
                    {
                        isBlank = false;
                        break;
                    }
                }

                if (isBlank)
                {
                    // The same index is removed from the entry list, the page data and the overlay
                    // list, which relies on the three staying aligned.
                    this.customPageDataList.RemoveAt(pageNo);
                    PageElement page = pages[pageNo];
                    this.previewData.RemovePage(page);
                    PreviewMarginControl marginControl = previewMarginList[pageNo];
                    this.mainCanvas.Children.Remove(marginControl);
                    previewMarginList.RemoveAt(pageNo);
                    flag = true;
                }
            }

            if (flag)
            {
                // The rebuild lays out the remaining pages, and then the first overlay is marked
                // active.
                this.initializeView();
                if (previewMarginList.Count != 0)
                {
                    previewMarginList[0].IsActivate = true;
                }
                pages = this.previewData.GetAllPages();
                for (int pageNo = 0; pageNo < pages.Length; pageNo++)
                {
                    // Every remaining page is told the new total.
                    pages[pageNo].TotalPageCount = pages.Length;
                }
            }
            return flag;
        }
    }
}
