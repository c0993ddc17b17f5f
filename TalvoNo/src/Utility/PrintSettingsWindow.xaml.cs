/*
 * Lets the user edit printer settings on a working PrinterInformation and a PrintTicketXmlManager,
 * and on OK writes them back to the PrinterConfigurator passed to the constructor. The constructor
 * records the pages per sheet, page media size and hard margin at open time, and SetOldPaperData
 * records the paper name and orientation once loading ends; btnOk_Click compares all of these
 * against the new state. Loading runs initLoad through a ProgressWindow. Selecting a printer in
 * that combo raises cmbPrinterSelect_SelectionChanged, which builds the ticket manager, and
 * setControlPrinterInfo fills every control from it. reflectControlInformation copies control
 * state back into the ticket manager and printerInformation, and the initSet flag tells the first
 * selection during loading apart from later user selections.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Printing;
using System.Windows.Input;
using System.Printing;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TalvoNo.Utility
{
	/// <summary>
	/// 印刷設定ウィンドウ
	/// </summary>
	internal partial class PrintSettingsWindow : Window
	{
		/// <summary>
		/// 印刷設定ウィンドウが開かれたときの状態を示す
		/// </summary>
		public enum PrintSettingsType
		{
			/// <summary>
			/// 通常の印刷設定
			/// </summary>
			PrintSettings = 0,
			/// <summary>
			/// 印刷実行中の印刷設定
			/// </summary>
			PrintExecute,
            /// <summary>
            /// エディタ表示時の印刷設定
            /// </summary>
            EditorPrintSettings
		}

		#region フィールド

		/// <summary>
		/// プリンタ設定保存クラス
		/// </summary>
		private PrinterConfigurator printerConfigurator;

		/// <summary>
		/// 印刷設定が開かれたときの状態
		/// </summary>
		private PrintSettingsType printSettingsType;

		/// <summary>
		/// ウィンドウのプリンタ情報
		/// </summary>
		private PrinterInformation printerInformation;

		/// <summary>
		/// 印刷マネージャ
		/// </summary>
		private PrintTicketXmlManager ticketManager;

		/// <summary>
		/// 初期設定中をあらわすフラグ
		/// </summary>
		private bool initSet;

		/// <summary>
		/// 比較用の用紙サイズ
		/// </summary>
		private string oldMediaName;

		/// <summary>
		/// Orientation (true for horizontal) shown once loading has finished, as recorded by
		/// SetOldPaperData; IsChangedPaper compares it with the radio button, so the initial true
		/// is always overwritten before it is read.
		/// </summary>
		private bool oldLandscape = true;

        /// <summary>
        /// 比較用の1ページ中のページ数
        /// </summary>
        private int oldPrintColumn;

        /// <summary>
        /// 比較用のハードマージン
        /// </summary>
        private Margins oldHardMargin = new Margins();

        /// <summary>
        /// 比較用の印刷可能領域
        /// </summary>
        private System.Printing.PageMediaSize oldPageMediaSize;

		/// <summary>
		/// プログレスウィンドウ
		/// </summary>
		private ProgressWindow progress;

		/// <summary>
		/// okボタンを押されたかを示すフラグ
		/// </summary>
		private bool isOkButtonPressed;

		/// <summary>
		/// ハードマージンが変更されているかを示すフラグ
		/// </summary>
		private bool isHardMarginChanged;

		/// <summary>
		/// 印刷可能領域が変更されているかを示すフラグ
		/// </summary>
		private bool isPrintableAreaChanged;

		#endregion

		#region プロパティ

		/// <summary>
		/// okボタンが押されたかどうかのプロパティ
		/// </summary>
		public bool IsOkButtonPressed
		{
			set
			{
				// btnOk_Click sets this true after it has set the dialog result, so a caller can
				// tell OK apart from Cancel even when the dialog result is false.
				isOkButtonPressed = value;
			}
			get
			{
				return isOkButtonPressed;
			}
		}

		/// <summary>
		/// ハードマージンが変更されているかどうかのプロパティ
		/// </summary>
		public bool IsHardMarginChanged
		{
			get
			{
				// Only IsChangedPaper sets this, and only to true; nothing in this window resets
				// it.
				return isHardMarginChanged;
			}
		}

		/// <summary>
		/// 印刷可能領域が変更されているかどうかのプロパティ
		/// </summary>
		public bool IsPrintableAreaChanged
		{
			set
			{
				// btnOk_Click sets this true when the paper, orientation, margins or pages per
				// sheet changed; callers may set it too.
				isPrintableAreaChanged = value;
			}

			get
			{
				return isPrintableAreaChanged;
			}
		}
		#endregion

		/// <summary>
		/// プリンタ情報の取得
		/// </summary>
		/// <returns></returns>
		public PrinterInformation GetPrinterInformation()
		{
			// Returns the window's own PrinterInformation, which btnOk_Click assigns to
			// printerConfigurator.PrinterInfo on OK.
			return printerInformation;
		}
		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="type"></param>
		/// <param name="configurator"></param>
		public PrintSettingsWindow(PrintSettingsType type, PrinterConfigurator configurator)
		{
			// Must run first, because the lines below touch btnOk, the panels and numCopyCount,
			// which exist only after the XAML is loaded.
			InitializeComponent();

			//初期設定中にする
			initSet = true;

			//プリンタ設定保存クラスの保持
			printerConfigurator = configurator;

			//プリンタ情報を保存クラスからコピーする。
			printerInformation = new PrinterInformation();
			// The window edits this separate instance; the configurator's PrinterInfo is replaced
			// only in btnOk_Click, so Cancel leaves it as it was.
			printerInformation.SetCopy(configurator.PrinterInfo);

			//印刷列数を求める。
			oldPrintColumn = printerInformation.PrintColumn;

			//プリントキューの求める。
			System.Printing.PrintQueue printQueue = configurator.GetPrintQueue(configurator.PrinterInfo.PrinterName);

            //比較用の用紙サイズの保存
            oldPageMediaSize = printerConfigurator.PrinterInfo.SettingPrintTicket.PageMediaSize;

            //比較用のハードマージン
            oldHardMargin = PrinterConfigurator.GetHardMargin(printerConfigurator);

			//印刷設定ウィンドウが開かれた際の状態を保存する。
			printSettingsType = type;

			// The OK button reads as a print command in PrintExecute mode and as OK in the other
			// two modes.
			if (type.Equals(PrintSettingsType.PrintExecute))
			{
				btnOk.Content = Properties.Resources.labelPrintSettingPrint;
			}
			else if (type.Equals(PrintSettingsType.PrintSettings) || type.Equals(PrintSettingsType.EditorPrintSettings))
			{
				btnOk.Content = Properties.Resources.labelOK;
			}

            if (type.Equals(PrintSettingsType.EditorPrintSettings))
            {
                // In editor mode the pages-per-sheet controls are taken out of the visual tree and
                // text zoom is hidden, but the fields still refer to the controls, so
                // setControlPrinterInfo and reflectControlInformation keep reading and writing
                // them.
                panelTopLabel.Children.Remove(chkPerSheet);
                topRightPanel.Children.Remove(parSheetPanel);
                chkTextZoom.Visibility = System.Windows.Visibility.Hidden;
            }

			//WindowStartupLocationをCenterOwnerに設定
			this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

			//イベントハンドラの追加
			numCopyCount.ValueChanged += new EventHandler<EventArgs>(numCopyCount_ValueChanged);
		}

		#endregion
        /// <summary>
        /// 部数が1の場合に部単位のチェックボックスを無効にする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void numCopyCount_ValueChanged(object sender, EventArgs e)
        {
            // Only a count of exactly 1 disables collation; 0, 2 or more enables it.
            int copyCount = int.Parse(numCopyCount.GetText());
            if (copyCount == 1)
            {
                chkUnitCopy.IsEnabled = false;
            }
            else
            {
                chkUnitCopy.IsEnabled = true;
            }
        }

		/// <summary>
		/// ロードイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void winPrintSetting_Loaded(object sender, RoutedEventArgs e)
		{
			double top;

			//区切り線の位置ここから
			separator1.Margin = new Thickness(separator1.Margin.Left, (panelPrinterName.ActualHeight + panelFeed.Margin.Top / 2), separator1.Margin.Right, 0);
			// Loaded runs after layout, so ActualHeight is valid here. Each separator sits below
			// the running height plus the next panel's top margin. Example: panelTopBase 120 high
			// with a bottom margin of 10 puts separator2 at 130; panelDuplex 40 plus a margin of
			// 10 puts separator3 at 180.
			top = panelTopBase.ActualHeight + panelBottomBase.Margin.Top;
			separator2.Margin = new Thickness(separator2.Margin.Left, top, separator2.Margin.Right, 0);
			top += panelDuplex.ActualHeight + panelOptimize.Margin.Top;
			separator3.Margin = new Thickness(separator3.Margin.Left, top, separator3.Margin.Right, 0);
			top += panelOptimize.ActualHeight + panelCopyCount.Margin.Top;
			separator4.Margin = new Thickness(separator4.Margin.Left, top, separator4.Margin.Right, 0);
			top += panelCopyCount.ActualHeight + panelOkCancel.Margin.Top;
			separator5.Margin = new Thickness(separator5.Margin.Left, top, separator5.Margin.Right, 0);
			//ここまでに区切り線の位置

			//ウィンドウタイトルのセット
			if (printSettingsType == PrintSettingsType.PrintExecute)
			{
				// Only PrintExecute mode changes the title; the other modes keep the XAML title.
				this.Title = Properties.Resources.labelPrintExecuteTitle;
			}

			//プログレスを実行
			progress = new ProgressWindow(ProgressWindow.ProgressType.Progress, 100, 0);
			// Blocks until initPrinterInformations calls EndProgress. That method runs initLoad
			// through this window's Dispatcher, so the combo boxes are filled on the UI thread.
			// The field must be set before this call so that setProgressValue inside initLoad can
			// reach the window.
			progress.ShowDialog(new ProgressWindow.ModalExecutionDelegate(initPrinterInformations), progress, System.Windows.Application.Current.MainWindow);
			// Cleared once the progress dialog returns, so later calls to setProgressValue do
			// nothing.
			progress = null;
		}

		/// <summary>
		/// プリンタ情報の初期化処理（プログレスに渡す）
		/// </summary>
		/// <param name="param"></param>
		private void initPrinterInformations(object param)
		{
			//初期化処理の実行
			this.Dispatcher.Invoke(new initPrinterInfoDelegate(initLoad), new object[] { param });

			//100ミリ秒待機する
			System.Threading.Thread.Sleep(100);

			//プログレスにプログレス終了のメッセージを送る。
			((ProgressWindow)param).EndProgress();
		}

		/// <summary>
		/// プリンタ初期化処理（プログレス内部で実行される）
		/// </summary>
		private void initLoad(ProgressWindow progress)
		{
			//プリントキューのリストを取得する。
			System.Printing.PrintQueue[] queueList = printerConfigurator.PrinterQueueList.ToArray();

			// Two layout choices; the code maps index 0 to 2 pages per sheet and index 1 to 3
			// (PrintColumn = index + 2).
			cmbPerSheet.Items.Add(Properties.Resources.comboLayout2);
			cmbPerSheet.Items.Add(Properties.Resources.comboLayout3);

			//すべてのプリンタ名とプリンタ情報を追加する。
			foreach (System.Printing.PrintQueue queue in queueList)
			{
				// Setting SelectedIndex here raises cmbPrinterSelect_SelectionChanged while
				// initSet is still true, so the ticket manager is built from the saved settings.
				// If several queues share the saved name, the last one stays selected; if none
				// matches, nothing is selected and no ticket manager is created.
				this.cmbPrinterName.Items.Add(queue.FullName);

				//プリンター名のセット（初期表示）
				if (printerInformation.PrinterName == queue.FullName)
				{
					this.cmbPrinterName.SelectedIndex = this.cmbPrinterName.Items.Count - 1;
				}
			}

            // Must follow the printer selection, because it reads the paper combo and orientation
            // radio that setControlPrinterInfo has just filled.
            this.SetOldPaperData();
			// From here on, printer changes take the user-selection branch in
			// cmbPrinterSelect_SelectionChanged.
			initSet = false;
			setProgressValue(100d);
		}

		/// <summary>
		/// プログレス設定処理
		/// </summary>
		/// <param name="value"></param>
		private void setProgressValue(double value)
		{
			if (progress != null)
			{
				// Non-null only while the loading progress dialog is shown.
				progress.SetProgressValue(value);
			}
		}

		/// <summary>
		/// 選択されているプリンタのプロパティ利用するためのボタンイベント。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnPrinterProperty_Click(object sender, RoutedEventArgs e)
		{
			//プリンタが存在するかの確認を行う。
			if (!PageSetupHelper.IsExistPrinter(this, printerInformation.PrinterName))
			{
				// A missing printer closes the owner window, not just this dialog, and the ticket
				// is left untouched.
				this.Owner.Close();
				return;
			}

			//印刷設定情報をプリンタ情報に反映する。
			reflectControlInformation();

			//印刷キューの取得
			System.Printing.PrintQueue printQueue = printerConfigurator.GetPrintQueue(printerInformation.PrinterName);

			//Capabilitiesの取得
			PrintCapabilitiesXmlManager capabilitiesManager = new PrintCapabilitiesXmlManager(printQueue.GetPrintCapabilitiesAsXml());

			//MediaSizeInformationの取得
			MediaSizeInformation[] sizeListW = capabilitiesManager.GetMediaSizeArray();

			//現在のPrintTicketの用紙サイズの反映（この処理によりプリンタプロパティで未定義の用紙サイズが反映される。）
			ticketManager.UpdatePrintTicket(sizeListW);

			// The local ticket is passed by ref, so after the call it holds whatever the driver
			// properties dialog wrote back.
			System.Printing.PrintTicket ticket = ticketManager.Ticket;
			// Parents the driver dialog to this window.
			IntPtr owner = new System.Windows.Interop.WindowInteropHelper(this).Handle;
			PrinterConfigurator.ShowPrinterProperties(owner, printerInformation.PrinterName, ref ticket);

			//現在選択されているプリンタが存在するかの確認を行う。
			if (!PageSetupHelper.IsExistPrinter(System.Windows.Application.Current.MainWindow, printerConfigurator.PrinterInfo.PrinterName))
			{
				// This check uses the configurator's saved printer name. On failure the result of
				// the properties dialog is dropped and the controls keep the values reflected
				// before it opened.
				return;
			}

			//PrinterConfigulator内部PrintTicketManager再生成
			ticketManager = new PrintTicketXmlManager(ticket, printQueue);
			// The ticket manager is rebuilt from the ticket returned by the properties dialog, and
			// setControlPrinterInfo then shows its values.
			capabilitiesManager = new PrintCapabilitiesXmlManager(printQueue.GetPrintCapabilitiesAsXml((ticket)));

			//コントロールにプリンタ情報を反映する。
			setControlPrinterInfo();
		}

		/// <summary>
		/// プリンタ情報のユーザインタフェースへの反映
		/// </summary>
		private void setControlPrinterInfo()
		{
			//選択されているプリンタのプリントキューの取得
			System.Printing.PrintQueue printQueue = printerConfigurator.GetPrintQueue(printerInformation.PrinterName);

			///内部PrintTicket解析器の設定

			//MediaSizeInformation
			MediaSizeInformation[] sizeList = null;

			//InputBinInformation
			InputBinInformation[] inputList = null;

			//SimplexOrDuplex
			bool? sameDuplex = null;

			//PhotoPrintingIntent 
			bool? sameImage = null;

			//Using SWFSS Up
			bool? sameSpeed = null;

			//PrinterConfigurator xml解析
			PrinterConfigurator.GetXmlAnalyzeInformation(
				printQueue,
				ticketManager.Ticket,
				out sizeList,
				out inputList,
				out sameImage,
				out sameDuplex,
				out sameSpeed);

			//コンボボックスの初期化
			this.cmbPaperFeed.Items.Clear();
			//給紙トレイのコンボボックスの追加
			foreach (InputBinInformation inputInformation in inputList)
			{
				//拘束プロパティを持っていない場合
				if (!inputInformation.IsConstrained)
				{
					// Only unconstrained bins are listed, so combo indexes do not line up with
					// inputList. The selected index is therefore taken from the combo's count
					// right after the item is added.
					this.cmbPaperFeed.Items.Add(inputInformation.DisplayName.ToString());

					//現在選択されている入力トレイにあわたコンボボックスの表示
					if (ticketManager.InputBinName == inputInformation.Name)
					{
						this.cmbPaperFeed.SelectedIndex = this.cmbPaperFeed.Items.Count - 1;
					}
				}
			}

			//現在選択されている入力トレイにあうコンボボックスのが存在しない場合,デフォルトのprintTicketから取り出した入力トレイに設定
			if (cmbPaperFeed.SelectedIndex == -1)
			{
				// Fallback when the ticket's bin is not offered: match against the InputBin of the
				// queue's current job ticket, written as an enum name.
				string defaultBinName = printQueue.CurrentJobSettings.CurrentPrintTicket.InputBin.ToString();
				int num = 0;
				foreach (InputBinInformation i in inputList)
				{
					if (i.IsConstrained) continue;
					// Drops everything up to the first colon, so "psk:AutoSelect" becomes
					// "AutoSelect". With no colon, IndexOf gives -1 and nothing is removed.
					string binName = i.Name.Remove(0, i.Name.IndexOf(':') + 1);
					// Substring match: the first unconstrained bin whose stripped name appears
					// anywhere in the default's name is chosen.
					if (defaultBinName.Contains(binName))
					{
						// The stripped name is stored here, while the paper-size fallback below
						// stores the full name.
						ticketManager.InputBinName = binName;
						// num counts only the trays the combo offers, so it is the combo's index.
						this.cmbPaperFeed.SelectedIndex = num;
						break;
					}
					num++;
				}

				//デフォルトのprintTicketから取り出した入力トレイが存在しない場合
				if (this.cmbPaperFeed.SelectedIndex == -1)
				{
					// Last resort: the first bin in the list and the first combo entry. This
					// relies on inputList having at least one element.
					this.ticketManager.InputBinName = inputList[0].Name;
					this.cmbPaperFeed.SelectedIndex = 0;
				}
			}

			//用紙サイズのコンボボックスの初期化
			this.cmbPaperSize.Items.Clear();
			//用紙サイズのコンボボックスの追加
			foreach (MediaSizeInformation size in sizeList)
			{
				//拘束プロパティを持っていない場合
				if (!size.IsConstrained)
				{
					this.cmbPaperSize.Items.Add(size.DisplayName);

					// Matching uses the internal Name, while the combo shows DisplayName;
					// reflectControlInformation maps back by display name.
					if (ticketManager.MediaPaperName == size.Name)
					{
						//現在選択されている用紙サイズにあわたコンボボックスの表示
						this.cmbPaperSize.SelectedIndex = this.cmbPaperSize.Items.Count - 1;
					}
				}
			}

			//現在選択されている用紙サイズにあうコンボボックスのが存在しない場合,デフォルトのprintTicketから取り出した用紙サイズに設定
			if (cmbPaperSize.SelectedIndex == -1)
			{
				// Same prefix-stripping fallback for paper size. If nothing matches, no size is
				// selected, and SetOldPaperData and IsChangedPaper read an empty name.
				string defaultSizeName = printQueue.CurrentJobSettings.CurrentPrintTicket.PageMediaSize.PageMediaSizeName.ToString();
				int num = 0;

				foreach (MediaSizeInformation i in sizeList)
				{
					if (i.IsConstrained) continue;
					string sizeName = i.Name.Remove(0, i.Name.IndexOf(':') + 1);
					if (defaultSizeName.Contains(sizeName))
					{
						// The full name with its prefix is stored for the paper size.
						ticketManager.MediaPaperName = i.Name;
						this.cmbPaperSize.SelectedIndex = num;
						break;
					}
					num++;
				}
			}

			//印刷向きのラジオボタンの設定
			if (this.ticketManager.Landscape == true)
			{
				// The orientation comes from the ticket, not from printerInformation.Direction.
				this.radPrintHorizon.IsChecked = true;
			}
			else
			{
				this.radPrintVertical.IsChecked = true;
			}

			//一枚ごとのページ数のコンボボックス初期化
			if (printerInformation.PrintColumn > 1)
			{
				// PrintColumn 2 selects index 0 and 3 selects index 1, the reverse of the mapping
				// in reflectControlInformation.
				this.cmbPerSheet.SelectedIndex = printerInformation.PrintColumn - 2;
				this.chkPerSheet.IsChecked = true;
				cmbPerSheet.IsEnabled = true;
			}
			else
			{
				this.cmbPerSheet.SelectedIndex = 0;
				this.chkPerSheet.IsChecked = false;
				cmbPerSheet.IsEnabled = false;
				// Only this branch refreshes the image explicitly. Setting IsChecked to a value it
				// already has raises no Unchecked event, so the handler would not redraw it; in
				// the other branch the Checked or combo selection handlers redraw it.
				this.changePerSheetImage();
			}

			//一枚ごとのページ数チェックボックスの初期化
			if (printerInformation.PrintColumn > 1)
			{
				this.chkPerSheet.IsChecked = true;
			}
			else
			{
				this.chkPerSheet.IsChecked = false;
			}

			//両面印刷
			if (sameDuplex.Equals(true))
			{
				// sameDuplex is a bool?, and Equals(true) holds only for a value of true, so null
				// or false disables duplex. Speed and image optimisation below follow the same
				// rule.
				this.chkDuplex.IsEnabled = true;
			}
			else
			{
				this.chkDuplex.IsEnabled = false;
			}

			// The ticket's value is shown even when the box is disabled.
			this.chkDuplex.IsChecked = this.ticketManager.Duplex;

			//高速印刷
			if (sameSpeed.Equals(true))
			{
				this.chkHighSpeed.IsEnabled = true;
			}
			else
			{
				this.chkHighSpeed.IsEnabled = false;
			}

			this.chkHighSpeed.IsChecked = this.ticketManager.HighSpeed;

			//モノクロ印刷
			this.chkMonochrome.IsChecked = this.ticketManager.Monochrome;

			//画像補正
			if (sameImage.Equals(true))
			{
				this.chkImageOptimize.IsEnabled = true;
			}
			else
			{
				this.chkImageOptimize.IsEnabled = false;
			}

			if (this.ticketManager.ImageOptimize.Equals(true))
			{
				this.chkImageOptimize.IsChecked = true;
			}
			else
			{
				this.chkImageOptimize.IsChecked = false;
			}

			// Called explicitly because enabling or disabling the box, or setting an unchanged
			// check state, raises no Checked or Unchecked event, so the image would otherwise be
			// stale.
			this.changeImageOptimize();

			// 文字ズーム
			this.chkTextZoom.IsChecked = this.printerInformation.TextZoom;

			//印刷部数
			this.numCopyCount.SetText(this.ticketManager.CopyCount.ToString());

			// 後ろから印刷
			this.chkReversePrint.IsChecked = this.ticketManager.Reverse;

			// 部単位
			if (this.ticketManager.CopyCount <= 1)
			{
				// The initial collation state treats 0 and 1 alike; later edits go through
				// numCopyCount_ValueChanged.
				this.chkUnitCopy.IsEnabled = false;
			}
			else
			{
				this.chkUnitCopy.IsEnabled = true;
			}

			this.chkUnitCopy.IsChecked = this.ticketManager.UnitCopy;
		}

		/// <summary>
		/// プリンタの印刷設定の変更内容をプリンタ情報に反映する。
		/// </summary>
		private void reflectControlInformation()
		{
			//選択されているプリンタのプリントキューの取得
			System.Printing.PrintQueue printQueue = printerConfigurator.GetPrintQueue(printerInformation.PrinterName);

			///内部PrintTicket解析器の設定

			//MediaSizeInformation
			MediaSizeInformation[] sizeList = null;

			//InputBinInformation
			InputBinInformation[] inputList = null;

			//SimplexOrDuplex
			bool? sameDuplex = null;

			//PhotoPrintingIntent 
			bool? sameImage = null;

			//Using SWFSS Up
			bool? sameSpeed = null;

			//PrinterConfigurator xml解析
			PrinterConfigurator.GetXmlAnalyzeInformation(
				printQueue,
				ticketManager.Ticket,
				out sizeList,
				out inputList,
				out sameImage,
				out sameDuplex,
				out sameSpeed);

			//現在選択されている給紙トレイの内部保存
			if (this.cmbPaperFeed.SelectedItem != null)
			{
				// The combo shows display names, so the first bin with the same display name
				// supplies the internal name. With no selection, the ticket keeps its current bin.
				foreach (InputBinInformation inputInformation in inputList)
				{
					if (this.cmbPaperFeed.SelectedItem.ToString() == inputInformation.DisplayName)
					{
						//入力トレイのセット
						this.ticketManager.InputBinName = inputInformation.Name;
						break;
					}
				}
			}

			//現在選択されている用紙サイズ情報の内部保存
			if (this.cmbPaperSize.SelectedItem != null)
			{
				foreach (MediaSizeInformation size in sizeList)
				{
					if (this.cmbPaperSize.SelectedItem.ToString() == size.DisplayName)
					{
						//用紙サイズ文字列のセット
						this.ticketManager.MediaPaperName = size.Name;
						break;
					}
				}
			}

			//プリンタ情報に印刷向きを内部保存
			if (this.radPrintHorizon.IsChecked != null)
			{
				// An indeterminate (null) check state leaves the ticket value unchanged; the same
				// holds for every box below.
				this.ticketManager.Landscape = (bool)this.radPrintHorizon.IsChecked;
			}

			//プリンタ情報に1枚ごとのページ数を内部保存
			if (this.chkPerSheet.IsChecked != null && (bool)this.chkPerSheet.IsChecked)
			{
				// Index 0 gives 2 pages per sheet and index 1 gives 3; an unchecked box gives 1.
				printerInformation.PrintColumn = cmbPerSheet.SelectedIndex + 2;
			}
			else if (chkPerSheet.IsChecked != null)
			{
				printerInformation.PrintColumn = 1;
			}

			//プリンタ情報に両面印刷を内部保存
			if (this.chkDuplex.IsChecked != null)
			{
				this.ticketManager.Duplex = (bool)this.chkDuplex.IsChecked;
			}

			//プリンタ情報に高速印刷を内部保存
			if (this.chkHighSpeed.IsChecked != null)
			{
				this.ticketManager.HighSpeed = (bool)this.chkHighSpeed.IsChecked;
			}

			//プリンタ情報にモノクロ印刷を内部保存
			if (this.chkMonochrome.IsChecked != null)
			{
				this.ticketManager.Monochrome = (bool)this.chkMonochrome.IsChecked;
			}

			//プリンタ情報に画像補正を内部保存
			if (this.chkImageOptimize.IsChecked != null)
			{
				// ImageOptimize takes the nullable value as it is, without a cast.
				this.ticketManager.ImageOptimize = this.chkImageOptimize.IsChecked;
			}

			//プリンタ情報に文字ズームを内部保存
			if (this.chkTextZoom.IsChecked != null)
			{
				this.printerInformation.TextZoom = (bool)this.chkTextZoom.IsChecked;
			}

			//プリンタ情報に印刷枚数を内部保存
			if (this.numCopyCount.GetText().Length > 0)
			{
				// Empty text keeps the previous copy count.
				this.ticketManager.CopyCount = int.Parse(this.numCopyCount.GetText());
			}

			//プリンタ情報に後ろから印刷を内部保存
			if (this.chkReversePrint.IsChecked != null)
			{
				this.ticketManager.Reverse = (bool)this.chkReversePrint.IsChecked;
			}

			//プリンタ情報に部単位を内部保存
			if (this.chkUnitCopy.IsChecked != null)
			{
				this.ticketManager.UnitCopy = (bool)this.chkUnitCopy.IsChecked;
			}
		}

		/// <summary>
		/// プリンタの選択変更したら実行される処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cmbPrinterSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//選択されているプリンタ名の内部保存
			string printerName = (string)cmbPrinterName.SelectedItem;
			// The name is stored before the existence check, so printerInformation names the new
			// printer even when the method returns early.
			printerInformation.PrinterName = printerName;

			//プリンタが存在するかの確認を行う。
			if (!PageSetupHelper.IsExistPrinter(System.Windows.Application.Current.MainWindow, printerName))
			{
				// As in btnPrinterProperty_Click, a missing printer closes the owner window.
				this.Owner.Close();
				return;
			}

			//処理の外部からの設定を行われた場合KeyfieldをplainにチェンジしていたのでここでprintCapabilitiesからチェック
			if (!initSet)
			{
				System.Printing.PrintQueue printQueue = printerConfigurator.GetPrintQueue(printerName);
				byte[] printTicketByte = PrinterConfigurator.GetDevModeByteArray(printerName, printQueue.UserPrintTicket);
				System.Printing.PrintTicket printTicket = PrinterConfigurator.ConvertDevModePrintTicket(printTicketByte, printerName);
				// The current ticket, holding the previous printer's choices, is what goes on into
				// the new manager for the new queue.
				printTicket = ticketManager.Ticket;
				// The media type is forced to plain so that it is always a value the capabilities
				// list for the new printer can accept.
				printTicket.PageMediaType = System.Printing.PageMediaType.Plain;
				ticketManager = new PrintTicketXmlManager(printTicket, printQueue);
				// Pushes the controls, still set for the previous printer, into the new manager;
				// setControlPrinterInfo then rebuilds the lists for the new printer and keeps
				// choices whose names match.
				reflectControlInformation();
			}
			else
			{
				//内部バッファに残っている値でチケットを作る。
				byte[] printTicketByte = PrinterConfigurator.GetDevModeByteArray(printerName, printerConfigurator.PrinterInfo.SettingPrintTicket);
				// During loading, the saved settings ticket is round-tripped through DEVMODE bytes
				// for the selected printer.
				System.Printing.PrintTicket printTicket = PrinterConfigurator.ConvertDevModePrintTicket(printTicketByte, printerName);
				//PrinterConfigulator内部PrintTicketManager再生成
				ticketManager = new PrintTicketXmlManager(printTicket, printerConfigurator.GetPrintQueue(printerName));
				// Orientation comes from printerInformation.Direction rather than from the
				// round-tripped ticket.
				if (printerInformation.Direction == PrinterInformation.PrintDirection.Landscape)
				{
					ticketManager.Landscape = true;
				}
				else
				{
					ticketManager.Landscape = false;
				}
			}
			//コントロールにプリンタ情報を反映する。
			setControlPrinterInfo();
		}

		/// <summary>
		/// okボタン処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			//現在選択されているプリンタが存在するかの確認を行う。
			if (!PageSetupHelper.IsExistPrinter(System.Windows.Application.Current.MainWindow, printerConfigurator.PrinterInfo.PrinterName))
			{
				// Returns without closing, so the dialog stays open. The check uses the
				// configurator's saved printer, not the one selected in the window.
				return;
			}

            // PrinterColumnが変更されたら印刷可能領域が変更されているので印刷可能領域を取得しなおす
            bool isSetFlag = false;
            // Compares the pages-per-sheet controls with the value recorded in the constructor; a
            // change forces the printable-area path below.
            if (IsChangePrintColumn())
            {
                isSetFlag = true;
            }

			//プリンタ情報を設定情報にセットする
			this.reflectControlInformation();
			// The previous settings object is kept so that answering No can put it back.
			PrinterInformation oldPrinterInfo = printerConfigurator.PrinterInfo;

			//印刷可能領域が変更されているかどうか取得する。
			System.Printing.PrintQueue printQueue = printerConfigurator.GetPrintQueue(printerInformation.PrinterName);
			// The capabilities here are read without a ticket, so they are the printer's defaults.
			PrintCapabilitiesXmlManager capabilitiesManager = new PrintCapabilitiesXmlManager(printQueue.GetPrintCapabilitiesAsXml());
			//MediaSizeInformationの取得
			MediaSizeInformation[] sizeListW = capabilitiesManager.GetMediaSizeArray();

			//現在のPrintTicket用紙サイズの反映（この処理によりプリンタプロパティで未定義の用紙サイズが反映される。）
			//一枚ごとのページ数を考慮する。
			this.ticketManager.UpdatePrintTicket(sizeListW);

			//プリンタ情報を設定情報にセットする
			printerInformation.SetPrintTicket(this.ticketManager.Ticket);

			//PrinterConfigulator実際に適応する。
			printerConfigurator.PrinterInfo = printerInformation;

			//用紙変更通知をユーザに行う。

			//チェックフラグを初めに用紙サイズを比較する。
			if (this.IsChangedPaper(oldPrinterInfo) || isSetFlag)
			{
				// IsChangedPaper runs first, before the column flag is considered, so it can set
				// isHardMarginChanged. Its margin checks read printerConfigurator.PrinterInfo,
				// which already holds the new settings.
				isPrintableAreaChanged = true;
				// Only editor mode asks for confirmation; the other modes accept the change at
				// once.
				if (printSettingsType == PrintSettingsType.EditorPrintSettings)
				{

					//すべての設定が終了した場合はダイアログを表示
					MessageBoxResult result = MessageBoxEx.ShowMessage(Properties.Resources.messagePaperChange,
																		Properties.Resources.messageTitle,
																		MessageBoxButton.YesNo,
																		MessageBoxImage.Information);
					if (result == MessageBoxResult.No)
					{
						//印刷情報をもとに戻す。
						this.printerConfigurator.PrinterInfo = oldPrinterInfo;
						// No restores the previous settings and returns false, and
						// isOkButtonPressed stays false.
						DialogResult = false; //ダイアログをfalseで帰る
						Close();
						return;
					}
					else
					{
						DialogResult = true; //ダイアログをtrueで帰る
					}
				}
				else
				{
					DialogResult = true; //ダイアログをtrueで帰る
				}
			}
			else if (this.printSettingsType.Equals(PrintSettingsType.PrintExecute))
			{
				// Print-execute mode returns true even when no paper change was found, so printing
				// goes ahead.
				DialogResult = true;
			}

			if (this.DialogResult != true)
			{
				// Example: PrintSettings mode with nothing changed gives false here, yet
				// IsOkButtonPressed is true, so callers must read both to tell OK apart from
				// Cancel.
				DialogResult = false;
			}

			//okボタンが押されていることをセットする。
			isOkButtonPressed = true;

			Close();
		}

		/// <summary>
		/// キャンセルボタン処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			// Cancel sets no dialog result and leaves the configurator untouched;
			// winPrintSetting_Closed supplies false.
			Close();
		}

		/// <summary>
		/// 印刷設定ウィンドウの終了に対する処理
		/// 何も印刷設定情報を設定されていない場合
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void winPrintSetting_Closed(object sender, EventArgs e)
		{
			if (!DialogResult.HasValue)
			{
				// Only an unset result is replaced, so a result set in btnOk_Click is kept.
				DialogResult = false;
			}
		}

		/// <summary>
		/// 一枚ごとのページ数コンボボックスのチェックボックスがチェックされたときの処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void chkPerSheet_Checked(object sender, RoutedEventArgs e)
		{
			//コンボボックスを有効化
			this.cmbPerSheet.IsEnabled = true;

			//チェック
			this.changePerSheetImage();
		}

		/// <summary>
		/// 一枚ごとのページ数コンボボックスのチェックボックスがチェック外された場合の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void chkPerSheet_Unchecked(object sender, RoutedEventArgs e)
		{
			//コンボボックスを無効化
			this.cmbPerSheet.IsEnabled = false;

			//チェック
			this.changePerSheetImage();
		}

		/// <summary>
		/// 一枚ごとのページ数の画像表示処理
		/// </summary>
		private void changePerSheetImage()
		{
			// Bit 1 means the combo is enabled and 16 means the second layout. Example: enabled
			// with index 1 gives 17, the enabled three-page image; index 0 or -1 falls back to the
			// two-page images.
			Dictionary<int, String> imageDictionary = new Dictionary<int, string>();
			imageDictionary.Add(0, "/ewpexapp;component/Images/page_per_2_disable.png");
			imageDictionary.Add(1, "/ewpexapp;component/Images/page_per_2_enable.png");
			imageDictionary.Add(16, "/ewpexapp;component/Images/page_per_3_disable.png");
			imageDictionary.Add(17, "/ewpexapp;component/Images/page_per_3_enable.png");

			int key = 0;
			if (this.cmbPerSheet.IsEnabled)
			{
				key += 1;
			}
			if (this.cmbPerSheet.SelectedIndex == 1)
			{
				key += 16;
			}

			this.imgPerSheet.Source = (ImageSource)(new BitmapImage(new System.Uri(imageDictionary[key], UriKind.RelativeOrAbsolute)));
		}

		/// <summary>
		/// 一枚ごとのページ数コンボボックスが選択変更された場合の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cmbPerSheet_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//選択例に合わせて画像を変更する。
			this.changePerSheetImage();
		}

		/// <summary>
		/// 画像補正のチェックボックスがチェックされたときの処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void chkImageOptimize_Checked(object sender, RoutedEventArgs e)
		{
			//選択例に合わせて画像を変更する。
			this.changeImageOptimize();
		}

		/// <summary>
		/// 画像補正のチェックボックスがチェック外された場合の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void chkImageOptimize_Unchecked(object sender, RoutedEventArgs e)
		{
			//選択例に合わせて画像を変更する。
			this.changeImageOptimize();
		}

		/// <summary>
		/// 画像補正の画像表示処理
		/// </summary>
		private void changeImageOptimize()
		{
			// Bit 1 means the box is enabled and 16 means it is checked. Example: disabled but
			// checked gives 16.
			Dictionary<int, String> imageDictionary = new Dictionary<int, string>();
			imageDictionary.Add(0, "/ewpexapp;component/Images/image_optimize_off_disable.png");
			imageDictionary.Add(1, "/ewpexapp;component/Images/image_optimize_off_enable.png");
			imageDictionary.Add(16, "/ewpexapp;component/Images/image_optimize_on_disable.png");
			imageDictionary.Add(17, "/ewpexapp;component/Images/image_optimize_on_enable.png");

			int key = 0;
			if (chkImageOptimize.IsEnabled)
			{
				key += 1;
			}
			if (chkImageOptimize.IsChecked.Equals(true))
			{
				key += 16;
			}

			this.imgOptimize.Source = (ImageSource)(new BitmapImage(new System.Uri(imageDictionary[key], UriKind.RelativeOrAbsolute)));
		}

		/// <summary>
		/// 後ろから印刷のチェックボックスがチェックされたときの処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void chkReversePrint_Checked(object sender, RoutedEventArgs e)
		{
			this.changeImageOrderUnit();
		}

		/// <summary>
		/// 後ろから印刷のチェックボックスがチェック外された場合の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void chkReversePrint_Unchecked(object sender, RoutedEventArgs e)
		{
			this.changeImageOrderUnit();
		}

		/// <summary>
		/// 部単位のチェックボックスがチェックされたときの処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void chkUnitCopy_Checked(object sender, RoutedEventArgs e)
		{
			this.changeImageOrderUnit();
		}

		/// <summary>
		/// 部単位のチェックボックスがチェック外された場合の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void chkUnitCopy_Unchecked(object sender, RoutedEventArgs e)
		{
			this.changeImageOrderUnit();
		}

		/// <summary>
		/// 順番設定の画像表示処理
		/// </summary>
		private void changeImageOrderUnit()
		{
			// Bit 1 means enabled, 16 means reverse order and 0x0100 means collated.
			Dictionary<int, String> imageDictionary = new Dictionary<int, string>();
			imageDictionary.Add(0, "/ewpexapp;component/Images/order_disable.png");
			imageDictionary.Add(1, "/ewpexapp;component/Images/order_enable.png");
			imageDictionary.Add(16, "/ewpexapp;component/Images/order_reverse_disable.png");
			imageDictionary.Add(17, "/ewpexapp;component/Images/order_reverse_enable.png");
			imageDictionary.Add(0x0100, "/ewpexapp;component/Images/order_unit_disable.png");
			imageDictionary.Add(0x0101, "/ewpexapp;component/Images/order_unit_enable.png");
			imageDictionary.Add(0x0100 | 16, "/ewpexapp;component/Images/order_reverse_unit_disable.png");
			imageDictionary.Add(0x0100 | 17, "/ewpexapp;component/Images/order_reverse_unit_enable.png");

			int key = 0;
			// The enabled bit is always set, whatever the state of the controls.
			key += 1;

			//後ろから印刷のチェック状態
			bool? checkTempFlag = chkReversePrint.IsChecked;
			if (checkTempFlag.Equals(true))
			{
				key += 16;
			}

			if (chkUnitCopy.IsChecked.Equals(true))
			{
				key += 0x0100;
			}

			// Example: reverse and collation both checked give 1 + 16 + 256 = 273, which is 0x0100
			// | 17.
			this.imgOrderUnit.Source = (ImageSource)(new BitmapImage(new System.Uri(imageDictionary[key], UriKind.RelativeOrAbsolute)));
		}

        /// <summary>
        /// 用紙設定の保持に用いる変数の初期設定
        /// </summary>
        private void SetOldPaperData()
        {
            // Runs at the end of initLoad, after setControlPrinterInfo has filled the combo and
            // radio buttons. A null SelectedItem is stored as an empty name.
            this.oldMediaName = Convert.ToString(this.cmbPaperSize.SelectedItem);
            // Called after setControlPrinterInfo has checked one of the radio buttons; the cast
            // needs a non-null value.
            this.oldLandscape = (bool)this.radPrintHorizon.IsChecked;
        }

		/// <summary>
		/// コンボボックスでの設定により1ページ中のページ数が変更されたか
		/// </summary>
		/// <returns></returns>
		private bool IsChangePrintColumn()
		{
			// Example: recorded 1 and checked at index 0 gives 2, so changed; recorded 2 and
			// unchecked gives changed; recorded 2 and checked at index 0 gives unchanged.
			int columnCount = 1;
			if (chkPerSheet.IsChecked != null && (bool)chkPerSheet.IsChecked)
			{
				columnCount = cmbPerSheet.SelectedIndex + 2;
				if (oldPrintColumn != columnCount)
				{
					return true;
				}
			}
			else if (oldPrintColumn != 1)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 用紙を変更したかを判断処理
		/// </summary>
		/// <param name="oldPrinterInfo"></param>
		private bool IsChangedPaper(PrinterInformation oldPrinterInfo)
		{
			//用紙サイズが変更されている場合
			if (this.oldMediaName != Convert.ToString(this.cmbPaperSize.SelectedItem))
			{
				// Compares display-name strings; an empty selection at load time and now counts as
				// unchanged.
				return true;
			}

			if (this.oldLandscape != (bool)this.radPrintHorizon.IsChecked)
			{
				return true;
			}

			//コンボボックスでページサイズを変更した場合
			if (this.oldPageMediaSize.Width != this.printerInformation.SettingPrintTicket.PageMediaSize.Width ||
				this.oldPageMediaSize.Height != this.printerInformation.SettingPrintTicket.PageMediaSize.Height)
			{
				// The size recorded in the constructor is compared with the ticket btnOk_Click
				// just stored through SetPrintTicket, which catches size changes made in the
				// driver dialog.
				return true;
			}

			//用紙を変更せずとも印刷可能領域が変更している場合（出力解像度の変更）
			Margins currentMargin = PrinterConfigurator.GetHardMargin(printerConfigurator);
			// Margins compares by value. Only non-editor modes record a hard-margin change, and
			// this flag alone does not make the method return true.
			if (printSettingsType != PrintSettingsType.EditorPrintSettings && currentMargin != this.oldHardMargin)
			{
				this.isHardMarginChanged = true;
			}

			//印刷可能領域が変更している場合
			PrinterInformation currentPrinterInfo = printerConfigurator.PrinterInfo;
			// True when the printer's unprintable edge is wider than the configured margin on any
			// side. Example: hard left 25 against LeftMargin 20 returns true.
			if (currentMargin.Left > currentPrinterInfo.LeftMargin)
			{
				return true;
			}

			if (currentMargin.Top > currentPrinterInfo.TopMargin)
			{
				return true;
			}

			if (currentMargin.Right > currentPrinterInfo.RightMargin)
			{
				return true;
			}

			if (currentMargin.Bottom > currentPrinterInfo.BottomMargin)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 現在のプリンタ名コンボボックスのカーソル+拡大処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cmbPrinterName_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// While the closed combo has focus, arrow keys are swallowed so they cannot switch
			// printers.
			if (cmbPrinterName.IsFocused)
			{
				if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
				{
					e.Handled = true;
				}
			}

			if (e.Key == Key.Tab)
			{
				// Shift+Tab wraps focus back to Cancel, which pairs with btnCancel_PreviewKeyDown
				// to close the tab loop.
				if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
				{
					btnCancel.Focus();
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// 現在のプリンタ名コンボボックスのホイールスクロールイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cmbPrinterName_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (cmbPrinterName.IsFocused)
			{
				// The wheel is swallowed for the same reason as the arrow keys.
				e.Handled = true;
			}
		}

		/// <summary>
		/// 1ページ当たりのページ数
		/// </summary>
		public int GetPrintColumnCount()
		{
			// After OK this reflects the combo: 1, 2 or 3.
			return printerInformation.PrintColumn;
		}

		/// <summary>
		/// 印刷部数数イベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void numCopyCount_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Tab)
			{
				// Tab order around the copy count is fixed here: backwards to image optimisation,
				// forwards to reverse print. The key is always handled.
				if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
				{
					chkImageOptimize.Focus();
				}
				else
				{
					chkReversePrint.Focus();
				}
				e.Handled = true;
			}
		}

		/// <summary>
		/// キャンセルボタンイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCancel_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Tab && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
			{
				// Forward Tab from Cancel wraps to the printer combo; Shift+Tab keeps the default
				// behaviour.
				cmbPrinterName.Focus();
				e.Handled = true;
			}
		}

		/// <summary>
		/// コンボボックスの拡張
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cmbPaperSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//用紙変更　1パッチ問題　読み込み時のイベントでの処理
			if (this.cmbPaperSize.SelectedItem != null)
			{
				// Clearing the items in setControlPrinterInfo leaves no selection, and that case
				// is skipped by the null check above.
				string size = this.cmbPaperSize.SelectedItem.ToString();

				System.Printing.PrintQueue printQueue = printerConfigurator.GetPrintQueue(printerInformation.PrinterName);

				MediaSizeInformation[] sizeList = null;
				InputBinInformation[] inputList = null;
				bool? sameDuplex = null;
				bool? sameImage = null;
				bool? sameSpeed = null;
				// The size list is reparsed against the current ticket on every change, including
				// changes set by code during loading. The first entry with the same display name
				// sets the internal name before the ticket is updated.
				PrinterConfigurator.GetXmlAnalyzeInformation(
					printQueue,
					ticketManager.Ticket,
					out sizeList,
					out inputList,
					out sameImage,
					out sameDuplex,
					out sameSpeed);

				foreach (MediaSizeInformation inf in sizeList)
				{
					if (this.cmbPaperSize.SelectedItem.ToString() == inf.DisplayName)
					{
						this.ticketManager.MediaPaperName = inf.Name;
						break;
					}
				}

				this.ticketManager.UpdatePrintTicket(sizeList);
			}
		}

		/// <summary>
		/// 給紙トレイのコンボボックスの変更処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cmbPaperFeed_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//用紙変更　1パッチ問題　読み込み時のイベントでの処理
			if (this.cmbPaperFeed.SelectedItem != null)
			{
				System.Printing.PrintQueue printQueue = printerConfigurator.GetPrintQueue(printerInformation.PrinterName);

				MediaSizeInformation[] sizeList = null;
				InputBinInformation[] inputList = null;
				bool? sameDuplex = null;
				bool? sameImage = null;
				bool? sameSpeed = null;
				// Works like the paper-size handler, but maps the bin. It still passes the size
				// list to UpdatePrintTicket so that the ticket's paper size is applied again.
				PrinterConfigurator.GetXmlAnalyzeInformation(printQueue, ticketManager.Ticket, out sizeList, out inputList, out sameImage, out sameDuplex, out sameSpeed);
				foreach (InputBinInformation inf in inputList)
				{
					if (this.cmbPaperFeed.SelectedItem.ToString() == inf.DisplayName)
					{
						this.ticketManager.InputBinName = inf.Name;
						break;
					}
				}
				this.ticketManager.UpdatePrintTicket(sizeList);
			}
		}

		/// <summary>
		/// プリンタ情報初期化処理のデリゲート
		/// </summary>
		/// <param name="progress"></param>
		private delegate void initPrinterInfoDelegate(ProgressWindow progress);
	}
}
