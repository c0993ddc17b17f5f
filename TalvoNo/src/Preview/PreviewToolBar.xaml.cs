/*
 * Drives the toolbar of a print preview. It keeps the page position, zoom preset, column layout,
 * fit, orientation and print-zoom toggles as control state, and reports user actions to its host
 * by raising events that carry EventArgs.Empty, so the new values are only available through the
 * properties. Page numbers are zero-based in the fields but one-based in the text box, and each
 * page change passes through EnablePageChangeButton to switch the four navigation buttons. The
 * zoom combo's selected index doubles as the PageViewZoomMode value: the zoom buttons step it, and
 * the host-set ViewZoom guides the step out of fit modes. SetToolbarSize must run after layout
 * before RecalcToolbarLine can wrap the button panels into rows of 34 pixels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalvoNo.Utility;

namespace TalvoNo.Preview
{
    /// <summary>
    /// PreviewToolBar.xaml の相互作用ロジック
    /// </summary>
    internal partial class PreviewToolBar : UserControl
    {
        #region フィールド

        /// <summary>ツールバー1行分の高さ</summary>
        private const int toolbarHeight = 34;
        /// <summary>ツールバーの行数</summary>
        private int toolLine;
        /// <summary>総ページ数</summary>
        private int totalPageCount;
        /// <summary>現在のページ数</summary>
        private int currentPageIndex;
        /// <summary>フィットボタンが押されているかどうか</summary>
        private bool fitMode;
        /// <summary>IME入力中かどうか</summary>
        private bool isIme;
        /// <summary>IME入力開始前のページ数テキスト</summary>
        private string oldGridText;
        /// <summary>1行に並べるボタン数の隙間をあけた幅を持つ配列</summary>
        private double[] toolPanelWidth = new double[7];
        /// <summary>旧ページ数</summary>
        private int oldPageIndex = 1;
        /// <summary>列数を表す数</summary>
        private int printColumn = 1;
        /// <summary>プレビュー(印刷時)倍率が有効かどうか</summary>
        private bool isCheckedPrintZoom;
        /// <summary>印刷可能かどうか</summary>
        private bool isPrintable = true;
		#region Event
        /// <summary>Closeボタンをクリックしたときに発生するイベント</summary>
        public event System.EventHandler mainWin_Closed;
        /// <summary>プレビューツールバーのロード完了を表すイベント</summary>
        public event System.EventHandler<System.EventArgs> ControlLoaded = new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });
        /// <summary>印刷前チェック＆印刷メニューがクリックされたときに発生するイベント</summary>
        public event System.EventHandler<System.EventArgs> CheckAndPrintRequired = new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });
        /// <summary>プリンタ設定メニューがクリックされたときに発生するイベント</summary>
        public event System.EventHandler<System.EventArgs> DriverConfigurationRequired = new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });
        /// <summary>印刷メニューがクリックされたときに発生するイベント</summary>
        public event System.EventHandler<System.EventArgs> PrintRequired = new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });
        /// <summary>ページ設定メニューがクリックされたときに発生するイベント</summary>
        public event System.EventHandler<System.EventArgs> PageConfigurationRequired = new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });
        /// <summary>プレビュー設定メニューがクリックされたときに発生するイベント</summary>
        public event System.EventHandler<System.EventArgs> PageOptionConfigurationRequired = new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });
        /// <summary>縦印刷,横印刷が切り替わったときに発生するイベント</summary>
        public event System.EventHandler<System.EventArgs> PageDirectionChangingRequired = new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });
        /// <summary>ヘルプ画面を表示する時に発生するイベント</summary>
        public event System.EventHandler<System.EventArgs> HelpViewingRequired = new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });
        /// <summary>プレビュー倍率が変更されたときに発生するイベント</summary>
        public event System.EventHandler<System.EventArgs> ViewZoomingChangingRequired = new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });
        /// <summary>ページを変更したときに発生するイベント</summary>
        public event System.EventHandler<System.EventArgs> PageChangingRequired = new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });
		/// <summary>印刷倍率プレビューボタンがクリックされたときに発生するイベント</summary>
        public event System.EventHandler<System.EventArgs> ShowZoomWindowRequired = new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });
        /// <summary>印刷倍率プレビューが無効かつクリックされたときに発生するイベント</summary>
        public event System.EventHandler<System.EventArgs> CloseZoomWindowRequired = new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });
        /// <summary>レイアウトが変更されたときに発生するイベント</summary>
        public event System.EventHandler<System.EventArgs> LayoutChangingRequired = new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });
        /// <summary>フィットボタンがクリックされたときに発生するイベント</summary>
        public event System.EventHandler<System.EventArgs> FitModeChangingRequired = new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });
		#endregion
        /// <summary>プレビューの倍率</summary>
        private double viewZoom = 1.0;

        #endregion

        #region プロパティ

        /// <summary>
        /// 印刷方向を取得・設定します。
        /// </summary>
        public Utility.PrinterInformation.PrintDirection PrintDirection
        {
            // Landscape is reported only when the landscape toggle is explicitly checked; both an
            // unchecked and an indeterminate (null) state fall back to Portrait, and the portrait
            // toggle's own state is never read here.
            get
            {
                if (this.btnLandscape.IsChecked != null)
                {
                    if ((bool)this.btnLandscape.IsChecked && this.btnLandscape.IsChecked == true)
                    {
                        return Utility.PrinterInformation.PrintDirection.Landscape;
                    }
                    return Utility.PrinterInformation.PrintDirection.Portrait;
                }

                return Utility.PrinterInformation.PrintDirection.Portrait;
            }
            set
            {
                // The setter does nothing while the landscape toggle is indeterminate; otherwise
                // it sets both toggles so exactly one is checked, and it raises no
                // PageDirectionChangingRequired because only the click handlers raise that event.
                if (this.btnLandscape.IsChecked != null)
                {
                    if (value == Utility.PrinterInformation.PrintDirection.Landscape)
                    {
                        this.btnLandscape.IsChecked = true;
                        this.btnPortrait.IsChecked = false;
                    }
                    else
                    {
                        this.btnLandscape.IsChecked = false;
                        this.btnPortrait.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// 総ページ数を取得・設定します。
        /// </summary>
        public int TotalPageCount
        {
            get { return this.totalPageCount; }
            // Setting the count refreshes the "/N" label and the navigation buttons, but leaves
            // CurrentPageIndex as it is, even if that index now lies past the last page.
            set 
            {
                this.totalPageCount = value;
                this.updatePageCount();
            }
        }

        /// <summary>
        /// 現在のページ数を取得・設定します。
        /// </summary>
        public int CurrentPageIndex
        {
            get { return this.currentPageIndex; }
            set 
            {
                // While no pages are known the index cannot be set at all, so the assignment in
                // the constructor, and any assignment made before TotalPageCount is given, is
                // dropped and the index keeps its previous value.
                if (this.totalPageCount == 0)
                {
                    return;
                }
                this.currentPageIndex = value;
                // The field takes the value unchecked, but the text box is clamped: with 5 pages,
                // a value of 7 gives 7 + 1 > 5 so the box shows "5", while a value of 2 shows "3".
                if (this.totalPageCount < this.currentPageIndex + 1)
                {
                    this.pageIndexTextBox.Text = this.totalPageCount.ToString();
                }
                else
                {
                    this.pageIndexTextBox.Text = (value + 1).ToString();
                }
                // The buttons are judged from the one-based number of the stored value, not from
                // the clamped text.
                this.EnablePageChangeButton(this.currentPageIndex + 1);
            }
        }

        /// <summary>
        /// プレビュー倍率を取得・設定します。
        /// </summary>
        public PageViewZoomMode ViewZoomMode
        {
            get
            {
                // An unselected combo (index -1) reads as 100%; otherwise the index is cast
                // directly, so the combo's item order must match the PageViewZoomMode values one
                // to one.
                if (this.cmbPreviewScale.SelectedIndex == -1)
                { // NONE
                    return PageViewZoomMode.Percent100;
                }
                return (PageViewZoomMode)this.cmbPreviewScale.SelectedIndex;
            }
            set
            {
                // Assigning a different index fires cmbPreviewScale_SelectionChanged, which
                // updates the zoom buttons and raises ViewZoomingChangingRequired, so setting this
                // property from the host also notifies the host.
                this.cmbPreviewScale.SelectedIndex = (int)value;
            }
        }

        /// <summary>
        /// ページ列数を取得・設定します。
        /// </summary>
        public int PrintColumn
        {
            get { return this.printColumn; }
            set 
            {
                // Only a real change reaches updateLayoutMenu, which also clears the fit toggle
                // and raises LayoutChangingRequired; setting the same column count is silent.
                if (this.printColumn != value)
                {
                    this.printColumn = value;
                    updateLayoutMenu();
                }
            }
        }

        /// <summary>
        /// フィットボタンが押されているかどうか取得または設定します。
        /// </summary>
        public bool FitEnabled
        {
            // The getter reads fitMode, which fitButton_ChangedChecked copies from the toggle,
            // while the setter only writes the toggle, so the getter follows the setter only once
            // that handler has run.
            get { return this.fitMode; }
            set 
            {
                if (this.fitButton.IsChecked != value)
                {
                    this.fitButton.IsChecked = value;
                }
            }
        }

        /// <summary>
        /// プレビュー(印刷時)が押されているかどうかを取得・設定します。
        /// </summary>
        public bool IsCheckedPrintZoom
        {
            get { return this.isCheckedPrintZoom; }
            set 
            {
                // Field and toggle are set together here; a user click instead copies the toggle
                // into the field in btnChangeSize_Click.
                this.isCheckedPrintZoom = value;
                this.btnChangeSize.IsChecked = value;
            }
        }

        /// <summary>
        /// プレビュー倍率を取得・設定します
        /// </summary>
        public double ViewZoom
        {
            get { return this.viewZoom; }
            // Only the zoom in and zoom out buttons read this value, to choose a preset step when
            // the combo is on a fit or user zoom mode.
            set { this.viewZoom = value; }
        }

        /// <summary>
        /// 印刷可能かどうかを取得・設定します。
        /// </summary>
        public bool IsPrintable
        {
            get { return isPrintable; }
            set
            {
                // Equal values return early, so the print button is only touched on an actual
                // change; the field starts as printable.
                if (isPrintable == value)
                {
                    return;
                }
                isPrintable = value;
                btnPrint.IsEnabled = value;
            }
        }

        #endregion

        #region ctor

        /// <summary>
        /// ツールバーのインスタンスを初期化します。
        /// </summary>
        public PreviewToolBar()
        {
            // After InitializeComponent builds the controls, Begin and Previous are disabled
            // directly, because the CurrentPageIndex assignment is ignored while the total page
            // count is still 0.
            InitializeComponent();
            this.CurrentPageIndex = 0;
            this.pageBeginButton.IsEnabled = false;
            this.pagePreviousButton.IsEnabled = false;
            // Text-composition handlers on the page box track IME composition; the key filter in
            // pageIndexTextBox_PreviewKeyDown lets ImeProcessed keys through and leaves IME input
            // to these three handlers.
            TextCompositionManager.AddPreviewTextInputHandler(this.pageIndexTextBox, onPreviewTextInput);
            TextCompositionManager.AddPreviewTextInputStartHandler (this.pageIndexTextBox, onPreviewTextInputStart);
            TextCompositionManager.AddPreviewTextInputUpdateHandler(this.pageIndexTextBox, onPreviewTextInputUpdate);            
        }

        /// <summary>
        /// If a composition has been in progress, the text box is reset to the text saved when that
        /// composition started.
        /// </summary>
        private void onPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (isIme == true)
            {
                this.pageIndexTextBox.Text = this.oldGridText;
            }
        }

        /// <summary>
        /// Saves the page text before an IME composition begins, so that onPreviewTextInput can
        /// restore it.
        /// </summary>
        private void onPreviewTextInputStart(object sender, TextCompositionEventArgs e)
        {
            this.oldGridText = this.pageIndexTextBox.Text;
        }

        /// <summary>
        /// isIme stays true while the composition holds characters and drops to false once an
        /// update reports an empty composition, for example after every composed character has been
        /// deleted.
        /// </summary>
        private void onPreviewTextInputUpdate(object sender, TextCompositionEventArgs e)
        {
            isIme = true;
            if (e.TextComposition.CompositionText.Length == 0)
            {
                isIme = false;
            }
        }

        #endregion

        #region イベントハンドラ

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.btnPortrait.IsChecked = true;   // 初期値を縦向きと設定する
            // ControlLoaded is raised only after the portrait toggle has been checked, so handlers
            // run with the default orientation already in place.
            this.ControlLoaded(sender, EventArgs.Empty);
        }
        #endregion

        #region Public メソッド

        /// <summary>
        /// 各ナビゲーションボタンのサイズを取得します。
        /// </summary> 
        public void SetToolbarSize()
        {
            // Captures the rendered width of each of the seven panels in toolbar order.
            // ActualWidth is 0 until layout has run, and a 0 in the first slot makes
            // RecalcToolbarLine return -1, so this call must follow the control's layout.
            this.toolPanelWidth[0] = this.panelPrint.ActualWidth;
            this.toolPanelWidth[1] = this.panelOrientation.ActualWidth;
            this.toolPanelWidth[2] = this.panelSize.ActualWidth;
            this.toolPanelWidth[3] = this.panelColumn.ActualWidth;
            this.toolPanelWidth[4] = this.panelPage.ActualWidth;
            this.toolPanelWidth[5] = this.panelScale.ActualWidth;
            this.toolPanelWidth[6] = this.panelHelp.ActualWidth;
        }

        /// <summary>
        /// ページ数を表示する箇所を更新する。
        /// </summary>
        private void updatePageCount()
        {
            // Shown beside the page box as a slash and the total, for example "/12"; the buttons
            // are re-evaluated because the last page may have moved.
            this.totalPageTextBlock.Text = "/" + this.totalPageCount.ToString();
            this.EnablePageChangeButton(this.currentPageIndex + 1);
        }
        #endregion

        #region Private メソッド
        /// <summary>
        /// ツールバー項目を並べ直す。
        /// </summary>
        /// <param name="nMainWid">ツールバーの領域</param>
        /// <returns>再計算後の行数を返します。計算不可のときは-1を返します。</returns>
        public int RecalcToolbarLine(int nMainWid)
        { 
            // Widths not yet captured by SetToolbarSize mean no layout is possible, which is
            // reported as -1 without touching the panel height.
            if (this.toolPanelWidth[0] == 0)
            {
                return -1;
            }

            #region 変数宣言

            // nSabun holds the width still free on the current row.
            double nSabun = nMainWid;

            // ツールバーの行数
            this.toolLine = 0;
            #endregion
            #region ループ処理
            int length = this.toolPanelWidth.GetLength(0);
            int i = 0;
            // Panels are packed greedily in their fixed order: each row takes panels while they
            // fit in the remaining width, then a new row starts with the full width. For example,
            // with 300 available and widths 120, 100, 90, 80, 150, 110 and 40, the rows are
            // 120+100 (80 left, so 90 does not fit), 90+80 (130 left, so 150 does not fit), and
            // 150+110+40, giving 3 rows.
            while (i < length)
            {
                int lineStart = i;
                while (i < length && nSabun >= this.toolPanelWidth[i])
                {
                    nSabun -= this.toolPanelWidth[i];
                    i++;
                }
                // 領域より広い項目は単独で1行とする
                if (i == lineStart)
                {
                    // A panel wider than the whole area would otherwise never be consumed, and the
                    // outer loop would not end; this step gives it a row of its own.
                    i++;
                }
                this.toolLine++;
                nSabun = nMainWid;
            }
            #endregion

            #region ツールバー高さ変更
            // ツールバーの高さを1行ごと、34ピクセルずつ広げる
            this.panelBase.Height = this.toolLine * toolbarHeight;
            #endregion

            // Continuing the example, 3 rows give a panel height of 3 * 34 = 102, and the row
            // count 3 is also returned to the caller.
            return this.toolLine;
        }

        /// <summary>
        /// Close ボタンをクリックしたとき
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void btnClose_Click(object sender, EventArgs e)
        {
            // The close request is forwarded with the original sender; the closing itself is left
            // to the subscriber.
            this.mainWin_Closed(sender, EventArgs.Empty);
        }

        /// <summary>
        /// 縦向きを示す[Portrait Button]ボタンをクリックしたとき
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void btnPortrait_Click(object sender, EventArgs e)
        {
            // These toggles act as a radio pair. A click that checks Portrait unchecks Landscape
            // and announces the change. A click on Portrait while it is already checked unchecks
            // it, so the click is undone: the orientation never ends up with neither toggle
            // selected, and no event fires.
            if (this.btnPortrait.IsChecked != null)
            {
                if ((bool)this.btnPortrait.IsChecked && (bool)this.btnPortrait.IsChecked == true)
                {
                    this.btnLandscape.IsChecked = false;
                    //ページ縦横変更通知
                    this.PageDirectionChangingRequired(this, EventArgs.Empty);
                }
                else
                {
                    this.btnPortrait.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// 横向きを示す[Landscape Button]ボタンをクリックしたとき
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void btnLandscape_Click(object sender, EventArgs e)
        {
            // Mirror of btnPortrait_Click: Landscape cannot be unchecked by clicking it, and only
            // a real switch raises PageDirectionChangingRequired.
            if (this.btnLandscape.IsChecked != null)
            {
                if ((bool)this.btnLandscape.IsChecked && (bool)this.btnLandscape.IsChecked == true)
                {
                    this.btnPortrait.IsChecked = false;
                    //ページ縦横変更通知
                    this.PageDirectionChangingRequired(this, EventArgs.Empty);
                }
                else
                {
                    this.btnLandscape.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// SHRINK TO FIT設定変更ボタンをクリックしたとき
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void fitButton_Click(object sender, EventArgs e)
        {
            // Clicks are forwarded only while fit is allowed; updateLayoutMenu disables the button
            // for the 2- and 3-column layouts. MenuItem_Layout1_Click also calls this method
            // directly after clearing the toggle.
            if (this.fitButton.IsEnabled == true)
            {
                this.FitModeChangingRequired(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 印刷前チェックボタンをクリックしたとき
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void MenuItem_CheckAndPrint_Click(object sender, RoutedEventArgs e)
        {
            //印刷前チェック＆印刷要求通知
            this.CheckAndPrintRequired(this, EventArgs.Empty);
        }

        /// <summary>
        /// プリンタ設定が選択されている時
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void MenuItem_PrintSetting_Click(object sender, RoutedEventArgs e)
        {
            //プリンタ設定通知
            this.DriverConfigurationRequired(this, EventArgs.Empty);
        }

        /// <summary>
        /// ページ設定が選択されている時
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void MenuItem_PageSetting_Click(object sender, RoutedEventArgs e)
        {
            //プリンタページ設定
            this.PageConfigurationRequired(this, EventArgs.Empty);
        }

        /// <summary>
        /// プレビュー設定が選択されている時
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void MenuItem_OptionSetting_Click(object sender, RoutedEventArgs e)
        {
            //オプション設定要求通知
            this.PageOptionConfigurationRequired(this, EventArgs.Empty);
        }

        /// <summary>
        /// 先頭のページへ移動するためのボタン押下イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void pageBeginButton_Click(object sender, EventArgs e)
        {
            // Each navigation handler first returns when there are no pages, then when the index
            // is already at the end it moves toward, so no PageChangingRequired is raised for a
            // move that changes nothing.
            if (this.totalPageCount == 0)
            {
                return;
            }
            if (CurrentPageIndex < 1)
                return;
            // Setting the property updates the text box and buttons first; the event is raised
            // afterwards, so its handlers read the new index.
            this.CurrentPageIndex = 0;
            this.PageChangingRequired(this, EventArgs.Empty);
            this.EnablePageChangeButton(this.CurrentPageIndex + 1);         
        }

        /// <summary>
        /// 前のページへ移動するためのボタン押下イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void pagePreviousButton_Click(object sender, EventArgs e)
        {
            if (this.totalPageCount == 0)
            {
                return;
            }
            if (CurrentPageIndex < 1)
                return;
            // For example, from index 3 of 10 pages this goes to index 2, and the box shows "3".
            CurrentPageIndex -= 1;
            this.PageChangingRequired(this, EventArgs.Empty);
            this.EnablePageChangeButton(this.CurrentPageIndex + 1);
        }

        /// <summary>
        /// 次のページへ移動するためのボタン押下イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void pageNext_Click(object sender, EventArgs e)
        {
            if (this.totalPageCount == 0)
            {
                return;
            }
            // Index totalPageCount - 1 is the last page; for example, index 9 of 10 pages is shown
            // as "10".
            if (CurrentPageIndex == (totalPageCount - 1))
                return;
            CurrentPageIndex += 1;
            this.PageChangingRequired(this, EventArgs.Empty);
            this.EnablePageChangeButton(this.CurrentPageIndex + 1);
        }

        /// <summary>
        /// 最後のページへ移動するためのボタン押下イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void pageEndButton_Click(object sender, EventArgs e)
        {
            if (this.totalPageCount == 0)
            {
                return;
            }
            if (CurrentPageIndex == (totalPageCount - 1))
                return;

            // Jumps to the zero-based last index; with 10 pages the box then shows "10", and Next
            // and End become disabled.
            this.CurrentPageIndex = this.totalPageCount  - 1;
            this.PageChangingRequired(this, EventArgs.Empty);
            this.EnablePageChangeButton(this.CurrentPageIndex + 1);
        }

        /// <summary>
        /// プレビューのリサイズ用メソッド
        /// </summary>
        private void EnableZoomButton()
        {
            // Zoom In stops at index 5 (200%) and Zoom Out at index 0 (25%). The fit and
            // user-setting entries, indexes 6 to 9, leave both buttons enabled.
            if (this.cmbPreviewScale.SelectedIndex == 5)
            {
                this.viewZoomInButton.IsEnabled = false;
            }
            else
            {
                this.viewZoomInButton.IsEnabled = true;
            }
            if (this.cmbPreviewScale.SelectedIndex == 0)
            {
                this.viewZoomOutButton.IsEnabled = false;
            }
            else
            {
                this.viewZoomOutButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// プレビューのズームインボタンをクリックしたとき。
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void viewZoomInButton_Click(object sender, EventArgs e)
        {
            // An empty selection jumps straight to index 3 instead of stepping from a current
            // preset.
            int index = this.cmbPreviewScale.SelectedIndex;
            if (index == -1)
            {
                this.cmbPreviewScale.SelectedIndex = 3;
            }
            else
            {
                if (index < 5)
                {
                    // Preset indexes 0 to 4 step up by one.
                    this.cmbPreviewScale.SelectedIndex = index + 1;
                }
                else if (index == (int)PageViewZoomMode.PageWhole ||
                         index == (int)PageViewZoomMode.TwoPages ||
                         index == (int)PageViewZoomMode.PageWidth ||
                         index == (int)PageViewZoomMode.Thumbnail)
                {
                    // From a fit or user mode, the current ViewZoom picks the next preset step.
                    // For example, 0.6 gives index 2 (75%), and 1.0 up to 1.5 gives index 4
                    // (150%). This relies on the fit and user enum values being 6 or higher, so
                    // the index < 5 branch does not catch them.
                    if (this.ViewZoom < 0.25)
                    {
                        // Below 0.25 there is no smaller preset to step past, so zoom in lands on
                        // the lowest preset, index 0.
                        this.cmbPreviewScale.SelectedIndex = 0;
                    }
                    else if (this.ViewZoom >= 0.25 && this.ViewZoom < 0.5)
                    {
                        this.cmbPreviewScale.SelectedIndex = 1;
                    }
                    else if (this.ViewZoom >= 0.5 && this.ViewZoom < 0.75)
                    {
                        this.cmbPreviewScale.SelectedIndex = 2;
                    }
                    else if (this.ViewZoom >= 0.75 && this.ViewZoom < 1.0)
                    {
                        this.cmbPreviewScale.SelectedIndex = 3;
                    }
                    else if (this.ViewZoom >= 1.0 && this.ViewZoom < 1.5)
                    {
                        this.cmbPreviewScale.SelectedIndex = 4;
                    }
                    else
                    {
                        this.cmbPreviewScale.SelectedIndex = 5;
                    }
                }
            }
            // The buttons are set here and again by cmbPreviewScale_SelectionChanged when the
            // index actually changed; both apply the same limits at index 0 and index 5.
            this.EnableZoomButton();
        }

        /// <summary>
        /// プレビューのズームアウトボタンをクリックしたとき。
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void viewZoomOutButton_Click(object sender, EventArgs e)
        {
            int index = this.cmbPreviewScale.SelectedIndex;
            if (index == -1)
            {
                // As with zoom in, an empty selection goes directly to index 3.
                this.cmbPreviewScale.SelectedIndex = 3;
            }
            else
            {
                // Index 0 is excluded so that 25% does not step below the first preset.
                if (index > 0 && index <= 5)
                {
                    this.cmbPreviewScale.SelectedIndex = index - 1;
                }
                else if ( index == (int)PageViewZoomMode.PageWhole ||
                          index == (int)PageViewZoomMode.TwoPages ||
                          index == (int)PageViewZoomMode.PageWidth ||
                          index == (int)PageViewZoomMode.Thumbnail)
                {
                    // Going down, ViewZoom picks the next lower preset. For example, 0.6 gives
                    // index 1 (50%), and anything at 1.5 or above gives index 4 (150%).
                    if (this.ViewZoom < 0.5)
                    {
                        // Below 0.5, the next lower preset can only be the lowest one, index 0.
                        this.cmbPreviewScale.SelectedIndex = 0;
                    }
                    else if (this.ViewZoom >= 0.5 && this.ViewZoom < 0.75)
                    {
                        this.cmbPreviewScale.SelectedIndex = 1;
                    }
                    else if (this.ViewZoom >= 0.75 && this.ViewZoom < 1.0)
                    {
                        this.cmbPreviewScale.SelectedIndex = 2;
                    }
                    else if (this.ViewZoom >= 1.0 && this.ViewZoom < 1.5)
                    {
                        this.cmbPreviewScale.SelectedIndex = 3;
                    }
                    else
                    {
                        this.cmbPreviewScale.SelectedIndex = 4;
                    }
                }                        
            }
            this.EnableZoomButton();
        }

        /// <summary>
        /// プレビュースケールが選択されている時
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void cmbPreviewScale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Indexes 0 and 5 are the ends of the preset range; any other index, including the fit
            // and user modes, enables both zoom buttons.
            int index = this.cmbPreviewScale.SelectedIndex;
            if (index == 0)  //倍率が25%の場合
            {
                if (this.viewZoomOutButton.IsEnabled == true)
                {
                    this.viewZoomOutButton.IsEnabled = false;
                }
                this.viewZoomInButton.IsEnabled = true;
            }
            else if (index == 5)  //倍率が200%の場合
            {
                if (this.viewZoomInButton.IsEnabled == true)
                {
                    this.viewZoomInButton.IsEnabled = false;
                }
                this.viewZoomOutButton.IsEnabled = true;
            }
            else
            {
                this.viewZoomOutButton.IsEnabled = true;
                this.viewZoomInButton.IsEnabled = true;
            }
            // Raised for every selection change, whether it comes from the user, the zoom buttons
            // or the ViewZoomMode setter.
            this.ViewZoomingChangingRequired(this, EventArgs.Empty);
        }


        /// <summary>
        /// ヘルプボタンが押下された時
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void helpButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Writes 1 under the ToolbarHelp key; any exception from the write is swallowed,
                // so the help request below is still raised.
                ApplicationConfigurations.WriteIniFile(IniKeyType.ToolbarHelp, 1);
            }
            catch
            {
            }
            this.HelpViewingRequired(this, EventArgs.Empty);
        }

        private void btnChangeSize_Click(object sender, EventArgs e)
        {
            // The toggle's new state is copied into the field before the event, so a handler
            // reading IsCheckedPrintZoom sees the post-click value; the button itself is passed as
            // the sender.
            this.isCheckedPrintZoom = (bool)btnChangeSize.IsChecked;
            this.ShowZoomWindowRequired(this.btnChangeSize, EventArgs.Empty);
        }

        private void updateLayoutMenu()
        {
            // Context menu items 0, 1 and 2 stand for 1, 2 and 3 columns, and exactly one is
            // checked. Fit is enabled only in the single-column layout, and any value other than 2
            // or 3 is shown as one column.
            switch (this.printColumn)
            {
                case 2:
                    ((MenuItem)this.layoutButton.ContextMenu.Items[0]).IsChecked = false;
                    ((MenuItem)this.layoutButton.ContextMenu.Items[1]).IsChecked = true;
                    ((MenuItem)this.layoutButton.ContextMenu.Items[2]).IsChecked = false;
                    this.fitButton.IsEnabled = false;
                    break;
                case 3:
                    ((MenuItem)this.layoutButton.ContextMenu.Items[0]).IsChecked = false;
                    ((MenuItem)this.layoutButton.ContextMenu.Items[1]).IsChecked = false;
                    ((MenuItem)this.layoutButton.ContextMenu.Items[2]).IsChecked = true;
                    this.fitButton.IsEnabled = false;
                    break;
                default:
                    ((MenuItem)this.layoutButton.ContextMenu.Items[0]).IsChecked = true;
                    ((MenuItem)this.layoutButton.ContextMenu.Items[1]).IsChecked = false;
                    ((MenuItem)this.layoutButton.ContextMenu.Items[2]).IsChecked = false;
                    this.fitButton.IsEnabled = true;
                    break;
            }            
            // The fit toggle is cleared on every layout change, even when it stays enabled, and
            // only then is LayoutChangingRequired raised.
            this.fitButton.IsChecked = false;
            this.LayoutChangingRequired(this, EventArgs.Empty);
        }

        private void MenuItem_Layout1_Click(object sender, RoutedEventArgs e)
        {
            // Choosing one column while already in one column is the way out of fit mode: a
            // checked fit toggle is cleared and FitModeChangingRequired is raised through
            // fitButton_Click, with no layout event.
            if (this.printColumn == 1)
            {
                if (this.fitButton.IsChecked == true)
                {
                    this.fitButton.IsChecked = false;
                    this.fitButton_Click(this, EventArgs.Empty);
                }
                return;
            }
            this.printColumn = 1;
            updateLayoutMenu();
        }
        private void MenuItem_Layout2_Click(object sender, RoutedEventArgs e)
        {
            // Reselecting the current layout does nothing; a real change writes the field directly
            // and goes through updateLayoutMenu, like the PrintColumn setter.
            if (this.printColumn == 2)
            {
                return;
            }
            this.printColumn = 2;
            updateLayoutMenu();
        }
        private void MenuItem_Layout3_Click(object sender, RoutedEventArgs e)
        {
            if (this.printColumn == 3)
            {
                return;
            }
            this.printColumn = 3;
            updateLayoutMenu();
        }
        #endregion

        private void btnPrint_Click(object sender, EventArgs e)
        {
            try
            {
                // Writes 1 under the PrintCountPreview key and ignores any failure, so printing is
                // still requested even when the INI write throws.
                ApplicationConfigurations.WriteIniFile(IniKeyType.PrintCountPreview, 1);
            }
            catch 
            {
            }
            // The event starts with an empty handler attached, so this check passes unless every
            // handler has been removed.
            if (this.PrintRequired != null)
                this.PrintRequired(this, EventArgs.Empty);
        }

        private void fitButton_ChangedChecked(object sender, EventArgs e)
        {
            if (fitButton.IsChecked != null)
            {
                // The field follows the toggle, except in the indeterminate (null) state, which
                // keeps the previous value.
                this.fitMode = (bool)this.fitButton.IsChecked;
            }
        }

        private void pageIndexTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only digits (top row and keypad) and the Back, Delete, Left, Right, Tab and Return
            // keys reach the box. Any other key is marked handled and dropped, except
            // ImeProcessed, which is left to the composition handlers.
            switch (e.Key)
            {
                case Key.Back:
                case Key.Tab:
                case Key.Return:
                case Key.Left:
                case Key.Right:
                case Key.Delete:
                case Key.D0:
                case Key.D1:
                case Key.D2:
                case Key.D3:
                case Key.D4:
                case Key.D5:
                case Key.D6:
                case Key.D7:
                case Key.D8:
                case Key.D9:
                case Key.NumPad0:
                case Key.NumPad1:
                case Key.NumPad2:
                case Key.NumPad3:
                case Key.NumPad4:
                case Key.NumPad5:
                case Key.NumPad6:
                case Key.NumPad7:
                case Key.NumPad8:
                case Key.NumPad9:
                    break;
                default:
                    if (e.Key != Key.ImeProcessed)
                    {
                        e.Handled = true;
                    }
                    break;
            }
            // Return commits the typed number at once; leaving the box commits it again through
            // pageIndexTextBox_LostFocus.
            if (e.Key == Key.Return)
            {
                DeterminedPageIndex();
            }
        }

        private void DeterminedPageIndex()
        {
            int i = 0;
            // Text that is not an integer, such as empty text or a number too large for int,
            // resets to the first page. With no pages, the setter ignores the index, but the box
            // still shows "1".
            if (int.TryParse(this.pageIndexTextBox.Text, out i) == false)
            {
                //不正な文字列の場合
                this.pageIndexTextBox.Text = this.totalPageCount.ToString();
                this.CurrentPageIndex = 0;
                this.pageIndexTextBox.Text = "1";
            }
            else
            {
                //整数の場合
                int key = int.Parse(this.pageIndexTextBox.Text) - 1;
                // key is the zero-based index. With 10 pages, for example, "0" gives -1, which is
                // raised to index 0 showing "1"; "15" gives 14, which is lowered to index 9
                // showing "10"; and "4" gives index 3.
                if (key < 0)
                {
                    // 0でスタートするために設定
                    this.CurrentPageIndex = 0;
                    this.pageIndexTextBox.Text = "1";
                }
                else if (key >= this.totalPageCount)
                {
                    this.pageIndexTextBox.Text = this.totalPageCount.ToString();
                    this.CurrentPageIndex = this.totalPageCount - 1;
                }
                else
                {
                    this.CurrentPageIndex = key;
                }
            }
            this.EnablePageChangeButton(this.CurrentPageIndex + 1);
            oldPageIndex = CurrentPageIndex;
            // PageChangingRequired is raised on every commit, even when the page did not change,
            // for example when focus leaves the box without an edit.
            this.PageChangingRequired(this, EventArgs.Empty);
        }

        private void EnablePageChangeButton(int pageIndex)
        {
            // pageIndex is one-based. Begin and Previous are off only on page 1, and Next and End
            // only when the number equals the total. With a single page all four are off; with 0
            // pages, page 1 never equals the total, so Next and End stay on while the click
            // handlers return early.
            if (pageIndex == 1)
            {
                this.pageBeginButton.IsEnabled = false;
                this.pagePreviousButton.IsEnabled = false;
            }
            else
            {
                this.pageBeginButton.IsEnabled = true;
                this.pagePreviousButton.IsEnabled = true;
            }
            if (pageIndex == this.totalPageCount)
            {
                this.pageNext.IsEnabled = false;
                this.pageEndButton.IsEnabled = false;
            }
            else
            {
                this.pageNext.IsEnabled = true;
                this.pageEndButton.IsEnabled = true;
            }
        }

        private void pageIndexTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Committing on focus loss means a number typed without Return still takes effect, and
            // non-numeric text is reset to page 1.
            DeterminedPageIndex();
        }

        private void btnClose_KeyDown(object sender, KeyEventArgs e)
        {
            // Tab without Shift on the close button moves focus to the print button; the key is
            // marked handled so the default tab navigation does not also run.
            if (e.Key == Key.Tab)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) == false
                    && Keyboard.IsKeyDown(Key.RightShift) == false)
                {
                    e.Handled = true;
                    btnPrint.Focus();
                }
            }
        }

        private void btnPrint_KeyDown(object sender, KeyEventArgs e)
        {
            // The reverse step: Shift+Tab on the print button moves focus to the close button, so
            // with btnClose_KeyDown keyboard focus wraps between these two buttons.
            if (e.Key == Key.Tab)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) == true
                    || Keyboard.IsKeyDown(Key.RightShift) == true)
                {
                    e.Handled = true;
                    btnClose.Focus();
                }
            }
        }
    }
}
