/*
 * Manages printer setup and output for WPF documents. It lists the local and connected print
 * queues whose default print ticket contains a specific namespace URI, picks the default or first
 * such queue, and keeps the chosen printer's settings in a PrinterInformation held in a static
 * field that every instance and the static helpers share. Print tickets move between WPF
 * PrintTicket objects, driver DEVMODE bytes and the driver's properties dialog. Printing turns
 * UIElements into a FixedDocument, writes it to an XPS file with the job ticket embedded as a
 * package part, and sends that file to the queue. For PDF, the same XPS is rendered page by page
 * to JPEG and wrapped in a hand-built PDF.
 */
using System;
using System.Windows.Documents;
using System.Windows;
using System.Collections.Generic;
using System.Printing;
using System.IO;
using System.Text;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.IO.Packaging;
using System.Windows.Media;
using System.Windows.Controls;
using System.Printing.Interop;
using System.Windows.Xps.Serialization;
using System.Runtime.InteropServices;
using System.Windows.Documents.Serialization;
using System.Xml;
using System.Windows.Markup;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Drawing.Printing;

namespace TalvoNo.Utility
{
    /// <summary>
    /// 初期化、Printticket入力などのプリンタ設定に関わるインスタンスメソッドを担っている
    /// </summary>
    sealed class PrinterConfigurator
    {
        /// <summary>
        /// サポート機種名リスト
        /// </summary>
        List<string> supportPrinterNameList;

        /// <summary>
        /// サポート機種名リスト(Get,Set)
        /// </summary>
        public List<string> SupportPrinterNameList
        {
            // The constructor sets this to an empty list; the setter replaces the reference, so a
            // caller holding the old list no longer sees later changes.
            get
            {
                return supportPrinterNameList;
            }
            set
            {
                supportPrinterNameList = value;
            }
        }

        /// <summary>
        /// プリンタの権限リスト
        /// </summary>
        List<PrintQueue> printerQueueList;

        /// <summary>
        /// プリンタの権限リスト(Get,Set)
        /// </summary>
        public List<PrintQueue> PrinterQueueList
        {
            // Holds only the queues that passed IsSupportedDriver when the constructor ran.
            // GetPrintQueue, SetPrintTicket and the margin code search this list by FullName, so
            // replacing it through the setter changes which printers they can find.
            get
            {
                return printerQueueList;
            }
            set
            {
                printerQueueList = value;
            }
        }

        /// <summary>
        /// プリンタ情報管理クラス
        /// </summary>
        static PrinterInformation printerInfo = null;
        /// <summary>
        /// Although this is an instance property, it reads and writes the static printerInfo, so
        /// setting it on one PrinterConfigurator changes what GetPrinterInformation and every other
        /// instance see.
        /// </summary>
        internal PrinterInformation PrinterInfo
        {
            get { return printerInfo; }
            set { printerInfo = value; }
        }


        /// <summary>
        /// PrinterConfiguratorのコンストラクタ<br />
        /// プリンタに付随するコンポーネントの初期化を行う
        /// </summary>
        public PrinterConfigurator()
        {
            //存在するプリンタをサーチし把握する
            this.supportPrinterNameList = new List<string>();
            // The constructor fills the queue list, chooses a starting queue and overwrites the
            // shared printerInfo with that queue's user ticket and orientation, so constructing an
            // instance anywhere resets the shared printer settings.
            this.printerQueueList = new List<PrintQueue>();

            //プリンタの権限のリストを取得する
            this.printerQueueList.AddRange(PrinterConfigurator.GetPrintQueueArray());

            //規定のプリンタ情報を用いて、初期化を行う
            PrintQueue queue = PrinterConfigurator.GetDefaultPrintQueue();

            //プリンタリストに規定プリンタが含まれているかどうか確認する
            bool flag = false;
            // The default queue counts only if its FullName matches one of the supported queues;
            // an unsupported default falls through to the first supported queue.
            foreach (PrintQueue pq in printerQueueList)
            {
                if (pq.FullName == queue.FullName)
                {
                    flag = true;
                    break;
                }
            }

            if (flag == false)
            {
                // Needs at least one supported queue; with an empty list this indexing throws
                // ArgumentOutOfRangeException.
                queue = printerQueueList[0];
            }

            printerInfo = new PrinterInformation();
            printerInfo.PrinterName = queue.FullName;
            // The user ticket goes into PrinterInformation through SetPrintTicket, while the
            // orientation is mapped separately into Direction below.
            printerInfo.SetPrintTicket(queue.UserPrintTicket);
            //プリンタの印刷方向を取得し反映させる
            if (queue.UserPrintTicket.PageOrientation.Value == PageOrientation.Landscape)
            {
                printerInfo.Direction = PrinterInformation.PrintDirection.Landscape;
            }
            else
            {
                // Reached for every orientation other than Landscape, including ReverseLandscape,
                // ReversePortrait and an unset value.
                printerInfo.Direction = PrinterInformation.PrintDirection.Portrait;
            }
        }

        /// <summary>
        /// Computes each side's unprintable margin from the WPF print capabilities of the current
        /// printer and settings ticket, converted with UnitConverter.PixelToOnePercentOfInch and
        /// truncated to int, then keeps per side the larger of that and the System.Drawing value
        /// from GetHardMargin2. conf.PrinterInfo.PrinterName must be in conf's queue list.
        /// </summary>
        public static System.Drawing.Printing.Margins GetHardMargin(PrinterConfigurator conf)
        {
            PrintQueue queue = conf.GetPrintQueue(conf.PrinterInfo.PrinterName);
            // Capabilities are evaluated against the settings ticket, so the media size and
            // imageable area follow the selected paper and orientation.
            MemoryStream stream = queue.GetPrintCapabilitiesAsXml(conf.PrinterInfo.SettingPrintTicket);
            PrintCapabilities capabilities = new PrintCapabilities(stream);
            // The horizontal DPI is used for the vertical margins as well.
            double xDpi = ApplicationConfigurations.ApplicationXDpi;
            System.Drawing.Printing.Margins m = new System.Drawing.Printing.Margins();
            //ハードマージンは切り捨て
            m.Left = (int)UnitConverter.PixelToOnePercentOfInch(capabilities.PageImageableArea.OriginWidth, xDpi);
            m.Top = (int)UnitConverter.PixelToOnePercentOfInch(capabilities.PageImageableArea.OriginHeight, xDpi);
            // The right margin is what remains of the oriented media width after the left origin
            // and the imageable extent: width 816, origin 24 and extent 768 give 816 - 768 - 24 =
            // 24 before conversion.
            m.Right = (int)UnitConverter.PixelToOnePercentOfInch((capabilities.OrientedPageMediaWidth.Value - capabilities.PageImageableArea.ExtentWidth) - capabilities.PageImageableArea.OriginWidth, xDpi);
            m.Bottom = (int)UnitConverter.PixelToOnePercentOfInch((capabilities.OrientedPageMediaHeight.Value - capabilities.PageImageableArea.ExtentHeight) - capabilities.PageImageableArea.OriginHeight, xDpi);
            System.Drawing.Printing.Margins m2 = GetHardMargin2(conf.PrinterInfo);

            // Each side keeps the larger estimate, e.g. Left 25 from capabilities and 30 from
            // PrintDocument yields 30, so the result is never smaller than either source.
            m.Left = (m.Left < m2.Left) ? m2.Left : m.Left;
            m.Top = (m.Top < m2.Top) ? m2.Top : m.Top;
            m.Right = (m.Right < m2.Right) ? m2.Right : m.Right;
            m.Bottom = (m.Bottom < m2.Bottom) ? m2.Bottom : m.Bottom;

            //メモリリーク防止のための後片付け
            stream.Dispose();
            return m;
        }
        
