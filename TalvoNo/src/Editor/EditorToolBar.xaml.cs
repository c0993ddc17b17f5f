/*
 * Hosts the editor's print-preview toolbar as a WPF user control. Most buttons and menu items do
 * no work themselves; they raise events that the owning window handles, such as printing, PDF
 * creation, page or driver setup, grid changes, help and closing. Every event except WindowClosed
 * and ZoomModeSelChanged starts with an empty delegate, so it can be raised with no subscribers;
 * those two are null-checked before raising. The control keeps its own state for the confirmed
 * paper orientation shown in two buttons, the zoom combo with its step buttons, and the number of
 * lines the toolbar wraps to. SetToolbarSize must run after layout before RecalcToolbarLine can
 * compute lines.
 */
using TalvoNo.Properties;
using TalvoNo.Utility;
using static TalvoNo.Utility.PrinterInformation;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Globalization;

namespace TalvoNo.Editor
{
    /// <summary>
    /// EditorToolbar.xaml の相互作用ロジック
    /// </summary>
    internal partial class EditorToolBar : UserControl
    {
        /// <summary>
        /// Measured widths of the print, orientation, scale, PDF and help panels, in that order,
        /// which RecalcToolbarLine packs into lines; they stay zero until SetToolbarSize copies
        /// each panel's ActualWidth.
        /// </summary>
        double[] toolPanelWidth = {0, 0, 0, 0, 0};

        /// <summary>
        /// RecalcToolbarLine sets panelBase.Height to the line count times this value, so two lines
        /// give 68.
        /// </summary>
        private const int toolbarHeight = 34;   // ツールバー1行あたりの高さ（20pixel + 上下3pixelの余白）
        private int toolbarLine = 0;            // ツールバーの行数

        /// <summary>
        /// Last orientation the user confirmed. IsChangeOrient restores the two buttons from it
        /// when a change is declined or when the active button reads unchecked. The PrintDirection
        /// setter overwrites it without asking.
        /// </summary>
        private PrintDirection paperDirection = PrintDirection.Portrait;        // 1.7 用

