/*
 * Turns one base XPS file (0-0.xps in the data folder) into a paged print preview. It computes a
 * print scale from the printer's media size and margins, slices the source into per-page temp XPS
 * files, and renders each slice to a PNG and to a half-size proxy PNG. It then assembles
 * PreviewData sheets whose content and detail elements show those images, one or more columns per
 * sheet. Four background threads do the work; each waits on a ManualResetEvent and drains its own
 * queue, and the creation, proxy and image-update threads keep only the newest request. A creation
 * pass fills pageCreationDataDictionary for createPng and createProxy, which fill
 * sourceCompretedDictionary, finishedPngIndexList and sourceDictionary for the preview builders
 * and updatePreviewImage. SetBaseXpsSize must run before a pass, the element caches exist only
 * once the creation thread has started, progress events are raised inside RENVANEXInvoker.Invoke,
 * and Dispose stops all four threads with a bounded wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using TalvoNo.Utility;
using XPSControls;
using System.Drawing.Printing;
using System.Windows.Markup;
using System.Printing;


namespace TalvoNo.Preview
{
    /// <summary>
    /// プレビューデータを作る処理を担うクラスです。
    /// </summary>
    internal sealed class PreviewDataManager : IDisposable
    {
        #region フィールド

        /// <summary>
        /// オプションデータを取得、設定します。
        /// </summary>
        public PreviewOptionData OptionData
        {
            get { return this.optionData; }
            // Replacing the options changes the header and footer bands that GetMargins reserves
            // and the header and footer flags of sheets built afterwards. Sheets that already
            // exist in the stored preview are not touched by this setter.
            set { this.optionData = value; }
        }


        /// <summary>
        /// プレビューオプションデータのインスタンス
        /// </summary>
        private PreviewOptionData optionData;

        /// <summary>
        /// 印刷のハードマージンを格納したインスタンス
        /// </summary>
        private Margins hardMargin = new Margins(0, 0, 0, 0);

        /// <summary>
        /// オプションマージン(ヘッダ、フッタのある余白)の高さ
        /// </summary>
        private int optionMarginHeight = 18;
        /// <summary>
        /// ディスポーズされたか
        /// </summary>
        private bool isDisposed = false;

        /// <summary>
        /// ディスポーズ処理用オブジェクトインスタンス
        /// </summary>
        private object disposeLock = new object();

        /// <summary>
        /// プレビューデータのインスタンス
        /// </summary>
        private PreviewData previewData = null;

        /// <summary>
        /// データフォルダのパスを格納する変数
        /// </summary>
        private string dataFolderPath = String.Empty;

        /// <summary>
        /// プリンタ情報のインスタンス
        /// </summary>
        private PrinterInformation printerInformation = new PrinterInformation();

        /// <summary>
        /// スレッドの終了最大タイムアウト時間
        /// </summary>
        private int threadEndTimeout = 2000;

        /// <summary>
        /// 横方向のdpi
        /// </summary>
        private double xDpi = ApplicationConfigurations.ApplicationXDpi;
        /// <summary>
        /// 縦方向のdpi
        /// </summary>
        private double yDpi = ApplicationConfigurations.ApplicationYDpi;

        /// <summary>
        /// 現在のベースXPSと表示倍率の拡大倍率
        /// </summary>
        private double currentSourceRatio = 1;

        /// <summary>
        /// 現在の表示倍率
        /// </summary>
        private double currentViewZoomRatio = 1;

        /// <summary>
        /// 現在の印刷倍率
        /// </summary>
        private double currentPrintZoomRatio = 1;

        /// <summary>
        /// レイアウト時のマージン
        /// </summary>
        private double layoutMargin = 15.74;

        /// <summary>
        /// ベースとなる元データ
        /// </summary>
        private Dictionary<int, BitmapSource> sourceDictionary = new Dictionary<int, BitmapSource>();
        /// <summary>
        /// Holds the page data of each index whose PNG createPng has finished rendering. Its Count
        /// is compared with totalPageCount to detect that every page is done. updatePreviewImage
        /// only loads a PNG for indexes present here, and UpdatePreviewDataToProxy walks detail
        /// indexes up to its Count.
        /// </summary>
        private Dictionary<int, PageCreationData> sourceCompretedDictionary = new Dictionary<int, PageCreationData>();

        /// <summary>
        /// 全ページ数
        /// </summary>
        private int totalPageCount = 1;

        /// <summary>
        /// プレビュー用の要素を格納する配列
        /// </summary>
        private ContentElement[] elementCache = new ContentElement[1000];

        /// <summary>
        /// プレビュー用の情報を格納する配列
        /// </summary>
        private DetailContentElement[] detailElementCache = new DetailContentElement[1000];

        /// <summary>
        /// ベースとなるXPSのデータ字体の大きさ
        /// </summary>
        private Size baseXpsSize;

        /// <summary>
        /// ページ作成のためのデータを保持した情報のディクショナリ
        /// </summary>
        private Dictionary<int, PageCreationData> pageCreationDataDictionary = new Dictionary<int, PageCreationData>();

        /// <summary>
        /// すべてのPNGを作成したか
        /// </summary>
        private bool isAllPngCreated = false;

        /// <summary>
        /// PNGの作成が終了したインデックスのリスト
        /// </summary>
        private List<int> finishedPngIndexList = new List<int>();

        /// <summary>
        /// PNG作成時にLockオブジェクト
        /// </summary>
        private object creationPngLock = new object();

        /// <summary>
        /// 印刷用XPS作成確定フラグ
        /// </summary>
        private bool isCreateXps = true;

        /// <summary>
        /// プレビュー種別
        /// </summary>
        private PreviewType previewType;

        /// <summary>
        /// ソース画像の総合計高さ
        /// </summary>
        private int sourceTotalHeight;

        /// <summary>
        /// ソース画像の総合的な幅
        /// </summary>
        private int sourceWidth;

        /// <summary>
        /// PNG作成時の比率
        /// </summary>
        private double pngZoom = 1;

        /// <summary>
        /// ローディング中の画像元
        /// </summary>
        private BitmapSource loadingSource;

        /// <summary>
        /// プロキシページ表示用の画像要素
        /// </summary>
        private DetailContentElement proxyDetailElement;

        /// <summary>
        /// 空白状態の画像要素
        /// </summary>
        private ContentElement emptyContent;

        /// <summary>
        /// 空白状態の画像要素
        /// </summary>
        private DetailContentElement emptyDetailContent;

        /// <summary>
        /// 処理終了ページ数
        /// </summary>
        private int finishedXpsPageCount = 0;

        /// <summary>
        /// XPS作成を中止するかどうかのフラグ
        /// </summary>
        private bool cancelCreateXps;
        #endregion

        #region PNG作成用フィールド

        /// <summary>
        /// PNG作成用スレッド
        /// </summary>
        private Thread pngCreationThread = null;

        /// <summary>
        /// PNG作成を担うスレッドの実行を補助するオブジェクト
        /// </summary>
        private ManualResetEvent pngCreationEvent = null;

        /// <summary>
        /// PNG作成タスクキュー
        /// </summary>
        private List<int> pngQueue = null;

        /// <summary>
        /// PNG作成処理を終了しているかどうかのフラグ
        /// </summary>
        private bool endPngCreationFlag = false;

        /// <summary>
        /// PNG作成を許容するかどうか
        /// </summary>
        private bool pngCreationEnabled = false;

        /// <summary>
        /// PNG作成中かどうか
        /// </summary>
        private bool pngCreatingFlag = false;
        #endregion

        #region プレビューデータ作成用フィールド

        /// <summary>
        /// 初期化されたかどうかのフラグ
        /// </summary>
        private bool isInitialized = false;

        /// <summary>
        /// プレビューデータ作成用スレッド
        /// </summary>
        private Thread creationProcThread = null;

        /// <summary>
        /// プレビューデータ作成を担うスレッドの実行を補助するオブジェクト
        /// </summary>
        private ManualResetEvent creationProcEvent = null;

        /// <summary>
        /// プレビューデータ作成タスクキュー
        /// </summary>
        private Queue<CreationProcParameters> creationProcQueue = null;

        /// <summary>
        /// プレビューデータ作成処理を終了しているかどうかのフラグ
        /// </summary>
        private bool endCreationProcThreadFlag = false;
        #endregion

        #region プロキシデータ作成用フィールド

        /// <summary>
        /// プロキシデータ作成用スレッド
        /// </summary>
        private Thread proxyCreationProcThread = null;

        /// <summary>
        /// プロキシデータ作成を担うスレッドの実行を補助するオブジェクト
        /// </summary>
        private ManualResetEvent proxyCreationProcEvent = null;

        /// <summary>
        /// プロキシデータ作成タスクキュー
        /// </summary>
        private Queue<int> proxyCreationProcQueue = null;

        /// <summary>
        /// プロキシデータ作成処理を終了しているかどうかのフラグ
        /// </summary>
        private bool endProxyCreationProcThreadFlag = false;
        #endregion

        #region 画像更新用スレッド

        /// <summary>
        /// プレビュー用の画像更新用スレッド
        /// </summary>
        private Thread updateImageThread = null;

        /// <summary>
        /// プレビュー更新を担うスレッドの実行を補助するオブジェクト
        /// </summary>
        private ManualResetEvent updateImageEvent = null;

        /// <summary>
        /// プレビュー更新タスクキュー
        /// </summary>
        private Queue<int[]> updateImageTaskQueue = null;

        /// <summary>
        /// プレビュー更新処理を終了しているかどうかのフラグ
        /// </summary>
        private bool endUpdateImageFlag = false;
        #endregion

        #region イベント

        /// <summary>
        /// XPSのページが更新されたときに発生するイベント
        /// </summary>
        public event EventHandler<XpsPageUpdatedEventArgs> XpsPageUpdated = (sender, args) => { };
        /// <summary>
        /// ページのコンテンツ要素が変更されたときに発生するイベント
        /// </summary>
        public event EventHandler<XpsPageUpdatedEventArgs> PageContentUpdated2 = (sender, args) => { };
        /// <summary>
        /// 表示倍率と印刷時の拡大率が確定したときに発生するイベント
        /// </summary>
        public event EventHandler<PageSizeRatioDecidedEventArgs> PageSizeRatioDecided = (sender, args) => { };
        /// <summary>
        /// ページ数が確定したときに発生するイベント
        /// </summary>
        public event EventHandler<XpsPageUpdatedEventArgs> PageCountFixed = (sender, args) => { };
        /// <summary>
        /// すべてのPNGの作成が終了したときに発生するイベント
        /// </summary>
        public event EventHandler<EventArgs> CreatedAllPng = (sender, args) => { };
        #endregion

        #region コンストラクタ

        /// <summary>
        /// データフォルダとプレビュー種別を指定してインスタンスを作成します。
        /// </summary>
        /// <param name="folderPath">データフォルダのパス</param>
        /// <param name="type">プレビュー種別</param>
        public PreviewDataManager(string folderPath, PreviewType type)
        {
            // The constructor only stores settings. No thread, file or bitmap work happens until
            // Initialize runs from BeginCreatePreviewData, and SetBaseXpsSize must be called
            // separately to fill baseXpsSize.
            this.optionData = new PreviewOptionData();
            this.previewType = type;
            this.dataFolderPath = folderPath;
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// ディスポーズされたかどうかのフラグを返すプロパティ
        /// </summary>
        public bool IsDisposed
        {
            get { return this.isDisposed; }
        }

        /// <summary>
        /// プレビューデータを取得するプロパティ
        /// </summary>
        public PreviewData PreviewData
        {
            // Null until one of the builders UpdatePreviewData, UpdatePreviewDataToProxy or
            // GetPreviewDataFromProxy creates it. Every creation pass sets it back to null in
            // resetCreationProcess, so callers must not keep a reference across passes.
            get { return this.previewData; }
        }

        /// <summary>
        /// ハードマージンを取得、設定するプロパティ
        /// </summary>
        public Margins HardMargin
        {
            get
            {
                return hardMargin;
            }
            set
            {
                // GetMargins multiplies these values by zoom and by dpi / 100, treating them as
                // hundredths of an inch, the unit of System.Drawing.Printing.Margins. With 96 dpi
                // a value of 10 becomes 9.6 pixels.
                hardMargin = value;
            }
        }

        /// <summary>
        /// 基となるXPSの大きさを取得するプロパティ
        /// </summary>
        public Size BaseXpsSize
        {
            // Stays zero-sized until SetBaseXpsSize succeeds. creationProc, CreatePageCreationData
            // and CalcFitRatio divide by its width, and CalcFitRatio also divides by its height.
            get { return baseXpsSize; }
        }

        /// <summary>
        /// オプションマージンの高さを取得するプロパティ
        /// </summary>
        public int OptionMarginHeight
        {
            get { return optionMarginHeight; }
        }

        /// <summary>
        /// すべてのPNG作成が終了したかどうかのフラグを返すプロパティ
        /// </summary>
        public bool IsAllPngCreated
        {
            // Cleared at the start of every creationProc pass and set by createPng once
            // sourceCompretedDictionary holds totalPageCount entries.
            get { return this.isAllPngCreated; }
        }


        #endregion

        #region 初期化

        /// <summary>
        /// 各スレッドとローディング中の画像を初期化するメソッド
        /// </summary>
        private void Initialize()
        {
            // The flag makes the method run once per instance, so every later
            // BeginCreatePreviewData call reuses the same four threads and placeholder bitmap.
            if (this.isInitialized)
            {
                return;
            }
            this.isInitialized = true;
            // The creation thread's procedure creates elementCache, detailElementCache,
            // proxyDetailElement and the empty elements before it waits for work. The builders and
            // resetCreationProcess index into these objects, so they rely on that thread having
            // started.
            this.initializeCreationProcThread();
            this.initializeUpdateImageThread();
            this.initializePngCreationThread();
            this.initializeProxyCreationProcThread();

            // No Text is assigned, so the rendered 500 by 500 TextBlock yields a blank image. It
            // becomes loadingSource, the placeholder every detail element shows until its real PNG
            // is loaded.
            TextBlock loadingText = new TextBlock();
            loadingText.TextAlignment = TextAlignment.Center;
            loadingText.Width = 500;
            loadingText.Height = 500;
            loadingText.Measure(new Size(500, 500));
            loadingText.Arrange(new Rect(0, 0, 500, 500));
            // The TextBlock is rendered at 96 dpi, and its pixels are then copied into a
            // WriteableBitmap tagged with the application dpi. The placeholder therefore keeps 500
            // by 500 pixels but reports xDpi and yDpi like the other preview images.
            RenderTargetBitmap renderBitmap = new RenderTargetBitmap(500, 500, 96, 96, PixelFormats.Pbgra32);
            renderBitmap.Render(loadingText);
            WriteableBitmap loadingBitmap = new WriteableBitmap(500, 500, this.xDpi, this.yDpi, PixelFormats.Pbgra32, null);
            // The buffer holds width × height × 4 bytes for Pbgra32, which is 1,000,000 bytes, and
            // the stride passed with it is PixelWidth × 4, which is 2000 bytes.
            byte[] pixels = new byte[loadingBitmap.PixelWidth * loadingBitmap.PixelHeight * 4];
            renderBitmap.CopyPixels(new Int32Rect(0, 0, renderBitmap.PixelWidth, renderBitmap.PixelHeight), pixels, renderBitmap.PixelWidth * 4, 0);
            loadingBitmap.WritePixels(new Int32Rect(0, 0, renderBitmap.PixelWidth, renderBitmap.PixelHeight), pixels, renderBitmap.PixelWidth * 4, 0);
            // Freezing lets other threads use the bitmap. The proxy builder scales it in
            // GetPreviewDataFromProxy, and the image-update thread compares detail sources against
            // it.
            loadingBitmap.Freeze();
            this.loadingSource = loadingBitmap;
        }

        /// <summary>
        /// ベースとなるXPSの大きさを設定するメソッド
        /// </summary>
        /// <returns>XPSが存在する場合はTrue、存在しない場合はFalse</returns>
        public bool SetBaseXpsSize()
        {
            EditXPS editXps = new EditXPS();
            int xpsWidth = 0;
            int xpsHeight = 0;
            // When the base file is missing, the method returns false without touching
            // baseXpsSize.
            string xpsPath = this.dataFolderPath + "\\0-0.xps";
            if (!File.Exists(xpsPath))
            {
                return false;
            }
            // The size query runs inside RENVANEXInvoker.Invoke. The return value only reflects
            // whether the file exists, and baseXpsSize is updated only when GetXPSSize returns
            // true, so a failed query keeps the previous size.
            RENVANEXInvoker.Invoke(new MethodInvoker(() =>
            {
                if (editXps.GetXPSSize(xpsPath, ref xpsWidth, ref xpsHeight))
                {
                    this.baseXpsSize = new Size(xpsWidth, xpsHeight);
                }
            }));
            return true;
        }

        #endregion

        #region PNG作成

        /// <summary>
        /// PNGの作成の処理をバックグラウンドで実行する処理を初期化するメソッド
        /// </summary>
        private void initializePngCreationThread()
        {
            this.pngQueue = new List<int>();
            // The event starts unsignaled, so the new thread blocks in WaitOne until
            // addPngCreationTask or the shutdown code sets it.
            this.pngCreationEvent = new ManualResetEvent(false);
            this.pngCreationThread = new Thread(new ThreadStart(this.pngCreationThreadProc));
            this.pngCreationThread.Name = "PngCreationThread";
            // The thread runs in a single-threaded apartment, as the creation and proxy threads
            // do, so it can create WPF objects, which require STA. The image-update thread is
            // started without an apartment setting.
            this.pngCreationThread.SetApartmentState(ApartmentState.STA);
            this.pngCreationThread.Start();
        }

        /// <summary>
        /// PNG作成のスレッドの処理
        /// </summary>
        private void pngCreationThreadProc()
        {
            try
            {
                while (true)
                {
                    // WaitOne blocks until work or shutdown is signaled. pngCreatingFlag then
                    // stays true for the whole drain loop below, which is what
                    // clearQueueAndFinishedList waits on before it empties finishedPngIndexList.
                    this.pngCreationEvent.WaitOne();
                    this.pngCreatingFlag = true;

                    if (this.endPngCreationFlag == true) break;
                    while (true)
                    {
                        if (this.endPngCreationFlag == true)
                        {
                            // The event is re-set on shutdown so that the outer WaitOne returns at
                            // once and the flag check right after it leaves the outer loop.
                            this.pngCreationEvent.Set();
                            break;
                        }

                        int pngIndex = 0;
                        lock (this.pngQueue)
                        {
                            // The event is reset while holding the queue lock. addPngCreationTask
                            // inserts and signals under the same lock, so a request cannot slip in
                            // between the empty check and the reset and then go unnoticed.
                            if (this.pngQueue.Count == 0)
                            {
                                this.pngCreationEvent.Reset();
                                break;
                            }
                            // Work is taken from the front of the list. addPngCreationTask inserts
                            // the newest request at the front, so the most recently requested
                            // pages are rendered first.
                            pngIndex = this.pngQueue[0];
                            this.pngQueue.RemoveAt(0);
                        }
                        // Indexes that are already rendered are skipped cheaply here; createPng
                        // repeats the check under creationPngLock.
                        if (!this.finishedPngIndexList.Contains(pngIndex))
                        {
                            // A failure on one page is swallowed so the rest of the queue is still
                            // processed. The failed index is not added to finishedPngIndexList and
                            // can be queued again.
                            try
                            {
                                this.createPng(pngIndex);
                            }
                            catch
                            {
                            }
                        }
                        // Sleep(0) yields the rest of the time slice between pages so the other
                        // preview threads get processor time.
                        Thread.Sleep(0);
                    }
                    this.pngCreatingFlag = false;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// PNGを作るスレッドを終了するメソッド
        /// </summary>
        private void endPngCreationThreadProc()
        {
            if (this.pngCreationThread != null)
            {
                // The stop flag is set before the event is signaled, so the woken thread sees the
                // stop request on its first check.
                this.endPngCreationFlag = true;
                this.pngCreationEvent.Set();
                // The call waits up to threadEndTimeout, which is 2000 ms. A thread still busy
                // after that is interrupted; the ThreadInterruptedException is raised only when
                // the thread next blocks or sleeps, and its outer catch absorbs it.
                if (!this.pngCreationThread.Join(this.threadEndTimeout))
                {
                    this.pngCreationThread.Interrupt();
                }
                // The thread and event references are cleared, so a second call to this method
                // finds a null thread and does nothing.
                this.pngCreationThread = null;
                this.pngCreationEvent.Close();
                this.pngCreationEvent = null;
            }

        }

        /// <summary>
        /// PNGを作るスレッドにタスクを追加する処理
        /// </summary>
        /// <param name="indexes">作成対象のインデックス</param>
        private void addPngCreationTask(int[] indexes)
        {
            lock (this.pngQueue)
            {
                // Sorting the request first and then inserting at positions 0, 1, 2 places the
                // requested indexes, in ascending order, ahead of everything already queued. An
                // index that is already queued is moved instead of duplicated. Example: queue
                // [5,6,7] and request [6,2] become [2,6], then [2,5,6,7], then [2,6,5,7]. The
                // caller's array is sorted in place.
                Array.Sort(indexes);
                int pngIndex = 0;
                foreach (int i in indexes)
                {
                    if (this.pngQueue.Contains(i)) this.pngQueue.Remove(i);
                    this.pngQueue.Insert(pngIndex, i);
                    pngIndex++;
                }
                // The event is signaled inside the lock, which pairs with the reset the PNG thread
                // performs under the same lock.
                this.pngCreationEvent.Set();
            }
        }

        /// <summary>
        /// Empties the pending PNG work, then sleeps in 1 ms steps while pngCreatingFlag is set.
        /// The PNG thread's current drain loop ends once it finds the empty queue, so any page
        /// being rendered completes before finishedPngIndexList is cleared. It is called from the
        /// creation thread at the start of each pass.
        /// </summary>
        private void clearQueueAndFinishedList()
        {
            lock (this.pngQueue)
            {
                pngQueue.Clear();
            }
            while (this.pngCreatingFlag)
            {
                Thread.Sleep(1);
            }
            lock (this.finishedPngIndexList)
            {
                this.finishedPngIndexList.Clear();
            }

        }
        /// <summary>
        /// FPNGの作成を開始する処理
        /// </summary>
        public void BeginCreatePng(int[] indexes)
        {
            // Requests are dropped while pngCreationEnabled is false. That is the case from the
            // start of a creationProc pass until the pass has queued pages 2 and above, and also
            // before any pass has run, when pngQueue does not exist yet.
            if (this.pngCreationEnabled)
            {
                this.addPngCreationTask(indexes);
            }
        }

        #endregion

        #region 各データ作成処理

        /// <summary>
        /// 指定したパラメータをもとにプレビュー用のデータを生成する処理を開始する処理
        /// </summary>
        /// <param name="information">プリンター情報</param>
        /// <param name="viewZoomRatio">表示倍率</param>
        public bool BeginCreatePreviewData(PrinterInformation information, double viewZoomRatio)
        {
            // Passing null as the print ratio makes creationProc compute a fitting ratio itself
            // and raise PageSizeRatioDecided with it.
            return this.BeginCreatePreviewData(information, null, viewZoomRatio);
        }

        /// <summary>
        /// パラメータを調整したうえでプレビューデータ作成処理を開始する処理
        /// </summary>
        /// <param name="information">プリンター情報</param>
        /// <param name="ratio">印刷時拡大率</param>
        /// <param name="viewZoomRatio">表示倍率</param>
        /// <param name="isZoomChangeOnly">印刷用XPSを作成するかどうか</param>
        /// <returns>成功した場合はTrue、失敗した場合はFalse</returns>
        public bool BeginCreatePreviewData(PrinterInformation information, double? ratio, double viewZoomRatio, bool isZoomChangeOnly = true)
        {
            // isZoomChangeOnly is stored as isCreateXps. True makes the next pass clear
            // pageCreationDataDictionary, slice new temp XPS files and use each slice's stored PNG
            // size. False keeps the existing slices and sizes the PNGs from pngZoom.
            this.isCreateXps = isZoomChangeOnly;
            this.Initialize();
            // Setting cancelCreateXps makes a creationProc pass already running on the creation
            // thread leave its page loop at its next iteration. The queued pass clears the flag
            // again when it starts.
            this.cancelCreateXps = true;
            // Dropping queued PNG work keeps the PNG thread from rendering pages of the old layout
            // while the new pass is pending.
            lock (this.pngQueue)
            {
                this.pngQueue.Clear();
            }
            return this.beginCreatePreviewData(information, ratio, viewZoomRatio);
        }

        /// <summary>
        /// プレビューデータ生成処理を非同期に開始するメソッド
        /// </summary>
        /// <param name="information">プリンタ情報</param>
        /// <param name="parameter">処理対象とするパラメータ情報</param>
        /// <param name="viewZoomRatio">表示倍率</param>
        /// <returns>作成処理開始に成功した場合はTrue、失敗した場合はFalse</returns>
        private bool beginCreatePreviewData(PrinterInformation information, double? parameter, double viewZoomRatio)
        {
            // The printer information is replaced before the task is queued. The creation pass and
            // the builders that read this.printerInformation use the new settings from now on. The
            // method always returns true, because the actual work happens later on the creation
            // thread.
            this.printerInformation = information;
            this.addCreationTask(new CreationProcParameters(parameter, viewZoomRatio));
            return true;
        }

        /// <summary>
        /// プレビューデータ生成過程に関する要素のリセット処理
        /// </summary>
        private void resetCreationProcess()
        {
            // Runs on the creation thread after that thread has created proxyDetailElement and
            // elementCache. PNG work is stopped and forgotten first, then the proxy image, preview
            // data and per-page sources are dropped so that nothing from the previous layout is
            // shown.
            this.clearQueueAndFinishedList();
            this.proxyDetailElement.Source = null;
            this.previewData = null;
            // When only the zoom changes, pageCreationDataDictionary keeps the previous slices,
            // because creationProc will not create new ones in that mode.
            if (this.isCreateXps)
            {
                this.pageCreationDataDictionary.Clear();
            }
            this.sourceDictionary.Clear();
            this.sourceCompretedDictionary.Clear();

            this.finishedXpsPageCount = 0;
            // After Dispose the cached elements are left as they are.
            if (this.isDisposed) return;
            // Each of the 1000 cached content elements loses its detail content and gets its fixed
            // size set to 0, inside RENVANEXInvoker.Invoke.
            RENVANEXInvoker.Invoke(new MethodInvoker(() =>
            {
                for (int i = 0; i < this.elementCache.Length; i++)
                {
                    this.elementCache[i].ClearDetailContent();
                    this.elementCache[i].SourceFixHeight = 0;
                    this.elementCache[i].SourceFixWidth = 0;
                }
            }));
        }

        /// <summary>
        /// XPS作成時の要素の大きさを取得するメソッド
        /// </summary>
        /// <param name="pageWidth">出力ページの横幅</param>
        /// <param name="pageHeight">出力ページの縦幅</param>
        private void GetPageSize(out double pageWidth, out double pageHeight)
        {
            // Margins are taken at zoom 1, and landscape swaps the media width and height. The
            // result is the printable content area. Example: portrait media width 816 with hard
            // margins 10 and 10, no option margin and content margins 30 and 30 gives 816 − 20 −
            // 60 = 736.
            Thickness hardMargin, optionMargin, contentMargin;
            this.GetMargins(printerInformation, out hardMargin, out optionMargin, out contentMargin, 1);
            if (printerInformation.Direction == PrinterInformation.PrintDirection.Portrait)
            {
                pageWidth = this.printerInformation.SettingPrintTicket.PageMediaSize.Width.Value
                    - hardMargin.Left - hardMargin.Right - optionMargin.Left - optionMargin.Right - contentMargin.Left - contentMargin.Right;
                pageHeight = this.printerInformation.SettingPrintTicket.PageMediaSize.Height.Value
                    - hardMargin.Top - hardMargin.Bottom - optionMargin.Top - optionMargin.Bottom - contentMargin.Top - contentMargin.Bottom;
            }
            else
            {
                pageWidth = this.printerInformation.SettingPrintTicket.PageMediaSize.Height.Value
                    - hardMargin.Left - hardMargin.Right - optionMargin.Left - optionMargin.Right - contentMargin.Left - contentMargin.Right;
                pageHeight = this.printerInformation.SettingPrintTicket.PageMediaSize.Width.Value
                    - hardMargin.Top - hardMargin.Bottom - optionMargin.Top - optionMargin.Bottom - contentMargin.Top - contentMargin.Bottom;
            }
        }

        /// <summary>
        /// プレビュー用のデータを生成するメソッド
        /// </summary>
        /// <param name="param">パラメータ</param>
        private void creationProc(CreationProcParameters param)
        {
            // Clearing pngCreationEnabled blocks BeginCreatePng until this pass has queued its own
            // PNG work at the end.
            this.isAllPngCreated = false;
            // Clears the cancel request set by the BeginCreatePreviewData call that queued this
            // pass. A later call sets it again, which stops this pass's page loop.
            this.cancelCreateXps = false;
            this.pngCreationEnabled = false;

            string baseXpsFilePath = dataFolderPath + "\\0-0.xps";

            FileInfo baseXpsFileInfo = new FileInfo(baseXpsFilePath);
            // Without a base XPS the pass ends before any reset. The previous data stays in place
            // and pngCreationEnabled stays false.
            if (!baseXpsFileInfo.Exists)
            {
                return;
            }
            this.resetCreationProcess();
            EditXPS editXps = new EditXPS();

            this.currentViewZoomRatio = param.ViewZoomRatio;
            int baseXpsOriginalWidth = (int)this.baseXpsSize.Width;
            int baseXpsOriginalHeight = (int)this.baseXpsSize.Height;

            double pageWidth;
            double pageHeight;
            this.GetPageSize(out pageWidth, out pageHeight);

            // Total width of the gaps between columns: layoutMargin × dpi / 100 per gap, times
            // PrintColumn − 1 gaps. Example at 96 dpi with 2 columns: 15.74 × 0.96 × 1 ≈ 15.11. A
            // single column gives 0.
            double layoutMarginPix = this.layoutMargin * this.xDpi / 100 * (this.printerInformation.PrintColumn - 1);

            double ratio = 1.0;
            if (param.PrintZoomRatio != null)
            {
                ratio = param.PrintZoomRatio.Value;
                this.currentPrintZoomRatio = param.PrintZoomRatio.Value;
            }
            else
            {
                // maxRatio stops the computed width from growing past the source. When the page is
                // wider than the source, floor(page / source × 100) / 100 × source / page comes
                // out close to 1 rather than enlarging.
                double maxRatio = 1;
                if (pageWidth > baseXpsOriginalWidth)
                {
                    maxRatio = (double)baseXpsOriginalWidth / pageWidth;
                }
                double sourceRatio = Math.Floor(pageWidth / (double)baseXpsOriginalWidth * 100) / 100 * maxRatio;
                double xpsPageWidth = (((double)baseXpsOriginalWidth * sourceRatio) - layoutMarginPix) / (double)this.printerInformation.PrintColumn;

                // Example with page width 736, source width 1000 and one column: maxRatio stays 1,
                // sourceRatio = floor(73.6) / 100 = 0.73, xpsPageWidth = 730, ratio = 0.73. With
                // two columns at 96 dpi: (730 − 15.11) / 2 ≈ 357.44, so ratio = 0.357 after
                // rounding to three decimals.
                ratio = Math.Round((xpsPageWidth) / (double)baseXpsOriginalWidth, 3);

                // A single column on a page wider than the source prints at exactly 100 %. In
                // every other case the computed ratio becomes the print zoom.
                if (maxRatio != 1 && this.printerInformation.PrintColumn == 1)
                {
                    this.currentPrintZoomRatio = 1;
                    ratio = 1;
                }
                else
                {
                    this.currentPrintZoomRatio = ratio;
                }
                // PageSizeRatioDecided is raised only when the ratio was computed here, never when
                // the caller supplied one.
                if (!this.isDisposed)
                {
                    RENVANEXInvoker.Invoke(new MethodInvoker(() =>
                        {
                            this.PageSizeRatioDecided(this, new PageSizeRatioDecidedEventArgs(this.currentPrintZoomRatio));
                        }));
                }

            }

            // currentSourceRatio is later used by UpdatePreviewDataToProxy to convert the view
            // zoom into the scale applied to the proxy images.
            this.currentSourceRatio = ratio;
            // Each slice is the source width scaled by ratio and one printable page tall. The
            // height is not scaled, so one page covers pageCreationHeight / ratio of the unscaled
            // source, which is the targetHeight computed for each slice.
            double pageCreationWidth = baseXpsOriginalWidth * ratio;
            double pageCreationHeight = pageHeight;

            bool isTextCutReduction = true;
            bool isImageCutReduction = true;
            double sizeCheckHeight = pageCreationHeight;
            // When the whole scaled source is shorter than one page, the text and image cut
            // reductions are turned off and only the scaled source height is measured.
            if (baseXpsOriginalHeight * ratio < pageCreationHeight)
            {
                isTextCutReduction = false;
                isImageCutReduction = false;
                sizeCheckHeight = baseXpsOriginalHeight * ratio;
            }

            // The result of GetXPSSizeEX is treated as the total laid-out height at this ratio,
            // and it drives the page count. Example: totalHeight 2500 with page height 1040 gives
            // fixedPageCount = 2500 / 1040 = 2 by integer division, and totalPageCount =
            // ceil(2.40) = 3 below.
            double totalHeight = editXps.GetXPSSizeEX(baseXpsFilePath, sizeCheckHeight, pageCreationHeight,
                baseXpsOriginalHeight, 0, 0, baseXpsOriginalWidth, baseXpsOriginalHeight, ratio, isTextCutReduction, isImageCutReduction);
            this.sourceTotalHeight = (int)Math.Ceiling(totalHeight);
            int fixedPageCount = (int)totalHeight / (int)pageCreationHeight;
            // PageCountFixed reports fixedPageCount, the number of completely filled pages, which
            // can be one less than totalPageCount. Taking disposeLock keeps it from firing once
            // Dispose has set isDisposed.
            RENVANEXInvoker.Invoke(new MethodInvoker(() =>
            {
                lock (this.disposeLock)
                {
                    if (!this.isDisposed)
                    {
                        this.PageCountFixed(this, new XpsPageUpdatedEventArgs(fixedPageCount));
                    }
                }
            }));

            // sourceWidth is the width createProxy scales every proxy bitmap to, and the width
            // UpdatePreviewDataToProxy assigns to each detail element.
            this.sourceWidth = (int)(baseXpsOriginalWidth * ratio);
            this.totalPageCount = (int)Math.Ceiling(totalHeight / pageCreationHeight);

            int contentElementIndex = 0;
            double targetPageCreationOffsetY = 0;
            double pageCreationOffsetYBase = 0;
            double previousPageCreationOffsetY = 0;
            // pngZoom is what createPng uses to size PNGs when the slices from an earlier pass are
            // reused.
            this.pngZoom = ratio;

            do
            {
                // Checked once per page, so Dispose or a newer BeginCreatePreviewData stops the
                // slicing early. The code after the loop still runs with the pages made so far.
                if (this.isDisposed || this.cancelCreateXps)
                {
                    break;
                }

                string index0Png = dataFolderPath + string.Format("\\{0}-0.png", contentElementIndex);
                int pageWidth2 = (int)Math.Ceiling(pageCreationWidth);
                int pageHeight2 = (int)pageCreationHeight;
                // The last page is only as tall as what remains. Example: totalHeight 2500 with
                // page height 1040 gives pages of 1040, 1040, then 2500 − 2080 = 420.
                if (totalHeight - targetPageCreationOffsetY < pageCreationHeight)
                {
                    pageHeight2 = (int)(totalHeight - targetPageCreationOffsetY);
                }

                // A remainder below one unit truncates to 0 and ends the loop without producing an
                // empty page; for example, 2080.4 leaves 0.4.
                if (pageHeight2 == 0) break;
                int currentIndex = contentElementIndex;
                // Each page n gets temp{n}.xps for printing and a copy temp{n}_proxy.xps that
                // createProxy renders from. Its preview PNG is {n}-0.png.
                string temppageFilePath = dataFolderPath + string.Format("\\temp{0}.xps", contentElementIndex);
                string temppageFilePathP = dataFolderPath + string.Format("\\temp{0}_proxy.xps", contentElementIndex);
                string currentPngFilePath = index0Png;
                double currentPageCreationOffsetY = previousPageCreationOffsetY;

                if (this.isCreateXps)
                {
                    try
                    {
                        previousPageCreationOffsetY = pageCreationOffsetYBase + pageHeight2;
                        // CreateSeparateXPS gets the start and nominal end offsets of this slice
                        // plus the previous slice's nominal end. Its return value, not start +
                        // height, becomes the start of the next slice.
                        pageCreationOffsetYBase = editXps.CreateSeparateXPS(baseXpsFilePath, pageCreationOffsetYBase, pageCreationOffsetYBase + pageHeight2,
                            currentPageCreationOffsetY, pageCreationHeight, baseXpsOriginalHeight, 0, 0, baseXpsOriginalWidth, baseXpsOriginalHeight,
                            ratio, isTextCutReduction, isImageCutReduction, contentElementIndex);

                        // An existing proxy copy is deleted first because File.Copy without the
                        // overwrite flag fails when the destination exists. Failures to delete or
                        // copy are ignored here.
                        FileInfo proxyXpsInfo = new FileInfo(temppageFilePathP);
                        if (proxyXpsInfo.Exists)
                        {
                            try
                            {
                                proxyXpsInfo.Delete();
                            }
                            catch
                            {
                            }
                        }
                        try
                        {
                            File.Copy(temppageFilePath, proxyXpsInfo.FullName);
                        }
                        catch
                        {
                        }

                        // targetWidth and targetHeight are the page size divided by ratio, which
                        // is the size in unscaled source units. Example: 730 × 1040 at ratio 0.73
                        // gives 1000 × 1424.
                        int targetWidth = (int)(pageWidth2 / ratio);
                        int targetHeight = (int)(pageHeight2 / ratio);
                        // Here the first two sizes are multiplied by currentViewZoomRatio;
                        // CreatePageCreationData stores them unscaled.
                        PageCreationData pageData = new PageCreationData((int)(pageWidth2 * this.currentViewZoomRatio), (int)(pageHeight2 * this.currentViewZoomRatio),
                            currentIndex, temppageFilePath, (int)Math.Ceiling(totalHeight), currentPngFilePath, temppageFilePathP, ratio, targetWidth, targetHeight);
                        // Any exception while slicing or registering a page is swallowed. That
                        // page then has no entry, and createPng returns false for its index.
                        this.pageCreationDataDictionary.Add(contentElementIndex, pageData);
                    }
                    catch
                    {
                    }
                }

                // Counts every iteration, even when slicing failed or was skipped.
                // updateProxyPageInformation and GetPreviewDataFromProxy derive sheet totals from
                // this count.
                this.finishedXpsPageCount++;
                // Pages 0 and 1 are rendered right here, before pngCreationEnabled is set, and the
                // rest are queued after the loop. An exception from createPng at this point ends
                // the whole pass in creationThreadProc's catch, leaving pngCreationEnabled false.
                if (contentElementIndex == 0 || contentElementIndex == 1)
                {
                    this.createPng(contentElementIndex);
                }
                contentElementIndex++;
                // The offset advances by the full pageHeight, not by the shorter final height, so
                // the loop ends once the offset reaches totalHeight.
                targetPageCreationOffsetY += pageHeight;
            }
            while (targetPageCreationOffsetY < totalHeight);
            // Rewrites TotalPageCount on any sheets built since the reset, using the final
            // finishedXpsPageCount.
            this.updateProxyPageInformation();
            RENVANEXInvoker.Invoke(new MethodInvoker(() =>
            {
                lock (this.disposeLock)
                {
                    if (!this.isDisposed)
                    {
                        // XpsPageUpdated carries contentElementIndex, the number of pages this
                        // pass produced.
                        this.XpsPageUpdated(this, new XpsPageUpdatedEventArgs(contentElementIndex));
                    }
                }
            }));

            List<int> pngIndexList = new List<int>();
            // Pages 2 and above are queued in ascending order, because pages 0 and 1 were rendered
            // inside the loop.
            for (int i = 2; i < contentElementIndex; i++)
            {
                pngIndexList.Add(i);
            }
            this.addPngCreationTask(pngIndexList.ToArray());
            // A single proxy task regenerates the proxy images for every page.
            this.addProxyCreationTask();
            // Only from this point on does BeginCreatePng accept requests. createProxy stops after
            // the page it is on whenever this flag is false.
            this.pngCreationEnabled = true;
        }

        /// <summary>
        /// ページ情報を作成するメソッド
        /// </summary>
        /// <param name="param">作成パラメータ</param>
        /// <param name="printerInfo">要素のコーディネート情報を含んだ印刷物のプロパティデータ</param>
        /// <returns>ページ創作データの配列</returns>
        public PageCreationData[] CreatePageCreationData(CreationProcParameters param, PrinterInformation printerInfo)
        {
            // Synchronous counterpart of creationProc that slices and renders every page on the
            // calling thread. Page geometry is scaled by param.ViewZoomRatio, and the page data
            // list is returned. It neither resets state nor raises events, and it adds to
            // pageCreationDataDictionary without clearing it first.
            string baseXpsFilePath = dataFolderPath + "\\0-0.xps";
            FileInfo baseXpsFileInfo = new FileInfo(baseXpsFilePath);
            if (!baseXpsFileInfo.Exists)
            {
                return new PageCreationData[0];
            }
            EditXPS editXps = new EditXPS();

            this.currentViewZoomRatio = param.ViewZoomRatio;
            int baseXpsOriginalWidth = (int)this.baseXpsSize.Width;
            int baseXpsOriginalHeight = (int)this.baseXpsSize.Height;
            Thickness hardMargin, optionMargin, contentMargin;
            // Margins are taken at the view zoom here, so the page width and height below are
            // already in zoomed units.
            this.GetMargins(printerInfo, out hardMargin, out optionMargin, out contentMargin, param.ViewZoomRatio);
            double pageWidth, pageHeight;
            if (printerInfo.Direction == PrinterInformation.PrintDirection.Portrait)
            {
                pageWidth = printerInfo.SettingPrintTicket.PageMediaSize.Width.Value * param.ViewZoomRatio
                    - hardMargin.Left - hardMargin.Right - optionMargin.Left - optionMargin.Right - contentMargin.Left - contentMargin.Right;
                pageHeight = printerInfo.SettingPrintTicket.PageMediaSize.Height.Value * param.ViewZoomRatio
                    - hardMargin.Top - hardMargin.Bottom - optionMargin.Top - optionMargin.Bottom - contentMargin.Top - contentMargin.Bottom;
            }
            else
            {
                pageWidth = printerInfo.SettingPrintTicket.PageMediaSize.Height.Value * param.ViewZoomRatio
                    - hardMargin.Left - hardMargin.Right - optionMargin.Left - optionMargin.Right - contentMargin.Left - contentMargin.Right;
                pageHeight = printerInfo.SettingPrintTicket.PageMediaSize.Width.Value * param.ViewZoomRatio
                    - hardMargin.Top - hardMargin.Bottom - optionMargin.Top - optionMargin.Bottom - contentMargin.Top - contentMargin.Bottom;
            }

            // The column gaps are also multiplied by the view zoom, matching the zoomed page
            // width.
            double layoutMarginPix = this.layoutMargin * param.ViewZoomRatio * this.xDpi / 100 * (printerInfo.PrintColumn - 1);

            double ratio = 1.0;
            if (param.PrintZoomRatio != null)
            {
                // A supplied print ratio is multiplied by the view zoom for slicing, while
                // currentPrintZoomRatio keeps the unscaled value. Example: print 0.8 at view 1.5
                // slices at 1.2.
                ratio = param.PrintZoomRatio.Value * param.ViewZoomRatio;
                this.currentPrintZoomRatio = param.PrintZoomRatio.Value;
            }
            else
            {
                double maxRatio = 1;
                // The zoomed page is compared with the zoomed source width. Example: page 1104
                // (736 × 1.5) against source 1000 × 1.5 = 1500 leaves maxRatio 1; sourceRatio =
                // floor(110.4) / 100 = 1.10, so ratio = 1.1.
                if (pageWidth > baseXpsOriginalWidth * param.ViewZoomRatio)
                {
                    maxRatio = (baseXpsOriginalWidth * param.ViewZoomRatio) / pageWidth;
                }
                double sourceRatio = Math.Floor(pageWidth / (double)baseXpsOriginalWidth * 100) / 100 * maxRatio;
                double xpsPageWidth = (((double)baseXpsOriginalWidth * sourceRatio) - layoutMarginPix) / (double)printerInfo.PrintColumn;

                ratio = Math.Round((xpsPageWidth) / (double)baseXpsOriginalWidth, 3);

                if (maxRatio != 1 && printerInfo.PrintColumn == 1)
                {
                    this.currentPrintZoomRatio = 1;
                    ratio = 1;
                }
                else
                {
                    // The print zoom is reported without the view zoom. For the ratio 1.1 at view
                    // 1.5 that gives about 0.733.
                    this.currentPrintZoomRatio = ratio / param.ViewZoomRatio;
                }
            }
            this.currentSourceRatio = ratio;
            double pageCreationWidth = baseXpsOriginalWidth * ratio;
            double pageCreationHeight = pageHeight;

            bool isTextCutReduction = true;
            bool isImageCutReduction = true;
            double sizeCheckHeight = pageCreationHeight;
            if (baseXpsOriginalHeight * ratio < pageCreationHeight)
            {
                isTextCutReduction = false;
                isImageCutReduction = false;
                sizeCheckHeight = baseXpsOriginalHeight * ratio;
            }

            double totalHeight = editXps.GetXPSSizeEX(baseXpsFilePath, sizeCheckHeight, pageCreationHeight,
                baseXpsOriginalHeight, 0, 0, baseXpsOriginalWidth, baseXpsOriginalHeight, ratio, isTextCutReduction, isImageCutReduction);
            this.sourceTotalHeight = (int)Math.Ceiling(totalHeight);

            this.sourceWidth = (int)(baseXpsOriginalWidth * ratio);
            this.totalPageCount = (int)Math.Ceiling(totalHeight / pageCreationHeight);

            int contentElementIndex = 0;
            double targetPageCreationOffsetY = 0;
            double pageCreationOffsetYBase = 0;
            double previousPageCreationOffsetY = 0;

            List<PageCreationData> dataList = new List<PageCreationData>();
            do
            {
                string index0Png = dataFolderPath + string.Format("\\{0}-0.png", contentElementIndex);
                int pageWidth2 = (int)Math.Ceiling(pageCreationWidth);
                int pageHeight2 = (int)pageCreationHeight;
                if (totalHeight - targetPageCreationOffsetY < pageCreationHeight)
                {
                    pageHeight2 = (int)(totalHeight - targetPageCreationOffsetY);
                }

                if (pageHeight2 == 0) break;
                int currentIndex = contentElementIndex;
                string xpsFilePath = dataFolderPath + string.Format("\\temp{0}.xps", contentElementIndex);
                string temppageFilePathP = dataFolderPath + string.Format("\\temp{0}_proxy.xps", contentElementIndex);
                string currentPngFilePath = index0Png;
                double currentPageCreationOffsetY = previousPageCreationOffsetY;

                try
                {
                    previousPageCreationOffsetY = pageCreationOffsetYBase + pageHeight2;
                    pageCreationOffsetYBase = editXps.CreateSeparateXPS(baseXpsFilePath, pageCreationOffsetYBase, pageCreationOffsetYBase + pageHeight2, currentPageCreationOffsetY,
                        pageCreationHeight, baseXpsOriginalHeight, 0, 0, baseXpsOriginalWidth, baseXpsOriginalHeight, ratio, isTextCutReduction, isImageCutReduction, contentElementIndex);
                    int targetWidth = (int)(pageWidth2 / ratio);
                    int targetHeight = (int)(pageHeight2 / ratio);

                    dataList.Add(new PageCreationData(pageWidth2, pageHeight2, currentIndex, xpsFilePath, (int)Math.Ceiling(totalHeight),
                        currentPngFilePath, temppageFilePathP, ratio, targetWidth, targetHeight));
                    this.pageCreationDataDictionary.Add(contentElementIndex, new PageCreationData(pageWidth2, pageHeight2, currentIndex,
                        xpsFilePath, (int)Math.Ceiling(totalHeight), currentPngFilePath, temppageFilePathP, ratio, targetWidth, targetHeight));
                    // Every page is rendered synchronously here, unlike creationProc, which
                    // renders only pages 0 and 1 inline.
                    this.createPng(contentElementIndex);
                }
                catch
                {
                }

                contentElementIndex++;
                targetPageCreationOffsetY += pageHeight;
            }
            while (targetPageCreationOffsetY < totalHeight);

            // Trailing pages whose PNG PngChecker.IsEmptyImage reports as empty are dropped from
            // the returned array, stopping at the last non-empty page. They stay in
            // pageCreationDataDictionary.
            for (int i = dataList.Count - 1; i >= 0; i--)
            {
                if (!PngChecker.IsEmptyImage(dataList[i].TargetPngFilePath))
                    break;
                dataList.RemoveAt(i);
            }
            return dataList.ToArray();
        }

        /// <summary>
        /// PNGを作成するメソッド
        /// </summary>
        /// <param name="index">作成対象のインデックス</param>
        /// <returns>PNG作成に成功した場合はTrue、失敗した場合はFalSe</returns>
        private bool createPng(int index)
        {

            // creationPngLock serializes the creation thread and the PNG thread, so the same index
            // is never rendered twice at once. An index that is already finished returns true
            // immediately without rendering.
            lock (this.creationPngLock)
            {
                if (this.finishedPngIndexList.Contains(index))
                {
                    return true;
                }
                PageCreationData pageDataContainer = null;
                // Returns false when no slice data exists for the index, for example when slicing
                // that page threw.
                if (this.pageCreationDataDictionary.TryGetValue(index, out pageDataContainer))
                {
                    FileInfo pngFile = new FileInfo(pageDataContainer.TargetPngFilePath);
                    // An old PNG at the target path is deleted before rendering. A delete failure
                    // is rethrown, which leaves the index unfinished.
                    if (pngFile.Exists)
                    {
                        try
                        {
                            pngFile.Delete();
                        }
                        catch
                        {
                            throw;
                        }
                    }

                    EditXPS editXps = new EditXPS();
                    try
                    {
                        int width = 0;
                        int height = 0;
                        // The slice's own XPS size is read, and that full extent is what gets
                        // rendered.
                        editXps.GetXPSSize(pageDataContainer.TargetXpsFilePath, ref width, ref height);
                        // When the slices are reused after a zoom-only change, the PNG size is the
                        // stored BaseXpsWidth and BaseXpsHeight times the current pngZoom, with at
                        // least 1 pixel each; for example, 1000 × 0.357 gives 357. Otherwise the
                        // destination size stored with the slice is used.
                        if (!this.isCreateXps)
                        {
                            int pngWidth = (int)(pageDataContainer.BaseXpsWidth * this.pngZoom) == 0 ? 1 : (int)(pageDataContainer.BaseXpsWidth * this.pngZoom);
                            int pngHeight = (int)(pageDataContainer.BaseXpsHeight * this.pngZoom) == 0 ? 1 : (int)(pageDataContainer.BaseXpsHeight * this.pngZoom);
                            editXps.CreatePNGImageFromXPS(pageDataContainer.TargetXpsFilePath, 0, 0, width, height, pageDataContainer.TargetPngFilePath,
                                pngWidth, pngHeight);
                        }
                        else
                        {
                            editXps.CreatePNGImageFromXPS(pageDataContainer.TargetXpsFilePath, 0, 0, width, height, pageDataContainer.TargetPngFilePath,
                                pageDataContainer.DestinationPngWidth, pageDataContainer.DestinationPngHeight);
                        }
                        // Registering the index here is what lets updatePreviewImage load this
                        // PNG, and it is the count the completion check below relies on.
                        this.sourceCompretedDictionary.Add(index, pageDataContainer);

                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                else
                {
                    return false;
                }
            }
            // Marks the index as done, so later queue entries and createPng calls for it return
            // early.
            this.finishedPngIndexList.Add(index);
            // After Dispose no events are raised and false is returned, even though the PNG has
            // been written.
            if (!this.isDisposed)
            {
                RENVANEXInvoker.Invoke(new MethodInvoker(() =>
                {
                    this.PageContentUpdated2(this, new XpsPageUpdatedEventArgs(index));
                }));
                // Completion is detected by count. Once sourceCompretedDictionary holds
                // totalPageCount entries, IsAllPngCreated becomes true and CreatedAllPng fires.
                if (this.totalPageCount == this.sourceCompretedDictionary.Count)
                {
                    this.isAllPngCreated = true;
                    RENVANEXInvoker.Invoke(new MethodInvoker(() =>
                    {
                        this.CreatedAllPng(this, EventArgs.Empty);
                    }));
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        #endregion

        #region 計算利処理用スレッド

        /// <summary>
        /// プレビュー作成の過程の非同期処理を開始するメソッド
        /// </summary>
        private void initializeCreationProcThread()
        {
            this.creationProcQueue = new Queue<CreationProcParameters>();
            // The event starts unsignaled, so the thread first builds its element caches and then
            // blocks until addCreationTask signals.
            this.creationProcEvent = new ManualResetEvent(false);
            this.creationProcThread = new Thread(new ThreadStart(this.creationThreadProc));
            this.creationProcThread.Name = "PreviewDataCreationThread";
            this.creationProcThread.SetApartmentState(ApartmentState.STA);
            this.creationProcThread.Start();
        }


        /// <summary>
        /// プレビュー作成の過程のスレッドの処理
        /// </summary>
        private void creationThreadProc()
        {
            // Creates 1000 content and detail elements, the proxy element and the two empty
            // elements on this thread before waiting for work. Every builder indexes into these
            // caches by page or column position, so those indexes must stay below 1000.
            this.elementCache = new ContentElement[1000];
            for (int i = 0; i < this.elementCache.Length; i++)
            {
                this.elementCache[i] = new ContentElement();
            }
            this.detailElementCache = new DetailContentElement[1000];
            for (int i = 0; i < this.detailElementCache.Length; i++)
            {
                this.detailElementCache[i] = new DetailContentElement();
            }
            this.proxyDetailElement = new DetailContentElement();
            this.emptyContent = new ContentElement();
            this.emptyDetailContent = new DetailContentElement();

            CreationProcParameters param;
            try
            {
                do
                {
                    this.creationProcEvent.WaitOne();
                    if (this.endCreationProcThreadFlag == true)
                    {
                        break;
                    }
                    while (true)
                    {
                        // The Count check outside the lock is only an early exit; the dequeue
                        // below takes the lock.
                        if (this.creationProcQueue.Count == 0)
                        {
                            break;
                        }
                        if (this.endCreationProcThreadFlag == true)
                        {
                            // The event is re-set on shutdown so the outer WaitOne returns at once
                            // and the loop condition ends the thread.
                            this.creationProcEvent.Set();
                            break;
                        }
                        param = null;
                        lock (this.creationProcQueue)
                        {
                            // Every queued request except the last is discarded, so several rapid
                            // requests collapse into one pass that uses the newest parameters.
                            while (this.creationProcQueue.Count > 0)
                            {
                                param = this.creationProcQueue.Dequeue();
                            }
                        }
                        try
                        {
                            // Exceptions from a pass are swallowed so the thread survives for the
                            // next request.
                            this.creationProc(param);
                        }
                        catch
                        {
                        }
                        // The reset happens after the pass. A request queued during the pass is
                        // still picked up, because the inner loop re-checks Count before the
                        // thread returns to WaitOne.
                        this.creationProcEvent.Reset();
                        Thread.Sleep(0);
                    }
                }
                while (this.endCreationProcThreadFlag == false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// プレビュー作成の過程の処理用スレッドを終了する処理
        /// </summary>
        private void endCreationThreadProc()
        {
            if (this.creationProcThread != null)
            {
                // Same shutdown sequence as the PNG thread: set the flag, signal, wait up to 2000
                // ms, interrupt if needed, then close the event and clear the references.
                this.endCreationProcThreadFlag = true;
                this.creationProcEvent.Set();
                if (!this.creationProcThread.Join(this.threadEndTimeout))
                {
                    this.creationProcThread.Interrupt();
                }
                this.creationProcThread = null;
                this.creationProcEvent.Close();
                this.creationProcEvent = null;
            }

        }

        /// <summary>
        /// プレビュー作成の過成の処理の非同期処理タスクを追加する処理
        /// </summary>
        /// <param name="param">パラメータ</param>
        private void addCreationTask(CreationProcParameters param)
        {
            // The task is enqueued under the lock and signaled afterwards. The creation thread
            // keeps only the newest entry.
            lock (this.creationProcQueue)
            {
                this.creationProcQueue.Enqueue(param);
            }
            this.creationProcEvent.Set();
        }
        #endregion

        #region プロキシデータ作成処理

        /// <summary>
        /// プロキシデータ作成処理用スレッドの初期化処理
        /// </summary>
        private void initializeProxyCreationProcThread()
        {
            this.proxyCreationProcQueue = new Queue<int>();
            // The proxy thread also starts unsignaled and waits for addProxyCreationTask.
            this.proxyCreationProcEvent = new ManualResetEvent(false);
            this.proxyCreationProcThread = new Thread(new ThreadStart(this.proxyCreationThreadProc));
            this.proxyCreationProcThread.Name = "ProxyImageCreationThread";
            this.proxyCreationProcThread.SetApartmentState(ApartmentState.STA);
            this.proxyCreationProcThread.Start();
        }

        /// <summary>
        /// プロキシデータ作成用スレッドの処理
        /// </summary>
        private void proxyCreationThreadProc()
        {
            try
            {
                do
                {
                    this.proxyCreationProcEvent.WaitOne();
                    if (this.endProxyCreationProcThreadFlag == true)
                    {
                        break;
                    }
                    while (true)
                    {
                        if (this.proxyCreationProcQueue.Count == 0)
                        {
                            break;
                        }
                        if (this.endProxyCreationProcThreadFlag == true)
                        {
                            this.proxyCreationProcEvent.Set();
                            break;
                        }
                        // createProxy runs while holding the queue lock. addProxyCreationTask,
                        // called at the end of a creation pass, therefore blocks until the current
                        // proxy pass finishes.
                        lock (this.proxyCreationProcQueue)
                        {
                            // The dequeued value is not read; each task only triggers a complete
                            // createProxy pass.
                            this.proxyCreationProcQueue.Dequeue();
                            this.createProxy();
                            this.proxyCreationProcEvent.Reset();
                        }
                        Thread.Sleep(0);
                    }
                }
                while (this.endProxyCreationProcThreadFlag == false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// プロキシデータ作成を行うスレッドを終了するメソッド
        /// </summary>
        private void endProxyCreationThreadProc()
        {
            if (this.proxyCreationProcThread != null)
            {
                this.endProxyCreationProcThreadFlag = true;
                this.proxyCreationProcEvent.Set();
                if (!this.proxyCreationProcThread.Join(this.threadEndTimeout))
                {
                    this.proxyCreationProcThread.Interrupt();
                }
                this.proxyCreationProcThread = null;
                this.proxyCreationProcEvent.Close();
                this.proxyCreationProcEvent = null;
            }

        }

        /// <summary>
        /// プロキシデータを作成するタスクを追加するメソッド
        /// </summary>
        private void addProxyCreationTask()
        {
            lock (this.proxyCreationProcQueue)
            {
                // Pending tasks are dropped and a single token is enqueued, so at most one proxy
                // pass is ever waiting.
                while (this.proxyCreationProcQueue.Count > 0)
                {
                    this.proxyCreationProcQueue.Dequeue();
                }
                this.proxyCreationProcQueue.Enqueue(0);
                this.proxyCreationProcEvent.Set();
            }
        }
        /// <summary>
        /// プロキシを作成するメソッド
        /// </summary>
        private void createProxy()
        {
            // The index list only holds 0 to Count − 1 and serves as the iteration count, taken
            // from pageCreationDataDictionary at the time of the call. Pages are looked up by
            // targetIndex, which advances alongside.
            List<int> removeIndexList = new List<int>();
            for (int i = 0, count = this.pageCreationDataDictionary.Count; i < count; i++)
            {
                removeIndexList.Add(i);
            }
            int targetIndex = 0;
            for (int i = 0; i < removeIndexList.Count; i++)
            {
                PageCreationData pageDataContainer = null;

                if (this.pageCreationDataDictionary.TryGetValue(targetIndex, out pageDataContainer))
                {

                    // Proxy PNGs are written under ApplicationConfigurations.DataFolderPath and
                    // named after the page data's PageNumber.
                    string proxyPngPath = ApplicationConfigurations.DataFolderPath + string.Format("\\proxy_{0}.png", pageDataContainer.PageNumber);
                    FileInfo pngFile = new FileInfo(proxyPngPath);
                    if (pngFile.Exists)
                    {
                        try
                        {
                            pngFile.Delete();
                        }
                        catch
                        {
                            throw;
                        }
                    }

                    EditXPS editXps = new EditXPS();
                    try
                    {
                        int width = 0;
                        int height = 0;
                        editXps.GetXPSSize(pageDataContainer.TargetProxyXpsFileName, ref width, ref height);
                        // For DirectPrint previews no proxy PNG is rendered. Because any old file
                        // was deleted above, the existence check below skips the page.
                        if (this.previewType != PreviewType.DirectPrint)
                        {
                            // Proxy PNGs are half the slice size, rounded up; for example, 730 ×
                            // 1040 becomes 365 × 520.
                            editXps.CreatePNGImageFromXPS(pageDataContainer.TargetProxyXpsFileName, 0, 0, width, height, proxyPngPath,
                                (int)Math.Ceiling(width * 0.5), (int)Math.Ceiling(height * 0.5));
                        }
                    }
                    catch
                    {
                    }
                    if (!File.Exists(proxyPngPath))
                    {
                        continue;
                    }
                    // The PNG is decoded while the stream is open, its pixels are copied into a
                    // Pbgra32 WriteableBitmap tagged with the application dpi, and the result is
                    // frozen so other threads can use it.
                    using (FileStream stream = new FileStream(proxyPngPath, FileMode.Open, FileAccess.ReadWrite))
                    {
                        PngBitmapDecoder decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                        BitmapFrame bitmapFrame = decoder.Frames[0];
                        WriteableBitmap image = new WriteableBitmap(bitmapFrame.PixelWidth, bitmapFrame.PixelHeight, this.xDpi, this.yDpi, PixelFormats.Pbgra32, null);
                        bitmapFrame.CopyPixels(new Int32Rect(0, 0, bitmapFrame.PixelWidth, bitmapFrame.PixelHeight), image.BackBuffer, image.PixelWidth * image.PixelHeight * 4, image.PixelWidth * 4);
                        image.Freeze();
                        // The scale makes the bitmap's width match sourceWidth again. Example:
                        // sourceWidth 730 with a 365-pixel proxy gives a factor of 2.0.
                        double schaleFactor = (double)this.sourceWidth / (double)image.PixelWidth;
                        TransformedBitmap imageSource = new TransformedBitmap(image, new ScaleTransform(schaleFactor, schaleFactor));

                        // Any earlier source for this index is replaced, so
                        // UpdatePreviewDataToProxy always picks up the latest proxy image.
                        if (this.sourceDictionary.ContainsKey(targetIndex))
                        {
                            this.sourceDictionary.Remove(targetIndex);
                        }
                        imageSource.Freeze();
                        this.sourceDictionary.Add(targetIndex, imageSource);
                    }
                }
                targetIndex++;
                // createProxy stops after the page it is on whenever pngCreationEnabled is false.
                if (!this.pngCreationEnabled)
                    break;
            }
        }
        #endregion

        #region 画像更新処理

        /// <summary>
        /// 画像を更新するための非同期処理を初期化するメソッド
        /// </summary>
        private void initializeUpdateImageThread()
        {
            this.updateImageTaskQueue = new Queue<int[]>();
            // The update thread starts unsignaled and waits for AddUpdateImageTask.
            this.updateImageEvent = new ManualResetEvent(false);
            this.updateImageThread = new Thread(new ThreadStart(this.updateImageThreadProc));
            this.updateImageThread.Name = "ImageUpdateThread";
            this.updateImageThread.Start();
        }

        /// <summary>
        /// 画像更新用スレッドの処理
        /// </summary>
        private void updateImageThreadProc()
        {
            try
            {
                do
                {
                    this.updateImageEvent.WaitOne();
                    if (this.endUpdateImageFlag == true)
                    {
                        break;
                    }
                    while (true)
                    {
                        if (this.updateImageTaskQueue.Count == 0)
                        {
                            break;
                        }
                        if (this.endUpdateImageFlag == true)
                        {
                            this.updateImageEvent.Set();
                            break;
                        }
                        int[] indexList = new int[0];
                        lock (this.updateImageTaskQueue)
                        {
                            // Only the last queued index list is kept; earlier lists are
                            // discarded.
                            do
                            {
                                indexList = updateImageTaskQueue.Dequeue();
                            }
                            while (updateImageTaskQueue.Count != 0);
                        }
                        this.updatePreviewImage(indexList);
                        // The event is reset after the update. The loop re-checks Count first, so
                        // a list queued meanwhile is still handled.
                        this.updateImageEvent.Reset();
                        Thread.Sleep(0);
                    }
                }
                while (this.endUpdateImageFlag == false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 画像更新のスレッドを終了するメソッド
        /// </summary>
        private void endUpdateImageThreadProc()
        {
            if (this.updateImageThread != null)
            {
                // Same bounded shutdown as the other three threads.
                this.endUpdateImageFlag = true;
                this.updateImageEvent.Set();
                if (!this.updateImageThread.Join(this.threadEndTimeout))
                {
                    this.updateImageThread.Interrupt();
                }
                this.updateImageThread = null;
                this.updateImageEvent.Close();
                this.updateImageEvent = null;
            }
        }

        /// <summary>
        /// Requests that the finished PNGs of the given indexes be shown. Before Initialize has
        /// run, the queue and event are null and the call does nothing. The update thread uses only
        /// the newest pending list.
        /// </summary>
        public void AddUpdateImageTask(int[] indexList)
        {
            if (this.updateImageTaskQueue != null)
            {
                lock (this.updateImageTaskQueue)
                {
                    this.updateImageTaskQueue.Enqueue(indexList);
                }
            }
            if (this.updateImageEvent != null)
            {
                this.updateImageEvent.Set();
            }
        }
        /// <summary>
        /// Walks the first pageCreationDataDictionary.Count detail elements. Only indexes in the
        /// list whose PNG is registered in sourceCompretedDictionary and whose detail element still
        /// shows loadingSource get the PNG. A page already showing an image is not reloaded.
        /// </summary>
        private void updatePreviewImage(int[] indexList)
        {
            List<int> pageIndexList = new List<int>();
            pageIndexList.AddRange(indexList);

            for (int i = 0; i < this.pageCreationDataDictionary.Count; i++)
            {
                BitmapSource detailSource = null;
                DetailContentElement detailElement = this.detailElementCache[i];
                if (pageIndexList.Contains(i))
                {
                    PageCreationData pageDataContainer = null;
                    if (sourceCompretedDictionary.TryGetValue(i, out pageDataContainer) && detailElement.Source == this.loadingSource)
                    {
                        BitmapImage bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        // With OnLoad the file is read fully at EndInit and not held open.
                        // IgnoreImageCache bypasses WPF's URI cache, so a PNG rewritten at the
                        // same path is read again.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        bitmap.UriSource = new Uri(pageDataContainer.TargetPngFilePath);
                        bitmap.EndInit();

                        // The private _dpiX and _dpiY fields are set through reflection, so the
                        // decoded image reports the application dpi instead of the dpi stored in
                        // the PNG. This keeps its size in device-independent units consistent with
                        // the other preview images.
                        bitmap.GetType().InvokeMember("_dpiX", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.SetField, null, bitmap, new object[] { xDpi });
                        bitmap.GetType().InvokeMember("_dpiY", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.SetField, null, bitmap, new object[] { yDpi });
                        bitmap.Freeze();
                        detailSource = bitmap;
                    }
                }
                if (detailSource != null)
                {
                    detailElement.Source = detailSource;
                }
            }
        }
        #endregion

        #region プレビューデータ作成

        /// <summary>
        /// プレビュー用のデータの作成処理を行うメソッド
        /// </summary>
        /// <param name="information">プリンター情報</param>
        /// <param name="zoomRatio">倍率</param>
        /// <param name="index">対象のインデックス</param>
        public PreviewData UpdatePreviewData(PrinterInformation information, double zoomRatio, int index)
        {
            // A zoom of 0 returns a fresh empty PreviewData and leaves the stored one unchanged.
            // Otherwise the layout is computed from the stored printerInformation and the
            // currentViewZoomRatio of the last creation pass.
            if (zoomRatio == 0)
            {
                return new PreviewData();

            }

            // Two margin sets are computed. One is at the view zoom for the on-screen sheet; the
            // other is at zoom 1 for the print geometry stored in the Xps* properties.
            Thickness hardMargin, optionMargin, contentMargin;
            this.GetMargins(printerInformation, out hardMargin, out optionMargin, out contentMargin, this.currentViewZoomRatio);

            Thickness _hardMargin, _optionMargin, _contentMargin;
            this.GetMargins(printerInformation, out _hardMargin, out _optionMargin, out _contentMargin, 1);

            double pageWidth, pageHeight, fixedWidth, xpsPixelWidth, xpsPixelHeight;
            if (printerInformation.Direction == PrinterInformation.PrintDirection.Portrait)
            {
                pageWidth = printerInformation.SettingPrintTicket.PageMediaSize.Width.Value * this.currentViewZoomRatio
                    - hardMargin.Left - hardMargin.Right - optionMargin.Left - optionMargin.Right - contentMargin.Left - contentMargin.Right;
                pageHeight = printerInformation.SettingPrintTicket.PageMediaSize.Height.Value * this.currentViewZoomRatio
                    - hardMargin.Top - hardMargin.Bottom - optionMargin.Top - optionMargin.Bottom - contentMargin.Top - contentMargin.Bottom;
                // fixedWidth is the sheet width minus the hard margins only, at the view zoom.
                fixedWidth = printerInformation.SettingPrintTicket.PageMediaSize.Width.Value * this.currentViewZoomRatio
                    - hardMargin.Left - hardMargin.Right;
                xpsPixelWidth = printerInformation.SettingPrintTicket.PageMediaSize.Width.Value
                    - _hardMargin.Left - _hardMargin.Right - _optionMargin.Left - _optionMargin.Right - _contentMargin.Left - _contentMargin.Right;
                xpsPixelHeight = printerInformation.SettingPrintTicket.PageMediaSize.Height.Value
                    - _hardMargin.Top - _hardMargin.Bottom - _optionMargin.Top - _optionMargin.Bottom - _contentMargin.Top - _contentMargin.Bottom;
            }
            else
            {
                pageWidth = printerInformation.SettingPrintTicket.PageMediaSize.Height.Value * this.currentViewZoomRatio
                    - hardMargin.Left - hardMargin.Right - optionMargin.Left - optionMargin.Right - contentMargin.Left - contentMargin.Right;
                pageHeight = printerInformation.SettingPrintTicket.PageMediaSize.Width.Value * this.currentViewZoomRatio
                    - hardMargin.Top - hardMargin.Bottom - optionMargin.Top - optionMargin.Bottom - contentMargin.Top - contentMargin.Bottom;
                fixedWidth = printerInformation.SettingPrintTicket.PageMediaSize.Height.Value * this.currentViewZoomRatio
                    - hardMargin.Left - hardMargin.Right;
                xpsPixelWidth = printerInformation.SettingPrintTicket.PageMediaSize.Height.Value - _hardMargin.Left - _hardMargin.Right - _optionMargin.Left - _optionMargin.Right - _contentMargin.Left - _contentMargin.Right;
                xpsPixelHeight = printerInformation.SettingPrintTicket.PageMediaSize.Width.Value - _hardMargin.Top - _hardMargin.Bottom - _optionMargin.Top - _optionMargin.Bottom - _contentMargin.Top - _contentMargin.Bottom;
            }
            // columnWidth holds PrintColumn, the number of pages placed side by side on one sheet.
            // The sheet for an index is index / columnWidth.
            int columnWidth = this.printerInformation.PrintColumn;
            if (this.previewData == null)
            {
                this.previewData = new PreviewData();
            }
            PreviewData pData = this.previewData;
            int totalPageCount = this.totalPageCount;

            // The detail element starts out showing the blank loadingSource. updatePreviewImage
            // swaps in the PNG later, and only while the element still holds loadingSource.
            DetailContentElement drawingElement = this.detailElementCache[index];
            BitmapSource drawingSource = this.loadingSource;


            drawingElement.Source = drawingSource;
            // Per-column width is (content width − gaps) / columns. Example at view zoom 1, 96
            // dpi, two columns and width 736: (736 − 15.11) / 2 ≈ 360.44.
            drawingElement.SourceFixWidth = (pageWidth - this.layoutMargin * xDpi / 100 * (columnWidth - 1)) / columnWidth;
            drawingElement.SourceFixHeight = pageHeight;

            // Looks up the sheet for this index. A missing sheet is created only for indexes 0 and
            // 1; any other index returns null until its sheet exists.
            PageElement pageElement = pData.GetPageElementByPageNumber(index / columnWidth);
            if (pageElement == null)
            {
                if (index == 0 || index == 1)
                {
                    pageElement = new PageElement();
                    pageElement.IsProxy = false;
                    pageElement.IsFooterEnabled = this.optionData.ShouldPrintAddressAndDate;
                    pageElement.IsHeaderEnabled = this.optionData.ShouldTitleAndPageNumber;
                    // TotalPageCount counts sheets, ceil(pages / columns); for example, 5 pages in
                    // 2 columns give 3.
                    pageElement.TotalPageCount = (int)Math.Ceiling((double)totalPageCount / (double)columnWidth);
                    pageElement.PageNumber = (int)Math.Ceiling((double)index / (double)columnWidth);
                    pageElement.TargetUrl = ApplicationConfigurations.PreviewUrl;
                    pageElement.Title = ApplicationConfigurations.PreviewTitle;

                    pageElement.HardMargin = new Thickness(hardMargin.Left, hardMargin.Top, hardMargin.Right, hardMargin.Bottom);
                    pageElement.OptionMargin = new Thickness(optionMargin.Left, optionMargin.Top, optionMargin.Right, optionMargin.Bottom);
                    pageElement.ContentMargin = new Thickness(contentMargin.Left, contentMargin.Top, contentMargin.Right, contentMargin.Bottom);
                    pageElement.FixedWidth = fixedWidth;
                    ContentElement contentElement = this.elementCache[index];
                    pageElement.ContentSourceList.Add(contentElement);
                    pData.AddPage(pageElement);
                }
                else
                {
                    return null;
                }
            }
            Thickness cMargin;
            double columnMarginLayoutMargin = this.layoutMargin * xDpi / 100;
            // A single-column layout, or the last column of a sheet, gets no trailing gap. Example
            // with 3 columns: indexes 0 and 1 get the gap, and index 2 gets 0.
            if (columnWidth == 1 || (index % columnWidth) == (columnWidth - 1))
            {
                columnMarginLayoutMargin = 0;
            }
            cMargin = new Thickness(0, 0, 0, 0);
            double xpsSourceFixWidth = (pageWidth - this.layoutMargin * xDpi / 100 * (columnWidth - 1)) / columnWidth;
            ContentElement contentElement1 = this.elementCache[index];
            contentElement1.OffsetMargin = cMargin;
            contentElement1.SourceFixWidth = xpsSourceFixWidth;
            contentElement1.SourceFixHeight = pageHeight;
            contentElement1.SubMarginWidth = columnMarginLayoutMargin;
            contentElement1.ZoomRatio = 1;
            // XpsPath points to temp{index}.xps under ApplicationConfigurations.DataFolderPath,
            // the file name creationProc gives each slice.
            contentElement1.XpsPath = ApplicationConfigurations.DataFolderPath + string.Format("\\temp{0}.xps", index);
            contentElement1.XpsSourceFixWidth = (xpsPixelWidth - this.layoutMargin * xDpi / 100 * (columnWidth - 1)) / columnWidth;
            contentElement1.XpsFixHeight = xpsPixelHeight;
            contentElement1.XpsFixWidth = xpsPixelWidth;
            // XpsZoomRatio is the print zoom in percent; for example, 0.357 becomes 35.7.
            contentElement1.XpsZoomRatio = this.currentPrintZoomRatio * 100;

            pageElement.XpsHardMargin = new Thickness(_hardMargin.Left, _hardMargin.Top, _hardMargin.Right, _hardMargin.Bottom);
            pageElement.XpsOptionMargin = new Thickness(_optionMargin.Left, _optionMargin.Top, _optionMargin.Right, _optionMargin.Bottom);
            pageElement.XpsContentMargin = new Thickness(_contentMargin.Left, _contentMargin.Top, _contentMargin.Right, _contentMargin.Bottom);
            // After Dispose the data is returned without attaching the detail element.
            if (this.isDisposed) return this.previewData;
            // The content element's detail list is replaced by this index's detail element, inside
            // RENVANEXInvoker.Invoke.
            RENVANEXInvoker.Invoke(new MethodInvoker(() =>
            {
                contentElement1.ClearDetailContent();
                contentElement1.AddDetailContent(this.detailElementCache[index]);
            }));

            pageElement.IsProxy = false;
            // Prevents the cached element from being added twice when the sheet already existed.
            if (!pageElement.ContentSourceList.Contains(contentElement1))
            {
                pageElement.ContentSourceList.Add(contentElement1);
            }

            this.previewData = pData;
            return pData;
        }

        /// <summary>
        /// ページ作成データからプレビューデータを作成するメソッド
        /// </summary>
        /// <param name="printerInfo">印刷行内</param>
        /// <param name="pageCreationDataList">ページ創作データ</param>
        /// <returns>プレビューデータ</returns>
        public PreviewData GetPreviewXpsData(PrinterInformation printerInfo, PageCreationData[] pageCreationDataList)
        {
            // Builds a new PreviewData for printing from the given page data at zoom 1. It uses
            // new elements instead of the caches and does not store the result in
            // this.previewData.
            PreviewData pData = new PreviewData();

            Thickness hardMargin, optionMargin, contentMargin;
            this.GetMargins(printerInfo, out hardMargin, out optionMargin, out contentMargin, 1);

            double pageWidth, pageHeight;
            if (printerInfo.Direction == PrinterInformation.PrintDirection.Portrait)
            {
                pageWidth = printerInfo.SettingPrintTicket.PageMediaSize.Width.Value
                    - hardMargin.Left - hardMargin.Right - optionMargin.Left - optionMargin.Right - contentMargin.Left - contentMargin.Right;
                pageHeight = printerInfo.SettingPrintTicket.PageMediaSize.Height.Value
                    - hardMargin.Top - hardMargin.Bottom - optionMargin.Top - optionMargin.Bottom - contentMargin.Top - contentMargin.Bottom;
            }
            else
            {
                pageWidth = printerInfo.SettingPrintTicket.PageMediaSize.Height.Value
                    - hardMargin.Left - hardMargin.Right - optionMargin.Left - optionMargin.Right - contentMargin.Left - contentMargin.Right;
                pageHeight = printerInfo.SettingPrintTicket.PageMediaSize.Width.Value
                    - hardMargin.Top - hardMargin.Bottom - optionMargin.Top - optionMargin.Bottom - contentMargin.Top - contentMargin.Bottom;
            }
            int columnWidth = printerInfo.PrintColumn;
            // Sheet count is ceil(list length / columns); for example, 5 pages in 2 columns give 3
            // sheets.
            int pageCreationDataPageCount = (int)Math.Ceiling((double)pageCreationDataList.Length / (double)columnWidth);
            for (int i = 0; i < pageCreationDataPageCount; i++)
            {
                PageElement pageElement = new PageElement();
                pageElement.IsProxy = false;
                pageElement.IsFooterEnabled = this.optionData.ShouldPrintAddressAndDate;
                pageElement.IsHeaderEnabled = this.optionData.ShouldTitleAndPageNumber;
                pageElement.PageNumber = i;
                pageElement.TotalPageCount = pageCreationDataPageCount;
                pageElement.TargetUrl = ApplicationConfigurations.PreviewUrl;
                pageElement.Title = ApplicationConfigurations.PreviewTitle;
                pData.AddPage(pageElement);

                Thickness cMargin = new Thickness(0, 0, 0, 0);

                for (int k = 0; k < columnWidth; k++)
                {
                    // The page index is i × columnWidth + k. Positions at or past totalPageCount
                    // from the last creation pass get no element, so the final sheet can hold
                    // fewer columns.
                    if (k + columnWidth * i >= this.totalPageCount)
                    {
                        break;
                    }

                    double columnMarginLayoutMargin = this.layoutMargin * xDpi / 100;
                    if (columnWidth == 1 || (k % columnWidth) == (columnWidth - 1))
                    {
                        columnMarginLayoutMargin = 0;
                    }

                    ContentElement contentElement = new ContentElement();

                    contentElement.OffsetMargin = cMargin;
                    contentElement.SubMarginWidth = columnMarginLayoutMargin;
                    contentElement.ZoomRatio = 1;
                    contentElement.XpsPath = ApplicationConfigurations.DataFolderPath + string.Format("\\temp{0}.xps", (columnWidth * i) + k);
                    contentElement.XpsFixHeight = pageHeight;
                    // Here XpsFixWidth is the full content width, while UpdatePreviewData stores a
                    // per-column XpsSourceFixWidth as well.
                    contentElement.XpsFixWidth = pageWidth;
                    contentElement.XpsZoomRatio = this.currentPrintZoomRatio * 100;

                    pageElement.XpsHardMargin = new Thickness(hardMargin.Left, hardMargin.Top, hardMargin.Right, hardMargin.Bottom);
                    pageElement.XpsOptionMargin = new Thickness(optionMargin.Left, optionMargin.Top, optionMargin.Right, optionMargin.Bottom);
                    pageElement.XpsContentMargin = new Thickness(contentMargin.Left, contentMargin.Top, contentMargin.Right, contentMargin.Bottom);

                    // Each content element gets its own new, empty DetailContentElement.
                    contentElement.AddDetailContent(new DetailContentElement());

                    pageElement.ContentSourceList.Add(contentElement);
                }


            }
            return pData;
        }



        /// <summary>
        /// プロキシ用のプレビューデータを作成するメソッド
        /// </summary>
        /// <param name="information">プリンター情報</param>
        /// <param name="zoomRatio">倍率</param>
        public PreviewData UpdatePreviewDataToProxy(PrinterInformation information, double zoomRatio)
        {
            if (zoomRatio == 0)
            {
                return new PreviewData();
            }

            Thickness hardMargin, optionMargin, contentMargin;
            this.GetMargins(printerInformation, out hardMargin, out optionMargin, out contentMargin, this.currentViewZoomRatio);

            double pageWidth, pageHeight, pageWidthOrgScale;
            if (printerInformation.Direction == PrinterInformation.PrintDirection.Portrait)
            {
                pageWidth = this.printerInformation.SettingPrintTicket.PageMediaSize.Width.Value * this.currentViewZoomRatio
                    - hardMargin.Left - hardMargin.Right - optionMargin.Left - optionMargin.Right - contentMargin.Left - contentMargin.Right;
                pageHeight = this.printerInformation.SettingPrintTicket.PageMediaSize.Height.Value * this.currentViewZoomRatio
                    - hardMargin.Top - hardMargin.Bottom - optionMargin.Top - optionMargin.Bottom - contentMargin.Top - contentMargin.Bottom;
                pageWidthOrgScale = this.printerInformation.SettingPrintTicket.PageMediaSize.Width.Value * this.currentViewZoomRatio
                    - hardMargin.Left - hardMargin.Right;
            }
            else
            {
                pageWidth = this.printerInformation.SettingPrintTicket.PageMediaSize.Height.Value * this.currentViewZoomRatio
                    - hardMargin.Left - hardMargin.Right - optionMargin.Left - optionMargin.Right - contentMargin.Left - contentMargin.Right;
                pageHeight = this.printerInformation.SettingPrintTicket.PageMediaSize.Width.Value * this.currentViewZoomRatio
                    - hardMargin.Top - hardMargin.Bottom - optionMargin.Top - optionMargin.Bottom - contentMargin.Top - contentMargin.Bottom;
                pageWidthOrgScale = this.printerInformation.SettingPrintTicket.PageMediaSize.Height.Value * this.currentViewZoomRatio
                    - hardMargin.Left - hardMargin.Right;
            }
            int columnWidth = printerInformation.PrintColumn;
            if (this.previewData == null)
            {
                this.previewData = new PreviewData();
            }
            PreviewData pData = this.previewData;
            // realZoomRatio converts the heights of images sized at the source ratio into screen
            // heights: zoomRatio × view zoom ÷ source ratio. Example: zoom 1, view 1.5 and source
            // ratio 1.1 give about 1.364.
            double realZoomRatio = zoomRatio * currentViewZoomRatio / currentSourceRatio;
            int detailElementIndex = 0;
            double nextOffsetHeight = 0;
            double detailSourceHeight = 0;
            int contentElementCount = 0;
            List<PageElement> activePageElementList = new List<PageElement>();
            List<DetailContentElement> currentDetailElementList = new List<DetailContentElement>();
            // Flows the rendered page images continuously across sheets. Detail elements are
            // appended to a content element until the accumulated scaled height reaches that
            // element's bottom. An image that crosses the boundary is added again to the next
            // content element with a negative top offset equal to the part already shown.
            while (detailElementIndex < this.sourceCompretedDictionary.Count)
            {
                // Sheets that already exist are reused with their content list cleared; new sheets
                // are created as needed.
                PageElement pageElement = pData.GetPageElementByPageNumber(contentElementCount / columnWidth);
                if (pageElement == null)
                {
                    pageElement = new PageElement();
                    pageElement.IsProxy = false;
                    pageElement.IsFooterEnabled = this.optionData.ShouldPrintAddressAndDate;
                    pageElement.IsHeaderEnabled = this.optionData.ShouldTitleAndPageNumber;

                    pageElement.PageNumber = (int)Math.Ceiling((double)contentElementCount / (double)columnWidth);
                    pageElement.TargetUrl = ApplicationConfigurations.PreviewUrl;
                    pageElement.Title = ApplicationConfigurations.PreviewTitle;

                    pageElement.HardMargin = new Thickness(hardMargin.Left, hardMargin.Top, hardMargin.Right, hardMargin.Bottom);
                    pageElement.OptionMargin = new Thickness(optionMargin.Left, optionMargin.Top, optionMargin.Right, optionMargin.Bottom);
                    pageElement.ContentMargin = new Thickness(contentMargin.Left, contentMargin.Top, contentMargin.Right, contentMargin.Bottom);
                    pageElement.FixedWidth = pageWidthOrgScale;

                    pData.AddPage(pageElement);
                }
                else
                {
                    pageElement.ContentSourceList.Clear();
                }

                double xpsSourceFixWidth = (pageWidth - this.layoutMargin * xDpi / 100 * (columnWidth - 1)) / columnWidth;
                for (int i = 0; i < columnWidth; i++)
                {
                    double columnMarginLayoutMargin = this.layoutMargin * xDpi / 100;
                    if (columnWidth == 1 || (contentElementCount % columnWidth) == (columnWidth - 1))
                    {
                        columnMarginLayoutMargin = 0;
                    }

                    // contentElementCount indexes elementCache directly, so it must stay below the
                    // cache size of 1000.
                    ContentElement contentElement = this.elementCache[contentElementCount];

                    // nextOffsetHeight carries the negative offset left by an image split at the
                    // previous boundary and is used only once.
                    Thickness cMargin = new Thickness(0, nextOffsetHeight, 0, 0);
                    nextOffsetHeight = 0;

                    contentElement.OffsetMargin = cMargin;
                    contentElement.SourceFixWidth = xpsSourceFixWidth;
                    contentElement.SourceFixHeight = pageHeight;
                    contentElement.SubMarginWidth = columnMarginLayoutMargin;
                    contentElement.ZoomRatio = realZoomRatio;
                    contentElement.ClearDetailContentList();
                    pageElement.FixedWidth = pageWidthOrgScale;
                    RENVANEXInvoker.Invoke(new MethodInvoker(() =>
                    {
                        // contentBottom is the cumulative bottom of this content element,
                        // pageHeight × (n + 1). Example with pageHeight 1000, realZoomRatio 1 and
                        // images 800 tall: element 0 takes image 0 (800) and image 1 (1600, 600
                        // over), so element 1 starts at offset −200 with image 1 again.
                        double contentBottom = pageHeight * (contentElementCount + 1);
                        do
                        {
                            DetailContentElement detailElement = this.detailElementCache[detailElementIndex];
                            BitmapSource detailSource;
                            // A page without a proxy source keeps whatever Source its detail
                            // element already has and is sized to one full page height.
                            if (!this.sourceDictionary.TryGetValue(detailElementIndex, out detailSource))
                            {
                                detailElement.SourceFixWidth = this.sourceWidth;
                                detailElement.SourceFixHeight = pageHeight;
                            }
                            else
                            {
                                detailElement.Source = detailSource;
                                detailElement.SourceFixWidth = this.sourceWidth;
                                detailElement.SourceFixHeight = detailSource.Height;
                            }
                            double currentDetailHeight = detailElement.SourceFixHeight * realZoomRatio;
                            currentDetailElementList.Add(detailElement);
                            contentElement.AddDetailContent(detailElement);
                            detailSourceHeight += currentDetailHeight;
                            // An image that ends exactly at the boundary is finished, so the next
                            // content element starts with the following image.
                            if (detailSourceHeight == contentBottom)
                            {
                                detailElementIndex++;
                                return;
                            }
                            if (detailSourceHeight > contentBottom)
                            {
                                double overflowHeight = detailSourceHeight - contentBottom;
                                nextOffsetHeight = -(currentDetailHeight - overflowHeight);
                                detailSourceHeight -= currentDetailHeight;
                                return;
                            }
                            detailElementIndex++;
                        }
                        while (detailElementIndex < this.sourceCompretedDictionary.Count);
                    }));

                    pageElement.IsProxy = false;

                    if (!pageElement.ContentSourceList.Contains(contentElement))
                    {
                        pageElement.ContentSourceList.Add(contentElement);
                    }
                    contentElementCount++;
                }
                activePageElementList.Add(pageElement);
            }
            // Sheets not touched in this pass are removed, and the remaining sheets get this
            // pass's sheet count as TotalPageCount.
            int proxyTotalPageCount = activePageElementList.Count;
            PageElement[] allPageElementist = pData.GetAllPages();
            foreach (PageElement element in allPageElementist)
            {
                if (!activePageElementList.Contains(element))
                {
                    pData.RemovePage(element);
                }
                else
                {
                    element.TotalPageCount = proxyTotalPageCount;
                }
            }
            this.previewData = pData;
            return pData;
        }

        /// <summary>
        /// プロキシデータからプレビューを作成するメソッド
        /// </summary>
        /// <param name="information">プリンター情報</param>
        /// <param name="zoomRatio">倍率</param>
        /// <param name="index">対象のインデックス</param>
        public PreviewData GetPreviewDataFromProxy(PrinterInformation information, double zoomRatio, int index)
        {
            if (zoomRatio == 0)
            {
                return new PreviewData();
            }

            Thickness hardMargin, optionMargin, contentMargin;
            this.GetMargins(printerInformation, out hardMargin, out optionMargin, out contentMargin, this.currentViewZoomRatio);

            double pageWidth, pageHeight, pageWidthOrgScale;
            if (printerInformation.Direction == PrinterInformation.PrintDirection.Portrait)
            {
                pageWidth = this.printerInformation.SettingPrintTicket.PageMediaSize.Width.Value * this.currentViewZoomRatio
                    - hardMargin.Left - hardMargin.Right - optionMargin.Left - optionMargin.Right - contentMargin.Left - contentMargin.Right;
                pageHeight = this.printerInformation.SettingPrintTicket.PageMediaSize.Height.Value * this.currentViewZoomRatio
                    - hardMargin.Top - hardMargin.Bottom - optionMargin.Top - optionMargin.Bottom - contentMargin.Top - contentMargin.Bottom;
                pageWidthOrgScale = this.printerInformation.SettingPrintTicket.PageMediaSize.Width.Value * this.currentViewZoomRatio
                    - hardMargin.Left - hardMargin.Right;
            }
            else
            {
                pageWidth = this.printerInformation.SettingPrintTicket.PageMediaSize.Height.Value * this.currentViewZoomRatio
                    - hardMargin.Left - hardMargin.Right - optionMargin.Left - optionMargin.Right - contentMargin.Left - contentMargin.Right;
                pageHeight = this.printerInformation.SettingPrintTicket.PageMediaSize.Width.Value * this.currentViewZoomRatio
                    - hardMargin.Top - hardMargin.Bottom - optionMargin.Top - optionMargin.Bottom - contentMargin.Top - contentMargin.Bottom;
                pageWidthOrgScale = this.printerInformation.SettingPrintTicket.PageMediaSize.Height.Value * this.currentViewZoomRatio
                    - hardMargin.Left - hardMargin.Right;
            }

            int columnWidth = printerInformation.PrintColumn;
            PreviewData pData;
            if (this.previewData != null)
            {
                pData = this.previewData;
            }
            else
            {
                pData = new PreviewData();
            }
            // The proxy placeholder is built once per creation pass, because resetCreationProcess
            // clears its Source. It is loadingSource scaled to one column width; for example,
            // 360.44 / 500 gives about 0.721.
            if (this.proxyDetailElement.Source == null)
            {
                double proxyScale = (pageWidth - this.layoutMargin * xDpi / 100 * (columnWidth - 1)) / columnWidth / this.loadingSource.PixelWidth;
                TransformedBitmap source = new TransformedBitmap(this.loadingSource, new ScaleTransform(proxyScale, proxyScale));

                source.Freeze();

                this.proxyDetailElement.SourceFixWidth = (pageWidth - this.layoutMargin * xDpi / 100 * (columnWidth - 1)) / columnWidth;
                this.proxyDetailElement.SourceFixHeight = pageHeight;

                this.proxyDetailElement.Source = source;
            }
            bool isAdded = false;
            // A missing sheet is created here, but it is added to pData only at the end.
            PageElement element = pData.GetPageElementByPageNumber(index / columnWidth);
            if (element == null)
            {
                element = new PageElement();
                isAdded = true;
            }
            // The filling below runs only while the sheet is marked IsProxy. UpdatePreviewData and
            // UpdatePreviewDataToProxy set IsProxy to false on the sheets they build, so those
            // sheets are left unchanged.
            if (element.IsProxy)
            {
                element.IsFooterEnabled = this.optionData.ShouldPrintAddressAndDate;
                element.IsHeaderEnabled = this.optionData.ShouldTitleAndPageNumber;

                // TotalPageCount counts the sheets produced so far from finishedXpsPageCount; for
                // example, 3 pages in 2 columns give 2.
                element.TotalPageCount = (int)Math.Ceiling((double)this.finishedXpsPageCount / (double)columnWidth);
                // PageNumber truncates index / columns; for example, index 3 with 2 columns gives
                // 1.
                element.PageNumber = (int)((double)index / (double)columnWidth);
                element.TargetUrl = ApplicationConfigurations.PreviewUrl;
                element.Title = ApplicationConfigurations.PreviewTitle;

                element.HardMargin = new Thickness(hardMargin.Left, hardMargin.Top, hardMargin.Right, hardMargin.Bottom);
                element.OptionMargin = new Thickness(optionMargin.Left, optionMargin.Top, optionMargin.Right, optionMargin.Bottom);
                element.ContentMargin = new Thickness(contentMargin.Left, contentMargin.Top, contentMargin.Right, contentMargin.Bottom);
                element.FixedWidth = pageWidthOrgScale;

                ContentElement contentElement = this.elementCache[index];

                Thickness cMargin = new Thickness(0, 0, 0, 0);

                contentElement.OffsetMargin = cMargin;
                contentElement.SourceFixWidth = (pageWidth - this.layoutMargin * xDpi / 100 * (columnWidth - 1)) / columnWidth;
                contentElement.SourceFixHeight = pageHeight;
                contentElement.SubMarginWidth = 0;
                // The shared proxyDetailElement is added to the content element, and the content
                // element is added to the sheet once, inside RENVANEXInvoker.Invoke.
                RENVANEXInvoker.Invoke(new MethodInvoker(() =>
                {
                    contentElement.AddDetailContent(this.proxyDetailElement);

                    if (!element.ContentSourceList.Contains(contentElement))
                    {
                        element.ContentSourceList.Add(contentElement);
                    }
                }));

            }
            if (isAdded)
            {
                pData.AddPage(element);
            }

            this.updateProxyPageInformation();
            this.previewData = pData;
            return pData;
        }

        /// <summary>
        /// プレビューデータを空白として取得するメソッド
        /// </summary>
        /// <param name="information">プリンターメソッド</param>
        /// <param name="zoomRatio">倍率</param>
        /// <param name="pageCount">ページ数</param>
        public PreviewData GetPreviewDataEmpty(PrinterInformation information, double zoomRatio, int pageCount)
        {
            // A zero zoom falls back to 1 here, while the other builders return empty data for it.
            if (zoomRatio == 0)
            {
                zoomRatio = 1;
            }
            // Also stores information as the current printer settings, which later builders read
            // through this.printerInformation.
            this.printerInformation = information;

            Thickness hardMargin, optionMargin, contentMargin;
            this.GetMargins(printerInformation, out hardMargin, out optionMargin, out contentMargin, zoomRatio);

            double pageWidth, pageHeight, pageWidthOrgScale;
            if (printerInformation.Direction == PrinterInformation.PrintDirection.Portrait)
            {
                pageWidth = this.printerInformation.SettingPrintTicket.PageMediaSize.Width.Value * zoomRatio
                    - hardMargin.Left - hardMargin.Right - optionMargin.Left - optionMargin.Right - contentMargin.Left - contentMargin.Right;
                pageHeight = this.printerInformation.SettingPrintTicket.PageMediaSize.Height.Value * zoomRatio
                    - hardMargin.Top - hardMargin.Bottom - optionMargin.Top - optionMargin.Bottom - contentMargin.Top - contentMargin.Bottom;
                pageWidthOrgScale = this.printerInformation.SettingPrintTicket.PageMediaSize.Width.Value * zoomRatio
                    - hardMargin.Left - hardMargin.Right;
            }
            else
            {
                pageWidth = this.printerInformation.SettingPrintTicket.PageMediaSize.Height.Value * zoomRatio
                    - hardMargin.Left - hardMargin.Right - optionMargin.Left - optionMargin.Right - contentMargin.Left - contentMargin.Right;
                pageHeight = this.printerInformation.SettingPrintTicket.PageMediaSize.Width.Value * zoomRatio
                    - hardMargin.Top - hardMargin.Bottom - optionMargin.Top - optionMargin.Bottom - contentMargin.Top - contentMargin.Bottom;
                pageWidthOrgScale = this.printerInformation.SettingPrintTicket.PageMediaSize.Height.Value * zoomRatio
                    - hardMargin.Left - hardMargin.Right;
            }

            int columnWidth = this.printerInformation.PrintColumn;
            PreviewData pData = new PreviewData();
            // The loop advances by columnWidth per sheet: i += columnWidth − 1 plus the loop's own
            // i++. Example: 5 pages in 2 columns visit i = 0, 2, 4, giving 3 sheets numbered
            // ceil(i / 2) = 0, 1, 2.
            for (int i = 0; i < pageCount; i++)
            {
                PageElement pageElement = new PageElement();
                pageElement.IsFooterEnabled = this.optionData.ShouldPrintAddressAndDate;
                pageElement.IsHeaderEnabled = this.optionData.ShouldTitleAndPageNumber;

                pageElement.TotalPageCount = (int)Math.Ceiling((double)pageCount / (double)columnWidth);
                pageElement.PageNumber = (int)Math.Ceiling((double)i / (double)columnWidth);
                pageElement.TargetUrl = ApplicationConfigurations.PreviewUrl;
                pageElement.Title = ApplicationConfigurations.PreviewTitle;

                pageElement.HardMargin = new Thickness(hardMargin.Left, hardMargin.Top, hardMargin.Right, hardMargin.Bottom);
                pageElement.OptionMargin = new Thickness(optionMargin.Left, optionMargin.Top, optionMargin.Right, optionMargin.Bottom);
                pageElement.ContentMargin = new Thickness(contentMargin.Left, contentMargin.Top, contentMargin.Right, contentMargin.Bottom);
                pageElement.FixedWidth = pageWidthOrgScale;

                // Every sheet shares the single emptyContent and emptyDetailContent instances,
                // which the creation thread creates. Each iteration clears the shared content and
                // re-adds the same detail element.
                ContentElement contentElement = this.emptyContent;
                contentElement.ClearDetailContent();
                contentElement.SourceFixHeight = pageHeight;
                contentElement.SourceFixWidth = pageWidth;
                contentElement.ZoomRatio = 1;

                DetailContentElement detailElement = this.emptyDetailContent;
                detailElement.SourceFixHeight = pageHeight;
                // The detail element spans all columns, pageWidth × columnWidth, and shows the
                // blank loadingSource created by Initialize.
                detailElement.SourceFixWidth = pageWidth * columnWidth;
                detailElement.Source = this.loadingSource;

                contentElement.AddDetailContent(detailElement);
                pageElement.ContentSourceList.Add(contentElement);
                pData.AddPage(pageElement);
                i += columnWidth - 1;
            }
            return pData;
        }
        #endregion

        #region 関数
        /// <summary>
        /// プロキシページの情報を修正するメソッド
        /// </summary>
        private void updateProxyPageInformation()
        {
            // Sets TotalPageCount to ceil(finishedXpsPageCount / columns) on every existing sheet.
            // It is called after a creation pass's page loop and from GetPreviewDataFromProxy.
            if (this.previewData != null)
            {
                PageElement[] pageElements = this.previewData.GetAllPages();
                foreach (PageElement element in pageElements)
                {
                    element.TotalPageCount = (int)Math.Ceiling((double)this.finishedXpsPageCount / (double)this.printerInformation.PrintColumn);
                }
            }
        }

        /// <summary>
        /// マージンを取得するメソッド
        /// </summary>
        /// <param name="information">プリンター情報</param>
        /// <param name="hard">ハードマージン</param>
        /// <param name="option">オプションマージン</param>
        /// <param name="content">コンテンツマージン</param>
        /// <param name="zoomRatio">倍率</param>
        public void GetMargins(PrinterInformation information, out Thickness hard, out Thickness option, out Thickness content, double zoomRatio = 1)
        {
            // A header band of optionMarginHeight (18) is reserved at the top and a footer band at
            // the bottom, each only when its option is on. The bands are scaled by zoom but not by
            // dpi.
            double optionMarginTop = 0;
            double optionMarginBottom = 0;
            if (optionData.ShouldTitleAndPageNumber)
            {
                optionMarginTop = this.optionMarginHeight;
            }
            if (optionData.ShouldPrintAddressAndDate)
            {
                optionMarginBottom = this.optionMarginHeight;
            }

            // Hard margins are converted with zoom × dpi / 100; at 96 dpi and zoom 1, a value of
            // 10 becomes 9.6.
            hard = new Thickness(hardMargin.Left * zoomRatio * xDpi / 100, hardMargin.Top * zoomRatio * yDpi / 100, hardMargin.Right * zoomRatio * xDpi / 100, hardMargin.Bottom * zoomRatio * yDpi / 100);
            option = new Thickness(0, optionMarginTop * zoomRatio, 0, optionMarginBottom * zoomRatio);
            // The content margin is what remains of the printer's requested margin after the hard
            // and option margins are subtracted. Example at 96 dpi and zoom 1: requested top 100
            // becomes 96; hard top 10 becomes 9.6; with the header on, content top = 96 − 9.6 − 18
            // = 68.4.
            content = new Thickness(information.LeftMargin * zoomRatio * xDpi / 100 - hard.Left - option.Left,
                information.TopMargin * zoomRatio * yDpi / 100 - hard.Top - option.Top,
                information.RightMargin * zoomRatio * xDpi / 100 - hard.Right - option.Right,
                information.BottomMargin * zoomRatio * yDpi / 100 - hard.Bottom - option.Bottom);
            // Negative remainders become 0. When the hard and option margins exceed the requested
            // margin, the total margin is therefore larger than requested.
            content.Left = content.Left < 0 ? 0 : content.Left;
            content.Top = content.Top < 0 ? 0 : content.Top;
            content.Right = content.Right < 0 ? 0 : content.Right;
            content.Bottom = content.Bottom < 0 ? 0 : content.Bottom;
        }

        /// <summary>
        /// 印刷用XPSを倍率100％で印刷した場合に余白上黄色ならない最大の拡縮率を計算するメソッド
        /// </summary>
        /// <param name="information">プリンター情報</param>
        public double CalcFitRatio(PrinterInformation information)
        {
            // Also replaces the stored printerInformation, which later builders read.
            printerInformation = information;
            double ratio = 1;

            string xpsFilePath = dataFolderPath + "\\0-0.xps";

            FileInfo xpsInfo = new FileInfo(xpsFilePath);
            // Returns 1 when the base XPS is missing.
            if (!xpsInfo.Exists)
            {
                return ratio;
            }

            int xpsOriginalWidth = (int)this.baseXpsSize.Width;
            int xpsOriginalHeight = (int)this.baseXpsSize.Height;
            Thickness hardMargin, optionMargin, contentMargin;
            this.GetMargins(printerInformation, out hardMargin, out optionMargin, out contentMargin, 1);

            double pageWidth, pageHeight;
            if (printerInformation.Direction == PrinterInformation.PrintDirection.Portrait)
            {
                pageWidth = this.printerInformation.SettingPrintTicket.PageMediaSize.Width.Value
                    - hardMargin.Left - hardMargin.Right - optionMargin.Left - optionMargin.Right - contentMargin.Left - contentMargin.Right;
                pageHeight = this.printerInformation.SettingPrintTicket.PageMediaSize.Height.Value
                    - hardMargin.Top - hardMargin.Bottom - optionMargin.Top - optionMargin.Bottom - contentMargin.Top - contentMargin.Bottom;
            }
            else
            {
                pageWidth = this.printerInformation.SettingPrintTicket.PageMediaSize.Height.Value
                    - hardMargin.Left - hardMargin.Right - optionMargin.Left - optionMargin.Right - contentMargin.Left - contentMargin.Right;
                pageHeight = this.printerInformation.SettingPrintTicket.PageMediaSize.Width.Value
                    - hardMargin.Top - hardMargin.Bottom - optionMargin.Top - optionMargin.Bottom - contentMargin.Top - contentMargin.Bottom;
            }
            // The smaller of the width and height ratios makes the whole source fit on one page.
            // Example: content 736 × 1040 and source 1000 × 2000 give min(0.736, 0.52) = 0.52.
            double ratioW = pageWidth / xpsOriginalWidth;
            double ratioH = pageHeight / xpsOriginalHeight;
            ratio = ratioW < ratioH ? ratioW : ratioH;
            return ratio;
        }

        /// <summary>
        /// 指定したインデックスのPNG作成が完了しているかを検査するメソッド
        /// </summary>
        /// <param name="indexes">インデックス</param>
        /// <returns>完了している場合はTrue、完了していない場合はFalse</returns>
        public bool AreFinishedCreationPng(int[] indexes)
        {
            lock (this.finishedPngIndexList)
            {
                // Returns true at once when every page is finished. Otherwise every requested
                // index must be in the list, and an empty array also returns true.
                if (this.finishedPngIndexList.Count == this.totalPageCount)
                    return true;
                foreach (int i in indexes)
                {
                    if (!this.finishedPngIndexList.Contains(i))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 破棄処理を行うメソッド
        /// </summary>
        public void Dispose()
        {
            bool isDisposing = false;
            // The flag is flipped under disposeLock, so only the first call stops the threads, and
            // the event callbacks that test isDisposed under the same lock cannot fire afterwards.
            lock (this.disposeLock)
            {
                if (!this.isDisposed)
                {
                    this.isDisposed = true;
                    isDisposing = true;
                }
            }
            if (isDisposing)
            {
                // Each thread is signaled and given up to threadEndTimeout (2000 ms) to exit, so
                // Dispose can block for about 8 seconds in total. If Initialize never ran, all
                // four thread references are null and nothing is waited on.
                this.endProxyCreationThreadProc();
                this.endPngCreationThreadProc();
                this.endCreationThreadProc();
                this.endUpdateImageThreadProc();
            }
        }

        /// <summary>
        /// Applies the same six margin values to every sheet of the stored preview; the Xps* values
        /// are the print-side margins. Does nothing when no preview has been built.
        /// </summary>
        public void UpdateMargin(Thickness hard, Thickness option, Thickness content,
            Thickness xpsHard, Thickness xpsOption, Thickness xpsContent)
        {
            if (this.previewData != null)
            {
                PageElement[] pageElements = this.previewData.GetAllPages();
                foreach (PageElement element in pageElements)
                {
                    element.HardMargin = hard;
                    element.OptionMargin = option;
                    element.ContentMargin = content;

                    element.XpsHardMargin = xpsHard;
                    element.XpsOptionMargin = xpsOption;
                    element.XpsContentMargin = xpsContent;
                }
            }
        }

        #endregion
    }
}