        /// <summary>
        /// Reads margins from System.Drawing printer settings for the named printer, in the
        /// hundredths of an inch that PaperSize and PrintableArea use. The duplex mode is set from
        /// the ticket's duplexing and the info's direction before the default page settings are
        /// read.
        /// </summary>
        public static System.Drawing.Printing.Margins GetHardMargin2(PrinterInformation info)
        {
            PrintDocument document = new PrintDocument();
            document.PrinterSettings.PrinterName = info.PrinterName;
            //Duplexingを得てPrintDocumentのDuplexに伝える
            if (info.SettingPrintTicket.Duplexing != Duplexing.OneSided || info.SettingPrintTicket.Duplexing == null)
            {
                // For Portrait, long-edge duplexing maps to Duplex.Horizontal and any other
                // two-sided value maps to Vertical; the landscape branch reverses this mapping.
                if (info.Direction == PrinterInformation.PrintDirection.Portrait)
                {
                    if (info.SettingPrintTicket.Duplexing == Duplexing.TwoSidedLongEdge && info.SettingPrintTicket.Duplexing != null)
                    {
                        document.PrinterSettings.Duplex = System.Drawing.Printing.Duplex.Horizontal;
                    }
                    else
                    {
                        document.PrinterSettings.Duplex = System.Drawing.Printing.Duplex.Vertical;
                    }
                }
                else
                {
                    if (info.SettingPrintTicket.Duplexing == Duplexing.TwoSidedLongEdge && info.SettingPrintTicket.Duplexing != null)
                    {
                        document.PrinterSettings.Duplex = System.Drawing.Printing.Duplex.Vertical;
                    }
                    else
                    {
                        document.PrinterSettings.Duplex = System.Drawing.Printing.Duplex.Horizontal;
                    }
                }
            }

            //プリンタの用紙幅
            int paperWidth = document.DefaultPageSettings.PaperSize.Width;
            //プリンタの用紙高さ
            int paperHeight = document.DefaultPageSettings.PaperSize.Height;
            //プリンタの用紙に描画できる範囲の幅
            int printableWidth = (int)document.DefaultPageSettings.PrintableArea.Width;
            //プリンタの用紙に描画できる範囲の高さ
            int printableHeight = (int)(document.DefaultPageSettings.PrintableArea.Height);
            //返却値を作成
            System.Drawing.Printing.Margins m = new System.Drawing.Printing.Margins();
            //左の強制マージン
            m.Left = (int)document.DefaultPageSettings.PrintableArea.Left;
            //右の強制マージン
            m.Right = (int)(paperWidth - printableWidth - document.DefaultPageSettings.PrintableArea.Left);
            //上の強制マージン
            m.Top = (int)(document.DefaultPageSettings.PrintableArea.Top);
            //下の強制マージン
            m.Bottom = (int)(paperHeight - printableHeight - document.DefaultPageSettings.PrintableArea.Top);

            // Right and bottom are the parts of the paper beyond the printable rectangle: paper
            // width 827, printable width 800 and left 15 give a right margin of 12. Casting the
            // PrintableArea values to int drops fractions.
            return m;
        }
        /// <summary>
        /// プリンターのドライバ設定を読み込む
        /// </summary>
        /// <param name="printerName">プリンター名</param>
        /// <param name="devmodeBinaryPath">Devmode格納パス</param>
        /// <returns>処理が成功したかどうか</returns>
        public bool SetSelectPrinterDevmode(string printerName, string devmodeBinaryPath)
        {
            // Only IOException, which includes a missing file or directory, makes this return
            // false; exceptions of other types propagate to the caller.
            try
            {
                //Devmode情報を取得
                FileStream stream = new FileStream(devmodeBinaryPath, FileMode.Open, FileAccess.Read);
                // The whole file is treated as the DEVMODE, and its length is cast to int, so it
                // must fit in an int.
                int size = (int)stream.Length;
                byte[] devmode = new byte[size];

                int readSize;
                int totalSize = size;
                int pos = 0;
                while (totalSize > 0)
                {
                    // Reads at most 1024 bytes per call and advances by the count actually
                    // returned, so partial reads accumulate in the buffer at pos.
                    readSize = stream.Read(devmode, pos, Math.Min(1024, totalSize));
                    pos += readSize;
                    totalSize -= readSize;
                }

                //メモリリーク防止のための後片付け
                stream.Dispose();

                //Devmode情報を変換し、反映させる
                PrintTicket ticket = ConvertDevModePrintTicket(devmode, printerName);

                // The media type is forced to Plain regardless of what the stored DEVMODE held.
                ticket.PageMediaType = PageMediaType.Plain;

                // Writes go to the shared printerInfo, so the loaded printer and ticket become the
                // current settings for every user of this class.
                PrinterInfo.PrinterName = printerName;
                PrinterInfo.SetPrintTicket(ticket);

                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// プリンタの権限情報をプリンタ名から求める
        /// </summary>
        /// <param name="printerName">プリンタ名</param>
        /// <returns>プリンタ名に該当する権限情報</returns>
        public PrintQueue GetPrintQueue(string printerName)
        {
            // Linear search by exact FullName; returns the first match, or null when the name is
            // not among the supported queues.
            foreach (PrintQueue queue in printerQueueList)
            {
                if (queue.FullName == printerName)
                {
                    return queue;
                }
            }

            return null;
        }

        /// <summary>
        /// PrintTicketを設定する
        /// </summary>
        /// <param name="ticket">プリンターに割り当てる、ユーザの印刷設定</param>
        /// <param name="printerName">プリンター名</param>
        public void SetPrintTicket(PrintTicket ticket, string printerName)
        {
            // Only the first queue whose FullName matches receives the ticket, and an unknown name
            // changes nothing. The assignment alters the PrintQueue object held in the list.
            for (int i = 0; i < printerQueueList.Count; i++)
            {
                if (printerQueueList[i].FullName == printerName)
                {
                    printerQueueList[i].UserPrintTicket = ticket;
                    break;
                }
            }
        }

        /// <summary>
        /// プリンタ情報をスタティックに保持する
        /// </summary>
        /// <returns>プリンタ情報</returns>
        public static PrinterInformation GetPrinterInformation()
        {
            // Creates the shared settings on first use. The constructor assigns the static
            // printerInfo as a side effect, so the new instance itself is discarded.
            if (PrinterConfigurator.printerInfo == null)
            {
                new PrinterConfigurator();
            }

            return PrinterConfigurator.printerInfo;
        }

        /// <summary>
        /// プリンタのプロパティを現在のプリントチケットを反映して表示する
        /// </summary>
        /// <param name="handle">印刷することになるWindowのハンドラ</param>
        /// <param name="printerName">プリンタ名</param>
        /// <param name="ticket">印刷チケット</param>
        public static void ShowPrinterProperties(IntPtr handle, string printerName, ref PrintTicket ticket)
        {
            // All three handles start as IntPtr.Zero so the finally block has defined values for
            // whichever steps ran; Marshal.FreeHGlobal does nothing for IntPtr.Zero.
            IntPtr hPrinter = IntPtr.Zero;
            IntPtr unmanagedDevMode = IntPtr.Zero;
            IntPtr managedDevMode = IntPtr.Zero;

            //プリンタ情報の取得処理
            try
            {
                Win32Api.OpenPrinter(printerName, out hPrinter, IntPtr.Zero);

                // The incoming ticket is converted to DEVMODE bytes on top of the user default,
                // and this array's length sizes both unmanaged buffers.
                PrintTicketConverter printTicketConverter = new PrintTicketConverter(printerName, 1);
                byte[] managedDevModeByte = printTicketConverter.ConvertPrintTicketToDevMode(ticket, BaseDevModeType.UserDefault);
                managedDevMode = Marshal.AllocHGlobal(managedDevModeByte.Length);
                Marshal.Copy(managedDevModeByte, 0, managedDevMode, managedDevModeByte.Length);

                // The return value of this first call is discarded; the output buffer below is
                // sized from the converted ticket instead.
                Win32Api.DocumentProperties(handle, hPrinter, printerName, IntPtr.Zero, IntPtr.Zero, 0);
                unmanagedDevMode = Marshal.AllocHGlobal(managedDevModeByte.Length);

                // The converted DEVMODE is passed as input, and the result is written into
                // unmanagedDevMode.
                int result = Win32Api.DocumentProperties(handle, hPrinter, printerName, unmanagedDevMode, managedDevMode, 14);

                // Only a result of 1 reads the buffer back and replaces the caller's ticket; any
                // other result leaves the ref ticket as it was passed in.
                if (result == 1)
                {
                    byte[] reDevModeByte = new byte[managedDevModeByte.Length];
                    Marshal.Copy(unmanagedDevMode, reDevModeByte, 0, managedDevModeByte.Length);
                    ticket = printTicketConverter.ConvertDevModeToPrintTicket(reDevModeByte);
                }
            }
            finally
            {
                //取得したメモリを解放する
                Marshal.FreeHGlobal(unmanagedDevMode);
                Marshal.FreeHGlobal(managedDevMode);
                Win32Api.ClosePrinter(hPrinter);
            }
        }

        /// <summary>
        /// プリンタ情報を取得し、指定したプリントチケットをドライバに反映させる
        /// </summary>
        /// <param name="printerName">印刷を受け付けるプリンタのフルパス名</param>
        /// <param name="ticket">印刷チケット</param>
        /// <returns>プリンタ情報>を返します</returns>
        public static byte[] GetDevModeByteArray(string printerName, PrintTicket ticket)
        {
            // Returns the ticket as DEVMODE bytes for the named printer, with the user default
            // DEVMODE as the base.
            IntPtr hPrinter = IntPtr.Zero;

            //プリンタ情報の取得処理
            Win32Api.OpenPrinter(printerName, out hPrinter, IntPtr.Zero);
            PrintTicketConverter printTicketConverter = new PrintTicketConverter(printerName, 1);
            byte[] managedDevMode = printTicketConverter.ConvertPrintTicketToDevMode(ticket, BaseDevModeType.UserDefault);
            Win32Api.ClosePrinter(hPrinter);

            return managedDevMode;
        }

        /// <summary>
        /// プリンタドライバの印刷書式をByte配列で取得する
        /// </summary>
        /// <param name="devmode">プリンタドライバの印刷書式をByte配列</param>
        /// <param name="printerName">プリンタ名</param>
        /// <returns>印刷チケット</returns>
        public static PrintTicket ConvertDevModePrintTicket(byte[] devmode, string printerName)
        {
            // The second constructor argument is the print schema version given to
            // PrintTicketConverter; the conversion result is returned unchanged.
            PrintTicketConverter printTicketConverter = new PrintTicketConverter(printerName, 1);
            PrintTicket ticket = printTicketConverter.ConvertDevModeToPrintTicket(devmode);

            return ticket;
        }

        /// <summary>
        /// 使用可能なプリンタの情報をPrintQueueの配列で取得する
        /// </summary>
        /// <returns>プリンタ情報のQueue</returns>
        public static PrintQueue[] GetPrintQueueArray()
        {
            // Enumerates the local print server's local and connected queues and keeps only those
            // IsSupportedDriver accepts, in enumeration order. The result is an empty array when
            // none qualify.
            PrintQueue printQueue = null;
            //本体に設置されているQueueのみを走査させる
            LocalPrintServer printServer = new LocalPrintServer();

            //タスクオブジェクトを取得
            PrintQueueCollection printQueues =
              printServer.GetPrintQueues(new EnumeratedPrintQueueTypes[] {
                    EnumeratedPrintQueueTypes.Local ,
                    EnumeratedPrintQueueTypes.Connections
                });

            //取得したタスクオブジェクトを辿り、、タスクが入ったら次の要素へ
            System.Collections.IEnumerator enumerator = printQueues.GetEnumerator();

            List<PrintQueue> queueList = new List<PrintQueue>();

            while (enumerator.MoveNext())
            {
                printQueue = (PrintQueue)enumerator.Current;

                // Each queue's default ticket is fetched and parsed inside this check, once per
                // enumerated queue.
                if (IsSupportedDriver(printQueue) == true)
                {
                    queueList.Add(printQueue);
                }
            }

            return queueList.ToArray();
        }

        /// <summary>
        /// デフォルトのプリンタの情報を取得する
        /// </summary>
        /// <returns>デフォルトのプリンタ情報を返します</returns>
        public static PrintQueue GetDefaultPrintQueue()
        {
            // This can be any installed printer, including one IsSupportedDriver would reject; the
            // constructor checks for that case.
            LocalPrintServer printServer = new LocalPrintServer();
            return printServer.DefaultPrintQueue;
        }

        /// <summary>
        /// {@link PrintQueue}の{@code GetPrintCapabilityAsXML}の出力を読み込み情報を抽出し出力する
        /// </summary>
        /// <param name="queue">プリンタの権限情報</param>
        /// <param name="ticket">指定する印刷チケット</param>
        /// <param name="mediaArray">用紙判定配列</param>
        /// <param name="inputBinArray">給紙力セット配列</param>
        public static void GetXmlAnalyzeInformation(PrintQueue queue, PrintTicket ticket,
            out MediaSizeInformation[] mediaArray, out InputBinInformation[] inputBinArray)
        {
            // The capabilities XML is evaluated against the given ticket and parsed by
            // PrintCapabilitiesXmlManager, which produces the media size and input bin arrays.
            MemoryStream stream = queue.GetPrintCapabilitiesAsXml(ticket);
            PrintCapabilitiesXmlManager manager = new PrintCapabilitiesXmlManager(stream);

            mediaArray = manager.GetMediaSizeArray();
            inputBinArray = manager.GetInputBinArray();
        }

        /// <summary>
        /// {@link PrintQueue}の{@code GetPrintCapabilityAsXML}の出力を読み込み情報を抽出し出力する
        /// </summary>
        /// <param name="queue">プリンタの権限情報</param>
        /// <param name="ticket">指定する印刷チケット</param>
        /// <param name="mediaArray">用紙判定配列</param>
        /// <param name="inputBinArray">給紙力セット配列</param>
        /// <param name="imageOptimize">画質向上機能がサポートされているかどうか。サポート不明な場合はnull値</param>
        /// <param name="duplex">両面印刷がサポートされているかどうか。サポート不明な場合はnull値</param>
        /// <param name="draft">ドラフト印刷がサポートされているかどうか。サポート不明な場合はnull値</param>
        public static void GetXmlAnalyzeInformation(PrintQueue queue, PrintTicket ticket,
            out MediaSizeInformation[] mediaArray, out InputBinInformation[] inputBinArray,
            out bool? imageOptimize, out bool? duplex, out bool? draft)
        {
            // Parses the same way as the shorter overload, and the three extra values are read
            // from the same manager instance after the arrays.
            MemoryStream stream = queue.GetPrintCapabilitiesAsXml(ticket);
            PrintCapabilitiesXmlManager manager = new PrintCapabilitiesXmlManager(stream);

            mediaArray = manager.GetMediaSizeArray();
            inputBinArray = manager.GetInputBinArray();
            imageOptimize = manager.ImageOptimizer;
            duplex = manager.Duplex;
            draft = manager.Draft;
        }

        /// <summary>
        /// ドライバとして本システムがサポートしているかどうかチェック
        /// </summary>
        /// <param name="queue"></param>
        /// <returns>true:サポートしている、false：未サポート</returns>
        public static bool IsSupportedDriver(PrintQueue queue)
        {
            // Serializes the queue's default ticket to XML and accepts the driver only if the text
            // contains a fixed namespace URI. No element or attribute is inspected, so a match
            // anywhere in the XML counts.
            PrintTicket ticket = queue.DefaultPrintTicket;

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(ticket.GetXmlStream());

            string xmlStr = xmldoc.InnerXml;

            if (xmlStr.Contains("http://www.selnevel.com/ns/printschema/inkjet/v100"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// プレビュー印刷を指定した印刷条件でプレビューを印刷する
        /// </summary>
        /// <param name="info">プリンタ情報</param>
        /// <param name="elements">印刷に使用するUIElement</param>
        /// <param name="jobName">ジョブ名</param>
        /// <param name="pdf">PDF出力用のXPSを作成する場合はtrue</param>
        /// <returns>成功した場合は作成したXPSファイルのパス、失敗した場合はnull</returns>
        public static string PrintPreview(PrinterInformation info, UIElement[] elements, string jobName, bool pdf = false)
        {
            //印刷したい情報を指定した媒体に変換にするケーパビリティと印刷チケットの作成
            FixedDocument fixDocument = CreateFixedDocument(elements);
            // Constructing a PrinterConfigurator re-enumerates the queues and resets the shared
            // printerInfo, so the next line restores it to info.
            PrinterConfigurator conf = new PrinterConfigurator();
            conf.PrinterInfo = info;
            // info.PrinterName must name a supported queue; otherwise GetPrintQueue returns null
            // and the next line throws NullReferenceException.
            PrintQueue queue = conf.GetPrintQueue(info.PrinterName);
            // The queue's job settings and the XPS writer both receive the same settings ticket.
            queue.CurrentJobSettings.CurrentPrintTicket = info.SettingPrintTicket;

            // With pdf true, nothing is sent to the printer and the returned path is meant for
            // CreatePdf.
            return PrinterConfigurator.SendFixedDocumentToPrinter(fixDocument, queue, info.SettingPrintTicket, pdf, jobName);
        }

        /// <summary>
        /// 引数のUIElementネストになっているものを、FixedDocumentに変換する
        /// </summary>
        /// <param name="elements">DocumentComponentの配列</param>
        /// <returns>FixedDocmentで表現されるDocument</returns>
        private static FixedDocument CreateFixedDocument(UIElement[] elements)
        {
            // Builds one PageContent per element in array order, so page n shows elements[n]; an
            // empty array yields a document with no pages.
            PageContent[] contents = new PageContent[elements.Length];
            FixedPage[] pages = new FixedPage[elements.Length];
            FixedDocument document = new FixedDocument();

            for (int index = 0; index < elements.Length; index++)
            {
                //         PageContentとFixedの作成
                //         | --- PageContent 1 --- | --- PageContent 2 --- | --- PageContent 3 --- | ...
                //         | --------------------------- FixedDocument ------------------------- |
                pages[index] = new FixedPage();

                //ページコンテンツの作成
                contents[index] = PrinterConfigurator.CreateFixedPageFromElement(elements[index]);

                //Fixed Documentのページ付加
                document.Pages.Add(contents[index]);
            }

            return document;
        }

        /// <summary>
        /// UIElementを構成し、FixedDocumentに貼り付けるページの作成
        /// </summary>
        /// <param name="element">ページに貼り付けるプレビューページ</param>
        /// <returns>ページオブジェクトオブジェクト</returns>
        private static PageContent CreateFixedPageFromElement(UIElement element)
        {
            // The page takes the element's current RenderSize, so the element must already have
            // been laid out; an element that was never measured gives a 0 by 0 page.
            PageContent pageContent = new PageContent();
            FixedPage page = new FixedPage();

            //製品ドキュメント１枚分の表現を構成
            FixedPage.SetLeft(element, 0);
            FixedPage.SetTop(element, 0);
            page.Width = element.RenderSize.Width;
            page.Height = element.RenderSize.Height;

            // The element becomes the page's child, and WPF throws if it already has a parent, so
            // each element can sit on only one page.
            page.Children.Add(element);

            Size size = element.RenderSize;
            size = new Size(size.Width, element.RenderSize.Height);
            // Measure, Arrange and UpdateLayout run before the page is wrapped in PageContent, so
            // its layout is complete when the document is serialized.
            page.Measure(size);
            page.Arrange(new Rect(new Point(), size));
            page.UpdateLayout();

            ((IAddChild)pageContent).AddChild(page);

            return pageContent;
        }

        /// <summary>
        /// FixedDocumentをXPSファイルに書き出し、印刷用の場合はPrintTicketを埋め込む
        /// </summary>
        /// <param name="fixDocument">FixedDocument実体</param>
        /// <returns>書き込んだXPSファイルのパス。失敗した場合はnull</returns>
        private static string CreateXps(
            FixedDocument fixDocument, PrintTicket ticket, bool pdf)
        {
            //新規にXPSファイルの作成準備
            string xpsPath;
            // The file name depends only on pdf, so each run replaces the previous print or PDF
            // XPS in the data folder. The old file is deleted so XpsDocument starts from an empty
            // package.
            if (pdf)
                xpsPath = ApplicationConfigurations.DataFolderPath + "\\ewp_pdf.xps";
            else
                xpsPath = ApplicationConfigurations.DataFolderPath + "\\ewp_print.xps";
            if (File.Exists(xpsPath))
            {
                File.Delete(xpsPath);
            }

            //既存のファイルを使用してXpsDocumentを生成
            XpsDocument xpsDocument = new XpsDocument(xpsPath, FileAccess.ReadWrite);
            XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
            //プレビューをファイル書き込む
            try
            {
                // Any exception while writing is reported with the disk-full message and becomes a
                // null return.
                writer.Write(fixDocument, ticket);
            }
            catch (Exception)
            {

                MessageBoxEx.ShowMessage(Properties.Resources.messageDiskFull,
                    Properties.Resources.messageTitle,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }

            // The sequence URI is read before Close and handed to SetJobPrintTicket, which for
            // printing reopens the closed file as a package and adds the job ticket parts; for PDF
            // the file is left without them.
            string xpsDocumentPath = xpsDocument.FixedDocumentSequenceReader.Uri.ToString();
            //メモリリーク防止のため書記資源を返納
            xpsDocument.Close();

            //Job発行時のfpdocidとパラメータとの連関づけをいろいろ試したが、連関づけは無理と判断し
            //ゴリ押しでXPSにファイルを埋め込む方式を採用した
            if (!pdf) //XPSの場合はパラメータを失わないように
                SetJobPrintTicket(xpsPath, xpsDocumentPath, ticket);

            //書き込みが終わったxpsパスを返す
            return xpsPath;
        }

        /// <summary>
        /// 用意したドキュメントをプリントキューに格納(印刷の発行を行う)
        /// </summary>
        /// <param name="fixDocument">FixedDocument実体(印刷対象)</param>
        /// <param name="queue">PrintQueue実体(印刷先)</param>
        /// <returns>作成したXPSファイルのパス。失敗した場合はnull</returns>
        private static string SendFixedDocumentToPrinter(FixedDocument fixDocument, PrintQueue queue, PrintTicket ticket, bool pdf, string jobName)
        {
            //ドキュメントのXPS化に失敗した場合いは印刷を取り消す
            string xpsPath = CreateXps(fixDocument, ticket, pdf);
            // A null path means CreateXps has already shown its message, so this returns null
            // without printing.
            if (xpsPath == null)
            {
                return null;
            }
            // For PDF, the XPS file is the end product of this step; CreatePdf renders it later.
            if (pdf)
            {
                return xpsPath;
            }

            //PrintQueueを使用してXPSドキュメントを作成
            XpsDocumentWriter xpsWriter = PrintQueue.CreateXpsDocumentWriter(queue);

            // The job description is set on the queue before Write so the spooled job carries
            // jobName.
            queue.CurrentJobSettings.Description = jobName;
            //準備が整ったXPSドキュメントを以下で印刷する
            try
            {
                // The finished file, with its embedded job ticket, is sent by path; any exception
                // is shown as the not-enough-memory message and yields null.
                xpsWriter.Write(xpsPath);
            }
            catch (Exception)
            {

                MessageBoxEx.ShowMessage(Properties.Resources.messageNotEnoughMemory,
                    Properties.Resources.messageTitle,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }
            return xpsPath;
        }

        /// <summary>
        /// PrintTicketをXPSドキュメントに埋め込む
        /// </summary>
        /// <param name="path">XPSファイルのパス</param>
        /// <param name="FDSpath">XPSファイル内のFDSのパス。未指定の場合はnull</param>
        /// <returns>本メソッドで挙動に問題がないかどうかを確認する。falseになる場合は極めて稀</returns>
        private static bool SetJobPrintTicket(string path, string FDSpath, PrintTicket ticket)
        {
            // The method returns true whenever it finishes; failures surface as exceptions
            // instead.
            bool result = true;
            // With an empty FDS path, the file is opened read-only only to read the sequence URI,
            // then closed again.
            if (FDSpath.Equals(null) || FDSpath.Equals(""))
            {
                XpsDocument document = new XpsDocument(path, FileAccess.Read);
                FDSpath = document.FixedDocumentSequenceReader.Uri.ToString();
                document.Close();
            }

            // The package is opened for writing after XpsDocument has closed it; the two new parts
            // are added here, and Close saves them.
            Package package = Package.Open(path);

            string printTicketPath = "/Metadata/JobPT.xml";
            //FDSのパスからrelsの相対パスを参照するパスを作る
            string relPath = GetRelsPath(FDSpath);

            // Creates the job ticket part at /Metadata/JobPT.xml and a relationships part beside
            // the FDS that points to it with the print-ticket relationship type.
            // Package.CreatePart throws if either part already exists.
            PackagePart printParts = package.CreatePart(new Uri(printTicketPath, UriKind.Relative),
                                                        "application/vnd.ms-printing.printticket+xml");
            PackagePart relsPart = package.CreatePart(new Uri(relPath, UriKind.Relative),
                                                        "application/vnd.openxmlformats-package.relationships+xml");

            // The ticket XML is copied into the part as it is.
            copyStream(ticket.GetXmlStream(), printParts.GetStream());

            MemoryStream targetStream = new MemoryStream();
            XmlWriter xmlWriter = XmlWriter.Create(targetStream);

            // Writes a Relationships root holding a single Relationship whose Id is R0 and whose
            // Target is the ticket path.
            xmlWriter.WriteStartElement("Relationships", "http://schemas.openxmlformats.org/package/2006/relationships");
            xmlWriter.WriteStartElement("Relationship");

            xmlWriter.WriteAttributeString("Target", printTicketPath);
            xmlWriter.WriteAttributeString("Id", "R0");
            xmlWriter.WriteAttributeString("Type", "http://schemas.microsoft.com/xps/2005/06/printticket");

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.Close();

            // The writer has filled the memory stream, so it is rewound before copying; otherwise
            // copyStream would read nothing.
            targetStream.Seek(0, SeekOrigin.Begin);
            copyStream(targetStream, relsPart.GetStream());

            //メモリソース返納
            targetStream.Close();

            package.Close();

            return result;
        }

        /// <summary>
        /// TargetPathからRelsを参照する為の相対パスを構築する
        /// </summary>
        /// <param name="TargetPath">Relsを引く対象となるファイルのパス</param>
        /// <returns>Relsを参照する為の相対パスの文字列</returns>
        private static string GetRelsPath(string TargetPath)
        {
            // Inserts _rels/ after the last slash and appends .rels, so
            // /FixedDocumentSequence.fdseq becomes /_rels/FixedDocumentSequence.fdseq.rels. A path
            // with no slash gives LastIndexOf -1, which puts _rels/ at the start.
            string str = null;
            //FDS.fdseqのパス内には「/」のみで全被参照ファイルが表現されているため
            //ファイル指定部分前後で分割する
            int splitPath = TargetPath.LastIndexOf("/");
            str = TargetPath.Insert(splitPath + 1, "_rels/");
            str += ".rels";
            return str;
        }

        /// <summary>
        /// ストリーム間でデータをコピーする(ただしストリームの読み手をいじる)
        /// </summary>
        /// <param name="source">コピー対象ストリーム</param>
        /// <param name="target">コピー先ストリーム</param>
        private static void copyStream(Stream source, Stream target)
        {
            //1Mのバッファを用意する
            byte[] buffer = new byte[1024 * 1024];
            // Copies from the source's current position until Read returns 0, through a 1 MB
            // buffer; neither stream is rewound, flushed or closed here.
            int read = 0;

            while ((read = source.Read(buffer, 0, 1024 * 1024)) > 0)
            {
                target.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Holds the JPEG paths rendered by the latest CreatePdf call; each call replaces the list,
        /// and the static field is shared by all callers.
        /// </summary>
        static List<string> pathList = new List<string>();
        /// <summary>
        /// Builds a PDF by rendering each XPS page to a 150 dpi JPEG beside the XPS, then writes a
        /// PDF 1.3 file by hand: catalog, creator and page-tree objects, four objects per page, an
        /// xref table and a trailer. It returns false if the XPS is missing, if rendering fails or
        /// if writing the output throws.
        /// </summary>
        public static bool CreatePdf(string xpsPath, string pdfPath, PrinterInformation info, PrinterConfigurator conf)
        {
            PrintQueue queue = conf.GetPrintQueue(info.PrinterName);
            PrintTicket ticket = info.SettingPrintTicket;
            pathList = new List<string>();
            // A missing XPS returns false before anything is rendered or created.
            if (!File.Exists(xpsPath))
            {
                return false;
            }
            // Rendering resolution in dots per inch for the JPEG pages, horizontally and
            // vertically.
            double h = 150;
            double v = 150;

            XpsDocument xpsDoc = new XpsDocument(xpsPath, FileAccess.Read);
            FixedDocumentSequence fixedDocSeq = xpsDoc.GetFixedDocumentSequence();
            int pagecount = fixedDocSeq.DocumentPaginator.PageCount;
            for (int i = 0; i < pagecount; i++)
            {
                // Temporary images are written to the XPS file's folder as _tmp0.jpg, _tmp1.jpg
                // and so on, overwriting any files with the same names.
                string tmpPath = Path.GetDirectoryName(xpsPath) + @"\";
                tmpPath = tmpPath + "_tmp" + i + ".jpg";
                DocumentPage page = fixedDocSeq.DocumentPaginator.GetPage(i);

                //160dpiに変更した状態で先にレンダリングしているとPDF出力時の用紙サイズが狂うので
                //レンダリングの前にドキュメントに対して150dpi水準の倍率をかける
                //これでレンダリングサイズが変わり出力される画像が不鮮明になることはない
                //なぜなら、XPSの定義上、論理ピクセルはインチ当たり96論理ピクセルの解像度で
                //ネストされた子の層から取得することを定義されているため
                //具体的には親階層から値を取得した際にかけた倍率をかけて取得する
                double renderWidth = ticket.PageMediaSize.Width.Value * h / 96d;
                // Pixel size is the media size in 1/96-inch units times 150 / 96: an A4 width of
                // about 793.7 units gives 1240 pixels. Every page uses the ticket's media size,
                // not the XPS page's own size.
                double renderHeight = ticket.PageMediaSize.Height.Value * v / 96d;
                if (ticket.PageOrientation.Value == PageOrientation.Landscape || ticket.PageOrientation.Value == PageOrientation.ReverseLandscape)
                {
                    // Landscape and ReverseLandscape swap width and height so the bitmap matches
                    // the rotated page.
                    renderWidth = (int)(ticket.PageMediaSize.Height.Value * v / 96d);
                    renderHeight = (int)(ticket.PageMediaSize.Width.Value * h / 96d);
                }
                RenderTargetBitmap bmp =
                    new RenderTargetBitmap(
                        (int)renderWidth,
                        (int)renderHeight,
                        h, v,
                        System.Windows.Media.PixelFormats.Pbgra32);

                UIElement obj_UI = (UIElement)page.Visual;

                // An identity RenderTransform is set before rendering, so any transform the page
                // visual carried is dropped.
                obj_UI.RenderTransform = new System.Windows.Media.MatrixTransform(1, 0, 0, 1, 0, 0);
                obj_UI.UpdateLayout();

                try
                {
                    // An exception from Render is shown as the out-of-memory message, deleting
                    // pdfPath is attempted with its errors ignored, and false is returned.
                    bmp.Render(obj_UI);
                }
                catch
                {
                    MessageBox.Show(Properties.Resources.messageNotEnoughMemory,
                        Properties.Resources.messageTitle,
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                    //一応PDFファイル削除を試みる
                    try
                    {
                        File.Delete(pdfPath);
                    }
                    catch
                    {
                        ;
                    }
                    return false;
                }

                JpegBitmapEncoder encorder = new JpegBitmapEncoder();
                encorder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmp));
                // Each bitmap is saved as a single-frame JPEG, and its path is recorded; the PDF
                // later embeds these file bytes directly as DCTDecode image data.
                FileStream fstr = new FileStream(tmpPath, FileMode.Create, FileAccess.Write);
                encorder.Save(fstr);
                fstr.Close();
                pathList.Add(tmpPath);
                fstr.Dispose();
            }
            xpsDoc.Close();

            //指定したファイルサイズで出力したい
            double page_width = ticket.PageMediaSize.Width.Value / 96d * 25.4;
            // Page size in millimetres: 793.7 / 96 × 25.4 ≈ 210 mm for A4. It is converted to
            // points later with × 72 / 25.4, which gives 595.
            double page_height = ticket.PageMediaSize.Height.Value / 96d * 25.4;
            if (ticket.PageOrientation.Value == PageOrientation.Landscape || ticket.PageOrientation.Value == PageOrientation.ReverseLandscape)
            {
                page_width = ticket.PageMediaSize.Height.Value / 96d * 25.4;
                page_height = ticket.PageMediaSize.Width.Value / 96d * 25.4;
            }

            Size pageSize = new Size(page_width, page_height);
            // FileMode.Create truncates any existing file at pdfPath.
            FileStream outFstream = new FileStream(pdfPath, FileMode.Create);
            List<int> offsetList = new List<int>();
            StringBuilder strBuilder = new StringBuilder();

            strBuilder.Append("%PDF-1.3\n");
            // offsetList collects the byte offset where each object starts, in object-number
            // order, for the xref table; entry k belongs to object k+1.
            offsetList.Add(strBuilder.Length);
            strBuilder.Append("1 0 obj\n" + "<< \n" + "/Type /Catalog \n" + "/Pages 3 0 R \n" + ">> \n" + "endobj\n");
            offsetList.Add(strBuilder.Length);
            strBuilder.Append("2 0 obj\n" + "<< \n");
            strBuilder.Append("/Creator (Selnevel) \n");
            strBuilder.Append("/Producer ( ) \n");
            strBuilder.Append(">> \n" + "endobj\n");
            offsetList.Add(strBuilder.Length);
            // Object numbers are 1 for the catalog, 2 for the creator info and 3 for the page
            // tree. Page i then uses 4+4i for its image, 5+4i for the page, and 6+4i and 7+4i for
            // content, so with two pages Kids lists 5 0 R and 9 0 R.
            strBuilder.Append("3 0 obj \n" + "<< \n" + "/Type /Pages \n" + "/Count " + pagecount + " \n" + "/Kids [ ");
            for (int i = 0; i < pagecount; i++)
            {
                strBuilder.Append(5 + 4 * i);
                strBuilder.Append(" 0 R ");
            }
            strBuilder.Append("] \n" + ">> \n" + "endobj\n");

            string pdfFormat = string.Empty;
            string pdfText = string.Empty;
            // offsetSum counts the bytes already written to the file, so a builder position plus
            // offsetSum gives an absolute file offset.
            int offsetSum = 0;
            for (int i = 0; i < pathList.Count; i++)
            {
                // The image object's offset is taken before its header is appended. For pages
                // after the first, the builder still holds the previous page's trailing objects,
                // and their length is part of strBuilder.Length.
                offsetList.Add(strBuilder.Length + offsetSum);
                //ここより、画像出力部
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                // The BitmapImage only supplies PixelWidth and PixelHeight for the image
                // dictionary; the embedded bytes come from imageStream.
                bi.UriSource = new Uri(pathList[i]); //ファイルPath指定

                //下記Cachingを入れないと、画像が同じバッファを使いまわすので
                //2ページ目からすべてリロードできず2ページ目と全く概観が同じ画像で
                //出力されるバグが発生してしまう
                bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.EndInit();
                FileStream imageStream = new FileStream(pathList[i], FileMode.Open, FileAccess.Read);

                //以下バイトストリーム出力部
                //{0}オブジェクト番号　{1}横幅（ピクセル） {2}縦幅（ピクセル)
                pdfFormat = "{0} 0 obj\n" + "<< /Type /XObject /Subtype /Image /Width {1} /Height {2} \n";
                pdfText = string.Format(pdfFormat, 4 + 4 * i, bi.PixelWidth, bi.PixelHeight);
                strBuilder.Append(pdfText);

                //{0}ストリームのByte列長
                pdfFormat = "/BitsPerComponent 8 /ColorSpace /DeviceRGB \n" + "/Filter /DCTDecode /Length {0} >> \nstream\n";
                // /Length is the JPEG file size in bytes, and the stream data written below is
                // exactly that file.
                pdfText = string.Format(pdfFormat, imageStream.Length);
                strBuilder.Append(pdfText);

                byte[] readBuffer = new byte[imageStream.Length];
                int readLength = 1024;
                int pos = 0;
                // Reads the whole file in 1024-byte steps, shrinking the last step to the bytes
                // that remain: a 2500-byte file is read as 1024, 1024 and 452.
                do
                {
                    if (pos + readLength > imageStream.Length)
                    {
                        //残ったバイトのみ取得
                        readLength = (int)(imageStream.Length - pos);
                    }

                    imageStream.Read(readBuffer, pos, readLength);
                    pos += readLength;
                } while (imageStream.Length > pos);

                try
                {
                    // The builder is written as ASCII with its character count used as the byte
                    // count, which agrees because every appended text is ASCII; the raw JPEG bytes
                    // follow.
                    outFstream.Write(Encoding.ASCII.GetBytes(strBuilder.ToString()), 0, strBuilder.ToString().Length);
                    outFstream.Write(readBuffer, 0, readBuffer.Length);
                }
                catch
                {
                    // On a write failure, both streams are closed, the partial PDF is deleted and
                    // the disk-full message is shown.
                    imageStream.Close();
                    imageStream.Dispose();
                    outFstream.Close();
                    outFstream.Dispose();
                    File.Delete(pdfPath);
                    MessageBoxEx.ShowMessage(Properties.Resources.messageDiskFull,
                        Properties.Resources.messageTitle,
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                //オブジェクトオフセットと今processでの出力した総バイト長を集計
                offsetSum += strBuilder.Length;
                // offsetSum now covers everything written so far, so the builder can restart empty
                // for the rest of this page.
                offsetSum += readBuffer.Length;

                //画像出力部
                strBuilder = new StringBuilder();
                strBuilder.Append("\nendstream\n" + "endobj\n");
                // The page object's offset includes the endstream and endobj text now held in the
                // builder.
                offsetList.Add(strBuilder.Length + offsetSum);
                pdfFormat = "{0} 0 obj\n<<\n" + "/Type /Page\n" +
                    "/MediaBox [ {1} {2} {3} {4} ]\n" +
                    "/Parent 3 0 R\n";
                // MediaBox is in points, computed as millimetres × 72 / 25.4 and truncated to int.
                pdfText = string.Format(
                    pdfFormat,
                     5 + 4 * i,
                     0,
                     0,
                     (int)(pageSize.Width * 72 / 25.4),
                     (int)(pageSize.Height * 72 / 25.4));
                strBuilder.Append(pdfText);

                // The page's XObject resource is named Obj followed by the image object number,
                // and the second content stream draws it with Do under that name.
                pdfFormat = "/Resources << /XObject <</Obj{0} {1} 0 R >> /ProcSet [ /PDF /Text /ImageB /ImageC /ImageI ] >> \n";
                pdfText = string.Format(pdfFormat, 4 + 4 * i, 4 + 4 * i);
                strBuilder.Append(pdfText);

                pdfFormat = "/Contents [ {0} 0 R {1} 0 R ]\n>> \nendobj\n";
                pdfText = string.Format(pdfFormat, 6 + 4 * i, 7 + 4 * i);
                strBuilder.Append(pdfText);

                offsetList.Add(strBuilder.Length + offsetSum);

                pdfFormat = "{0} 0 obj\n<< /Length {1} >> \nstream \n{2}\nendstream\nendobj\n";
                string c1 = "% SELNEVEL_PFINF_TYPE0_TEXTOFF \n ";
                // The first content stream holds only a PDF comment line, with /Length taken from
                // its character count.
                pdfText = string.Format(pdfFormat, 6 + 4 * i, c1.Length, c1);
                strBuilder.Append(pdfText);

                offsetList.Add(strBuilder.Length + offsetSum);

                pdfFormat = "q\n 1 0 0 1 {0} {1} cm \n {2} 0 0 {3} 0 0 cm \n/Obj{4} Do \nQ \n ";
                // The second content stream scales the image XObject to the full MediaBox width
                // and height at origin 0,0, so each JPEG fills its page.
                pdfText = string.Format(pdfFormat,
                    0,
                    0,
                    (int)(pageSize.Width * 72 / 25.4),
                    (int)(pageSize.Height * 72 / 25.4),
                    4 + 4 * i);

                pdfFormat = "{0} 0 obj\n<< /Length {1} >> \nstream \n{2}\nendstream\nendobj\n";
                string c2 = pdfText;
                pdfText = string.Format(pdfFormat, 7 + 4 * i, c2.Length, c2);
                strBuilder.Append(pdfText);

                imageStream.Close();
                imageStream.Dispose();
            }


            // After this line, offsetSum is the file position where the xref section starts, and
            // startxref reports that value.
            offsetSum += strBuilder.Length;

            pdfFormat = "xref\n0 {0} \r";
            // The entry count is one more than offsetList to include the free object 0: two pages
            // give 3 + 8 = 11 offsets and 12 entries.
            pdfText = string.Format(pdfFormat, offsetList.Count + 1);
            strBuilder.Append(pdfText);

            strBuilder.Append("0000000000 65535 f \r");
            for (int i = 0; i < offsetList.Count; i++)
            {
                // Each entry is 20 characters: the ten-digit offset, a space, the generation, a
                // space, n, a space and a carriage return.
                pdfFormat = "{0:D10} 00000 n \r";
                pdfText = string.Format(pdfFormat, offsetList[i]);
                strBuilder.Append(pdfText);
            }

            pdfFormat = "trailer\n<<\n/Size {0} \n/Root 1 0 R \n/Info 2 0 R \n>>\n";
            // Trailer /Size matches the xref count; /Root points to the catalog and /Info to the
            // creator object.
            pdfText = string.Format(pdfFormat, offsetList.Count + 1);

            strBuilder.Append(pdfText);

            pdfFormat = "startxref\n{0}\n";
            pdfText = string.Format(pdfFormat, offsetSum);
            strBuilder.Append(pdfText);

            strBuilder.Append("%%EOF\n");

            try
            {
                // The final text is written in one call, and a failure deletes the PDF and returns
                // false, as the per-page writes do.
                outFstream.Write(Encoding.ASCII.GetBytes(strBuilder.ToString()), 0, strBuilder.ToString().Length);
            }
            catch
            {
                outFstream.Close();
                outFstream.Dispose();
                File.Delete(pdfPath);
                MessageBoxEx.ShowMessage(Properties.Resources.messageDiskFull,
                    Properties.Resources.messageTitle,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            outFstream.Close();
            outFstream.Dispose();
            return true;
        }

        /// <summary>
        /// Turns the four margins a quarter turn according to the current direction. For L10 T20
        /// R30 B40, Landscape gives L20 T30 R40 B10 and Portrait gives L40 T10 R20 B30; the
        /// branches undo each other, so calling, switching Direction and calling again restores the
        /// original.
        /// </summary>
        public void RotateMargin()
        {
            // All four old values are captured first, because each assignment overwrites a side
            // that a later assignment still reads.
            double left = PrinterInfo.LeftMargin;
            double top = PrinterInfo.TopMargin;
            double right = PrinterInfo.RightMargin;
            double bottom = PrinterInfo.BottomMargin;

            if (PrinterInfo.Direction == PrinterInformation.PrintDirection.Landscape)
            {
                PrinterInfo.LeftMargin = top;
                PrinterInfo.TopMargin = right;
                PrinterInfo.RightMargin = bottom;
                PrinterInfo.BottomMargin = left;
            }
            else
            {
                PrinterInfo.LeftMargin = bottom;
                PrinterInfo.TopMargin = left;
                PrinterInfo.RightMargin = top;
                PrinterInfo.BottomMargin = right;
            }
        }
    }
}