        /// <summary> 印刷に必要なチェック行程を行った時に発生するイベント </summary>
        public event EventHandler<EventArgs> CheckAndPrintRequired =
            new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });

        /// <summary> プリンタドライバの設定を要求された時に発生するイベント </summary>
        public event EventHandler<EventArgs> DriverConfigurationRequired =
            new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });


        /// <summary> 印刷を要求された時に発生するイベント </summary>
        public event EventHandler<EventArgs> PrintRequired =
            new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });

        /// <summary> ページの設定を要求された時に発生するイベント </summary>
        public event EventHandler<EventArgs> PageConfigurationRequired =
            new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });

        /// <summary> オプション設定を要求された時に発生するイベント </summary>
        public event EventHandler<EventArgs> PageOptionConfigurationRequired =
            new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });

        /// <summary> Orientationの変更を要求された時に発生するイベント </summary>
        public event EventHandler<EventArgs> PageDirectionChangingRequired =
            new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });

        /// <summary> グリッドの表示/非表示を要求された時に発生するイベント </summary>
        public event EventHandler<EventArgs> GridChangeVisibleRequired =
            new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });

        /// <summary> グリッドの表示/非表示(5mm)を要求された時に発生するイベント </summary>
        public event EventHandler<EventArgs> GridChange5x5Required =
            new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });

        /// <summary> グリッドの表示/非表示(10mm)を要求された時に発生するイベント </summary>
        public event EventHandler<EventArgs> GridChange10x10Required =
            new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });

        /// <summary> グリッドの表示/非表示(20mm)を要求された時に発生するイベント </summary>
        public event EventHandler<EventArgs> GridChange20x20Required =
            new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });

        /// <summary> グリッドの表示/非表示(ユーザー設定)を要求された時に発生するイベント </summary>
        public event EventHandler<EventArgs> GridChangeUserRequired =
            new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });

        /// <summary> ヘルプの表示を要求された時に発生するイベント </summary>
        public event EventHandler<EventArgs> HelpViewingRequired =
            new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });

        /// <summary> 印刷ウインドウを閉じた時に発生するイベント </summary>
        public event EventHandler WindowClosed;

        /// <summary> TextView/画面倍率/プリンタスケール ComboBoxの変更時に発生するイベント </summary>
        public event EventHandler ZoomModeSelChanged;

        /// <summary> PDF作成が要求された時に発生するイベント </summary>
        public event EventHandler<EventArgs> CreatePdfRequired =
            new EventHandler<EventArgs>(delegate(Object sender, EventArgs args) { });

        public EditorToolBar()
        {
            // Creates the controls declared in the XAML; the named control fields used by every
            // other member are only available after this runs.
            this.InitializeComponent();
        }
        // メニューを設定
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // グリッドメニュー文字
            if (RegionInfo.CurrentRegion.IsMetric == false)
            {
                // Outside metric regions, each top-level item of the grid button's context menu
                // has its first three children renamed from the menuGrid_inch5, inch10 and inch20
                // resources, in that order. The casts require every top-level item to be a
                // MenuItem with at least three MenuItem children, otherwise they throw.
                for (int i = 0; i < btnGrid.ContextMenu.Items.Count; i++)
                {
                    MenuItem parentMenu = (MenuItem)btnGrid.ContextMenu.Items[i];
                    string[] strUnitType = { Properties.Resources.menuGrid_inch5, 
                                Properties.Resources.menuGrid_inch10,
                                Properties.Resources.menuGrid_inch20};
                    for (int j = 0; j < 3; j++)
                    {
                        MenuItem childMenu = (MenuItem)parentMenu.Items[j];
                        childMenu.Header = strUnitType[j];
                    }
                }
            }
        }

        /// <summary>
        /// Takes a snapshot of the panel widths for RecalcToolbarLine. ActualWidth is zero before
        /// the first layout pass, so calling this too early leaves RecalcToolbarLine returning -1.
        /// </summary>
        public void SetToolbarSize()
        {
            toolPanelWidth[0] = panelPrint.ActualWidth;
            toolPanelWidth[1] = panelOrientation.ActualWidth;
            toolPanelWidth[2] = panelScale.ActualWidth;
            toolPanelWidth[3] = panelPDF.ActualWidth;
            toolPanelWidth[4] = panelHelp.ActualWidth;
        }

        public PrintDirection PrintDirection
        {
            set
            {
                // Setting checks the matching button, unchecks the other and records the value as
                // confirmed, without asking the user and without raising
                // PageDirectionChangingRequired; while btnLandscape.IsChecked is null the
                // assignment is ignored entirely.
                if (btnLandscape.IsChecked != null)
                {
                    if (value == PrintDirection.Landscape)
                    {
                        btnLandscape.IsChecked = true;
                        btnPortrait.IsChecked = false;
                    }
                    else
                    {
                        btnLandscape.IsChecked = false;
                        btnPortrait.IsChecked = true;
                    }
                    paperDirection = value;
                }
            }
            get
            {
                // Reads the buttons rather than paperDirection, so it reports whatever the buttons
                // currently show; a null state on btnLandscape is reported as Portrait.
                if (btnLandscape.IsChecked != null)
                {
                    if (btnLandscape.IsChecked == true)
                    {
                        return PrintDirection.Landscape;
                    }
                    else
                    {
                        return PrintDirection.Portrait;
                    }
                }
                return PrintDirection.Portrait;
            }
        }

        public PageViewZoomMode ViewZoomMode
        {
            get
            {
                // The combo index is cast straight to PageViewZoomMode, so the combo's items must
                // stay in the enum's order; no selection (-1) reads as Percent100.
                if (cmbPreviewScale.SelectedIndex == -1)
                {
                    return PageViewZoomMode.Percent100;
                }
                return (PageViewZoomMode)cmbPreviewScale.SelectedIndex;
            }
            set
            {
                cmbPreviewScale.SelectedIndex = (int)value;
            }
        }

        /// <summary>
        /// Current ratio where 1 means 100 percent. It is only stored here and set from outside;
        /// ChangeZoom reads it to choose a fixed step when leaving a page-fit mode.
        /// </summary>
        double viewZoom = 1;

        /// <summary> 画面表示/プリンタスケールの倍率(100=1) </summary>
        public double ViewZoom
        {
            get
            {
                return viewZoom;
            }
            set
            {
                viewZoom = value;
            }
        }

        /// <summary>
        /// Backing value for IsEnablePrintButton; the getter returns this rather than reading the
        /// buttons' state.
        /// </summary>
        bool isEnablePrintButton = true;

        /// <summary> 印刷ボタンの有効状態(設定用) </summary>
        public bool IsEnablePrintButton
        {
            get
            {
                return isEnablePrintButton;
            }
            set
            {
                isEnablePrintButton = value;
                // The PDF button is enabled and disabled together with the print button.
                btnPrint.IsEnabled = value;
                pdfButton.IsEnabled = value;
            }
        }
        // btnPortraitパネルの設定
        private void btnPortrait_Click(object sender, EventArgs e)
        {
            // Requests Portrait explicitly; ChangePaperOrient asks for confirmation before
            // anything changes.
            ChangePaperOrient(false);
        }
        // btnLandscapenパネルの設定
        private void btnLandscape_Click(object sender, EventArgs e)
        {
            ChangePaperOrient(true);
        }

        /// <summary>
        /// Sets or toggles the orientation once IsChangeOrient confirms. A null argument flips the
        /// current landscape state and always raises PageDirectionChangingRequired. True or false
        /// forces that direction, and paperDirection ends equal to it in every branch that gets
        /// past the checks.
        /// </summary>
        public void ChangePaperOrient(bool? isLandscape = null)
        {
            // 用紙の向きを変更しない時は処理しない
            if (IsChangeOrient() == false)
            {
                return;
            }

            // ここから下、paperdirectionの値を変えるのはここだけとする
            if (btnLandscape.IsChecked == null)
            {
                return;
            }

            if (isLandscape == null)
            {
                if (btnLandscape.IsChecked == true)
                {
                    btnLandscape.IsChecked = false;
                    btnPortrait.IsChecked = true;
                    paperDirection = PrintDirection.Portrait;
                }
                else
                {
                    btnLandscape.IsChecked = true;
                    btnPortrait.IsChecked = false;
                    paperDirection = PrintDirection.Landscape;
                }
                // Raised only after the buttons and paperDirection agree, so handlers reading
                // PrintDirection see the new orientation.
                PageDirectionChangingRequired(this, EventArgs.Empty);
            }
            else    // 引数がnullでない時は必ず引数で設定する
            {
                if (isLandscape == true)
                {
                    // For an explicit Landscape request, if btnLandscape already reads checked,
                    // Portrait is cleared and the event fires. Otherwise btnLandscape is checked
                    // and the direction is recorded without raising the event; the Portrait branch
                    // below mirrors this.
                    if (btnLandscape.IsChecked == true)
                    {
                        btnPortrait.IsChecked = false;
                        PageDirectionChangingRequired(this, EventArgs.Empty);
                    }
                    else
                    {
                        btnLandscape.IsChecked = true;
                    }
                    paperDirection = PrintDirection.Landscape;
                }
                else // 第一引数がfalse
                {
                    if (btnPortrait.IsChecked == true)
                    {
                        btnLandscape.IsChecked = false;
                        PageDirectionChangingRequired(this, EventArgs.Empty);
                    }
                    else
                    {
                        btnPortrait.IsChecked = true;
                    }
                    paperDirection = PrintDirection.Portrait;
                }
            }
        }

        /// <summary>
        /// Returns true only when the user answers Yes to the paper-change prompt. Before
        /// prompting, it checks whether the button for the confirmed direction reads unchecked, for
        /// example Portrait confirmed and btnPortrait cleared. In that case it re-checks that
        /// button, clears the other and returns false without asking. A No answer restores the
        /// buttons the same way.
        /// </summary>
        private bool IsChangeOrient()
        {
            if (((paperDirection == PrintDirection.Landscape)
                && (btnLandscape.IsChecked == false))
                || ((paperDirection == PrintDirection.Portrait)
                && (btnPortrait.IsChecked == false)))
            {
                if (paperDirection == PrintDirection.Landscape)
                {
                    btnPortrait.IsChecked = false;
                    btnLandscape.IsChecked = true;
                }
                else if (paperDirection == PrintDirection.Portrait)
                {
                    btnPortrait.IsChecked = true;
                    btnLandscape.IsChecked = false;
                }
                return false;
            }

            MessageBoxResult result = MessageBoxEx.ShowMessage(Properties.Resources.messagePaperChange,
                Properties.Resources.messageTitle,
                MessageBoxButton.YesNo,
                MessageBoxImage.Asterisk);

            if (result == MessageBoxResult.No)
            {
                if (paperDirection == PrintDirection.Landscape)
                {
                    btnPortrait.IsChecked = false;
                    btnLandscape.IsChecked = true;
                }
                else if (paperDirection == PrintDirection.Portrait)
                {
                    btnPortrait.IsChecked = true;
                    btnLandscape.IsChecked = false;
                }
                return false;
            }

            return true;
        }
        #region Scale Setting
        /// <summary>
        /// Refreshes the zoom step buttons for the new index, then forwards the change to
        /// ZoomModeSelChanged with the combo as sender, if anyone subscribed.
        /// </summary>
        private void cmbPreviewScale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnableZoomButton();

            if (this.ZoomModeSelChanged != null)
            {
                this.ZoomModeSelChanged(sender, EventArgs.Empty);
            }
        }
        #endregion Scale Setting
        // ツールバーの行数を計算する
        public int RecalcToolbarLine(int nMainWid)
        {
            // 初期化のタイミングでの対応
            if (toolPanelWidth[0] == 0)
            {
                return -1;
            }

            double rest = nMainWid;
            toolbarLine = 0;

            int nLen = toolPanelWidth.GetLength(0);
            // Example with widths 300, 200, 150, 100, 80 and nMainWid 500: the first line takes
            // 300 and 200, leaving 0, so 150 closes it. The second line takes 150, 100 and 80. The
            // result is 2 lines and a height of 68.
            for (int i = 0; i < nLen; )
            {
                // 行の先頭のパネルは幅に収まらなくても1行として扱う
                for (; ((i < nLen) && ((rest >= toolPanelWidth[i]) || (rest == nMainWid))); ++i)
                {
                    // The rest == nMainWid test always admits the first panel of a line, so i
                    // advances on every pass and the outer loop ends even when a panel is wider
                    // than nMainWid. With nMainWid 0 and nonzero widths, every panel gets its own
                    // line, five in all.
                    rest = rest - toolPanelWidth[i];
                }

                ++toolbarLine;

                rest = nMainWid;
            }
            // ツールバーのサイズを変更する
            panelBase.Height = toolbarLine * toolbarHeight;
            return toolbarLine;
        }

        #region PrintEditor
        private void btnClose_Click(object sender, EventArgs e)
        {
            if (this.WindowClosed != null)
            {
                // Passes the clicked control as sender, unlike most other events here, which pass
                // the toolbar itself.
                this.WindowClosed(sender, EventArgs.Empty);
            }
        }

        private void MenuItem_PrintSetting_Click(object sender, RoutedEventArgs e)
        {
            DriverConfigurationRequired(this, EventArgs.Empty);
        }

        private void MenuItem_PageSetting_Click(object sender, RoutedEventArgs e)
        {
            PageConfigurationRequired(this, EventArgs.Empty);
        }

        private void MenuItem_OptionSetting_Click(object sender, RoutedEventArgs e)
        {
            PageOptionConfigurationRequired(this, EventArgs.Empty);
        }

        private void MenuItem_BookletClick(object sender, RoutedEventArgs e)
        {
        }

        private void btnGrid_Click(object sender, EventArgs e)
        {
            // Forwards the original sender and arguments unchanged, unlike the grid menu items,
            // which pass the toolbar and EventArgs.Empty.
            GridChangeVisibleRequired(sender, e);
        }

        private void MenuItem_Grid5x5Click(object sender, RoutedEventArgs e)
        {
            GridChange5x5Required(this, EventArgs.Empty);
        }

        private void MenuItem_Grid10x10Click(object sender, RoutedEventArgs e)
        {
            GridChange10x10Required(this, EventArgs.Empty);
        }

        private void MenuItem_Grid20x20Click(object sender, RoutedEventArgs e)
        {
            GridChange20x20Required(this, EventArgs.Empty);
        }

        private void MenuItem_GridUserSettingClick(object sender, RoutedEventArgs e)
        {
            GridChangeUserRequired(this, EventArgs.Empty);
        }

        public void SetGridDataContext(EditorMainCanvas mainCanvas)
        {
            // Bindings on the grid button resolve against the canvas's GridData from this call on.
            btnGrid.DataContext = mainCanvas.GridData;
        }

        private void GlyphButton_Click(object sender, EventArgs e)
        {
            try {
                // The configuration write runs before the event, and any exception from it is
                // swallowed, so a failed write never blocks help.
                ApplicationConfigurations.WriteIniFile(IniKeyType.ToolbarHelp, 1);        // 設定ファイルの書き込み
            } catch {}

            HelpViewingRequired(this, EventArgs.Empty);
        }
        #endregion
        #region Zoom
        /// <summary>
        /// Disables zoom-in at Percent200 and zoom-out at Percent25; any other index, including the
        /// page-fit modes and -1, leaves both enabled.
        /// </summary>
        private void EnableZoomButton()
        {
            if (cmbPreviewScale.SelectedIndex == (int)PageViewZoomMode.Percent200)
            {
                viewZoomInButton.IsEnabled = false;
            }
            else
            {
                viewZoomInButton.IsEnabled = true;
            }
            if (cmbPreviewScale.SelectedIndex == (int)PageViewZoomMode.Percent25)
            {
                viewZoomOutButton.IsEnabled = false;
            }
            else
            {
                viewZoomOutButton.IsEnabled = true;
            }
        }

        private void viewZoomInButton_Click(object sender, EventArgs e)
        {
            ChangeZoom(true);
            // ChangeZoom can leave the index unchanged, for example at Percent200, so enablement
            // is recomputed from the combo either way.
            EnableZoomButton();
        }

        private void viewZoomOutButton_Click(object sender, EventArgs e)
        {
            ChangeZoom(false);
            EnableZoomButton();
        }

        /// <summary>
        /// ズームサイズを変更する
        /// </summary>
        /// <param name="isZoomIn">拡大の場合true,縮小の場合false</param>
        public void ChangeZoom(bool isZoomIn)
        {
            // With no selection, either direction just selects Percent100. Inside the percentage
            // range the index moves by one, which relies on Percent25 through Percent200 sitting
            // on consecutive indexes. From a page-fit mode it jumps to a fixed step chosen from
            // ViewZoom; at an end step it changes nothing.
            int selectIndex = cmbPreviewScale.SelectedIndex;
            if (selectIndex == -1)
            {
                cmbPreviewScale.SelectedIndex = (int)PageViewZoomMode.Percent100;
                return;
            }
            // ズーム処理
            if (isZoomIn)
            {
                if (selectIndex < (int)PageViewZoomMode.Percent200)
                {
                    cmbPreviewScale.SelectedIndex = selectIndex + 1;
                }
                else
                {
                    if ((selectIndex == (int)PageViewZoomMode.PageWhole)
                        || (selectIndex == (int)PageViewZoomMode.PageWidth)
                        || (selectIndex == (int)PageViewZoomMode.TwoPages)
                        || (selectIndex == (int)PageViewZoomMode.Thumbnail))
                    {
                        // Zooming in picks the first step above the current ratio: ViewZoom 0.6
                        // gives Percent75, 1.2 gives Percent150, and 1.5 or more gives Percent200.
                        // An exact 0.5 also goes up to Percent75.
                        if (ViewZoom < 0.25)
                        {
                            cmbPreviewScale.SelectedIndex = (int)PageViewZoomMode.Percent25;
                        }
                        else if (ViewZoom >= 0.25 && ViewZoom < 0.5)
                        {
                            cmbPreviewScale.SelectedIndex = (int)PageViewZoomMode.Percent50;
                        }
                        else if (ViewZoom >= 0.5 && ViewZoom < 0.75)
                        {
                            cmbPreviewScale.SelectedIndex = (int)PageViewZoomMode.Percent75;
                        }
                        else if (ViewZoom >= 0.75 && viewZoom < 1)
                        {
                            cmbPreviewScale.SelectedIndex = (int)PageViewZoomMode.Percent100;
                        }
                        else if (ViewZoom >= 1 && ViewZoom < 1.5)
                        {
                            cmbPreviewScale.SelectedIndex = (int)PageViewZoomMode.Percent150;
                        }
                        else
                        {
                            cmbPreviewScale.SelectedIndex = (int)PageViewZoomMode.Percent200;
                        }
                    }
                }
            }
            else
            {
                if (selectIndex > (int)PageViewZoomMode.Percent25
                    && selectIndex <= (int)PageViewZoomMode.Percent200)
                {
                    cmbPreviewScale.SelectedIndex = selectIndex - 1;
                }
                else
                {
                    if ((selectIndex == (int)PageViewZoomMode.PageWhole)
                        || (selectIndex == (int)PageViewZoomMode.PageWidth)
                        || (selectIndex == (int)PageViewZoomMode.TwoPages)
                        || (selectIndex == (int)PageViewZoomMode.Thumbnail))
                    {
                        // Zooming out picks the step at or below the ratio: 0.6 gives Percent50,
                        // 1.0 gives Percent100, anything under 0.5 gives Percent25, and 1.5 or
                        // more gives Percent150.
                        if (ViewZoom < 0.5)
                        {
                            cmbPreviewScale.SelectedIndex = (int)PageViewZoomMode.Percent25;
                        }
                        else if (ViewZoom >= 0.5 && ViewZoom < 0.75)
                        {
                            cmbPreviewScale.SelectedIndex = (int)PageViewZoomMode.Percent50;
                        }
                        else if (ViewZoom >= 0.75 && viewZoom < 1)
                        {
                            cmbPreviewScale.SelectedIndex = (int)PageViewZoomMode.Percent75;
                        }
                        else if (ViewZoom >= 1 && ViewZoom < 1.5)
                        {
                            cmbPreviewScale.SelectedIndex = (int)PageViewZoomMode.Percent100;
                        }
                        else
                        {
                            cmbPreviewScale.SelectedIndex = (int)PageViewZoomMode.Percent150;
                        }
                    }
                }
            }
        }
        #endregion
        private void btnPrint_Click(object sender, EventArgs e)
        {
            try {
                // Same pattern as the help button: the count key is written first with failures
                // ignored, then PrintRequired is raised.
                ApplicationConfigurations.WriteIniFile(IniKeyType.PrintCountEdit, 1);     // 設定ファイルの書き込み
            } catch {}

            PrintRequired(this, EventArgs.Empty);
        }

        private void pdfButton_Click(object sender, EventArgs e)
        {
            // Unlike printing, no configuration write happens before the PDF request is raised.
            CreatePdfRequired(this, EventArgs.Empty);
        }
    }
}
