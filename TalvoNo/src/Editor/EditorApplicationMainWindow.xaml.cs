/*
 * Runs the main editor window: it reacts to Win32 move and resize messages, toolbar commands,
 * canvas events and the text editor, and mediates between the page canvas, the two toolbars, the
 * text edit control and the printer settings. Startup happens in a fixed order. SourceInitialized
 * hooks the window procedure and restores the startup rectangle. Loaded reads the printer settings
 * and may close the window early if the stored margins no longer fit the paper. ContentRendered
 * subscribes every event, loads the clip list into the canvas and applies saved settings. A shared
 * EditorCommandStateData object carries the command enable flags to the vertical toolbar and the
 * canvas, and undo snapshots of the canvas clip list are taken after edits. Closing saves the
 * clips and settings and removes temporary files.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;
using TalvoNo.Properties;
using TalvoNo.Utility;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Windows.Threading;
using System.Windows.Xps.Serialization;
using System.Printing;
using System.Reflection;
using System.ComponentModel;

namespace TalvoNo.Editor
{
    /// <summary>
    /// Interaction logic for EditorApplicationMainWindow.xaml
    /// </summary>
    partial class EditorApplicationMainWindow : Window
    {
        /// <summary>
        /// Win32 message IDs that windowProc reacts to. WM_ENTERSIZEMOVE arrives when the user
        /// starts dragging or resizing the frame, WM_EXITSIZEMOVE when that modal loop ends, and
        /// WM_MOVE after the window position changes.
        /// </summary>
        private const uint WM_ENTERSIZEMOVE = 0x0231;
        private const uint WM_EXITSIZEMOVE = 0x0232;
        private const uint WM_MOVE = 0x0003;

        /// <summary>
        /// Height of one toolbar row. It is multiplied by the row count from RecalcToolbarLine to
        /// get the top offset of the dock panel, the viewer's screen rectangle and the vertical
        /// toolbar's movable area; for example, two rows give an offset of 68.
        /// </summary>
        private int toolbarHeight = 34;

        /// <summary>
        /// Stack of clip list snapshots. AddUndo pushes one, and after every push, undo or redo the
        /// commandState undo and redo flags are refreshed from CheckUndo and CheckRedo.
        /// </summary>
        private UndoRedoManager undoRedoManager;

        /// <summary>
        /// Non-null only while the text edit control is undocked into its own window. Several
        /// handlers use a null check on this field to tell the floating state from the docked
        /// state.
        /// </summary>
        private TextEditWindow textEditWindow;

        /// <summary>
        /// Separate copy of the active text clip's data, taken when the clip is activated;
        /// IsTextClipModifyed compares it with currentTextData.
        /// </summary>
        private TextEditData oldTextData;

        /// <summary>
        /// The TextEditData instance bound as DataContext to textEditControl, so the user's edits
        /// land in it; compared against oldTextData to decide whether an undo entry is needed.
        /// </summary>
        private TextEditData currentTextData;



        /// <summary>
        /// Holds the current printer name, direction and margins; read and changed by Loaded, page
        /// setup, driver settings, printing, PDF export and the save on close.
        /// </summary>
        private PrinterConfigurator printerConfigurator;

        /// <summary>
        /// Passed together with printerConfigurator to canvasMain.SetPaperMargin whenever the paper
        /// layout is reapplied.
        /// </summary>
        private PageSettings pageSettings;

        /// <summary>
        /// Keeps the clip list loaded at startup. The canvas works on a clone of it, and on close
        /// this list is sorted and cloned again for saving.
        /// </summary>
        private ClipListMaster masterClipList;

        /// <summary>
        /// Loaded by ReadAppSetting during ContentRendered; the grid and option handlers update it,
        /// and Closing writes it back through EditorDataWriter.
        /// </summary>
        private EditorApplicationData EditorAppData;

        /// <summary>
        /// HwndSource of this window, used to attach windowProc so raw window messages reach this
        /// class.
        /// </summary>
        private HwndSource receivingSource;

        /// <summary>
        /// True only between WM_ENTERSIZEMOVE and WM_EXITSIZEMOVE, and only when a fit-type zoom
        /// mode was active at the start. While it is set, viewerBase_SizeChanged skips refitting,
        /// so the canvas is refit once when the drag ends.
        /// </summary>
        private bool enterSizeMoving;

        /// <summary>
        /// Window size when a drag starts, also refreshed on each viewer resize outside a drag.
        /// OnExitSizeMove compares it with the final size to skip refitting after a pure move.
        /// </summary>
        private Size enterWindowSize;

        /// <summary>
        /// Folder of the last saved PDF. It is reused as the dialog's initial directory only while
        /// that folder still exists.
        /// </summary>
        private string initSaveDir;

        /// <summary>
        /// Set in Loaded when the stored margins had to be raised to the printer's hard margins;
        /// ContentRendered passes it to EditorDataManager.CreateClipList.
        /// </summary>
        private bool isDeleteRelocateInfo = false;

        /// <summary>
        /// Set when the user declines the paper change in Loaded; Closing then returns right after
        /// writing the configuration, so clips and editor data are not saved.
        /// </summary>
        private bool isForcedClose = false;

        /// <summary>
        /// Collects the source-data IDs of the clips loaded at startup, filled by setIDNames.
        /// </summary>
        private List<int> idNames = new List<int>();

        /// <summary>
        /// Shared command enable flags. This object is the vertical toolbar's DataContext and is
        /// also assigned to canvasMain.CommandState in Loaded, so a flag set here reaches both.
        /// </summary>
        private EditorCommandStateData commandState = new EditorCommandStateData();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EditorApplicationMainWindow()
        {
            // InitializeComponent must run first so the named controls exist; the helper objects
            // are created before any event handler can use them.
            InitializeComponent();
            pageSettings = new PageSettings();
            printerConfigurator = new PrinterConfigurator();
            undoRedoManager = new UndoRedoManager();
            masterClipList = new ClipListMaster();
        }

        /// <summary>
        /// SourceInitializedイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">「SourceInitialized」イベントの状態データ</param>
        private void winMainEdit_SourceInitialized(object sender, EventArgs e)
        {
            // The window handle first exists at SourceInitialized, so this is the earliest point
            // where windowProc can be hooked to see move and resize messages.
            IntPtr handle = new WindowInteropHelper(this).Handle;
            receivingSource = HwndSource.FromHwnd(handle);
            receivingSource.AddHook(windowProc);
            // Restores the window position and size from the shared startup rectangle in the
            // configuration.
            this.Left = ApplicationConfigurations.CommonStartupRect.Left;
            this.Top = ApplicationConfigurations.CommonStartupRect.Top;
            this.Width = ApplicationConfigurations.CommonStartupRect.Width;
            this.Height = ApplicationConfigurations.CommonStartupRect.Height;
            (this.toolbar).SetToolbarSize();
        }

        /// <summary>
        /// ウィンドウメッセージ処理プロシージャ
        /// </summary>
        /// <param name="hwnd">ウィンドウハンドル</param>
        /// <param name="msg">メッセージID</param>
        /// <param name="wParam">パラメータ１</param>
        /// <param name="lParam">パラメータ２</param>
        /// <param name="handled">ハンドルは完了</param>
        /// <returns>戻り値（常にOK）</returns>
        private IntPtr windowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // msg is cast to uint so it matches the uint message constants.
            switch ((uint)msg)
            {
                case WM_ENTERSIZEMOVE:
                    this.OnEnterSizeMove();
                    break;
                case WM_EXITSIZEMOVE:
                    this.OnExitSizeMove();
                    break;
                case WM_MOVE:
                    this.OnMove();
                    break;
                default:
                    break;
            }
            // Returns zero and leaves handled false, so WPF still processes every message
            // normally; the hook only observes.
            return IntPtr.Zero;
        }

        /// <summary>
        /// サイズ変更・移動を始める
        /// </summary>
        private void OnEnterSizeMove()
        {
            // Only the fit-type zoom modes (whole page, page width, two pages, thumbnail) depend
            // on the viewport size. For other modes no flag is set, and viewerBase_SizeChanged
            // keeps updating the view during the drag.
            if (canvasMain.ZoomMode == PageViewZoomMode.PageWhole
                || canvasMain.ZoomMode == PageViewZoomMode.PageWidth
                || canvasMain.ZoomMode == PageViewZoomMode.TwoPages
                || canvasMain.ZoomMode == PageViewZoomMode.Thumbnail)
            {
                enterWindowSize = new Size(this.ActualWidth, this.ActualHeight);
                enterSizeMoving = true;
            }
        }

        /// <summary>
        /// サイズ変更・移動終了
        /// </summary>
        private void OnExitSizeMove()
        {
            if (enterSizeMoving)
            {
                // The flag is cleared before the size check so later SizeChanged events are
                // handled again even when this returns early.
                enterSizeMoving = false;
                // A drag that ended with the same size was a pure move, so no refit is needed.
                if (enterWindowSize.Width == this.ActualWidth
                    && enterWindowSize.Height == this.ActualHeight)
                {
                    return;
                }

                // Refit sequence also used by cmbPreviewScale_SelectionChanged and
                // viewerBase_SizeChanged: show the loading state, take the zoom mode from the
                // toolbar, give the canvas the current viewport size, invalidate with true, then
                // copy the resulting zoom back to the toolbar.
                ShowLoadingImage(true);
                canvasMain.ZoomMode = toolbar.ViewZoomMode;
                canvasMain.ScrollViewSize = new Size(viewerBase.ViewportWidth, viewerBase.ViewportHeight);
                canvasMain.InvalidateMainCanvas(true);
                toolbar.ViewZoom = canvasMain.GetViewZoom();
            }
        }

        private void OnMove()
        {
            // Works out the screen rectangle of the scroll viewer. The width loses the docked text
            // editor width, the vertical scrollbar and two frame borders; the height loses the
            // toolbar rows, the horizontal scrollbar, two borders and the caption. For example, a
            // 1000x700 window with a 250-wide docked editor, a 17 scrollbar, a 4 border, two
            // toolbar rows and a 23 caption gives 1000-(250+17+8)=725 by 700-(68+17+8+23)=584.
            int toolbarLine = this.GetToolbarLine();
            double textEditWindowWidth = this.GetTextWindowWidth();
            double captionHeight = SystemParameters.CaptionHeight;
            double actualBorder = SystemParameters.ResizeFrameHorizontalBorderHeight;

            Size viewerSize = new Size(this.ActualWidth, this.ActualHeight);
            viewerSize.Width -= textEditWindowWidth
                + SystemParameters.VerticalScrollBarWidth + actualBorder * 2;
            viewerSize.Height -= toolbarHeight * toolbarLine
                + SystemParameters.HorizontalScrollBarHeight + actualBorder * 2 + captionHeight;

            // Starts from the window origin in screen coordinates and moves down by the height of
            // the toolbar rows.
            Point viewerPos = this.PointToScreen(new Point(0, 0));
            viewerPos.Y += toolbarHeight * toolbarLine;

            Rect scrollViewerRect = new Rect(viewerPos, viewerSize);

            // Passes the rectangle and the row count to the canvas through
            // SetScrollViewerScreenRect.
            this.SetScrollViewerScreenRect(scrollViewerRect, (uint)toolbarLine);
        }



        /// <summary>
        /// Loadedイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">「Loaded」イベントの状態データ</param>
        private void winMainEdit_Loaded(object sender, RoutedEventArgs e)
        {
            // Brings the editor window to the foreground when it first loads.
            IntPtr handle = new WindowInteropHelper(this).Handle;
            Win32Api.SetForegroundWindow(handle);

            // page configurator load            
            printerConfigurator.SetSelectPrinterDevmode(ApplicationConfigurations.CommonCurrentPrinterName
                                                        , ApplicationConfigurations.CommonDevModePath);

            Thickness newMargins;
            // If the stored margins fall below the printer's hard margins, the user must accept
            // the changed paper. On No the window is closed as a forced close and the rest of
            // Loaded is skipped; on Yes the raised margins are written back to PrinterInfo.
            if (this.IsPrintAreaModifyed(out newMargins))
            {
                // Set before the prompt; on the Yes path it makes ContentRendered pass true to
                // CreateClipList.
                isDeleteRelocateInfo = true;
                MessageBoxResult dialogResult
                    = MessageBoxEx.ShowMessage(Properties.Resources.messagePaperChange
                        , Properties.Resources.messageTitle
                        , MessageBoxButton.YesNo
                        , MessageBoxImage.Exclamation);
                if (dialogResult == MessageBoxResult.No)
                {
                    isForcedClose = true;
                    this.Close();
                    return;
                }
                printerConfigurator.PrinterInfo.LeftMargin = newMargins.Left;
                printerConfigurator.PrinterInfo.TopMargin = newMargins.Top;
                printerConfigurator.PrinterInfo.RightMargin = newMargins.Right;
                printerConfigurator.PrinterInfo.BottomMargin = newMargins.Bottom;
            }

            // Reuses the close handler to start with the editor hidden. No floating window exists
            // yet, so it takes the docked branch, removes the control from the dock panel and
            // hides it.
            this.textEditControl_CloseTexteditor(this, EventArgs.Empty);
            // Shows the loading state at startup; in this class only canvasMain_CompleteCreatePng
            // hides it again.
            this.ShowLoadingImage(true);

            viewerBase.Focus();

            // Gives the canvas the same commandState instance the vertical toolbar binds to, so
            // flag changes from either side are shared.
            this.canvasMain.CommandState = this.commandState;
        }

        /// <summary>
        /// 印刷領域が変更されたかを判定する
        /// </summary>
        /// <returns>印刷領域が変更されたかの判定結果</returns>
        private Boolean IsPrintAreaModifyed(out Thickness newMargins)
        {
            // 中断状態情報が読み込めなかった場合、問題用紙かは判定しない
            // 新用紙とみなす
            if (!EditorDataManager.ReadRelocateInfo(printerConfigurator.PrinterInfo))
            {
                // Without readable relocation data, newMargins simply repeats the current margins
                // and the paper counts as unchanged.
                newMargins = new Thickness(
                    printerConfigurator.PrinterInfo.LeftMargin,
                    printerConfigurator.PrinterInfo.TopMargin,
                    printerConfigurator.PrinterInfo.RightMargin,
                    printerConfigurator.PrinterInfo.BottomMargin);

                return false;
            }

            // The hard margins come from the selected printer and are compared side by side with
            // the stored margins.
            Margins hardMargins = PrinterConfigurator.GetHardMargin(printerConfigurator);
            PrinterInformation printerInfo = printerConfigurator.PrinterInfo;

            newMargins = new Thickness(
                printerInfo.LeftMargin,
                printerInfo.TopMargin,
                printerInfo.RightMargin,
                printerInfo.BottomMargin);

            // Each side is raised on its own. For example, a left margin of 3 against a hard
            // margin of 4.2 gives newMargins.Left 4.2 and a result of true, while sides already at
            // or above their hard margin stay as they are. PrinterInfo itself is not changed here;
            // the caller writes newMargins back.
            Boolean isDifferentPrintArea = false;
            if (printerInfo.LeftMargin < hardMargins.Left)
            {
                newMargins.Left = hardMargins.Left;
                isDifferentPrintArea = true;
            }
            if (printerInfo.TopMargin < hardMargins.Top)
            {
                newMargins.Top = hardMargins.Top;
                isDifferentPrintArea = true;
            }
            if (printerInfo.RightMargin < hardMargins.Right)
            {
                newMargins.Right = hardMargins.Right;
                isDifferentPrintArea = true;
            }
            if (printerInfo.BottomMargin < hardMargins.Bottom)
            {
                newMargins.Bottom = hardMargins.Bottom;
                isDifferentPrintArea = true;
            }

            return isDifferentPrintArea;
        }


        private void canvasMain_AddUndoEvent(object sender, EventArgs e)
        {
            AddUndo();
        }

        private void AddUndo()
        {
            // Takes a snapshot of the canvas's current clip list together with its page count.
            List<ClipData> nowClipList = canvasMain.GetClipList();

            // If the canvas has no list, no snapshot is taken and the undo and redo flags keep
            // their current values.
            if (nowClipList == null) { return; }

            undoRedoManager.AddUndo(new UndoRedoItem(nowClipList, canvasMain.PageCount));
            // Refreshes both flags after the push, because adding an entry can change whether redo
            // is still possible.
            commandState.IsUndoEnable = undoRedoManager.CheckUndo();
            commandState.IsRedoEnable = undoRedoManager.CheckRedo();
        }




        private void canvasMain_OnDoubleClickTextClip(object sender, EventArgs e)
        {
            // If the editor is already floating, it only needs to be enabled and focused.
            if (this.textEditWindow != null)
            {
                this.textEditControl.SetControlEnable(true);
                this.textEditControl.SetFocusTextBox();
            }
            else
            {
                // A hidden editor is shown again in the mode it last had. Its IsDocking flag
                // selects the docking or the undocking handler, and edit mode is switched on
                // first.
                if (this.textEditControl.Visibility == Visibility.Hidden)
                {
                    this.commandState.IsTextEditEnable = true;
                    if (textEditControl.IsDocking)
                    {
                        this.textEditControl_TextEditorDocking(this, EventArgs.Empty);
                    }
                    else
                    {
                        this.textEditControl_TextEditorUnDocking(this, EventArgs.Empty);
                    }
                }
                this.textEditControl.SetControlEnable(true);
                this.textEditControl.SetFocusTextBox();
            }
        }

        private void canvasMain_OnActiveClip(object sender, EventArgs e)
        {
            // The canvas passes the selected clip list as the sender; the cast throws if any other
            // type is sent.
            List<ClipData> selectedClipList = (List<ClipData>)sender;

            // Empty selection: the editor is cleared and disabled, and delete, cut, copy and text
            // edit are turned off.
            if (selectedClipList == null || selectedClipList.Count <=0 )
            {
                this.textEditControl.DataContext = null;
                this.textEditControl.SetControlEnable(false);

                this.commandState.IsClipDeleteEnable = false;
                this.commandState.IsCutEnable = false;
                this.commandState.IsCopyEnable = false;
                this.commandState.IsTextEditEnable = false;

                // Commits the previously active clip, with an undo entry if it changed. This must
                // happen before CurrentActiveClipId is reset, because FixTextClip reads that ID.
                if (this.canvasMain.CurrentActiveClipId != -1)
                {
                    this.FixTextClip(this.IsTextClipModifyed());
                }

                // CurrentActiveClipIdはFixTextClip実行後に操作が必要
                this.canvasMain.CurrentActiveClipId = -1;

                return;
            }

            // Takes the ID of the first clip in Active state, or -1 if none is active.
            int id = -1;
            foreach (ClipData clip in selectedClipList)
            {
                // 選択状態の余白でないクリップは選択するのは一つだけ
                if (clip.SelectedState == ClipSelectedState.Active)
                {
                    id = clip.GetID();
                    break;
                }
            }

            // The modification check only applies when the previously active clip is a text clip.
            // FixTextClip then commits that clip before CurrentActiveClipId switches to the new
            // ID.
            bool isModifyed = false;
            if (this.canvasMain.IsTextClipFromId(this.canvasMain.CurrentActiveClipId))
            {
                isModifyed = this.IsTextClipModifyed();
            }
            this.FixTextClip(isModifyed);

            // CurrentActiveClipIdはFixTextClip実行後に操作が必要
            this.canvasMain.CurrentActiveClipId = id;


            // With several clips selected, the editor stays usable only if the active clip is a
            // text clip. The loop finds that clip by ID inside the selection.
            if (selectedClipList.Count > 1)
            {
                this.textEditControl.DataContext = null;
                this.commandState.IsTextEditEnable = false;

                // from ver 1.5 Fix任意テキスト
                if( this.canvasMain.IsTextClipFromId(id) )
                {
                    ClipData editData = null;

                    foreach (ClipData item in selectedClipList)
                    {
                        if (item.GetID() == id)
                        {
                            editData = item;
                        }
                    }
                    if (editData != null)
                    {
                        this.textEditControl.SetControlEnable(true);
                        this.textEditControl.DataContext = null;
                        // Two separate TextEditData objects are built from the same EditedData:
                        // one is bound and edited, the other stays unchanged as the comparison
                        // base for IsTextClipModifyed.
                        TextEditData data = new TextEditData(editData.EditedData);
                        currentTextData = data;
                        oldTextData = new TextEditData(editData.EditedData);
                        this.textEditControl.DataContext = data;

                        this.commandState.IsTextEditEnable = true;
                    }
                }
                else
                {
                    this.textEditControl.SetControlEnable(false);
                }
            }
            else
            {
                // With one clip selected, editing is enabled only for a text clip that has at
                // least one entry in ControlDataList.
                ClipData editData = selectedClipList[0];

                if (editData.GetClipType() == ClipTypes.Text
                    && 0 < editData.ControlDataList.Count )
                {
                    this.textEditControl.SetControlEnable(true);
                    this.textEditControl.DataContext = null;
                    TextEditData data = new TextEditData(editData.EditedData);
                    currentTextData = data;
                    oldTextData = new TextEditData(editData.EditedData);
                    this.textEditControl.DataContext = data;

                    this.commandState.IsTextEditEnable = true;
                }
                else
                {
                    this.textEditControl.DataContext = null;
                    this.textEditControl.SetControlEnable(false);
                    this.commandState.IsTextEditEnable = false;
                }
            }

            // Delete is available for any non-empty selection.
            this.commandState.IsClipDeleteEnable = true;

            // from v1.5 余白含むクリップ選択時は、切り取り、コピーのみ余白以外を操作可能とする
            if (IsMultipleClipsSelected(selectedClipList))
            {
                this.commandState.IsCutEnable = false;
                this.commandState.IsCopyEnable = false;
            }
            else
            {
                this.commandState.IsCutEnable = true;
                this.commandState.IsCopyEnable = true;
            }

        }

        //IsMultipleClipsSelected関数作成
        private bool IsMultipleClipsSelected(List<ClipData> clipList)
        {
            // Counts clips whose SelectedState is not Nomal and returns true as soon as the count
            // reaches 2. For example, one Active clip plus any number of Nomal clips gives false,
            // while two non-Nomal clips give true; an empty list gives false.
            int selected = 0;

            foreach (ClipData item in clipList)
            {
                if (item.SelectedState != ClipSelectedState.Nomal)
                {
                    ++selected;
                    if (selected > 1)
                    {
                        // 余白以外2つ以上の複数選択
                        return true;
                    }
                }
            }
            // 1枚以下の選択
            return false;
        }

        /// <summary>
        /// CanvasMain.PrintEnableChangedイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">「PrintEnableChanged」イベントの状態データ</param>
        private void canvasMain_PrintEnableChanged(object sender, PrintEnableChangedEventArgs e)
        {
            this.toolbar.IsEnablePrintButton = e.IsPrintEnable;
        }




        /// <summary>
        /// アプリケーションデータ取得
        /// </summary>
        private void ReadAppSetting()
        {
            // Loads the stored editor data and applies grid visibility, grid size and the two
            // eviction flags to the canvas. It is called from ContentRendered after the clip list
            // has been set.
            EditorAppData = EditorDataReader.GetEditorData();
            if (EditorAppData.GridOn == true)
            {
                canvasMain.GridData.GridVisible = Visibility.Visible;
            }
            else
            {
                canvasMain.GridData.GridVisible = Visibility.Hidden;
            }
            canvasMain.GridData.SetGridSize(EditorAppData.GridWidth);
            canvasMain.SetEviction(EditorAppData.EvictionImage, EditorAppData.EvictionText);
        }

        private void setIDNames(List<ClipData> clipList)
        {
            // Appends to idNames without clearing it first; ContentRendered calls this once with
            // the startup list.
            for (int i = 0; i < clipList.Count; i++)
            {
                this.idNames.Add(clipList[i].EditedData.SourceData.ID);
            }
        }



        private void toolbarVertical_ClipInsertLocalImageRequired(object sender, EventArgs e)
        {
            // The insert-image button stays checked while an insert is in progress. It is
            // unchecked here when the clip limit is hit or the dialog is cancelled, and otherwise
            // by canvasMain_CompleteInsertTemporaryClip.
            toolbarVertical.CheckButton(EditorVerticalToolBar.VTBButtonIndex.InsertImage, true);

            if (canvasMain.IsClipCountMax() == true)
            {
                MessageBoxEx.ShowMessage(Properties.Resources.messageClipMax
                                         , Properties.Resources.messageTitle
                                         , MessageBoxButton.OK
                                         , MessageBoxImage.Exclamation);
                toolbarVertical.CheckButton(EditorVerticalToolBar.VTBButtonIndex.InsertImage, false);
                return;
            }

            // Clears the canvas copy state before the file dialog opens.
            canvasMain.ClearCopyState();

            // Dialogの作成
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Filter = Properties.Resources.comboJpeg;
            openFile.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            // With both checks off, the dialog accepts a path that does not exist, so InsertImage
            // can receive a name with no file behind it.
            openFile.CheckPathExists = false;
            openFile.CheckFileExists = false;            

            // Dialogのオープン
            bool? result = openFile.ShowDialog(Application.Current.MainWindow);

            // ファイルが指定された場合は、そのファイルを取得
            if (result == true)
            {
                canvasMain.InsertImage(openFile.FileName);
            }
            else
            {
                toolbarVertical.CheckButton(EditorVerticalToolBar.VTBButtonIndex.InsertImage, false);
            }
        }

        private void toolbarVertical_ClipEditTextRequired(object sender, EventArgs e)
        {
            // Works as a toggle: when text editing is enabled it opens the editor like a double
            // click, otherwise it closes the editor. Focus is set on the text box in both cases.
            if (this.commandState.IsTextEditEnable == true)
            {
                // 編集ボタンが押された Editor作成
                // データ設定
                canvasMain_OnDoubleClickTextClip(this, EventArgs.Empty);
            }
            else
            {
                textEditControl_CloseTexteditor(this, EventArgs.Empty);
            }

            textEditControl.SetFocusTextBox();
        }

        private void toolbarVertical_ClipInsertTextRequired(object sender, EventArgs e)
        {
            // The button stays checked until canvasMain_CompleteInsertTemporaryClip unchecks it.
            toolbarVertical.CheckButton(EditorVerticalToolBar.VTBButtonIndex.InsertText, true);

            canvasMain.InsertText();
        }

        private void toolbarVertical_ClipAutoArrangeRequired(object sender, EventArgs e)
        {
            // The loading state is raised before ForcedAutoArrange; it is cleared when the canvas
            // raises CompleteCreatePng.
            this.ShowLoadingImage(true);

            // 自動配置
            canvasMain.ForcedAutoArrange(false, false);
        }

        private void toolbarVertical_ClipPasteRequired(object sender, EventArgs e)
        {
            // Keyboard focus returns to the scroll viewer, whose PreviewKeyDown and PreviewKeyUp
            // forward keys to the canvas.
            this.viewerBase.Focus();
            canvasMain.PasteClips();
        }

        private void toolbarVertical_ClipCopyRequired(object sender, EventArgs e)
        {
            this.viewerBase.Focus();

            // コピー・切り取りは選択順を無視してクリップデータ順とする
            // サムネイル取得しないのもこれに理由がある。
            // ドラッグ中などに重なってしまい管理が複雑になるためリセットを行う
            canvasMain.CopyClips();
        }

        private void toolbarVertical_ClipCutRequired(object sender, EventArgs e)
        {
            viewerBase.Focus();
            // コピー・切り取りは選択順を無視してクリップデータ順とする
            // サムネイル取得しないのもこれに理由がある。
            // ドラッグ中などに重なってしまい管理が複雑になるためリセットを行う
            canvasMain.CutClips();
        }

        private void toolbarVertical_ClipDeleteRequired(object sender, EventArgs e)
        {
            // After the selected clips are removed, the canvas's page data collection is rebuilt.
            this.canvasMain.DeleteClips();

            this.canvasMain.UpdatePageDataCollection();
        }

        private void toolbarVertical_ClipRedoRequired(object sender, EventArgs e)
        {
            // The loading state is raised before the redo runs.
            ShowLoadingImage(true);

            UndoRedoItem item = this.undoRedoManager.Redo();
            // The flags are refreshed before the null check, so the toolbar reflects the stack
            // even when no item is returned.
            this.commandState.IsUndoEnable = this.undoRedoManager.CheckUndo();
            this.commandState.IsRedoEnable = this.undoRedoManager.CheckRedo();

            if (item == null)
            {
                return;
            }

            // Replaces the canvas clips and page count with the snapshot, then refreshes the print
            // button from the visible clips.
            this.canvasMain.setUndoRedoList(item.ClipDataList, item.TotalPageCount);


            this.canvasMain_CheckClipExists(null, EventArgs.Empty);
        }

        private void toolbarVertical_ClipUndoRequired(object sender, EventArgs e)
        {
            // The loading state is raised before the undo runs.
            ShowLoadingImage(true);

            UndoRedoItem item = this.undoRedoManager.Undo();
            // The flags are refreshed before the null check, so the toolbar reflects the stack
            // even when no item is returned.
            this.commandState.IsRedoEnable = this.undoRedoManager.CheckRedo();
            this.commandState.IsUndoEnable = this.undoRedoManager.CheckUndo();

            if (item == null)
            {
                return;
            }

            // Restores the snapshot's clips and page count into the canvas, then refreshes the
            // print button.
            this.canvasMain.setUndoRedoList(item.ClipDataList, item.TotalPageCount);

            this.canvasMain_CheckClipExists(null, EventArgs.Empty);
        }

        private void toolbar_GridChangeUserRequired(object sender, EventArgs e)
        {
            // Modal dialog prefilled with the current grid size. The value is read back whatever
            // the dialog returns and is stored in EditorAppData, so it is saved on close.
            GridSettingWindow window = new GridSettingWindow();
            window.GridWidth = canvasMain.GridData.GridSize;
            window.Owner = this;
            window.ShowDialog();
            canvasMain.GridData.SetGridSize(window.GridWidth);
            EditorAppData.GridWidth = window.GridWidth;
            canvasMain.InvalidateVisual();
        }

        private void toolbar_GridChangeVisibleRequired(object sender, EventArgs e)
        {
            canvasMain.InvalidateVisual();

            // Flips the stored flag and then applies it, so the visible grid and the saved setting
            // stay in step.
            EditorAppData.GridOn = (!EditorAppData.GridOn);
            if (EditorAppData.GridOn == true)
            {
                canvasMain.GridData.GridVisible = Visibility.Visible;
            }
            else
            {
                canvasMain.GridData.GridVisible = Visibility.Hidden;
            }
        }

        private void toolbar_GridChange20x20Required(object sender, EventArgs e)
        {
            // Passes the same number to SetGridSize and to EditorAppData.GridWidth, and
            // ReadAppSetting feeds that stored number back to SetGridSize at the next start.
            canvasMain.GridData.SetGridSize(2);
            EditorAppData.GridWidth = 2;
            canvasMain.InvalidateVisual();
        }

        private void toolbar_GridChange10x10Required(object sender, EventArgs e)
        {
            // Same pattern as the other fixed grid handlers, with the value 1 stored and applied.
            canvasMain.GridData.SetGridSize(1);
            EditorAppData.GridWidth = 1;
            canvasMain.InvalidateVisual();
        }

        private void toolbar_GridChange5x5Required(object sender, EventArgs e)
        {
            // Same pattern as the other fixed grid handlers, with the value 0 stored and applied.
            canvasMain.GridData.SetGridSize(0);
            EditorAppData.GridWidth = 0;
            canvasMain.InvalidateVisual();
        }

        /// <summary>
        /// ToolBar.HelpViewingRequiredイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">「HelpViewingRequired」イベントの状態データ</param>
        private void toolbar_HelpViewingRequired(object sender, EventArgs e)
        {
            viewHelp();
        }

        /// <summary>
        /// ToolBar.PageDirectionChangingRequired
        /// プリント方向を変更した場合に呼び出される
        /// </summary>
        /// <param name="sender">ToolBar</param>
        /// <param name="e"></param>
        private void toolbar_PageDirectionChangingRequired(object sender, EventArgs e)
        {

            // Does nothing if the selected printer is not installed; IsExistPrinter gets this
            // window as its owner.
            if (!PageSetupHelper.IsExistPrinter(this, printerConfigurator.PrinterInfo.PrinterName))
            {
                return;
            }

            // Shows the loading state, then takes the direction from the toolbar, rotates the
            // margins to match, reapplies the paper margins and reflows the canvas with true.
            ShowLoadingImage(true);

            printerConfigurator.PrinterInfo.Direction = this.toolbar.PrintDirection;
            printerConfigurator.RotateMargin();
            canvasMain.SetPaperMargin(this.pageSettings, printerConfigurator);
            canvasMain.UpdatePrinterConfiguration(printerConfigurator.PrinterInfo, true);

            // from v1.5 Fix部
            undoRedoManager.ClearUndo();
            AddUndo();
            this.commandState.IsUndoEnable = undoRedoManager.CheckUndo();
            this.commandState.IsRedoEnable = undoRedoManager.CheckRedo();
        }

        /// <summary>
        /// ToolBar.PageConfigurationRequired イベントハンドラ
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">「PageConfigurationRequired」イベントの状態データ</param>
        private void toolbar_PageConfigurationRequired(object sender, EventArgs e)
        {
            this.configurePage();
        }

        /// <summary>
        /// ToolBar.PrintRequired イベントハンドラ
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">「PrintRequired」イベントの状態データ</param>
        private void toolbar_PrintRequired(object sender, EventArgs e)
        {
            // Printing needs an installed printer.
            if (!PageSetupHelper.IsExistPrinter(this, printerConfigurator.PrinterInfo.PrinterName))
            {
                return;
            }

            // Print異常クリップ除外（余白はプリントページ時に管理するため、ここでは全除外）
            this.canvasMain.WasteAbnormalClipsForPrinting();

            // After abnormal clips are dropped, at least one visible clip must remain, otherwise
            // nothing is printed.
            if (!this.IsExistClip())
            {
                return;
            }

            this.print();
        }

        /// <summary>
        /// ToolBar.DriverConfigurationRequired
        /// </summary>
        /// <param name="sender">ToolBar</param>
        /// <param name="e"></param>
        private void toolbar_DriverConfigurationRequired(object sender, EventArgs e)
        {
            this.configurePrinterDriver();
        }

        /// <summary>
        /// 「toolbar_PageOptionConfigurationRequired」 - オプションダイアログ表示
        /// </summary>
        /// <param name="sender">ToolBar</param>
        /// <param name="e"></param>
        private void toolbar_PageOptionConfigurationRequired(object sender, EventArgs e)
        {
            // The option dialog starts with the current eviction flags.
            EditorOptionSettingWindow optionWindow = new EditorOptionSettingWindow();
            optionWindow.IsEvictionImage = EditorAppData.EvictionImage;
            optionWindow.IsEvictionText = EditorAppData.EvictionText;
            optionWindow.Owner = this;

            bool? result = optionWindow.ShowDialog();
            // Settings change only when the dialog returns true and at least one flag differs. The
            // loading state is shown only if a flag ends up on, before the new flags go to the
            // canvas.
            if (result != null && result == true)
            {
                if (EditorAppData.EvictionImage != optionWindow.IsEvictionImage
                    || EditorAppData.EvictionText != optionWindow.IsEvictionText)
                {
                    EditorAppData.EvictionImage = optionWindow.IsEvictionImage;
                    EditorAppData.EvictionText = optionWindow.IsEvictionText;

                    if (EditorAppData.EvictionImage || EditorAppData.EvictionText)
                    {
                        ShowLoadingImage(true);
                    }
                    canvasMain.SetEviction(EditorAppData.EvictionImage, EditorAppData.EvictionText);
                }
            }
        }

        /// <summary>
        /// 印刷エリア調整
        /// </summary>
        private void AdjustPrintArea()
        {

            // When the toolbar direction differs from the stored one, the margins are rotated
            // first so the hard-margin clamping works on margins that match the orientation.
            if (this.toolbar.PrintDirection != printerConfigurator.PrinterInfo.Direction)
            {
                printerConfigurator.RotateMargin();
            }

            // Raises each side of PrinterInfo directly to its hard margin; unlike
            // IsPrintAreaModifyed, this changes the configurator itself.
            Margins hardMargins = PrinterConfigurator.GetHardMargin(printerConfigurator);
            if (hardMargins.Left > printerConfigurator.PrinterInfo.LeftMargin)
            {
                printerConfigurator.PrinterInfo.LeftMargin = hardMargins.Left;
            }
            if (hardMargins.Top > printerConfigurator.PrinterInfo.TopMargin)
            {
                printerConfigurator.PrinterInfo.TopMargin = hardMargins.Top;
            }
            if (hardMargins.Right > printerConfigurator.PrinterInfo.RightMargin)
            {
                printerConfigurator.PrinterInfo.RightMargin = hardMargins.Right;
            }
            if (hardMargins.Bottom > printerConfigurator.PrinterInfo.BottomMargin)
            {
                printerConfigurator.PrinterInfo.BottomMargin = hardMargins.Bottom;
            }

            Thickness newPrintMargins = new Thickness(
                printerConfigurator.PrinterInfo.LeftMargin,
                printerConfigurator.PrinterInfo.TopMargin,
                printerConfigurator.PrinterInfo.RightMargin,
                printerConfigurator.PrinterInfo.BottomMargin);

            // The landscape flag, the clamped margins and the hard margins go to
            // PageSetupHelper.AdjustPrintArea, with 0 passed for the last two arguments.
            bool isLandscape = false;
            if (printerConfigurator.PrinterInfo.Direction
                == PrinterInformation.PrintDirection.Landscape)
            {
                isLandscape = true;
            }


            PageSetupHelper.AdjustPrintArea(printerConfigurator, newPrintMargins, hardMargins,
                                            isLandscape, 0, 0);
        }

        /// <summary>
        /// ダイアログの結果取得プリント方向取得
        /// </summary>
        /// <returns>設定が確定されたかどうか</returns>
        private bool configurePrinterDriver()
        {
            // Returns false at once, without a dialog, when the printer is missing.
            if (!PageSetupHelper.IsExistPrinter(this, printerConfigurator.PrinterInfo.PrinterName))
            {
                return false;
            }

            PrintSettingsWindow window = new PrintSettingsWindow(
                PrintSettingsWindow.PrintSettingsType.EditorPrintSettings,
                printerConfigurator);

            window.Owner = this;
            bool? result = window.ShowDialog();


            // A dialog result of null is treated as an error and thrown as an exception.
            if (result == null) { throw new Exception("印刷設定ダイアログからの戻り値が不正です。"); }

            // IsOkButtonPressed and the dialog result are checked separately. The settings are
            // applied and the print area adjusted on OK, and the canvas reflow, the toolbar
            // direction update and the true return happen when the result is true.
            if (window.IsOkButtonPressed)
            {
                //設定反映
                printerConfigurator.PrinterInfo = window.GetPrinterInformation();
                this.AdjustPrintArea();
                canvasMain.SetPaperMargin(this.pageSettings, printerConfigurator);
            }
            if (result != null && result == true)
            {
                ShowLoadingImage(true);
                this.toolbar.PrintDirection = printerConfigurator.PrinterInfo.Direction;

                canvasMain.UpdatePrinterConfiguration(printerConfigurator.PrinterInfo, true);

                return true;
            }
            return false;
        }

        /// <summary>
        ///  プリンタ設定・印刷確認ダイアログ表示
        /// </summary>
        /// <returns>印刷するかどうか</returns>
        private bool checkConfigurationAndPrint()
        {
            // Shows the settings window in print-execute mode.
            PrintSettingsWindow window = new PrintSettingsWindow(
                PrintSettingsWindow.PrintSettingsType.PrintExecute,
                printerConfigurator);

            window.Owner = this;
            bool? result = window.ShowDialog();

            // A null result throws; a true result copies the printer direction to the toolbar and
            // returns true, otherwise false.
            if (result == null) { throw new Exception("印刷設定ダイアログからの戻り値が不正です。"); }

            if (result != null && result == true)
            {
                toolbar.PrintDirection = printerConfigurator.PrinterInfo.Direction;
                return true;
            }
            return false;
        }

        /// <summary>
        /// ダイアログの結果取得・印刷行バー表示
        /// </summary>
        private void configurePage()
        {
            // Without an installed printer the page setup dialog is not shown.
            if (!PageSetupHelper.IsExistPrinter(this, printerConfigurator.PrinterInfo.PrinterName))
            {
                return;
            }

            // When the dialog is accepted, the canvas is reflowed with the new direction and
            // margins and UpdatePrinterConfiguration gets true; when it is cancelled, the
            // configuration is still passed to the canvas but with false.
            if (PageSetupHelper.ShowPageSetupWindow(this, printerConfigurator, 0, 0))
            {
                ShowLoadingImage(true);
                toolbar.PrintDirection = printerConfigurator.PrinterInfo.Direction;
                canvasMain.SetPaperMargin(this.pageSettings, printerConfigurator);
                canvasMain.UpdatePrinterConfiguration(printerConfigurator.PrinterInfo, true);
            }
            else
            {
                canvasMain.UpdatePrinterConfiguration(printerConfigurator.PrinterInfo, false);
            }
            return;
        }

        /// <summary>
        /// ProgramSource生成し、印刷する
        /// </summary>
        private void print()
        {
            // Checks the printer again, since print can be reached through more than one handler.
            if (!PageSetupHelper.IsExistPrinter(this, printerConfigurator.PrinterInfo.PrinterName))
            {
                return;
            }

            // Window.GetWindow(this) resolves to this window, which is passed to the canvas as the
            // print owner.
            canvasMain.PrintClips(printerConfigurator.PrinterInfo, Window.GetWindow(this));
        }


        /// <summary>
        /// ヘルプ表示
        /// </summary>
        private void viewHelp()
        {
            // Reads the HelpPath03 value from the configured HKLM subkey and opens it with the
            // configured browser executable.
            string key = ApplicationConfigurations.HKLMRegistryRootPath;
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(key);
            string helpFile = (string)rk.GetValue("HelpPath03");

            Process p = new Process();
            p.StartInfo = new ProcessStartInfo(ApplicationConfigurations.InternetExplorerFileName, helpFile);
            p.Start();
            // Disposing the Process object only releases this side's handle; the started program
            // keeps running.
            p.Dispose();
            p = null;
        }



        private void textEditControl_TextEditorUnDocking(object sender, EventArgs e)
        {
            // The control is taken out of the dock panel and hosted in a new TextEditWindow owned
            // by this window and centred on it.
            mainDockPanel.Children.Remove(textEditControl);
            this.textEditWindow = new TextEditWindow(textEditControl);
            this.textEditWindow.Owner = this;
            this.textEditWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.textEditWindow.Docking();
            this.textEditWindow.Show();
            this.textEditControl.IsDocking = false;
            this.textEditControl.Visibility = Visibility.Visible;

            // OnMove recomputes the viewer rectangle, since GetTextWindowWidth now returns 0 while
            // the window exists.
            this.OnMove();
        }
        private void textEditControl_TextEditorDocking(object sender, EventArgs e)
        {
            // Closes any floating window first so the control is free to return to the dock panel.
            if (this.textEditWindow != null)
            {
                this.textEditWindow.UnDocking();
                this.textEditWindow.Close();
                this.textEditWindow = null;
            }
            // Inserted at index 0 of the dock panel; AdjustControlPos then recomputes the panel
            // margin for the toolbar rows.
            mainDockPanel.Children.Insert(0, textEditControl);
            this.AdjustControlPos();
            this.textEditControl.IsDocking = true;
            this.textEditControl.Visibility = Visibility.Visible;

            // The viewer rectangle is recomputed because the docked width is subtracted again.
            this.OnMove();
        }
        private void textEditControl_CloseTexteditor(object sender, EventArgs e)
        {
            // A floating editor is closed and this window is activated again. A docked editor is
            // removed from the dock panel instead.
            if (this.textEditWindow != null)
            {
                this.textEditWindow.UnDocking();
                this.textEditWindow.Close();
                textEditWindow = null;

                // ウィンドウを削除したので、アクティブはエディタウインドウに戻る
                this.Activate();
            }
            else
            {
                mainDockPanel.Children.Remove(textEditControl);
                this.AdjustControlPos();
            }

            // IsDocking is left as it was, so the next open restores the same docked or floating
            // mode.
            this.textEditControl.Visibility = Visibility.Hidden;
            this.OnMove();
        }
        private void cmbPreviewScale_SelectionChanged(object sender, EventArgs e)
        {
            // Refits only when the toolbar's zoom mode differs from the canvas's current mode,
            // using the same sequence as OnExitSizeMove.
            if (this.canvasMain.ZoomMode != this.toolbar.ViewZoomMode)
            {
                ShowLoadingImage(true);
                canvasMain.ZoomMode = toolbar.ViewZoomMode;
                canvasMain.ScrollViewSize = new Size(viewerBase.ViewportWidth, viewerBase.ViewportHeight);
                canvasMain.InvalidateMainCanvas(true);
                this.toolbar.ViewZoom = this.canvasMain.GetViewZoom();
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Close raises Closing, which saves unless the close is forced.
            this.Close();
        }

        /// <summary>
        /// ウィンドウのSizeChangedイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">「SizeChanged」イベントの状態データ</param>
        private void winMainEdit_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The number of toolbar rows can change with the width, so the dock panel margin is
            // recomputed before the viewer rectangle.
            this.AdjustControlPos();
            this.OnMove();
        }

        /// <summary>
        /// SizeChangedイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">「SizeChanged」イベントの状態データ</param>
        private void viewerBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // "サイズ変更・移動中"は、ビューサイズ変更の通知は送信されてはならない
            if (!enterSizeMoving)
            {
                // Outside a drag, the stored start size follows every viewer resize.
                enterWindowSize = new Size(this.ActualWidth, this.ActualHeight);

                // The viewport is the new viewer size minus both scrollbars. Fit-type zoom modes
                // get a full refit with the loading state; other modes only take the new size and
                // invalidate with false.
                Size newViewBaseSize = new Size(
                    e.NewSize.Width - SystemParameters.VerticalScrollBarWidth,
                    e.NewSize.Height - SystemParameters.HorizontalScrollBarHeight);

                //ページ全体、幅優先全体表示の場合、ページ全体の倍率を再計算
                if (canvasMain.ZoomMode == PageViewZoomMode.PageWhole
                    || canvasMain.ZoomMode == PageViewZoomMode.PageWidth
                    || canvasMain.ZoomMode == PageViewZoomMode.TwoPages
                    || canvasMain.ZoomMode == PageViewZoomMode.Thumbnail)
                {
                    ShowLoadingImage(true);
                    canvasMain.ZoomMode = toolbar.ViewZoomMode;
                    canvasMain.ScrollViewSize = newViewBaseSize;
                    canvasMain.InvalidateMainCanvas(true);
                    toolbar.ViewZoom = canvasMain.GetViewZoom();
                }
                else
                {
                    canvasMain.ScrollViewSize = newViewBaseSize;
                    canvasMain.InvalidateMainCanvas(false);
                }
            }

            // The vertical toolbar's bounds are updated on every resize, including during a drag.
            this.AdjustVerticalToolBarPos(e.NewSize);
        }

        /// <summary>
        /// ScrollChangedイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">「ScrollChanged」イベントの状態データ</param>
        private void viewerBase_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Keeps the canvas informed of the current scroll offsets.
            canvasMain.ScrollPos = new Point(viewerBase.HorizontalOffset, viewerBase.VerticalOffset);
        }

        /// <summary>
        /// ContentRenderedイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">「ContentRendered」イベントの状態データ</param>
        private void winMainEdit_ContentRendered(object sender, EventArgs e)
        {
            // Sets the viewer's initial screen rectangle before anything else.
            OnMove();

            // Events are wired only here, after the first render. Several canvas events for
            // shortcuts and context commands reuse the same handlers as the toolbar buttons.
            canvasMain.OnActiveClip += new EventHandler(canvasMain_OnActiveClip);
            canvasMain.CompleteInsertTemporaryClip += new EventHandler<InsertTemporaryClipEventArgs>(canvasMain_CompleteInsertTemporaryClip);
            canvasMain.OnDoubleClickTextClip += new EventHandler(canvasMain_OnDoubleClickTextClip);
            canvasMain.AddUndoEvent += new EventHandler(canvasMain_AddUndoEvent);
            canvasMain.StartCreatePng += new EventHandler(canvasMain_StartCreatePng);
            canvasMain.CompleteCreatePng += new EventHandler(canvasMain_CompleteCreatePng);
            canvasMain.DragScroll += new EventHandler<DragScrollEventArgs>(canvasMain_DragScroll);
            canvasMain.ScrollToClip += new EventHandler<ScrollToClipEventArgs>(canvasMain_ScrollToClip);
            canvasMain.PrintEnableChanged += new EventHandler<PrintEnableChangedEventArgs>(canvasMain_PrintEnableChanged);
            canvasMain.ClipUndoRequired += new EventHandler(this.toolbarVertical_ClipUndoRequired);
            canvasMain.ClipRedoRequired += new EventHandler(this.toolbarVertical_ClipRedoRequired);
            canvasMain.ClipInsertImageRequired += new EventHandler(this.toolbarVertical_ClipInsertLocalImageRequired);
            canvasMain.ClipEditTextRequired += new EventHandler(this.toolbarVertical_ClipEditTextRequired);
            canvasMain.ShowGridRequired += new EventHandler(this.toolbar_GridChangeVisibleRequired);
            canvasMain.HelpViewingRequired += new EventHandler(this.toolbar_HelpViewingRequired);
            canvasMain.ChangePaperOrientRequired += new EventHandler(canvasMain_ChangePaperOrientRequired);
            canvasMain.ZoomChangingRequired += new EventHandler<ZoomEventArgs>(canvasMain_ZoomChangingRequired);
            canvasMain.CreatePdfRequired += new EventHandler<EventArgs>(toolbar_CreatePdfRequired);
            canvasMain.SetToolberViewZoomRequired += new EventHandler<EventArgs>(canvasMain_SetToolberViewZoomRequired);
            canvasMain.ClearUndoRequired += new EventHandler(canvasMain_ClearUndoRequired);

            canvasMain.FixTextClipRequired += new EventHandler<EventArgs>(canvasMain_FixTextClipRequired);

            canvasMain.ShortCutPrintClips += new EventHandler<EventArgs>(canvasMain_ShortCutPrintClips);
            canvasMain.ShortCutAutoArrange += new EventHandler<EventArgs>(canvasMain_ShortCutAutoArrange);
            canvasMain.CheckClipExists += new EventHandler(canvasMain_CheckClipExists);

            textEditControl.TextEditorDocking += new EventHandler(textEditControl_TextEditorDocking);
            textEditControl.TextEditorUnDocking += new EventHandler(textEditControl_TextEditorUnDocking);
            textEditControl.CloseTextEditor += new EventHandler(textEditControl_CloseTexteditor);
            textEditControl.TextPropertyChanged += new EventHandler(textEditControl_TextPropertyChanged);

            this.toolbar.WindowClosed += new EventHandler(this.btnClose_Click);
            this.toolbar.ZoomModeSelChanged += new EventHandler(this.cmbPreviewScale_SelectionChanged);
            this.toolbar.DriverConfigurationRequired += new EventHandler<EventArgs>(this.toolbar_DriverConfigurationRequired);
            this.toolbar.PrintRequired += new EventHandler<EventArgs>(this.toolbar_PrintRequired);
            this.toolbar.PageConfigurationRequired += new EventHandler<EventArgs>(this.toolbar_PageConfigurationRequired);
            this.toolbar.PageOptionConfigurationRequired += new EventHandler<EventArgs>(this.toolbar_PageOptionConfigurationRequired);
            this.toolbar.PageDirectionChangingRequired += new EventHandler<EventArgs>(this.toolbar_PageDirectionChangingRequired);
            this.toolbar.HelpViewingRequired += new EventHandler<EventArgs>(this.toolbar_HelpViewingRequired);
            this.toolbar.GridChangeVisibleRequired += new EventHandler<EventArgs>(this.toolbar_GridChangeVisibleRequired);
            this.toolbar.GridChange5x5Required += new EventHandler<EventArgs>(this.toolbar_GridChange5x5Required);
            this.toolbar.GridChange10x10Required += new EventHandler<EventArgs>(this.toolbar_GridChange10x10Required);
            this.toolbar.GridChange20x20Required += new EventHandler<EventArgs>(this.toolbar_GridChange20x20Required);
            this.toolbar.GridChangeUserRequired += new EventHandler<EventArgs>(this.toolbar_GridChangeUserRequired);
            this.toolbar.CreatePdfRequired += new EventHandler<EventArgs>(toolbar_CreatePdfRequired);
            
            this.toolbarVertical.ClipUndoRequired += new EventHandler<EventArgs>(this.toolbarVertical_ClipUndoRequired);
            this.toolbarVertical.ClipRedoRequired += new EventHandler<EventArgs>(this.toolbarVertical_ClipRedoRequired);
            this.toolbarVertical.ClipDeleteRequired += new EventHandler<EventArgs>(this.toolbarVertical_ClipDeleteRequired);
            this.toolbarVertical.ClipCutRequired += new EventHandler<EventArgs>(this.toolbarVertical_ClipCutRequired);
            this.toolbarVertical.ClipCopyRequired += new EventHandler<EventArgs>(this.toolbarVertical_ClipCopyRequired);
            this.toolbarVertical.ClipPasteRequired += new EventHandler<EventArgs>(this.toolbarVertical_ClipPasteRequired);
            this.toolbarVertical.ClipAutoArrangeRequired += new EventHandler<EventArgs>(this.toolbarVertical_ClipAutoArrangeRequired);
            this.toolbarVertical.ClipInsertTextRequired += new EventHandler<EventArgs>(this.toolbarVertical_ClipInsertTextRequired);
            this.toolbarVertical.ClipEditTextRequired += new EventHandler<EventArgs>(this.toolbarVertical_ClipEditTextRequired);
            this.toolbarVertical.ClipInsertLocalImageRequired += new EventHandler<EventArgs>(this.toolbarVertical_ClipInsertLocalImageRequired);

            // グリッド表示をCanvasMainから参照できるようToolbarにDataContextセットする。
            this.toolbar.SetGridDataContext(canvasMain);

            // ビュー領域初期化
            canvasMain.ScrollViewSize = new Size(viewerBase.ViewportWidth, viewerBase.ViewportHeight);


            // Binds the vertical toolbar's button states to the shared flags.
            this.toolbarVertical.DataContext = commandState;

            ////////////////////////////////////////////
            List<ClipData> clipList = new List<ClipData>();
            // Builds the clip list from stored data and the printer info; isDeleteRelocateInfo
            // comes from the paper check in Loaded.
            EditorDataManager.CreateClipList(clipList, this.printerConfigurator.PrinterInfo,   isDeleteRelocateInfo);

            this.setIDNames(clipList);

            // The master list keeps the loaded clips, while the canvas edits its own clone.
            this.masterClipList.SetClipList(clipList);

            List<ClipData> copyClipList = this.masterClipList.CloneClipList();
            this.canvasMain.SetClipList(copyClipList);

            // 終了時の挙動情報の取得
            this.ReadAppSetting();

            // Syncs the toolbar's zoom and direction with the canvas and printer, and applies the
            // paper margins before InitCanvas runs.
            this.toolbar.ViewZoomMode = canvasMain.ZoomMode;
            this.toolbar.ViewZoom = canvasMain.GetViewZoom();
            canvasMain.SetPaperMargin(this.pageSettings, printerConfigurator);
            this.toolbar.PrintDirection = printerConfigurator.PrinterInfo.Direction;
            canvasMain.UpdatePrinterConfiguration(printerConfigurator.PrinterInfo, false);

            canvasMain.InitCanvas();

            this.AdjustControlPos();
        }

        private void canvasMain_ShortCutAutoArrange(object sender, EventArgs e)
        {
            // Keyboard shortcut routed to the same auto-arrange path as the toolbar button.
            this.toolbarVertical_ClipAutoArrangeRequired(this, EventArgs.Empty);
        }

        private void canvasMain_ShortCutPrintClips(object sender, EventArgs e)
        {
            // Shortcut printing goes through the same printer and visible-clip checks as the print
            // button.
            this.toolbar_PrintRequired(sender, EventArgs.Empty);
        }

        private void canvasMain_SetToolberViewZoomRequired(object sender, EventArgs e)
        {
            // Copies the canvas's zoom mode and zoom value into the toolbar.
            this.toolbar.ViewZoomMode = canvasMain.ZoomMode;
            this.toolbar.ViewZoom = canvasMain.GetViewZoom();
        }

        private void canvasMain_ClearUndoRequired(object sender, EventArgs e)
        {
            // Resets history to a single baseline snapshot of the current clips, the same way an
            // orientation change does.
            this.undoRedoManager.ClearUndo();
            AddUndo();
            this.commandState.IsUndoEnable = undoRedoManager.CheckUndo();
            this.commandState.IsRedoEnable = undoRedoManager.CheckRedo();
        }

        private void canvasMain_CompleteInsertTemporaryClip(object sender, InsertTemporaryClipEventArgs e)
        {
            // After a text clip is created the editor opens on it. After any other clip is
            // created, a fixed set of command flags is applied and the loading state is raised.
            if (e != null && e.IsCreateClip)
            {
                if (e.IsText)
                {
                    this.canvasMain_OnDoubleClickTextClip(this, EventArgs.Empty);
                }
                else
                {
                    this.commandState.IsAutoArrangeEnable = true;
                    this.commandState.IsClipDeleteEnable = true;
                    this.commandState.IsCopyEnable = true;
                    this.commandState.IsCutEnable = true;
                    this.commandState.IsEditTextChecked = false;
                    this.commandState.IsImageInsertEnable = true;
                    this.commandState.IsPageInsertEnable = true;
                    this.commandState.IsPageRemoveEnable = true;
                    this.commandState.IsPasteEnable = false;
                    this.commandState.IsTextEditEnable = false;
                    this.commandState.IsTextInsertEnable = true;

                    this.ShowLoadingImage(true);
                }
            }

            // Both insert buttons are unchecked in every case, including when no clip was created.
            this.toolbarVertical.CheckButton(EditorVerticalToolBar.VTBButtonIndex.InsertImage, false);
            this.toolbarVertical.CheckButton(EditorVerticalToolBar.VTBButtonIndex.InsertText, false);
        }

        private void toolbar_CreatePdfRequired(object sender, EventArgs e)
        {
            // PDF export is gated the same way as printing: an installed printer and at least one
            // visible clip after abnormal clips are dropped.
            if (!PageSetupHelper.IsExistPrinter(this, printerConfigurator.PrinterInfo.PrinterName))
            {
                return;
            }

            // Print異常クリップ除外（余白はプリントページ時に管理するため、ここでは全除外）
            this.canvasMain.WasteAbnormalClipsForPrinting();

            if (!this.IsExistClip())
            {
                return;
            }

            SaveFileDialog saveFile = new SaveFileDialog();
            saveFile.Filter = Properties.Resources.comboPDF;
            saveFile.CheckPathExists = true;

            // Reuses the last PDF folder while it exists, otherwise the user's documents folder.
            if (initSaveDir != null && Directory.Exists(initSaveDir))
            {
                saveFile.InitialDirectory = initSaveDir;
            }
            else
            {
                saveFile.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            int counter;
            // Proposes the first free name from IMG_0001.pdf to IMG_0999.pdf in the initial
            // folder; if IMG_0001 and IMG_0002 exist, IMG_0003.pdf is proposed. If all exist, the
            // loop ends with IMG_0999.pdf as the name.
            for (counter = 0; counter < 999; counter++)
            {
                saveFile.FileName = string.Format("IMG_{0:D4}.pdf", (counter + 1));
                if (!File.Exists(Path.Combine(saveFile.InitialDirectory, saveFile.FileName)))
                {
                    break;
                }
            }

            // Dialogのオープン
            bool? result = saveFile.ShowDialog(Application.Current.MainWindow);

            // ファイルが指定された場合は、そのファイルを取得
            if (result == true)
            {
                // 同名ファイルが存在時は削除
                if (File.Exists(saveFile.FileName))
                {
                    // A file that already exists at the chosen path is deleted before the PDF is
                    // created.
                    File.Delete(saveFile.FileName);
                }

                // 初期ディレクトリ更新
                initSaveDir = saveFile.FileName.Remove(saveFile.FileName.LastIndexOf(@"\"));

                canvasMain.CreatePDF(printerConfigurator.PrinterInfo, saveFile.FileName,this.printerConfigurator);

                try
                {
                    // Records the PDF save in the ini file; any exception from the write is
                    // swallowed so the export itself still counts as done.
                    ApplicationConfigurations.WriteIniFile(IniKeyType.SavePDF, 1);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 小絵サムネ作成開始
        /// </summary>
        /// <param name="sender">EditorMainCanvas</param>
        /// <param name="e">The event data.</param>
        private void canvasMain_StartCreatePng(object sender, EventArgs e)
        {
            // Raises the loading state when the canvas starts building its images.
            ShowLoadingImage(true);
        }

        private void canvasMain_CompleteCreatePng(object sender, EventArgs e)
        {
            // Ends the loading state, then re-enables the canvas commands through RENVANEXInvoker.
            ShowLoadingImage(false);

            RENVANEXInvoker.Invoke(new MethodInvoker(() =>
            {
                canvasMain.SetCommandsEnable(true);
            }));
        }

        private void canvasMain_DragScroll(object sender, DragScrollEventArgs e)
        {
            // Scrolls by the drag offsets relative to the current position; a zero component
            // leaves that axis alone.
            if (e.DifPoint.Y != 0)
            {
                viewerBase.ScrollToVerticalOffset(viewerBase.VerticalOffset + e.DifPoint.Y);
            }
            if (e.DifPoint.X != 0)
            {
                viewerBase.ScrollToHorizontalOffset(viewerBase.HorizontalOffset + e.DifPoint.X);
            }
        }

        private void canvasMain_ScrollToClip(object sender, ScrollToClipEventArgs e)
        {
            // Unlike DragScroll, these are absolute offsets.
            viewerBase.ScrollToHorizontalOffset(e.ScrollOffset.X);
            viewerBase.ScrollToVerticalOffset(e.ScrollOffset.Y);
        }

        private void textEditControl_TextPropertyChanged(object sender, EventArgs e)
        {
            // Redraws the canvas so property changes on the bound text data become visible.
            canvasMain.InvalidateVisual();
        }

        private void AdjustVerticalToolBarPos(Size viewBaseSize)
        {
            // A row count of -1 leaves the vertical toolbar as it is.
            int toolbarLine = toolbar.RecalcToolbarLine((int)mainDockPanel.ActualWidth);
            if (toolbarLine == -1) { return; }

            if (toolbarVertical != null && viewerBase != null)
            {
                // The movable area starts below the toolbar rows and spans the viewer size minus
                // both scrollbars.
                this.toolbarVertical.MovableRect = new Rect(0, toolbarHeight * toolbarLine,
                        viewBaseSize.Width - SystemParameters.VerticalScrollBarWidth,
                        viewBaseSize.Height - SystemParameters.HorizontalScrollBarHeight);
            }
        }

        private void AdjustControlPos()
        {
            // Skips the update on -1; otherwise the dock panel's top margin equals the rows times
            // toolbarHeight, so two rows give 68.
            int toolbarLine = toolbar.RecalcToolbarLine((int)mainDockPanel.ActualWidth);
            if (toolbarLine == -1) { return; }
            mainDockPanel.Margin = new Thickness(0, toolbarLine * toolbarHeight, 0, 0);
        }

        /// <summary>
        /// 終了イベント
        /// </summary>
        /// <param name="sender">EditorApplicationMainWindow</param>
        /// <param name="e">The event data.</param>
        private void winMainEdit_Closing(object sender, CancelEventArgs e)
        {
            // The configuration XML is written before the forced-close check, so it is saved in
            // both cases.
            ApplicationConfigurations.WriteXmlFile();

            //強制終了の場合は、作業フォルダやデータ保存は無し
            if (isForcedClose)
            {
                return;
            }

            // クリップ一時データ削除
            List<ClipData> clipList = this.canvasMain.GetClipList();
            List<int> exceptIDs = this.canvasMain.GetTempClipID();
            TemporaryFileRemover.RemoveTempDataFolder(clipList, exceptIDs);

            // 一時データファイル削除
            foreach ( ClipData item in clipList)
            {
                TemporaryFileRemover.RemoveTemporaryFiles(item);
            }

            // リストのクリップ順をIDでソート(チェック等を考慮しリストのクリップ順が変更されてるため)
            this.masterClipList.SortClipList(clipList);

            // Saves a clone of the master list together with the printer info.
            EditorDataManager.SaveClipList(this.masterClipList.CloneClipList(), printerConfigurator.PrinterInfo);

            // Stores the grid and eviction settings for ReadAppSetting at the next start.
            EditorDataWriter.SetEditorData(EditorAppData);

            // 仮想プリンタファイルの削除
            try
            {
                // Failures deleting this file are ignored, so closing continues.
                string virtualpath = ApplicationConfigurations.DataFolderPath + @"\ewp_pdf.xps";
                File.Delete(virtualpath);
            }
            catch 
            { 
                //終了時に不正アクセスエラーになっても無視
            }

            // 念のためエディタ用一時ファイルの削除
            int i = 0;
            // Deletes _tmp0.jpg, _tmp1.jpg and so on until the first missing index, so a gap ends
            // the scan; with _tmp0 and _tmp1 present and _tmp2 missing, two files are tried.
            // Delete failures are ignored and the index still advances.
            string fileName = ApplicationConfigurations.DataFolderPath + @"\";
            fileName += "_tmp" + i + ".jpg";
            while (File.Exists(fileName))
            {
                try
                {
                    File.Delete(fileName);
                }
                catch { }

                ++i;
                fileName = ApplicationConfigurations.DataFolderPath + @"\_tmp" + i + ".jpg";
            }

            // 終了時にファイル削除する際に、印刷・作業フォルダのタイムスタンプを揃えにいく。
            string workExePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Looks for the helper executable in the folder of the running assembly; if it is
            // missing, closing ends here.
            workExePath = workExePath.Remove(workExePath.LastIndexOf(@"\"));
            workExePath +=  @"\ewpexbrk.exe";
            if (!File.Exists(workExePath))
            {
                return ;
            }
            // Runs the helper with the SyncClipListFromApp argument and waits for it to exit, so
            // the window does not finish closing until the helper is done.
            ProcessStartInfo psi = new ProcessStartInfo(workExePath, @"SyncClipListFromApp");
            Process process = Process.Start(psi);
            process.WaitForExit();
            process.Close();
            process.Dispose();
            

        }



        /// <summary>
        /// ローディング画像表示切り替え
        /// </summary>
        /// <param name="Show">表示の有無</param>
        private void ShowLoadingImage(Boolean Show)
        {
            // ローディング画像表示は２種類
            // クリップコントロール追加時	      Show:true,  IsCreatePng：true
            //小絵サムネ作成完了時の終了処理    Show:false, IsCreatePng: false
            if (Show == true)
            {
                // The UI part goes through RENVANEXInvoker. IsCreatePng is set directly after it, on
                // the calling thread.
                MethodInvoker invoker = null;

                // The loading lambda disables the print button and the vertical toolbar and marks
                // the canvas as loading.
                if (invoker == null)
                {
                    invoker = new MethodInvoker(() =>
                    {
                        this.toolbar.IsEnablePrintButton = false;
                        toolbarVertical.IsEnabled = false;
                        canvasMain.IsClipLoading = true;
                    });
                }
                RENVANEXInvoker.Invoke(invoker);

                canvasMain.IsCreatePng = true;
            }
            else
            {
                MethodInvoker invoker = null;
                if (invoker == null)
                {
                    // When loading ends, the print button comes back only if a visible clip
                    // exists; the vertical toolbar is re-enabled and the canvas loading flag
                    // cleared.
                    invoker = new MethodInvoker(() =>
                    {
                        toolbar.IsEnablePrintButton = canvasMain.IsVisibleClipExists();
                        toolbarVertical.IsEnabled = true;
                        canvasMain.IsClipLoading = false; 
                    });
                }
                RENVANEXInvoker.Invoke(invoker);

                // IsCreatePng is cleared after the invoker call, mirroring the show branch.
                canvasMain.IsCreatePng = false;
            }
        }

        private void panelLoading_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            int toolbarLine 
                = toolbar.RecalcToolbarLine((int)(viewerBase.ActualWidth+ this.GetTextWindowWidth()));

            if (toolbarLine == -1)
            {
                toolbarLine = 1;
            }
        }

        private void viewerBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key goes to the canvas handler and is marked handled, so the scroll viewer's
            // own key scrolling does not run.
            this.canvasMain.scrollViewer_PreviewKeyDown(e);

            e.Handled = true;
        }

        private void viewerBase_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Key releases are likewise forwarded to the canvas and marked handled.
            this.canvasMain.scrollViewer_PreviewKeyUp(e);

            e.Handled = true;
        }

        /// <summary>
        /// ツールバーライン数の取得
        /// </summary>
        /// <returns>ツールバー行数</returns>
        public int GetToolbarLine()
        {
            // Row count for the dock panel's current width, as given by the toolbar.
            return toolbar.RecalcToolbarLine((int)mainDockPanel.ActualWidth);
        }

        /// <summary>
        /// テキストウィンドウの幅取得
        /// </summary>
        /// <returns>ウィンドウの横幅</returns>
        public double GetTextWindowWidth()
        {
            // The docked width counts only when no floating window exists and the control is
            // docked; otherwise the result is 0.
            if (textEditWindow == null
                && textEditControl.IsDocking == true)
            {
                return textEditControl.ActualWidth;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// CanvasMainにViewerのスクリーン位置をセットする
        /// </summary>
        /// <param name="screenRect">canvasMainにセットするViewerのスクリーン位置</param>
        /// <param name="toolbarLine">ツールバーの折り返し行数</param>
        public void SetScrollViewerScreenRect(Rect screenRect, uint toolbarLine)
        {
            // Hands the viewer's screen rectangle and the toolbar row count to the canvas.
            canvasMain.ScrollViewerRect = screenRect;
            canvasMain.ToolbarLine = toolbarLine;
           
        }

        private void canvasMain_ChangePaperOrientRequired(object sender, EventArgs e)
        {
            // Asks the toolbar to switch the paper orientation, passing null as its argument.
            this.toolbar.ChangePaperOrient(null);
        }

        private void canvasMain_ZoomChangingRequired(object sender, ZoomEventArgs e)
        {
            // Forwards the zoom direction to the toolbar's zoom control.
            this.toolbar.ChangeZoom(e.IsZoomIn);
        }

        private void FixTextClip(bool isModifyedText = false)
        {
            // Only a text clip can need committing. A still-unconfirmed clip always gets an undo
            // entry, has its flag cleared and returns at once without the print button refresh; a
            // confirmed clip gets an undo entry only when it was modified.
            if (this.canvasMain.IsTextClipFromId(this.canvasMain.CurrentActiveClipId))
            {
                // 未確定フラグON
                if (this.canvasMain.IsClipUnconfirmed(this.canvasMain.CurrentActiveClipId))
                {
                    this.AddUndo();
                    this.canvasMain.SetClipUnconfirmedFlag(this.canvasMain.CurrentActiveClipId, false);
                    return;
                }
                else
                {
                    if (isModifyedText)
                    {
                        this.AddUndo();
                    }
                }
            }
            // Non-text clips and confirmed text clips both end with a refresh of the print button.
            this.canvasMain_CheckClipExists(this, EventArgs.Empty);
        }

        private void canvasMain_FixTextClipRequired(object sender, EventArgs e)
        {
            // Commits the active text clip when the canvas asks, with an undo entry only if its
            // text data changed.
            this.FixTextClip(this.IsTextClipModifyed());
        }

        private bool IsExistClip()
        {
            // Returns true on the first clip whose edited data is visible; an empty list gives
            // false.
            List<ClipData> clipList = this.canvasMain.GetClipList();
            bool isExist = false;

            foreach (ClipData clip in clipList)
            {
                if (clip.EditedData.Visible)
                {
                    isExist = true;
                    break;
                }
            }

            return isExist;
        }

        public bool IsTextClipModifyed()
        {
            // Without both snapshots there is nothing to compare, so the clip counts as unchanged.
            if (this.oldTextData == null || this.currentTextData == null)
            {
                return false;
            }
            // Compares text, colour, font family, bold, italic, underline, the three alignment
            // flags and font size in turn, and returns true at the first difference.
            if (this.currentTextData.Text != this.oldTextData.Text)
            {
                return true;
            }
            if (this.currentTextData.Color != this.oldTextData.Color)
            {
                return true;
            }
            if (this.currentTextData.FamilyName != this.oldTextData.FamilyName)
            {
                return true;
            }
            if (this.currentTextData.Bold != this.oldTextData.Bold)
            {
                return true;
            }
            if (this.currentTextData.Italic != this.oldTextData.Italic)
            {
                return true;
            }
            if (this.currentTextData.UnderLine != this.oldTextData.UnderLine)
            {
                return true;
            }
            if (this.currentTextData.LeftAlign != this.oldTextData.LeftAlign)
            {
                return true;
            }
            if (this.currentTextData.CenterAlign != this.oldTextData.CenterAlign)
            {
                return true;
            }
            if (this.currentTextData.RightAlign != this.oldTextData.RightAlign)
            {
                return true;
            }
            if (this.currentTextData.FontSize != this.oldTextData.FontSize)
            {
                return true;
            }
            return false;
        }

        private void canvasMain_CheckClipExists(object sender, EventArgs e)
        {
            // The print button is enabled exactly when the canvas reports a visible clip.
            this.toolbar.IsEnablePrintButton = this.canvasMain.IsVisibleClipExists();
        }            
    }
}
