/*
 * Runs the print-preview window. On first render it creates a PreviewDataManager for the data
 * folder and loads the printer settings and margins. It then either prints at once (direct-print
 * mode, with the window made invisible) or starts building the preview in the background. Toolbar,
 * zoom popup, canvas and window-message events all feed one cycle: change
 * printerConfig.PrinterInfo, recompute margins with GetMargins and push them to canvasMain, show
 * the loading animation, then call BeginCreatePreviewData. The manager's events pull per-page
 * PreviewData into currentPreviewData, refresh toolbar and canvas, hide the animation and request
 * PNGs for visible pages. Printing, whether immediate or held until all PNGs exist, ends by
 * closing the window; Closing saves settings and, outside debug mode, deletes the data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using TalvoNo.Utility;
using PrintSettingsWindow = TalvoNo.Utility.PrintSettingsWindow;

namespace TalvoNo.Preview
{
    /// <summary>
    /// PreviewApplicationMainWindow の概要の説明です
    /// </summary>
    internal partial class PreviewApplicationMainWindow : Window
    {
        #region "Field"

        /// <summary>
        /// Height of one toolbar row. MainWindowSizeChanged and panelLoading_SizeChanged multiply
        /// it by the row count from RecalcToolbarLine, so two rows give a 68-unit toolbar and a
        /// 68-unit top margin for viewerBase.
        /// </summary>
        private const int toolbarHeight = 34;

        /// <summary>プリントドライバ設定</summary>
        private PrinterConfigurator printerConfig;

        /// <summary>ページ設定</summary>
        private System.Drawing.Printing.PageSettings pageSettings;

        /// <summary>プレビューデータの管理</summary>
        private PreviewDataManager previewDataManager;

        /// <summary>プレビュー表示データ</summary>
        private PreviewData currentPreviewData = new PreviewData();

        /// <summary>フィットモード時の計算された画像Zoom値</summary>
        private double fitScale;

        /// <summary>SizeChangedイベント前のウィンドウ幅</summary>
        private double beforeActualWidth;
        /// <summary>SizeChangedイベント前のウィンドウ高さ</summary>
        private double beforeActualHeight;
        /// <summary>
        /// True between WM_ENTERSIZEMOVE and WM_EXITSIZEMOVE, but only when one of the four
        /// fit-type zoom modes is active. While it is set, viewerBase_SizeChanged returns at once,
        /// so the preview is rebuilt once when the drag ends rather than for every size along the
        /// way.
        /// </summary>
        private bool sizeChanging;

        /// <summary>印刷倍率</summary>
        private int printZoom = 1;

        /// <summary>ローディング表示タイマー</summary>
        private System.Windows.Threading.DispatcherTimer progTimer;
        /// <summary>
        /// Index 0 to 7 of the loading image currently shown. progTimer_Tick advances it and wraps
        /// it, and ShowLoadingImage(false) puts it back to 0 when the timer stops.
        /// </summary>
        private int progIndex = 0;

        /// <summary>
        /// Set once the starting zoom mode has been chosen (SetPageViewMode, or the non-SimplePage
        /// path of ContentRendered). Until then toolbar_ViewZoomingChangingRequired only passes the
        /// mode to the canvas and starts no regeneration.
        /// </summary>
        private bool isInitializedPageViewModel = false;
        /// <summary>
        /// Makes previewDataManager_PageCountFixed skip clearCanvas on its first call only. Every
        /// later page-count report empties the canvas to the new count before the pages are fetched
        /// again.
        /// </summary>
        private bool updateFirstTime = true;

        /// <summary>
        /// Set to 0 by ShowLoadingImage(true), to the reported index by XpsPageUpdated, and to
        /// TotalPageCount + 1 after blank pages are removed. checkAndHoldPrint reads zero as "pages
        /// not yet pulled from the proxy" and fetches every page before printing.
        /// </summary>
        private int pageCount = 0;
        /// <summary>
        /// Sheet row of the last updated page: the page index divided by PrintColumn. For example,
        /// page 5 with two columns gives row 2. ShowLoadingImage(true) resets it.
        /// </summary>
        private int pageIndex = 0;
        /// <summary>
        /// Set by a toolbar page jump so the scroll it causes does not write the page back into
        /// toolbar.CurrentPageIndex. updateCurrentVisiblePageNumber consumes it once and clears it.
        /// </summary>
        private bool updatePageFromToolbar = false;
        /// <summary>
        /// Set when the user confirmed printing while the pages were not yet printable.
        /// checkAndHoldPrint prints and closes once CreatedAllPng fires, then clears it.
        /// </summary>
        private bool isPrintWaiting = false;
        /// <summary>
        /// Parsed once in the constructor. It chooses between the DirectPrint, SimplePage and
        /// SimpleClip paths and the default path in the constructor, ContentRendered,
        /// ShowLoadingImage and DirectPrint.
        /// </summary>
        private PreviewType previewType = PreviewType.Unknown;
        /// <summary>
        /// Records that the XPS-complete message came before previewDataManager existed. The end of
        /// winMainPreview_ContentRendered then calls UpdatePreviewData itself, so the message is
        /// not lost.
        /// </summary>
        private bool completeCreateXps = false;
        /// <summary>
        /// This window's HwndSource. windowProc is hooked into it in SourceInitialized, once a
        /// native handle exists.
        /// </summary>
        private HwndSource receivingSource;
        #endregion

        #region "Win32 API Constants
        /// <summary>
        /// Standard Win32 message numbers watched by windowProc. Non-client clicks and activation
        /// changes close the zoom popup, and the enter/exit size-move pair brackets an interactive
        /// resize.
        /// </summary>
        private const uint WM_NCLBUTTONDOWN = 0xA1;
        private const uint WM_NCACTIVATE = 0x86;
        private const uint WM_ENTERSIZEMOVE = 0x231;
        private const uint WM_EXITSIZEMOVE = 0x232;
        /// <summary>
        /// Application-defined message that windowProc treats as "XPS output complete".
        /// SourceInitialized adds it to the window's message filter so it passes the UIPI filter,
        /// and Closing removes it again.
        /// </summary>
        private const uint WM_HP_ONEVENT_COMPLETE_CREATE_XPS = 0x400 + 170;
        #endregion

        #region "Event"

        #region "初期化"
        /// <summary>
        /// AllowsTransparency can only be set before the window is first shown, so direct-print
        /// mode is set up here in the constructor. The window becomes borderless, fully
        /// transparent, absent from the taskbar and not activated, so it can lay out and print
        /// pages without appearing.
        /// </summary>
        public PreviewApplicationMainWindow()
        {
            this.previewType = PreviewType.Parse(ApplicationConfigurations.ApplicationDetailTypeString);

            this.InitializeComponent();
            if (this.previewType == PreviewType.DirectPrint)
            {
                this.WindowStyle = System.Windows.WindowStyle.None;
                this.AllowsTransparency = true;
                this.Opacity = 0.0;
                this.ShowInTaskbar = false;
                this.ShowActivated = false;
            }
        }
        #endregion

        #region "倍率計算後発生"
        /// <summary>
        /// 倍率計算後発生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void previewDataManager_PageSizeRatioDecided(object sender, PageSizeRatioDecidedEventArgs e)
        {
            // The ratio is a fraction, so 0.85 gives printZoom 85. The ScaleValueChanged handler
            // is removed while ScaleValue and DefaultScaleValue are set, so this change made in
            // code does not run previewZoomWindow_ScaleValueChanged and rebuild the preview. It is
            // attached again afterwards.
            this.printZoom = (int)(e.Ratio * 100);
            this.previewZoomWindow.ScaleValueChanged -= new EventHandler(this.previewZoomWindow_ScaleValueChanged);
            this.previewZoomWindow.ScaleValue = this.printZoom;
            this.previewZoomWindow.DefaultScaleValue = (int)(e.Ratio * 100);
            this.previewZoomWindow.ScaleValueChanged += new EventHandler(this.previewZoomWindow_ScaleValueChanged);
        }

        #endregion

        #region "プレビュー画像の設定"
        /// <summary>
        /// プレビュー画像の設定(プロキシー側を更新する)。
        /// </summary>
        private void updatePreviewDataToProxy()
        {
            // The ratio is fitScale in fit mode, otherwise the popup percentage as a fraction (120
            // becomes 1.2). The manager returns new PreviewData that replaces currentPreviewData,
            // so callers must refresh the toolbar and canvas afterwards.
            double ratio = 1.0;
            if (this.toolbar.FitEnabled)
            {
                ratio = this.fitScale;
            }
            else
            {
                ratio = this.previewZoomWindow.ScaleValue / 100.0;
            }

            this.currentPreviewData = this.previewDataManager.UpdatePreviewDataToProxy(this.printerConfig.PrinterInfo, ratio);
        }

        /// <summary>
        /// Same ratio rule as updatePreviewDataToProxy, but fetches a single page index. The
        /// PageCountFixed, XpsPageUpdated and checkAndHoldPrint paths call it for each page below a
        /// reported count.
        /// </summary>
        private void updatePreviewDataFromProxy(int index)
        {
            double ratio = 1.0;
            if (this.toolbar.FitEnabled)
            {
                ratio = this.fitScale;
            }
            else
            {
                ratio = this.previewZoomWindow.ScaleValue / 100.0;
            }

            this.currentPreviewData = this.previewDataManager.GetPreviewDataFromProxy(this.printerConfig.PrinterInfo, ratio, index);
        }
        
        /// <summary>
        /// Reached from the XPS-complete message through UpdatePreviewData. If the base XPS size
        /// cannot be found, the window closes. Otherwise the starting zoom mode is chosen from
        /// paper and content size, and the flag that lets later zoom changes regenerate is set.
        /// Generation starts only if the first XPS file exists; IsExistXpsFile closes the window
        /// when it does not.
        /// </summary>
        private void initializePreviewData()
        {
            if(!previewDataManager.SetBaseXpsSize())
            {
                this.Close();
                return;
            }

            this.SetPageViewMode();

            this.isInitializedPageViewModel = true;
            if (!this.IsExistXpsFile()) return;
            this.previewDataManager.BeginCreatePreviewData(
                this.printerConfig.PrinterInfo,
                this.canvasMain.GetPageZoomRatio());
        }
        #endregion

        #region "ツールバー更新"
        /// <summary>
        /// Copies the column count and direction from the printer settings, and the page count of
        /// currentPreviewData, to the toolbar. Callers run it after currentPreviewData is replaced.
        /// </summary>
        private void updateToolBar()
        {
            this.toolbar.PrintColumn = this.printerConfig.PrinterInfo.PrintColumn;
            this.toolbar.PrintDirection = this.printerConfig.PrinterInfo.Direction;
            this.toolbar.TotalPageCount = this.currentPreviewData.GetPageCount();
        }
        #endregion

        #region "メインキャンバス更新"
        private void updateMainCanvas()
        {
            this.canvasMain.UpdatePreviewData(this.currentPreviewData);
        }

        /// <summary>
        /// The toolbar mode is applied to the canvas first and the resulting page zoom ratio read
        /// back afterwards. The ratio depends on the mode just set, so reversing the two steps
        /// would show a stale value.
        /// </summary>
        private void updateMainCanvasViewZoomMode()
        {
            PageViewZoomMode viewMode = this.toolbar.ViewZoomMode;

            this.canvasMain.UpdateZoomMode(viewMode);

            this.toolbar.ViewZoom = this.canvasMain.GetPageZoomRatio();
        }
        #endregion

        #region "Loaded/Initialized/SizeChanged/Closetimer_Event"
        /// <summary>
        /// Loaded時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void winMainPreview_Loaded(object sender, RoutedEventArgs e)
        {
            // Nearest-neighbour scaling for this window's tree means scaled preview bitmaps are
            // resampled by pixel copying, not interpolation. ControlLoaded is hooked here so the
            // toolbar row layout is worked out again once the toolbar has loaded.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            toolbar.ControlLoaded += new EventHandler<EventArgs>(this.toolbar_ControlLoaded);
        }

        #endregion

        #region "Event-PreviewDataManager/ビューコンボ/領域/拡大/レイアウト/オプション設定/ページ設定/おもて/うら/印刷"
        #region "clearCanvas"
        /// <summary>
        /// Replaces currentPreviewData with pageCount empty pages at the current canvas zoom and
        /// redraws. PageCountFixed uses it when the count changes, and ContentRendered uses it with
        /// one page for SimpleClip or debug.
        /// </summary>
        private void clearCanvas(int pageCount)
        {
            //プロキシー側のPreviewDataを更新する。
            this.currentPreviewData = this.previewDataManager.GetPreviewDataEmpty(
                this.printerConfig.PrinterInfo,
                this.canvasMain.GetPageZoomRatio(),
                pageCount);

            this.updateMainCanvas();
        }
        #endregion

        #region "DragMarginChanged"
        /// <summary>
        /// Returns early when all four dragged margins equal the stored ones, so a drag that ends
        /// where it began starts no regeneration.
        /// </summary>
        private void canvasMain_DragMarginChanged(object sender, DragMarginChangedEventArgs e)
        {
            if ((this.printerConfig.PrinterInfo.LeftMargin == e.PrintMargin.Left)
                && (this.printerConfig.PrinterInfo.TopMargin == e.PrintMargin.Top)
                && (this.printerConfig.PrinterInfo.RightMargin == e.PrintMargin.Right)
                && (this.printerConfig.PrinterInfo.BottomMargin == e.PrintMargin.Bottom))
            {
                return;
            }

            // Update Margin setting.
            this.printerConfig.PrinterInfo.LeftMargin = e.PrintMargin.Left;
            this.printerConfig.PrinterInfo.TopMargin = e.PrintMargin.Top;
            this.printerConfig.PrinterInfo.RightMargin = e.PrintMargin.Right;
            this.printerConfig.PrinterInfo.BottomMargin = e.PrintMargin.Bottom;

            // Once the new margins are stored, the canvas direction is refreshed before
            // GetMargins, so the recomputed hard, view and work-area margins match the current
            // layout.
            this.canvasMain.UpdatePrintDirection(this.printerConfig.PrinterInfo);

            //! マージンをワークエリア(XpsPo)上で計算します。 //                
            Thickness newHardMarign, viewMargin, viewMarginWork;
            // GetMargins outputs (hard, view, work) but UpdateMargin takes (work, hard, view);
            // keep this argument order when editing. The loading animation is shown, which also
            // disables the toolbar, before changeFitMode restarts generation.
            this.previewDataManager.GetMargins(printerConfig.PrinterInfo, out newHardMarign, out viewMargin, out viewMarginWork);
            this.canvasMain.UpdateMargin(viewMarginWork, newHardMarign, viewMargin);
            ShowLoadingImage(true);
            this.changeFitMode(this.toolbar.FitEnabled);
        }
        #endregion

        #region "FitModeChangingRequired"
        /// <summary>
        /// FitModeChangingRequired
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolbar_FitModeChangingRequired(object sender, EventArgs e)
        {
            this.changeFitMode(this.toolbar.FitEnabled);
        }
        #endregion

        #region "changeFitMode"
        /// <summary>
        /// changeFitMode(fitModeEnabled)
        /// </summary>
        /// <param name="fitModeEnabled"></param>
        private void changeFitMode(bool fitModeEnabled)
        {
            // Fit mode computes a ratio from the printer settings, stores it in fitScale, mirrors
            // it in the popup and regenerates with that explicit ratio. Leaving fit mode sets
            // fitScale to 0 and regenerates using only the canvas zoom ratio.
            if (fitModeEnabled)
            {
                //倍率計算
                double tempRatio = this.previewDataManager.CalcFitRatio(this.printerConfig.PrinterInfo);
                // 小数第4位以下切り捨て
                tempRatio = Math.Floor(tempRatio * 1000) / 1000;
                // Example: a computed 0.84567 is floored to 0.845 above. Anything below 0.05 is
                // raised to 0.05, so the fit ratio never reaches zero or near zero.
                if (tempRatio < 0.05)
                {
                    tempRatio = 0.05;
                }
                this.fitScale = tempRatio;
                // The cast truncates, so 0.845 shows as 84 in the popup while fitScale keeps the
                // finer 0.845 used for generation.
                this.previewZoomWindow.ScaleValue = (int)(tempRatio * 100);

                // The loading state is entered before the existence check. If the first XPS file
                // is missing, IsExistXpsFile closes the window and generation is never started.
                ShowLoadingImage(true);
                //ページ数詳細チェックなし
                if (!this.IsExistXpsFile()) return;
                this.previewDataManager.BeginCreatePreviewData
                (
                    this.printerConfig.PrinterInfo,
                    tempRatio,
                    this.canvasMain.GetPageZoomRatio(),
                    true
                );
            }
            else
            {
                // Zero marks fit mode as off. The ratio helpers then use the popup percentage,
                // because toolbar.FitEnabled is false.
                this.fitScale = 0;
                ShowLoadingImage(true);

                if (!this.IsExistXpsFile()) return;
                this.previewDataManager.BeginCreatePreviewData(
                this.printerConfig.PrinterInfo,
                this.canvasMain.GetPageZoomRatio());
            }
        }

        #endregion

        #region "LayoutChangingRequired"
        /// <summary>
        /// LayoutChangingRequired
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolbar_LayoutChangingRequired(object sender, EventArgs e)
        {
            // The toolbar's column count is copied into the printer settings before regeneration,
            // so the new layout uses it.
            this.printerConfig.PrinterInfo.PrintColumn = this.toolbar.PrintColumn;

            ShowLoadingImage(true);
            if (!this.IsExistXpsFile()) return;
            this.previewDataManager.BeginCreatePreviewData(
                this.printerConfig.PrinterInfo,
                this.canvasMain.GetPageZoomRatio());
        }
        #endregion

        #region "ScaleValueChanged"
        /// <summary>
        /// ScaleValueChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void previewZoomWindow_ScaleValueChanged(object sender, EventArgs e)
        {
            // Live preview while the popup is adjusted: currentPreviewData is recomputed from the
            // proxy at the new ratio without new XPS output, then toolbar and canvas are refreshed
            // and redrawn. toolbar_ShowZoomWindowRequired also calls it directly.
            this.updatePreviewDataToProxy();
            this.updateToolBar();
            this.updateMainCanvas();
            this.canvasMain.InvalidateVisual();
        }
        #endregion

        #region "EndZoomChanged"
        /// <summary>
        /// EndZoomChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void previewZoomWindow_EndZoomChanged(object sender, EventArgs e)
        {
            // ValueChange is read before the popup is hidden. With no change, only the toolbar
            // zoom button is unchecked. Otherwise printZoom takes the popup value and generation
            // restarts at that ratio with the explicit-ratio flag, and fitScale is cleared because
            // fit mode no longer applies. closePreviewZoomWindow also reaches this on outside
            // clicks.
            bool valueChange = this.previewZoomWindow.ValueChange;
            this.previewZoomWindow.Visibility = Visibility.Hidden;

            if (!valueChange)
            {
                this.toolbar.IsCheckedPrintZoom = false;
                return;
            }
            // 倍率ウインドウプレビュー変更
            this.printZoom = this.previewZoomWindow.ScaleValue;
            this.toolbar.IsCheckedPrintZoom = false;
            //ページ数詳細チェックなし
            if (!this.IsExistXpsFile()) return;
            this.previewDataManager.BeginCreatePreviewData(
              this.printerConfig.PrinterInfo,
              this.printZoom / 100.0,
              this.canvasMain.GetPageZoomRatio(),
              true);
            ShowLoadingImage(true);
            this.fitScale = 0;
        }
        #endregion

        #region "ShowZoomWindowRequired"
        /// <summary>
        /// ShowZoomWindowRequired
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolbar_ShowZoomWindowRequired(object sender, EventArgs e)
        {
            // Fit mode is switched off with FitModeChangingRequired detached, so clearing
            // FitEnabled does not run changeFitMode. If the fit ratio was below 10 percent (for
            // example fitScale 0.07), the popup is forced to 10, the live update is applied at
            // once, and SetInitialize is told about it through cancelToolbarEvent.
            bool cancelToolbarEvent = false;

            if (this.toolbar.FitEnabled)
            {
                this.toolbar.FitModeChangingRequired -= new System.EventHandler<System.EventArgs>(toolbar_FitModeChangingRequired);
                this.toolbar.FitEnabled = false;
                this.toolbar.FitModeChangingRequired += new System.EventHandler<System.EventArgs>(toolbar_FitModeChangingRequired);

                if (this.fitScale < 0.1)
                {
                    cancelToolbarEvent = true;
                    this.previewZoomWindow.ScaleValue = 10;
                    this.previewZoomWindow_ScaleValueChanged(previewZoomWindow, EventArgs.Empty);
                }
            }

            // StartScaleValue is the last confirmed print zoom, not the live fit ratio.
            this.previewZoomWindow.StartScaleValue = this.printZoom;

            this.previewZoomWindow.Visibility = Visibility.Visible;
            this.previewZoomWindow.SetInitialize(cancelToolbarEvent);

            this.previewZoomWindow.Focus();
        }
        #endregion

        #region "CheckAndPrintRequired"
        /// <summary>
        /// CheckAndPrintRequired
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolbar_CheckAndPrintRequired(object sender, EventArgs e)
        {
            // configurePrinterDriver(true) opens the dialog in print-execute mode and returns true
            // only when the dialog result is not false. The preview print counter is written, with
            // failures ignored, and the window is hidden. If pages are printable now, printing and
            // closing follow at once. Otherwise isPrintWaiting makes checkAndHoldPrint print when
            // CreatedAllPng fires.
            if (configurePrinterDriver(true))
            {
                try
                {
                    ApplicationConfigurations.WriteIniFile(IniKeyType.PrintCountPreview, 1);
                }
                catch { }
                this.Visibility = Visibility.Hidden;
                
                if (toolbar.IsPrintable)
                {
                    print();
                    Close();
                }
                else
                {
                    isPrintWaiting = true;
                }
            }
        }
        #endregion

        #region "PageChangingRequired"

        /// <summary>
        /// PageChangingRequired
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolbar_PageChangingRequired(object sender, EventArgs e)
        {
            // The flag is set before scrolling, so the ScrollChanged this causes does not
            // overwrite CurrentPageIndex. The offset is the page top minus PaperMargin plus 10:
            // page Y 1200 with PaperMargin 20 scrolls to 1190. A negative result leaves the scroll
            // position unchanged.
            this.updatePageFromToolbar = true;
            int page = this.toolbar.CurrentPageIndex;

            Point pagePos = canvasMain.GetPagePosition(page);

            double scrollOffset = pagePos.Y - canvasMain.PaperMargin + 10;

            if (scrollOffset >= 0)
            {
                this.viewerBase.ScrollToVerticalOffset(scrollOffset);
            }
        }

        #endregion

        #region "ViewZoomingChangingRequired"
        /// <summary>
        /// ViewZoomingChangingRequired
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolbar_ViewZoomingChangingRequired(object sender, EventArgs e)
        {
            // Before the first zoom-mode setup, only the canvas mode changes. After it, fit mode
            // recomputes its ratio through changeFitMode, and other modes regenerate at the popup
            // percentage. windowProc and viewerBase_SizeChanged also call this directly after a
            // resize.
            if (!this.isInitializedPageViewModel)
            {
                updateMainCanvasViewZoomMode();
                return;
            }
            
            this.updateMainCanvasViewZoomMode();
            if (this.toolbar.FitEnabled)
            {
                this.changeFitMode(this.toolbar.FitEnabled);
                return;
            }

            ShowLoadingImage(true);

            if (!this.IsExistXpsFile()) return;
            this.previewDataManager.BeginCreatePreviewData(
                this.printerConfig.PrinterInfo,
                this.previewZoomWindow.ScaleValue / 100.0,
                this.canvasMain.GetPageZoomRatio(),
                true);
        }
        #endregion

        #region "HelpViewingRequired"
        /// <summary>
        /// HelpViewingRequired
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolbar_HelpViewingRequired(object sender, EventArgs e)
        {
            this.viewHelp();
        }
        #endregion

        #region "PageDirectionChangingRequired"
        /// <summary>
        /// PageDirectionChangingRequired
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolbar_PageDirectionChangingRequired(object sender, EventArgs e)
        {
            // Does nothing if the printer no longer exists. The order is: direction, canvas
            // direction, the hard margin read again for the new orientation,
            // printerConfig.RotateMargin, then margins recomputed and pushed to the canvas, and
            // finally regeneration through changeFitMode.
            if (!PageSetupHelper.IsExistPrinter(this, printerConfig.PrinterInfo.PrinterName))
            {
                return;
            }
            printerConfig.PrinterInfo.Direction = toolbar.PrintDirection;
            canvasMain.UpdatePrintDirection(printerConfig.PrinterInfo);
            previewDataManager.HardMargin = PrinterConfigurator.GetHardMargin(printerConfig);
            this.printerConfig.RotateMargin();

            // Update printable area size.    
            Thickness newHardMarign, viewMargin, viewMarginWork;
            this.previewDataManager.GetMargins(printerConfig.PrinterInfo, out newHardMarign, out viewMargin, out viewMarginWork);
            this.canvasMain.UpdateMargin(viewMarginWork, newHardMarign, viewMargin); 
            this.changeFitMode(this.toolbar.FitEnabled);
        }

        /// <summary>
        /// Wraps the static PrinterConfigurator.GetHardMargin for the current configuration.
        /// InitPrintArea uses it to set the manager's hard margin.
        /// </summary>
        private System.Drawing.Printing.Margins getHardMargin()
        {
            System.Drawing.Printing.Margins newHardMargin = PrinterConfigurator.GetHardMargin(printerConfig);
            return newHardMargin;
        }
        #endregion

        #region "PageOptionConfigurationRequired"
        /// <summary>
        /// PageOptionConfigurationRequired
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolbar_PageOptionConfigurationRequired(object sender, EventArgs e)
        {
            // The dialog starts from the manager's current options. Only on OK does the edited
            // data replace them and get saved; any other result leaves options, margins and
            // preview untouched.
            PreviewOptionData initialData = this.previewDataManager.OptionData;

            PreviewOptionSettingWindow optionSetting = new PreviewOptionSettingWindow(initialData);
            optionSetting.Owner = this;
            
            bool? result = optionSetting.ShowDialog();

            if(result.HasValue && ((bool)result == true))
            {
                // 設定を更新します。//
                this.previewDataManager.OptionData = optionSetting.EditedData;
                this.previewDataManager.OptionData.SavePreviewOptionData();

                //オプションによって、印刷マージンを調整します。 //
                double topMargin = 0;
                double bottomMargin = 0;
                if (this.previewDataManager.OptionData.ShouldTitleAndPageNumber == true)
                {
                    topMargin = this.previewDataManager.OptionMarginHeight + this.previewDataManager.HardMargin.Top;
                }
                if (this.previewDataManager.OptionData.ShouldPrintAddressAndDate == true)
                {
                    bottomMargin = this.previewDataManager.OptionMarginHeight + this.previewDataManager.HardMargin.Bottom;
                }

                // Enabled option bands need the band height plus the hard margin. With band 20 and
                // hard top 5, a top margin of 12 is raised to 25. Margins that are already larger
                // are kept, so this step never shrinks them.
                if (this.printerConfig.PrinterInfo.TopMargin < topMargin)
                {
                    this.printerConfig.PrinterInfo.TopMargin = topMargin;
                }

                if (this.printerConfig.PrinterInfo.BottomMargin < bottomMargin)
                {
                    this.printerConfig.PrinterInfo.BottomMargin = bottomMargin;
                }

                ShowLoadingImage(true);

                //ページ数の調整ポイントを更新します。 //
                if (!this.IsExistXpsFile()) return;
                // The margin update and regeneration run only when the first XPS file exists.
                // Otherwise the window has already been closed by IsExistXpsFile.
                Thickness printMargin, viewMargin, viewMarginWork;
                this.previewDataManager.GetMargins(this.printerConfig.PrinterInfo, out printMargin, out viewMargin, out viewMarginWork);
                this.canvasMain.UpdateMargin(viewMarginWork, printMargin, viewMargin);

                this.previewDataManager.BeginCreatePreviewData(this.printerConfig.PrinterInfo, this.canvasMain.GetPageZoomRatio());
            }
        }
        #endregion

        #region "ViewHelp"
        /// <summary>
        /// viewHelp
        /// </summary>
        private void viewHelp()
        {
            // The help location is read from the HelpPath02 value under the configured HKLM key.
            // It is passed as the argument to the executable named in ApplicationConfigurations.
            // Disposing the Process releases only its handle; the started program keeps running.
            string rootPath = ApplicationConfigurations.HKLMRegistryRootPath;
            Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(rootPath);
            string helpPath = (string)regkey.GetValue("HelpPath02");                

            System.Diagnostics.Process helpProcess = new System.Diagnostics.Process();
            helpProcess.StartInfo = new System.Diagnostics.ProcessStartInfo(TalvoNo.Utility.ApplicationConfigurations.InternetExplorerFileName, helpPath);
            //説明書を表示
            helpProcess.Start();
            helpProcess.Dispose();
            helpProcess = null;
        }
        #endregion

        #region "Print"
        /// <summary>
        /// Print()
        /// </summary>
        private void print()
        {
            // Exit if there is a not yet created XPS file.
            for (int i = 0; i < this.toolbar.TotalPageCount; i++)
            {
                // Before printing, each index below TotalPageCount must have
                // DataFolderPath\tempN.xps. If any is missing, the method returns without printing
                // or writing the counter.
                string checkFile = string.Format("\\temp{0}.xps", i);
                string filePath = TalvoNo.Utility.ApplicationConfigurations.DataFolderPath + checkFile;
                if (!File.Exists(filePath))
                {
                    return;
                }
            }

            // The canvas's page controls are handed to PrintPreview with the preview title and
            // released straight afterwards, so the canvas can rebuild them.
            System.Windows.UIElement[] pages = this.canvasMain.GetPageControls();

            PrinterConfigurator.PrintPreview(this.printerConfig.PrinterInfo, pages, ApplicationConfigurations.PreviewTitle);
            this.canvasMain.ReleasePageControls();

            try
            {
                // The preview print counter adds pages times copies, so 3 pages with 2 copies adds
                // 6. A null CopyCount skips the write, and any exception is ignored so printing
                // still counts as done.
                int? Copy = printerConfig.PrinterInfo.SettingPrintTicket.CopyCount;
                if (Copy != null)
                {
                    ApplicationConfigurations.WriteIniFile(IniKeyType.PrintPagePreview, (uint)(pages.GetLength(0) * (int)Copy));
                }
            }
            catch { }
        }
        #endregion

        #region "PageConfigurationRequired"
        /// <summary>
        /// PageConfigurationRequired
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolbar_PageConfigurationRequired(object sender, EventArgs e)
        {
            this.configurePage();
        }
        #endregion

        #region "PrintRequired"
        /// <summary>
        /// PrintRequired
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolbar_PrintRequired(object sender, EventArgs e)
        {
            // Prints with the current settings and no dialog. The window is hidden first and
            // closed afterwards, even if print returned early because an XPS file was missing.
            if (!PageSetupHelper.IsExistPrinter(this, printerConfig.PrinterInfo.PrinterName))
            {
                return;
            }
            this.Visibility = Visibility.Hidden;

            this.print();
            Close();
        }
        #endregion

        #region "DriverConfigurationRequired"
        /// <summary>
        /// DriverConfigurationRequired
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolbar_DriverConfigurationRequired(object sender, EventArgs e)
        {
            this.configurePrinterDriver();
        }
        #endregion

        #region "AdjustPrintArea"
        /// <summary>
        /// If the toolbar direction differs from the stored direction, the margins are rotated
        /// first. Each margin is then raised to at least its hard margin: left 3 with hard left 5
        /// becomes 5.
        /// </summary>
        private void AdjustPrintArea()
        {
            // Check the printable area.
            if (toolbar.PrintDirection != printerConfig.PrinterInfo.Direction)
            {
                printerConfig.RotateMargin();
            }

            // Keep margin of print area in printer's limitation.
            if (previewDataManager.HardMargin.Left > printerConfig.PrinterInfo.LeftMargin)
                printerConfig.PrinterInfo.LeftMargin = previewDataManager.HardMargin.Left;
            if (previewDataManager.HardMargin.Top > printerConfig.PrinterInfo.TopMargin)
                printerConfig.PrinterInfo.TopMargin = previewDataManager.HardMargin.Top;
            if (previewDataManager.HardMargin.Right > printerConfig.PrinterInfo.RightMargin)
                printerConfig.PrinterInfo.RightMargin = previewDataManager.HardMargin.Right;
            if (previewDataManager.HardMargin.Bottom > printerConfig.PrinterInfo.BottomMargin)
                printerConfig.PrinterInfo.BottomMargin = previewDataManager.HardMargin.Bottom;

            // Check whether priner's printable area is enough or not.
            Thickness margin = new Thickness(printerConfig.PrinterInfo.LeftMargin, printerConfig.PrinterInfo.TopMargin, printerConfig.PrinterInfo.RightMargin, printerConfig.PrinterInfo.BottomMargin);
            // The Thickness above is built after clamping, so the helper sees the raised values.
            // The hard margin is repacked as the Margins type the helper takes.
            System.Drawing.Printing.Margins hardMargin = new System.Drawing.Printing.Margins(previewDataManager.HardMargin.Left, previewDataManager.HardMargin.Top, previewDataManager.HardMargin.Right, previewDataManager.HardMargin.Bottom);
            bool isLandscape = (printerConfig.PrinterInfo.Direction == PrinterInformation.PrintDirection.Landscape) ? true : false;
            // Option bands add to the top or bottom only when they are enabled, as in
            // InitPrintArea, which passes zero for disabled options.
            double topOptionMargin = (previewDataManager.OptionData.ShouldTitleAndPageNumber == true) ? previewDataManager.OptionMarginHeight : 0;
            double bottomOptionMargin = (previewDataManager.OptionData.ShouldPrintAddressAndDate == true) ? previewDataManager.OptionMarginHeight : 0;
            PageSetupHelper.AdjustPrintArea(printerConfig, margin, hardMargin, isLandscape, topOptionMargin, bottomOptionMargin);
        }

        #endregion

        /// <summary>
        /// Opens the settings dialog in settings or print-execute mode. On OK it adopts the
        /// dialog's printer information and re-reads the hard margin. A hard-margin change is
        /// applied to canvas and manager before the result is checked, so it also takes effect on
        /// cancel. A false result returns false. If the printable area did not change, it returns
        /// true with no regeneration.
        /// </summary>
        private bool configurePrinterDriver(bool checkAndPrint = false)
        {
            if (!PageSetupHelper.IsExistPrinter(this, printerConfig.PrinterInfo.PrinterName))
            {
                return false;
            }
            
            // Open the printer driver configuration dialog.
            PrintSettingsWindow.PrintSettingsType startType = PrintSettingsWindow.PrintSettingsType.PrintSettings;
            if (checkAndPrint) startType = PrintSettingsWindow.PrintSettingsType.PrintExecute;

            PrintSettingsWindow dlg = new PrintSettingsWindow(startType, this.printerConfig);
            dlg.Owner = this;
            bool? result = dlg.ShowDialog();
            if (result.HasValue)
            {
                if (dlg.IsOkButtonPressed)
                {
                    // Save the printer configuration settings.
                    printerConfig.PrinterInfo = dlg.GetPrinterInformation();
                    // 印刷オプションのうち
                    // 固定マージンの影響を受けるものを取得する
                    this.previewDataManager.HardMargin = PrinterConfigurator.GetHardMargin(printerConfig);
                }

                if (dlg.IsHardMarginChanged)
                {
                    Thickness printMargin, printMarginTemp, viewMargin;
                    // Margins are computed twice: once at the canvas page zoom, for the canvas,
                    // and once without it (the Max set). The manager receives both sets.
                    this.previewDataManager.GetMargins(printerConfig.PrinterInfo, out printMargin, out printMarginTemp, out viewMargin, this.canvasMain.GetPageZoomRatio());
                    Thickness printMarginMax, printMarginTempMax, viewMarginMax;
                    this.previewDataManager.GetMargins(printerConfig.PrinterInfo, out printMarginMax, out printMarginTempMax, out viewMarginMax);
                    // 現在の描画枚数を調整します。//
                    this.canvasMain.UpdateMargin(viewMargin, printMargin, printMarginTemp);

                    // PageFormatを変更する//
                    this.previewDataManager.UpdateMargin(
                        printMargin, printMarginTemp, viewMargin, printMarginMax, printMarginTempMax, viewMarginMax);
                }

                // OKボタンかどうかを判断します。
                if (result == false)
                {
                    return false;
                }

                // レイアウトに影響を与える項目が設定されているかどうか判別します。
                if (!dlg.IsPrintableAreaChanged)
                {
                    return true;
                }

                // A changed printable area shows the loading state, clamps margins through
                // AdjustPrintArea and pushes the recomputed margins to the canvas. If the column
                // count changed, only toolbar.PrintColumn is set on that branch and changeFitMode
                // is not called. Otherwise changeFitMode regenerates.
                ShowLoadingImage(true);

                // 印刷可能範囲の変更
                AdjustPrintArea();

                // 印刷可能範囲変更
                Thickness printMarginMaximum, printMarginTempMaximum, viewMarginMaximum;
                this.previewDataManager.GetMargins(printerConfig.PrinterInfo, out printMarginMaximum, out printMarginTempMaximum, out viewMarginMaximum);
                this.canvasMain.UpdateMargin(viewMarginMaximum, printMarginMaximum, printMarginTempMaximum);

                // 更新
                if (toolbar.PrintColumn != dlg.GetPrintColumnCount())
                {
                    this.canvasMain.UpdatePrintDirection(printerConfig.PrinterInfo);
                    toolbar.PrintColumn = dlg.GetPrintColumnCount();
                    return true;
                }
                else
                {
                    this.canvasMain.UpdatePrintDirection(printerConfig.PrinterInfo);
                    this.changeFitMode(this.toolbar.FitEnabled);
                    return true;
                }
            }
            // Reached only when ShowDialog returns a null result.
            throw new Exception("印刷設定ダイアログからの戻り値が不正です。");
        }

        /// <summary>
        /// Opens the dialog in print-execute mode with no follow-up work. It returns the dialog's
        /// true or false result, or false when the printer is missing.
        /// </summary>
        private bool checkConfigurationAndPrint()
        {
            if (!PageSetupHelper.IsExistPrinter(this, printerConfig.PrinterInfo.PrinterName))
            {
                return false;
            }

            PrintSettingsWindow dlg = new PrintSettingsWindow(PrintSettingsWindow.PrintSettingsType.PrintExecute, this.printerConfig);
            dlg.Owner = this;
            bool? result = dlg.ShowDialog();
            if (result.HasValue)
            {
                if ((result == true))
                {
                    return true;
                }
                return false;
            }
            throw new Exception("印刷設定ダイアログからの戻り値が不正です。");
        }

        /// <summary>
        /// ページ設定
        /// </summary>
        private void configurePage()
        {
            if (!PageSetupHelper.IsExistPrinter(this, printerConfig.PrinterInfo.PrinterName))
            {
                return;
            }
            // Only the band heights are passed here, without the hard margin the options handler
            // adds. The page setup window receives them along with printerConfig.
            double topAddMargin = 0;
            double bottomAddMargin = 0;
            if (this.previewDataManager.OptionData.ShouldTitleAndPageNumber == true)
            {
                topAddMargin = this.previewDataManager.OptionMarginHeight;
            }
            if (this.previewDataManager.OptionData.ShouldPrintAddressAndDate == true)
            {
                bottomAddMargin = this.previewDataManager.OptionMarginHeight;
            }

            bool result = TalvoNo.Utility.PageSetupHelper.ShowPageSetupWindow(this, this.printerConfig, topAddMargin, bottomAddMargin);
            if (result == true)
            {
                // After the page setup is accepted, the toolbar direction is synced from
                // printerConfig so that later direction comparisons in AdjustPrintArea match. Then
                // canvas, hard margin and margins are updated and changeFitMode regenerates.
                this.toolbar.PrintDirection = this.printerConfig.PrinterInfo.Direction;
                this.canvasMain.UpdatePrintDirection(this.printerConfig.PrinterInfo);

                this.previewDataManager.HardMargin = PrinterConfigurator.GetHardMargin(this.printerConfig);

                //! マージンをワークエリア(XpsPo)上で計算します。 //                
                Thickness newHardMarign, viewMargin, viewMarginWork;
                this.previewDataManager.GetMargins(printerConfig.PrinterInfo, out newHardMarign, out viewMargin, out viewMarginWork);
                this.canvasMain.UpdateMargin(viewMarginWork, newHardMarign, viewMargin);
                ShowLoadingImage(true);
                this.changeFitMode(this.toolbar.FitEnabled);
            }
        }

        /// <summary>
        /// 閉じるボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

        #region "ウインドウツールバーサイズ変更"

        /// <summary>
        /// サイズ変更時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void winMainPreview_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A height-only change still re-centres the loading images but skips the toolbar row
            // recalculation.
            this.MainWindowSizeChanged(e.WidthChanged);
        }

        /// <summary>
        /// Main Windows SizeChanged
        /// </summary>
        private void MainWindowSizeChanged(bool widthChanged = true)
        {
            // ローディングメッセージの設定
            if (this.panelLoading.Visibility == Visibility.Visible)
            {
                // Each image is centred vertically with top = (panel height − image height) / 2: a
                // 600-high panel and 48-high image give 276. Every image copies the first image's
                // margin as its base.
                Image[] images =
                {
                    imageLoading, imageLoading2, imageLoading3, imageLoading4,
                    imageLoading5, imageLoading6, imageLoading7, imageLoading8
                };

                for (int i = 0; i < 8; i++)
                {
                    Thickness margin = imageLoading.Margin;
                    margin.Top = (panelLoading.ActualHeight - imageLoading.Height) / 2;
                    images[i].Margin = margin;
                }
            }

            if (!widthChanged)
            {
                return;
            }
            // Toolbar rows are recalculated from the viewer width. A result of −1 leaves toolbar
            // and viewer as they are; two rows give a 68-unit toolbar and viewer top offset.
            int newLine = toolbar.RecalcToolbarLine((int)viewerBase.ActualWidth);
            if (newLine == -1)
            {
                return;
            }

            toolbar.Height = toolbarHeight * newLine;
            viewerBase.Margin = new Thickness(0, newLine * toolbarHeight, 0, 0);
        }
        #endregion

        #region "ShowLoadingImage"

        #region "Show-Private"
        /// <summary>
        /// Entering the loading state resets the page counters, blocks printing, removes the margin
        /// drag control, disables the toolbar and shows the panel. If the timer already runs, it
        /// returns, so repeated calls keep one animation. Otherwise it centres the images, leaves
        /// only the first in the panel and starts a 100 ms timer.
        /// </summary>
        private void ShowLoadingImage(bool Show)
        {
            if (Show == true)
            {
                pageCount = 0;
                pageIndex = 0;
                toolbar.IsPrintable = false;
                canvasMain.DeleteMarginControl();
                toolbar.IsEnabled = false;
                panelLoading.Visibility = Visibility.Visible;
                if (progTimer != null)
                {
                    return;
                }

                Image[] images =
                {
                    imageLoading, imageLoading2, imageLoading3, imageLoading4,
                    imageLoading5, imageLoading6, imageLoading7, imageLoading8
                };

                for (int i = 0; i < 8; i++)
                {
                    Thickness newMargin = imageLoading.Margin;
                    newMargin.Top = (panelLoading.ActualHeight - imageLoading.Height) / 2;
                    images[i].Margin = newMargin;
                    if (i != 0)
                    {
                        panelLoading.Children.Remove(images[i]);
                    }
                }

                progTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal);
                progTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                progTimer.Tick += new EventHandler(progTimer_Tick);
                progTimer.Start();
            }
            else
            {
                // Leaving the loading state enables the toolbar, hides the panel, stops and drops
                // the timer, redraws and refreshes printability. In DirectPrint mode it then
                // prints and closes, provided the printer exists.
                toolbar.IsEnabled = true;
                panelLoading.Visibility = Visibility.Hidden;
                if (progTimer != null)
                {
                    progTimer.Stop();
                    progTimer = null;
                    progIndex = 0;
                }
                this.canvasMain.InvalidateVisual();
                this.canvasMain_PrintStatusChanged(this, EventArgs.Empty);

                if (this.previewType == PreviewType.DirectPrint)
                {
                    if (!PageSetupHelper.IsExistPrinter(this, printerConfig.PrinterInfo.PrinterName))
                    {
                        return;
                    }
                    
                    print();
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Each tick advances the frame index (7 wraps to 0), adds that image and removes the
        /// others. Exactly one frame is visible, and a full cycle takes 800 ms at the 100 ms
        /// interval.
        /// </summary>
        private void progTimer_Tick(object sender, EventArgs e)
        {
            progIndex++;
            if (progIndex == 8)
            {
                progIndex = 0;
            }

            Image[] images =
            {
                imageLoading, imageLoading2, imageLoading3, imageLoading4,
                imageLoading5, imageLoading6, imageLoading7, imageLoading8
            };

            for (int i = 0; i < 8; i++)
            {
                if (i == progIndex)
                {
                    panelLoading.Children.Add(images[i]);
                }
                else
                {
                    panelLoading.Children.Remove(images[i]);
                }
            }
        }
        #endregion
        #endregion

        #region "initprint arrangement"
        private void winMainPreview_SourceInitialized(object sender, EventArgs e)
        {
            // The native handle exists from SourceInitialized onwards, so the hook and message
            // filter are installed here. The return value of ChangeWindowMessageFilter is not
            // checked.
            IntPtr windowHandle = new WindowInteropHelper(this).Handle;
            this.receivingSource = HwndSource.FromHwnd(windowHandle);
            bool ret = Win32Api.ChangeWindowMessageFilter(WM_HP_ONEVENT_COMPLETE_CREATE_XPS, Win32Api.MSGFLT_ADD);
            this.receivingSource.AddHook(new HwndSourceHook(this.windowProc));

            // The saved start-up rectangle is applied before the toolbar sizing below, so the row
            // count is based on the restored width.
            this.Left = ApplicationConfigurations.CommonStartupRect.Left;
            this.Top = ApplicationConfigurations.CommonStartupRect.Top;
            this.Width = ApplicationConfigurations.CommonStartupRect.Width;
            this.Height = ApplicationConfigurations.CommonStartupRect.Height;


            // Sizes the toolbar and its rows, then sets the loading panel clip.
            // panelLoading_SizeChanged ignores its arguments, so null is passed for the event
            // data.
            this.toolbar.SetToolbarSize();
            this.toolbar.RecalcToolbarLine((int)viewerBase.ActualWidth);
            this.MainWindowSizeChanged(true);

            this.panelLoading_SizeChanged(this, null);
        }

        /// <summary>
        /// ウィンドウメッセージを処理する
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr windowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // handled is never set, so WPF keeps processing every message, and zero is always
            // returned. Non-client activation or clicks close the zoom popup and commit its value
            // through EndZoomChanged.
            switch ((uint)msg)
            {
                case WM_NCACTIVATE:
                case WM_NCLBUTTONDOWN:
                    {
                        this.closePreviewZoomWindow();
                        break;
                    }
                // Only the four fit-type modes defer work during a drag. Fixed-zoom modes leave
                // sizingChanging false and keep redrawing in viewerBase_SizeChanged.
                case WM_ENTERSIZEMOVE:
                    {
                        // サイズ変更時初期化
                        if (this.toolbar.ViewZoomMode != PageViewZoomMode.PageWhole
                        && this.toolbar.ViewZoomMode != PageViewZoomMode.PageWidth
                        && this.toolbar.ViewZoomMode != PageViewZoomMode.TwoPages
                        && this.toolbar.ViewZoomMode != PageViewZoomMode.Thumbnail)
                        {
                            break;
                        }

                        this.sizeChanging = true;
                        break;
                    }
                // At the end of a drag the canvas gets the viewer size minus the scrollbar sizes.
                // The preview is regenerated only if the window size differs from the one recorded
                // at the last regeneration and a fit-type mode is active; the new size is then
                // recorded.
                case WM_EXITSIZEMOVE:
                    {
                        this.sizeChanging = false;
                        // Update the zoom mode related items.
                        this.canvasMain.UpdateSize(new Size(this.viewerBase.ActualWidth - SystemParameters.VerticalScrollBarWidth, this.viewerBase.ActualHeight - SystemParameters.HorizontalScrollBarHeight));

                        if ((this.ActualWidth == this.beforeActualWidth) && (this.ActualHeight == this.beforeActualHeight))
                        {
                            return IntPtr.Zero;
                        }

                        // サイズ変更時に更新を行うのは
                        // ページ全体,ページ幅,見開き、サムネイルのみ
                        if ((this.toolbar.ViewZoomMode != PageViewZoomMode.PageWhole)
                            && (this.toolbar.ViewZoomMode != PageViewZoomMode.PageWidth)
                            && (this.toolbar.ViewZoomMode != PageViewZoomMode.TwoPages)
                            && (this.toolbar.ViewZoomMode != PageViewZoomMode.Thumbnail))
                        {
                            break;
                        }
                        this.toolbar_ViewZoomingChangingRequired(this, EventArgs.Empty);
                        this.beforeActualWidth = this.ActualWidth;
                        this.beforeActualHeight = this.ActualHeight;
                        break;
                    }
                // If the manager does not exist yet (before ContentRendered has run), the notice
                // is kept in completeCreateXps and handled at the end of ContentRendered.
                case WM_HP_ONEVENT_COMPLETE_CREATE_XPS:
                    {
                        if (this.previewDataManager != null)
                        {
                            this.UpdatePreviewData();
                        }
                        else
                        {
                            this.completeCreateXps = true;
                        }
                        break;
                    }
            }

            return IntPtr.Zero;
        }
        #endregion

        #region "プレビューをクリックした時倍率ウインドウをとじる"

        /// <summary>
        /// プレビューをクリックした時倍率ウインドウをとじる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void winMainPreview_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The tunnelling preview event sees clicks before child controls handle them. Clicks
            // over the popup keep it open; clicks anywhere else commit and close it.
            if (this.previewZoomWindow.IsMouseOver)
            {
                return;
            }
            this.closePreviewZoomWindow();
        }

        /// <summary>
        /// プレビューをクリックした時倍率ウインドウをとじる
        /// </summary>
        private void closePreviewZoomWindow()
        {
            // Only a visible popup is committed, so repeated frame messages or clicks do not
            // re-run regeneration.
            if (this.previewZoomWindow.Visibility == Visibility.Visible)
            {
                this.previewZoomWindow_EndZoomChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        #region "プレビューデータAPI"
        /// <summary>
        /// プレビューデータを更新する
        /// </summary>
        public void UpdatePreviewData()
        {
            // Entry point for "XPS output is ready", called from windowProc or the deferred path
            // in ContentRendered. It runs the full first-time setup in initializePreviewData.
            this.initializePreviewData();
        }
        #endregion

        #region "サイズ変更"

        /// <summary>
        /// サイズ変更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void viewerBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // サイズ変更中は何もしない
            if (this.sizeChanging)
            {
                return;
            }

            // サイズ変更後、表示倍率を考慮の上
            // サイズ変更報告を行うように変更
            this.canvasMain.UpdateSize(new Size(this.viewerBase.ActualWidth - SystemParameters.VerticalScrollBarWidth, this.viewerBase.ActualHeight - SystemParameters.HorizontalScrollBarHeight));

            // サイズ変更時に更新を行うのは
            // ページ全体,ページ幅,見開き、サムネイルのみ
            if ((this.toolbar.ViewZoomMode != PageViewZoomMode.PageWhole)
                && (this.toolbar.ViewZoomMode != PageViewZoomMode.PageWidth)
                && (this.toolbar.ViewZoomMode != PageViewZoomMode.TwoPages)
                && (this.toolbar.ViewZoomMode != PageViewZoomMode.Thumbnail))
            {
                // Fixed-zoom modes keep their scale and need no regeneration. The margin drag
                // control is removed, and the existing data is pushed to the canvas again and
                // redrawn at the new viewport.
                this.canvasMain.DeleteMarginControl();
                this.updateMainCanvas();
                this.canvasMain.InvalidateVisual();
                return;
            }
            // Fit-type modes regenerate for the new viewport and record the window size.
            // WM_EXITSIZEMOVE can then skip another rebuild when the size has not changed.
            this.toolbar_ViewZoomingChangingRequired(this, EventArgs.Empty);
            this.beforeActualWidth = this.ActualWidth;
            this.beforeActualHeight = this.ActualHeight;
        }
        #endregion

        private void InitPrinterConfigurator()
        {
            // Selects the configured printer and its saved DEVMODE file, then applies the saved
            // common margins. It must run before InitPrintArea and before any handler reads
            // printerConfig.
            this.pageSettings = new System.Drawing.Printing.PageSettings();
            this.printerConfig = new PrinterConfigurator();

            printerConfig.SetSelectPrinterDevmode(ApplicationConfigurations.CommonCurrentPrinterName, ApplicationConfigurations.CommonDevModePath);

            printerConfig.PrinterInfo.LeftMargin = ApplicationConfigurations.CommonMargins.Left;
            printerConfig.PrinterInfo.TopMargin = ApplicationConfigurations.CommonMargins.Top;
            printerConfig.PrinterInfo.RightMargin = ApplicationConfigurations.CommonMargins.Right;
            printerConfig.PrinterInfo.BottomMargin = ApplicationConfigurations.CommonMargins.Bottom;

            // Adjust the printable area size.
            this.canvasMain.UpdatePrintDirection(printerConfig.PrinterInfo);
        }

        private void InitPrintArea()
        {
            // Margin for paper edge.
            previewDataManager.HardMargin = getHardMargin();
            double topOptionMargin = 0, bottomOptionMargin = 0;
            if (this.previewDataManager.OptionData.ShouldTitleAndPageNumber == true)
            {
                topOptionMargin = this.previewDataManager.OptionMarginHeight;
            }
            if (this.previewDataManager.OptionData.ShouldPrintAddressAndDate == true)
            {
                bottomOptionMargin = this.previewDataManager.OptionMarginHeight;
            }

            bool isLandscape = (printerConfig.PrinterInfo.Direction == PrinterInformation.PrintDirection.Landscape) ? true : false;
            // Adjusts the printer settings to the saved margins, hard margins, orientation and
            // option bands. The saved column count then goes into both the printer settings and
            // the toolbar, so both agree from the start.
            PageSetupHelper.AdjustPrintArea(printerConfig, ApplicationConfigurations.CommonMargins, previewDataManager.HardMargin, isLandscape, topOptionMargin, bottomOptionMargin);

            // 段組数
            printerConfig.PrinterInfo.PrintColumn = ApplicationConfigurations.PreviewPrintColumn;
            toolbar.PrintColumn = ApplicationConfigurations.PreviewPrintColumn;
        }

        private void DirectPrint()
        {
            // Synchronous print path with no preview display. Page creation data at ratio 1.0 is
            // built into XPS-based PreviewData, its page controls are printed and released, and
            // the window closes whether or not the base size was found.
            if(!previewDataManager.SetBaseXpsSize())
            {
                this.Close();
                return;
            }
            PageCreationData[] creationData = this.previewDataManager.CreatePageCreationData(new CreationProcParameters(null, 1.0), this.printerConfig.PrinterInfo);
            PreviewData previewDataTemp = this.previewDataManager.GetPreviewXpsData(this.printerConfig.PrinterInfo, creationData);

            System.Windows.UIElement[] pages = this.canvasMain.GetPageControls(previewDataTemp);
            TalvoNo.Utility.PrinterConfigurator.PrintPreview(printerConfig.PrinterInfo, pages, ApplicationConfigurations.PreviewTitle);
            this.canvasMain.ReleasePageControls();
            if (this.previewType == PreviewType.DirectPrint)
            {
                try
                {
                    // Direct printing adds pages times copies to the PrintPage key, which differs
                    // from the preview counter: 4 pages with 1 copy add 4. Missing copy data or
                    // any exception only skips the write.
                    int? Copy = printerConfig.PrinterInfo.SettingPrintTicket.CopyCount;
                    if (Copy != null)
                    {
                        ApplicationConfigurations.WriteIniFile(IniKeyType.PrintPage, (uint)(previewDataTemp.GetPageCount() * (int)Copy));
                    }
                }
                catch { }
            }

            this.Close();
        }

        private void InitEvent()
        {
            // Subscribes to the manager, toolbar and zoom popup. ViewZoomingChangingRequired is
            // hooked later in ContentRendered, after the first zoom mode is set, so setting that
            // mode does not start a regeneration.
            this.previewDataManager.PageSizeRatioDecided += new System.EventHandler<PageSizeRatioDecidedEventArgs>(this.previewDataManager_PageSizeRatioDecided);
            this.previewDataManager.PageContentUpdated2 += new System.EventHandler<XpsPageUpdatedEventArgs>(previewDataManager_PageContentUpdated2);
            this.previewDataManager.XpsPageUpdated += new System.EventHandler<XpsPageUpdatedEventArgs>(this.previewDataManager_XpsPageUpdated);
            this.previewDataManager.PageCountFixed += new System.EventHandler<XpsPageUpdatedEventArgs>(this.previewDataManager_PageCountFixed);
            this.previewDataManager.CreatedAllPng += new EventHandler<EventArgs>(previewDataManager_CreatedAllPng);

            // Associate the toolbar object to the events.
            this.toolbar.mainWin_Closed += new System.EventHandler(btnClose_Click);

            this.toolbar.DriverConfigurationRequired += new System.EventHandler<System.EventArgs>(this.toolbar_DriverConfigurationRequired);
            this.toolbar.PrintRequired += new EventHandler<EventArgs>(this.toolbar_PrintRequired);
            this.toolbar.PageConfigurationRequired += new System.EventHandler<System.EventArgs>(this.toolbar_PageConfigurationRequired);
            this.toolbar.PageOptionConfigurationRequired += new System.EventHandler<System.EventArgs>(this.toolbar_PageOptionConfigurationRequired);
            this.toolbar.PageDirectionChangingRequired += new System.EventHandler<System.EventArgs>(this.toolbar_PageDirectionChangingRequired);

            this.toolbar.HelpViewingRequired += new System.EventHandler<System.EventArgs>(this.toolbar_HelpViewingRequired);
            this.toolbar.PageChangingRequired += new System.EventHandler<System.EventArgs>(this.toolbar_PageChangingRequired);
            this.toolbar.CheckAndPrintRequired += new System.EventHandler<System.EventArgs>(this.toolbar_CheckAndPrintRequired);
            this.toolbar.ShowZoomWindowRequired += new System.EventHandler<System.EventArgs>(this.toolbar_ShowZoomWindowRequired);
            this.toolbar.LayoutChangingRequired += new System.EventHandler<System.EventArgs>(this.toolbar_LayoutChangingRequired);
            this.toolbar.FitModeChangingRequired += new System.EventHandler<System.EventArgs>(this.toolbar_FitModeChangingRequired);
            
            // Associate the zoom window object to the events.
            this.previewZoomWindow.EndZoomChanged += new System.EventHandler(this.previewZoomWindow_EndZoomChanged);
            this.previewZoomWindow.ScaleValueChanged += new System.EventHandler(this.previewZoomWindow_ScaleValueChanged);
        }
             
        private  void previewDataManager_CreatedAllPng(object sender, EventArgs e)
        {
            // Every PNG now exists, so a print held by isPrintWaiting can go ahead. The return
            // value is not used.
            checkAndHoldPrint();
        }
        #region "ContentRendered"
        private void winMainPreview_ContentRendered(object sender, EventArgs e)
        {
            // The loading state is shown before anything is built. Settings and print area require
            // the manager, so the three creation steps must keep this order.
            ShowLoadingImage(true);
            this.previewDataManager = new PreviewDataManager(ApplicationConfigurations.DataFolderPath, this.previewType);
            InitPrinterConfigurator();
            InitPrintArea();

            if (this.previewType == PreviewType.DirectPrint)
            {
                // Direct-print mode prints and closes here. Event subscriptions and preview setup
                // are never made on this path.
                this.DirectPrint();
                return;
            }
            this.InitEvent();
            var isDebug = ApplicationConfigurations.IsDebug;
            // Debug mode and every type except SimplePage need the base XPS size now and choose
            // the starting mode, closing if the size is missing. SimplePage starts at PageWhole
            // and waits for the XPS-complete message, where initializePreviewData does this work.
            if (isDebug || this.previewType != PreviewType.SimplePage)
            {
                this.isInitializedPageViewModel = true;

                if(!this.previewDataManager.SetBaseXpsSize())
                {
                    this.Close();
                    return;
                }

                this.SetPageViewMode();
            }
            else
            {
                this.toolbar.ViewZoomMode = PageViewZoomMode.PageWhole;
            }
            this.updateMainCanvasViewZoomMode();

            
            Thickness newHardMarign, viewMargin, viewMarginWork;
            // The initial margins are pushed to the canvas in the same (work, hard, view) order
            // used everywhere else.
            this.previewDataManager.GetMargins(printerConfig.PrinterInfo, out newHardMarign, out viewMargin, out viewMarginWork);
            this.canvasMain.UpdateMargin(viewMarginWork, newHardMarign, viewMargin);

            this.toolbar.ViewZoomingChangingRequired += new System.EventHandler<System.EventArgs>(this.toolbar_ViewZoomingChangingRequired);
            // The size recorded here lets the first WM_EXITSIZEMOVE skip regeneration if the
            // window was not resized.
            beforeActualWidth = this.ActualWidth;
            beforeActualHeight = this.ActualHeight;

            // Debug mode without SimpleClip starts generation at once. Otherwise any type except
            // SimplePage resets the zoom to 100 percent and starts it. A missing first XPS file
            // closes the window and returns before the canvas events below are hooked.
            if (isDebug && this.previewType != PreviewType.SimpleClip)
            {
                //ページ数詳細チェックなし
                if (!this.IsExistXpsFile()) return;
                this.previewDataManager.BeginCreatePreviewData(
                    this.printerConfig.PrinterInfo,
                    this.canvasMain.GetPageZoomRatio());
            }
            else if (this.previewType != PreviewType.SimplePage)
            {
                this.printZoom = 100;
                this.previewZoomWindow.ScaleValue = this.printZoom;
                this.previewZoomWindow.DefaultScaleValue = this.printZoom;

                if (!this.IsExistXpsFile()) return;
                this.previewDataManager.BeginCreatePreviewData(
                    this.printerConfig.PrinterInfo,
                    this.canvasMain.GetPageZoomRatio());
            }
            this.canvasMain.DragMarginChanged += new EventHandler<DragMarginChangedEventArgs>(this.canvasMain_DragMarginChanged);
            this.canvasMain.PrintStatusChanged += new EventHandler<EventArgs>(this.canvasMain_PrintStatusChanged);

            // SimpleClip and debug mode show one empty placeholder page until real data arrives.
            if (isDebug || this.previewType == PreviewType.SimpleClip)
            {
                this.clearCanvas(1);
            }

            // The canvas gets the viewer size minus the scrollbars. The configuration files are
            // then removed, after every read from ApplicationConfigurations above.
            this.canvasMain.UpdateSize(new Size(this.viewerBase.ActualWidth - SystemParameters.VerticalScrollBarWidth, this.viewerBase.ActualHeight - SystemParameters.HorizontalScrollBarHeight));
            ApplicationConfigurations.RemoveConfigurationFiles();
            // Handles an XPS-complete message that came before the manager existed.
            if (this.completeCreateXps)
            {
                UpdatePreviewData();
            }
        }
        #endregion

        private void SetPageViewMode()
        {
            // 二段モード判定用必要な値の取得
            Size paperSize;
            // Landscape swaps the media width and height. The printable rectangle is the paper
            // minus the four margins.
            if (this.printerConfig.PrinterInfo.Direction == PrinterInformation.PrintDirection.Landscape)
            {
                paperSize = new Size(
                        (double)this.printerConfig.PrinterInfo.SettingPrintTicket.PageMediaSize.Height,
                        (double)this.printerConfig.PrinterInfo.SettingPrintTicket.PageMediaSize.Width);
            }
            else
            {
                paperSize = new Size(
                        (double)this.printerConfig.PrinterInfo.SettingPrintTicket.PageMediaSize.Width,
                        (double)this.printerConfig.PrinterInfo.SettingPrintTicket.PageMediaSize.Height);
            }
            Thickness margin = new Thickness(this.printerConfig.PrinterInfo.LeftMargin, this.printerConfig.PrinterInfo.TopMargin, this.printerConfig.PrinterInfo.RightMargin, this.printerConfig.PrinterInfo.BottomMargin);
            Rect maxrect = new Rect(margin.Left, margin.Top,
                    paperSize.Width - margin.Left - margin.Right,
                    paperSize.Height - margin.Top - margin.Bottom);

            // 二段モード開始
            double printHeight = this.previewDataManager.BaseXpsSize.Height;
            if (this.printerConfig.PrinterInfo.PrintColumn == 1)
            {
                // Single column: content wider than the printable width is scaled down. Base
                // 1000×2000 with printable width 500 gives printHeight 1000.
                if (this.previewDataManager.BaseXpsSize.Width > maxrect.Width)
                {
                    printHeight = this.previewDataManager.BaseXpsSize.Height / (this.previewDataManager.BaseXpsSize.Width / maxrect.Width);
                }
            }
            else
            {
                //========= 段組時の印刷高さを求める =========//
                int iCol = this.printerConfig.PrinterInfo.PrintColumn;
                //余分横幅を求める
                double sabun = 15.74;
                // Multi-column: a width of 15.74 scaled by ApplicationXDpi/100 is subtracted per
                // extra column. Two columns at 96 give 15.1104.
                sabun = ((sabun * (ApplicationConfigurations.ApplicationXDpi / 100)) * (iCol - 1));
                //比率を求める
                Size aSize = this.previewDataManager.BaseXpsSize;
                double dDifferenceMag = 1.0;
                if (maxrect.Width > aSize.Width)
                {
                    // When the printable width exceeds the content width, this factor cancels the
                    // enlargement. Width 500 against 700 gives 1.40 × 0.714 ≈ 1.0.
                    dDifferenceMag = aSize.Width / maxrect.Width;
                }
                double zoomMag = Math.Floor(maxrect.Width / aSize.Width * 100) / 100 * dDifferenceMag;
                double dOneWidth = (aSize.Width * zoomMag - sabun) / iCol; // 1枚分の横幅*倍率を求める
                double dKlMag = Math.Round(dOneWidth / aSize.Width, 2); //倍率を求める
                // Example: content 800×3000, printable width 700. zoomMag = floor(87.5)/100 =
                // 0.87, dOneWidth = (696 − 15.1104) / 2 ≈ 340.44, dKlMag = 0.43, printHeight =
                // 645.
                printHeight = (aSize.Height * dKlMag) / iCol; // 印刷高さ
                //=====================================================//
            }

            // Integer parts are compared. If the estimated print height fits the printable height
            // the view shows whole pages; otherwise it shows two pages.
            if ((int)printHeight <= (int)maxrect.Height)
            {
                this.toolbar.ViewZoomMode = PageViewZoomMode.PageWhole;
            }
            else
            {
                this.toolbar.ViewZoomMode = PageViewZoomMode.TwoPages;
            }
        }

        /// <summary>
        /// 更新したページが現在のプレビュー描写数より大きければ初期化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void previewDataManager_PageCountFixed(object sender, XpsPageUpdatedEventArgs e)
        {
            // Here e.PageIndex is used as a count. After the first call the canvas is emptied to
            // that many pages, then pages 0 to count − 1 are fetched: 3 fetches pages 0, 1 and 2.
            if (!this.updateFirstTime)
            {
                this.clearCanvas(e.PageIndex);
            }
            else
            {
                this.updateFirstTime = false;
            }

            // 入手してないページを初期化
            for (int i = 0; i < e.PageIndex; i++)
            {
                this.updatePreviewDataFromProxy(i);
            }
        }

        private int[] getVisiblePages()
        {
            // The viewport in canvas coordinates starts at x 0, so horizontal scrolling is
            // ignored. The returned indexes are treated as sheets of PrintColumn pages each.
            Rect visibleRect = new Rect(0,
                this.viewerBase.VerticalOffset,
                this.viewerBase.ActualWidth - SystemParameters.VerticalScrollBarWidth,
                this.viewerBase.ActualHeight - SystemParameters.HorizontalScrollBarHeight);

            return this.canvasMain.GetVisiblePageIndexes(visibleRect);
        }

        private void previewDataManager_PageContentUpdated2(object sender, XpsPageUpdatedEventArgs e)
        {
            // The updated page is pulled from the manager first. Toolbar and canvas are refreshed
            // only if data came back, and then PNGs are requested for the visible pages.
            updatePreviewData2(e.PageIndex);

            this.pageIndex = e.PageIndex / this.printerConfig.PrinterInfo.PrintColumn;
            if (this.currentPreviewData != null)
            {
                this.updateToolBar();
                this.updateMainCanvas();

                //何も表示されていないページ描画
                List<int> writePages = new List<int>();
                writePages.AddRange(this.getVisiblePages());
                int length = writePages.Count;
                for (int i = length; i < length * this.printerConfig.PrinterInfo.PrintColumn; i++)
                {
                    writePages.Add(i);
                }
                this.updateVisiblePagePng();
            }
        }

        private void updatePreviewData2(int index)
        {
            // Same ratio rule as the other fetch helpers: fitScale in fit mode, otherwise the
            // popup percentage. It asks the manager to update one page index.
            double ratio = 1.0;
            if (this.toolbar.FitEnabled)
            {
                ratio = this.fitScale;
            }
            else
            {
                ratio = this.previewZoomWindow.ScaleValue / 100.0;
            }

            this.currentPreviewData = this.previewDataManager.UpdatePreviewData(this.printerConfig.PrinterInfo, ratio, index);
        }

        bool checkAndHoldPrint()
        {
            // Remove some blank pages before printing. 
            if (canvasMain.RemoveBlankPage(printerConfig.PrinterInfo.PrintColumn))
            {
                // Update the total page number.
                toolbar.TotalPageCount = currentPreviewData.GetPageCount();

                pageCount = toolbar.TotalPageCount + 1;
            }

            // Check whether there is a printing page or not.
            if (canvasMain.IsTherePrintPage())
            {
                toolbar.IsPrintable = true;
            }

            // A held print pulls every page when pageCount is zero, then prints, closes and clears
            // the flag. It returns true only on this path.
            if (isPrintWaiting)
            {
                if (pageCount == 0)
                {
                    // Update all pages
                    for (int i = 0; i < toolbar.TotalPageCount; i++)
                    {
                        this.updatePreviewDataFromProxy(i);
                    }
                }
                // Print out.
                print();
                Close();
                isPrintWaiting = false;
                return true;
            }

            return false;
        }
        /// <summary>
        /// XPSの更新が完了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void previewDataManager_XpsPageUpdated(object sender, XpsPageUpdatedEventArgs e)
        {
            // The loading state is ended first, which in DirectPrint mode may print and close. The
            // reported index is then stored as the page count, every page below it is fetched, and
            // PNGs are requested for visible pages.
            this.ShowLoadingImage(false);
            this.pageCount = e.PageIndex;

            // 入手してないページを初期化
            for (int i = 0; i < e.PageIndex; i++)
            {
                this.updatePreviewDataFromProxy(i);
            }

            this.updateVisiblePagePng();
        }

        /// <summary>
        /// ロードイメージサイズ変更時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void panelLoading_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Sometimes new line is -1.
            int newLine = toolbar.RecalcToolbarLine((int)viewerBase.ActualWidth);

            // The clip covers the toolbar band at full width plus the viewer area minus the
            // scrollbars. With one row, a 800×600 panel and 17-unit scrollbars, that is 800×34 at
            // the top and 783×549 below it.
            if (newLine == -1) newLine = 1;

            int toolbarSize = toolbarHeight * newLine;
            CombinedGeometry combinedGeometry = new CombinedGeometry();
            combinedGeometry.Geometry1 = new RectangleGeometry(new Rect(0, 0, panelLoading.ActualWidth, toolbarSize), 0, 0);
            combinedGeometry.Geometry2 = new RectangleGeometry(new Rect(0, toolbarSize, panelLoading.ActualWidth - SystemParameters.VerticalScrollBarWidth, panelLoading.ActualHeight - toolbarSize - SystemParameters.HorizontalScrollBarHeight), 0, 0);
            panelLoading.Clip = combinedGeometry;
        }
        /// <summary>
        /// スクロールして、表示されているページ数を計算
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void viewerBase_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Scrolling requests PNGs for the newly visible sheets, then updates the current page
            // number shown in the toolbar.
            this.updateVisiblePagePng();

            this.updateCurrentVisiblePageNumber();
        }

        /// <summary>
        /// スクロールして、表示されているページのPNG生成を依頼
        /// </summary>
        private void updateVisiblePagePng()
        {
            // Returns early once the manager is disposed. The printerConfig check also covers a
            // missing manager, because printerConfig is created after the manager in
            // ContentRendered.
            if (this.previewDataManager != null && this.previewDataManager.IsDisposed)
            {
                return;
            }

            if (this.printerConfig == null)
            {
                return;
            }

            List<int> pages = new List<int>();
            int[] visiblePages = this.getVisiblePages();

            // Each sheet index expands to its column pages: sheet 3 with two columns gives pages 6
            // and 7. PNG creation and the image-update task both get the same list.
            int colum = printerConfig.PrinterInfo.PrintColumn;
            for (int i = 0; i < visiblePages.Length; i++)
            {
                for (int j = 0; j < colum; j++)
                {
                    pages.Add(visiblePages[i] * colum + j);
                }
            }
            this.previewDataManager.BeginCreatePng(pages.ToArray());
            this.previewDataManager.AddUpdateImageTask(pages.ToArray());
        }

        /// <summary>
        /// スクロールして、表示されているページ数を計算
        /// </summary>
        private void updateCurrentVisiblePageNumber()
        {
            List<int> visiblePages = new List<int>();
            Point viewPoint = new Point(this.viewerBase.HorizontalOffset, this.viewerBase.VerticalOffset);
            // Checks indexes 0 to TotalPageCount inclusive against a view rectangle the size of
            // the canvas at the scroll offset. The first hit becomes the current page unless the
            // scroll came from a toolbar jump.
            for (int i = 0; this.toolbar.TotalPageCount >= i; i++)
            {
                Rect pageRect = this.canvasMain.GetPageRect(i);
                Rect viewRect = new Rect(viewPoint, this.canvasMain.RenderSize);
                if (viewRect.IntersectsWith(pageRect) || viewRect.Contains(pageRect))
                {
                    visiblePages.Add(i);
                }
            }
            if (!this.updatePageFromToolbar)
            {
                if (visiblePages.Count > 0)
                {
                    this.toolbar.CurrentPageIndex = visiblePages[0];
                }
            }
            else
            {
                this.updatePageFromToolbar = false;
            }
        }

        /// <summary>
        /// ウィンドウクローズ時保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void winMainPreview_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // 終了時の位置を保存
            ApplicationConfigurations.WriteXmlFile();
            // Saves settings, disposes the manager and removes the message filter entry. Outside
            // debug mode it deletes the data folder recursively; deletion errors are ignored so
            // closing always completes.
            this.previewDataManager.Dispose();
            Win32Api.ChangeWindowMessageFilter(WM_HP_ONEVENT_COMPLETE_CREATE_XPS, Win32Api.MSGFLT_REMOVE);

            // 一時ファイル削除
            try
            {
                DirectoryInfo dirInfo = new System.IO.DirectoryInfo(ApplicationConfigurations.DataFolderPath);
                if (dirInfo.Exists && !ApplicationConfigurations.IsDebug)
                {
                    dirInfo.Delete(true);
                }
            }
            catch { }
        }

        void canvasMain_PrintStatusChanged(object sender, EventArgs e)
        {
            // Printability is updated only after every PNG has been created. Before that the
            // toolbar stays as ShowLoadingImage left it.
            if (this.previewDataManager.IsAllPngCreated == false)
            {
                return;
            }

            // Check if there is theprintable page.
            this.toolbar.IsPrintable = this.canvasMain.IsTherePrintPage();
            return;
        }

        void toolbar_ControlLoaded(object sender, EventArgs e)
        {
            // Once the toolbar has loaded it knows its own size, so the row layout is recalculated
            // as if the width had changed.
            MainWindowSizeChanged(true);
        }

        private void winMainPreview_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Check the XPS output to make sure that it exists.
        /// </summary>
        /// <returns></returns>
        private bool IsExistXpsFile()
        {
            // Checks for DataFolderPath\0-0.xps; the Replace turns temp0.xps into 0-0.xps. A
            // missing file closes the window and returns false, and every caller then returns at
            // once.
            const string temp_0 = "temp0.xps";
            if (!File.Exists(ApplicationConfigurations.DataFolderPath + "\\" + temp_0.Replace(@"temp0.", @"0-0.")))
            {
                this.Close();
                return false;
            }
            return true;
        }

        #endregion
    }
}
