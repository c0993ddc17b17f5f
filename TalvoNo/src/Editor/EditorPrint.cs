/*
 * Turns the editor's pages into off-screen page controls and passes them to
 * PrinterConfigurator.PrintPreview, optionally converting the resulting XPS output to PDF. Print
 * opens a modal ProgressWindow that runs PreparePrinting with a CreatePrintDataParam.
 * PreparePrinting builds the controls through CreateElementList and CreatePageDataList, then waits
 * until every page control holding a visible non-text clip has reported document loading before
 * printing. Clip XPS files are opened into the PackageStore while data is prepared, and
 * clearPackagesAndDocuments closes them after printing or on cancel. pageCompleted and
 * allCompleted drive the progress bar, and xpsPath carries the print result back to CreatePdf.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Serialization;
using System.Windows.Xps.Packaging;
using System.IO.Packaging;
using TalvoNo.Utility;
using System.Threading;

using SWC = System.Windows.Controls;

namespace TalvoNo.Editor
{
    /// <summary>
    /// The class for multiple pages settings.
    /// </summary>
    class EditorPrint 
    {
        #region constants

        /// <summary>
        /// Job name
        /// </summary>
        private const string JOB_NAME = "Contoso Easy-WebPrint EX";

        #endregion


        #region temporary codes

        /// <summary>
        /// DocumentViewerの最小サイズ
        /// </summary>
        private const double xpsMin = 300.00;

        #endregion

        /// <summary>
        /// Set only by a PreparePrinting run that reaches PrintPreview. It stays null when the
        /// dialog is cancelled while documents load.
        /// </summary>
        private string xpsPath = null;

        #region events

        /// <summary>
        /// This event is executed when page processing is completed.
        /// </summary>
        private event EventHandler<EventArgs> pageCompleted;

        /// <summary>
        /// This event is executed when all pages have finished processing.
        /// </summary>
        private event EventHandler<EventArgs> allCompleted;

        #endregion

        /// <summary>
        /// Created anew by each Print call; the pageCompleted and allCompleted handlers update it.
        /// </summary>
        private ProgressWindow progress;

        /// <summary>
        /// マルチページ印刷情報コレクション
        /// </summary>
        private List<PrintPageData> pageDataList = new List<PrintPageData>();

        /// <summary>
        /// ドキュメントのロード処理中のコレクション
        /// </summary>
        private List<EditorPageControlForPrinting> loadDocumentList =
            new List<EditorPageControlForPrinting>();

        /// <summary>
        /// XPSパッケージファイルのURIコレクション
        /// </summary>
        private List<Uri> uriList = new List<Uri>();

        /// <summary>
        /// XPSパッケージファイルのURIとXPSドキュメントの辞書
        /// </summary>
        private Dictionary<Uri, XpsDocument> documentDictionary =
            new Dictionary<Uri, XpsDocument>();

        /// <summary>
        /// countUpValue is the share of 100 added per finished page, and currentProgressValue is
        /// the running total shown in the dialog.
        /// </summary>
        private double currentProgressValue;
        private double countUpValue;

        private PrinterInformation printerInfo;

        /// <summary>
        /// EditorPrintクラスのコンストラクタ
        /// </summary>
        public EditorPrint(PrinterInformation info)
        {
            this.printerInfo = info;
        }

        /// <summary>
        /// Create DataList of pages for printing.
        /// </summary>
        /// <param name="pageDataCollection">PageData collection</param>
        /// <param name="helper">ClipList helper</param>
        /// <param name="editorElement">EditorElement</param>
        private void CreatePageDataList(PageDataCollection pageDataCollection, ClipListHelper helper, EditorElement editorElement, double viewZoom)
        {
            // i counts all pages, including skipped ones, so GetClipDataCollectionOfPage receives
            // the page's position in pageDataCollection.
            for (int i = 0; i < pageDataCollection.Count; i++)
            {
                if (pageDataCollection[i].Print == false)
                {
                    continue;
                }

                PrintPageData data = new PrintPageData();
                data.PageData = pageDataCollection[i];
                data.EditorElement = editorElement;
                data.ViewZoom = viewZoom;

                ClipControlDataCollection clipDataCollection = helper.GetClipDataCollectionOfPage(i, true);
                data.ClipDataList = clipDataCollection;

                // Each non-text clip gets its viewer geometry and XPS document here; Text clips
                // get neither.
                foreach (ClipControlData clip in clipDataCollection)
                {
                    if (clip.Type == ClipTypes.Text)
                    {
                        continue;
                    }

                    #region DocumentViewerの最適サイズ計算

                    double adjustLeft = 0;
                    double viewerWidth = clip.Width;   // 最適なサイズと表示領域をDocumentViewerに渡す。
                    double contentWidth = clip.Width;

                    //  サイズが小さすぎる時、最低用紙サイズで作成して中心に表示。
                    if (viewerWidth < xpsMin)
                    {
                        viewerWidth = xpsMin;
                        // A clip narrower than xpsMin gets a viewer xpsMin wide, shifted left by
                        // half the excess, which centres the content. For example, width 200 gives
                        // adjustLeft = -(300 - 200) / 2 = -50.
                        adjustLeft = -((viewerWidth - contentWidth) / 2);
                    }

                    //  上と同じ。
                    double adjustTop = 0;
                    double viewerHeight = clip.Height;
                    double contentHeight = clip.Height;
                    if (viewerHeight < xpsMin)
                    {
                        viewerHeight = xpsMin;
                        adjustTop = -((viewerHeight - contentHeight) / 2);
                    }

                    clip.DocumentViewerWidth = viewerWidth;
                    clip.DocumentViewerHeight = viewerHeight;
                    clip.PrintContentWidth = contentWidth;
                    clip.PrintContentHeight = contentHeight;
                    clip.DocumentViewerAdjustMargin = new Thickness(adjustLeft, adjustTop, 0, 0);
                    // The clip zoom is scaled by 100 for the viewer; for example, a ClipZoom of
                    // 1.5 gives 150.
                    clip.DocumentViewerZoom = clip.ClipZoom * 100;

                    #endregion

                        // UIスレッドで実行。
                        RENVANEXInvoker.Invoke(new MethodInvoker(() =>
                        {
                            // The file sits beside the clip's PNG. For example, part number 3
                            // gives "<png folder>\temp3.xps".
                            string path = Path.GetDirectoryName(clip.PngPath) + "\\temp" + (String.Format("{0}.xps", clip.ClipPartNumber));
                            try
                            {
                                // A failure is written to the console and leaves
                                // XpsDocumentSequence unassigned; the loop then moves on to the
                                // next clip.
                                clip.XpsDocumentSequence = LoadXpsFromStream(path);
                            }
                            catch (Exception ex)
                            {
                                // DEBUG Consoleに表示.
                                Console.Write(ex.ToString());
                            }
                        }));
                }

                // Only pages whose Print flag is true reach pageDataList.
                pageDataList.Add(data);
            }
        }

        /// <summary>
        /// 引数で与えられた情報に基づいてプリントを実行する。
        /// </summary>
        public void CreatePdf(PageDataCollection pageDataCollection, ClipListHelper helper, EditorElement editorElement, double viewZoom, string pdfPath, Window progressOwner, PrinterInformation info, PrinterConfigurator conf)
        {
            // Print blocks in a modal progress dialog, so xpsPath is set when it returns, unless
            // the dialog was cancelled.
            xpsPath = null;
            Print(pageDataCollection, helper, editorElement, viewZoom, progressOwner, true);
            if (xpsPath == null)
            {
                return;
            }

            // XPS から PDFを作成
            PrinterConfigurator.CreatePdf(xpsPath, pdfPath, info, conf);
        }

        /// <summary>
        /// HDD容量チェック。
        /// </summary>
        /// <param name="pdfPath">出力先フォルダのパス</param>
        /// <returns>常に false</returns>
        private bool IsDiskFull(string pdfPath)
        {
            // Path.GetPathRoot gives null or empty for a null or relative path, which returns
            // early. Otherwise the root's first character names the drive; for example, "C:\"
            // gives "C".
            string driveLetter = Path.GetPathRoot(pdfPath);
            if (driveLetter == null || driveLetter.Length < 1)
            {
                return false;
            }

            DriveInfo drive = new DriveInfo(driveLetter.Substring(0, 1));
            return false;
        }

        /// <summary>
        /// 引数で与えられた情報に基づいてプリントを実行する。
        /// </summary>
        public void Print(PageDataCollection pageDataCollection, ClipListHelper helper, EditorElement editorElement, double viewZoom, Window progressOwner, bool pdf = false)
        {
            this.progress = new ProgressWindow(ProgressWindow.ProgressType.Progress,
                100, 1, true);
            // Divides by all pages, not only printed ones. With 4 pages and 2 marked for print,
            // the bar advances by 25 twice, and allCompleted then moves it from 50 to 100.
            this.countUpValue = 100.0 / pageDataCollection.Count;

            // 印刷ボタンが押された時、詳細設定ボタンが押された時、プレビューが押された時の
            // どれかが条件になる。
            pageCompleted += new EventHandler<EventArgs>(EditorPrint_pageCompleted);
            // Subscribed before ShowDialog, because PreparePrinting raises both events while the
            // dialog is open.
            allCompleted += new EventHandler<EventArgs>(EditorPrint_allCompleted);

            CreatePrintDataParam param = new CreatePrintDataParam(pageDataCollection, helper, editorElement, viewZoom, pdf);

            // PreparePrinting receives param as its object argument.
            progress.ShowDialog(PreparePrinting, param, progressOwner);
        }

        /// <summary>
        /// ページの処理が完了すると発生するイベント利用。
        /// </summary>
        private void EditorPrint_pageCompleted(object sender, EventArgs e)
        {
            currentProgressValue += countUpValue;
            progress.SetProgressValue(currentProgressValue);
            RENVANEXInvoker.DoEvents();
        }

        /// <summary>
        /// 全ページの処理が完了すると発生するイベント利用。
        /// </summary>
        private void EditorPrint_allCompleted(object sender, EventArgs e)
        {
            RENVANEXInvoker.DoEvents();
            progress.SetProgressValue(100);
            RENVANEXInvoker.DoEvents();
            // Reached only after PrintPreview has returned; the cancel path in PreparePrinting
            // does not raise allCompleted.
            progress.EndProgress();
        }

        /// <summary>
        /// ページに対する処理部。
        /// </summary>
        private void PreparePrinting(object parameter)
        {
            CreatePrintDataParam param = (CreatePrintDataParam)parameter;

            // Must run before the wait loop, because CreateElementList is what fills
            // loadDocumentList.
            List<UIElement> elementList = CreateElementList(param.PageDataCollection, param.Helper, param.EditorElement, param.ViewZoom);

            // XPSドキュメントに画像データの読み込みが完了するまで待機。
            while (this.loadDocumentList.Count > 0)
            {
                RENVANEXInvoker.DoEvents();

                // Sleep(0) only gives up the rest of the time slice, so the loop keeps polling and
                // checks progress.Cancel on every pass.
                Thread.Sleep(0);
                if (progress.Cancel)
                {
                    // On cancel, the opened packages are released and xpsPath stays null, so
                    // CreatePdf returns without converting.
                    clearPackagesAndDocuments();

                    return;
                }
            }

            // The returned path is what CreatePdf later converts when Pdf is true.
            xpsPath = PrinterConfigurator.PrintPreview(this.printerInfo, elementList.ToArray(), JOB_NAME, param.Pdf);

            // Packages are closed only after PrintPreview, because the page controls display
            // documents loaded from them.
            clearPackagesAndDocuments();

            // 完了イベント発火。
            if (allCompleted != null)
            {
                allCompleted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Create elementList form PageDataCollection 
        /// </summary>
        public List<UIElement> CreateElementList(PageDataCollection pageDataCollection, ClipListHelper helper, EditorElement editorElement, double viewZoom)
        {
            // Fills pageDataList first, since the loop below reads it.
            CreatePageDataList(pageDataCollection, helper, editorElement, viewZoom);
            List<UIElement> elementList = new List<UIElement>();

            // Create controls
            EditorPageControlForPrinting elementForPrint;
            foreach (PrintPageData data in pageDataList)
            {
                elementForPrint = new EditorPageControlForPrinting();
                foreach (ClipControlData clip in data.ClipDataList)
                {
                    if (clip.Visible == false || clip.Type == ClipTypes.Text)
                    {
                        continue;
                    }

                    // The handler is subscribed and the control is added once per visible non-text
                    // clip. A page with three such clips therefore appears three times in
                    // loadDocumentList, and each handler call removes one entry.
                    elementForPrint.DocumentLoadingCompleted
                        += new EventHandler<EventArgs>(PrintItemsControl_DocumentLoadingCompleted);

                    lock (loadDocumentList)
                    {
                        // DocumentLoadingCompleteでリストから要素を削除。0になったら、ドキュメント読み込みが完了。
                        // タイミングを合わせるのに用いる。
                        loadDocumentList.Add(elementForPrint);
                    }
                }

                //  エディターページエリアの大きさに合わせる。
                elementForPrint.Width = data.PageData.PageArea.Width / data.ViewZoom;
                // Page size is divided by the view zoom; for example, a page area 1190 wide at
                // zoom 1.4 gives a control 850 wide.
                elementForPrint.Height = data.PageData.PageArea.Height / data.ViewZoom;
                elementForPrint.DataContext = data;
                // Measure, Arrange and UpdateLayout lay the control out at that size, which it
                // needs because it is printed without ever being shown in a window.
                elementForPrint.Measure(new Size(elementForPrint.Width, elementForPrint.Height));
                elementForPrint.Arrange(new Rect(new Size(elementForPrint.Width, elementForPrint.Height)));
                elementForPrint.UpdateLayout();

                elementList.Add(elementForPrint);

                // 印刷範囲作成完了イベント発火。
                if (pageCompleted != null)
                {
                    pageCompleted(this, EventArgs.Empty);
                }
            }

            return elementList;
        }

        /// <summary>
        /// 印刷用ドキュメントファイルのオープン完了時の処理。
        /// </summary>
        private void PrintItemsControl_DocumentLoadingCompleted(object sender, EventArgs e)
        {
            var element = (EditorPageControlForPrinting)sender;
            lock (loadDocumentList)
            {
                if (loadDocumentList.Count > 0)
                {
                    // Uses the same lock as CreateElementList. Remove drops a single occurrence of
                    // the control, and the Count check makes a call after the list has emptied do
                    // nothing.
                    loadDocumentList.Remove(element);
                }
            }
        }

        #region XPS Document Functions

        /// <summary>
        /// XPSパッケージファイルからXpsドキュメントを読み込む。
        /// </summary>
        private FixedDocumentSequence LoadXpsFromStream(string packageUriString)
        {
            // Package.Open with only a path opens the file for reading and writing, creating it if
            // it does not exist.
            var package = Package.Open(packageUriString);
            var packageUri = new Uri(packageUriString);
            // The URI is recorded before registration, so clearPackagesAndDocuments visits it even
            // if a later line throws.
            uriList.Add(packageUri);

            // Registers the package under the same URI string that is given to XpsDocument. A URI
            // already in the store makes AddPackage throw, as does a key already in
            // documentDictionary; the caller's catch logs either.
            PackageStore.AddPackage(packageUri, package);
            XpsDocument document = new XpsDocument(package, CompressionOption.Maximum, packageUriString);
            this.documentDictionary.Add(packageUri, document);
            return document.GetFixedDocumentSequence();
        }

        /// <summary>
        /// パッケージとドキュメントを破棄。
        /// </summary>
        public void clearPackagesAndDocuments()
        {
            XpsDocument document;
            Package package;
            foreach (var uri in uriList)
            {
                document = null;
                // TryGetValue skips URIs whose document was never created because loading failed
                // after uriList.Add.
                if (documentDictionary.TryGetValue(uri, out document))
                {
                    document.Close();
                    document = null;
                }

                package = PackageStore.GetPackage(uri);
                // The package is removed from the store before it is closed, so the same URI can
                // be registered again in a later run.
                if (package != null)
                {
                    PackageStore.RemovePackage(uri);
                    package.Close();
                    package = null;
                }
            }

            uriList.Clear();
            documentDictionary.Clear();
        }

        #endregion
    }

    /// <summary>
    /// Bundles the Print arguments into the single object that ProgressWindow.ShowDialog hands to
    /// PreparePrinting. All values are set at construction and only read afterwards.
    /// </summary>
    internal class CreatePrintDataParam
    {
        public CreatePrintDataParam(PageDataCollection pageDataCollection, ClipListHelper helper, EditorElement editorElement, double viewZoom, bool pdf)
        {
            this.pageDataCollection = pageDataCollection;
            this.helper = helper;
            this.editorElement = editorElement;
            this.viewZoom = viewZoom;
            this.pdf = pdf;
        }

        private PageDataCollection pageDataCollection;

        public PageDataCollection PageDataCollection
        {
            get { return pageDataCollection; }
        }

        private ClipListHelper helper;

        public ClipListHelper Helper
        {
            get { return helper; }
        }

        EditorElement editorElement;
 
        internal EditorElement EditorElement
        {
            get { return editorElement; }
        }

        private double viewZoom;

        public double ViewZoom
        {
            get { return viewZoom; }
        }

        private bool pdf;

        public bool Pdf
        {
            get { return pdf; }
        }
}
}
