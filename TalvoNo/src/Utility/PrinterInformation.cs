/*
 * Holds the print settings the editor works with: printer name, orientation, margins, zoom and
 * booklet options, plus a PrintTicket. SetPrintTicket stores a ticket passed through
 * PrinterConfigurator and takes the orientation from the given ticket. After that, the Direction
 * setter keeps the ticket's PageOrientation in step. UpdatePrintPaperAndInputBin uses the queue's
 * capabilities to map display names for paper and input bin onto that ticket.
 */
using System.Printing;

namespace TalvoNo.Utility
{
    internal sealed class PrinterInformation
    {
        private string printerName;

        /// <summary>
        /// 印刷方向
        /// </summary>
        public enum PrintDirection
        {
            Portrait = 0, // 縦
            Landscape = 1, // 横
        };

        /// <summary>
        /// All four margins start at 39 and are stored without range checks.
        /// </summary>
        private double leftMargin = 39;
        private double topMargin = 39;
        private double rightMargin = 39;
        private double bottomMargin = 39;

        /// <summary>
        /// OSから取得したプリントチケットのインスタンスを取得する
        /// </summary>
        public PrintTicket SettingPrintTicket
        {
            // Null until SetPrintTicket has run.
            get
            {
                return printTicket;
            }
        }
        
        private PrintDirection direction;

        private bool textZoom;

        private bool pageFit;

        private double zoom;

        private bool booklet;

        private bool bookletNumber;

        private BookletShutDirection bookletShut;

        private BookletCoverComposition bookletCover;

        public double Zoom
        {
            get { return zoom; }

            set { zoom = value; }
        }

        public bool PageFit
        {
            get { return pageFit; }
            set { pageFit = value; }
        }

        public string PrinterName
        {
            get { return printerName; }

            set { printerName = value; }
        }

        public PrintDirection Direction
        {
            get { return direction; }

            set
            {
                direction = value;

                // Without a ticket only the field changes. Once a ticket exists, Portrait maps to
                // PageOrientation.Portrait and any other value to Landscape.
                if(printTicket != null)
                {
                    if (direction == PrintDirection.Portrait)
                    {
                        printTicket.PageOrientation = PageOrientation.Portrait;
                    }
                    else
                    {
                        printTicket.PageOrientation = PageOrientation.Landscape;
                    }
                }
            }
        }


        public bool TextZoom
        {
            get { return textZoom; }

            set { textZoom = value; }
        }

        public double LeftMargin
        {
            get
            {
                return leftMargin;
            }

            set
            {
                leftMargin = value;
            }
        }

        public double TopMargin
        {
            get
            {
                return topMargin;
            }

            set
            {
                topMargin = value;
            }
        }

        public double RightMargin
        {
            get
            {
                return rightMargin;
            }

            set
            {
                rightMargin = value;
            }
        }

        public double BottomMargin
        {
            get
            {
                return bottomMargin;
            }

            set
            {
                bottomMargin = value;
            }
        }

        public bool Booklet
        {
            get { return booklet; }
            set { booklet = value; }
        }
        public bool BookletNumber
        {
            get { return bookletNumber; }
            set { bookletNumber = value; }
        }
        public BookletCoverComposition BookletCover
        {
            get { return bookletCover; }
            set { bookletCover = value; }
        }
        public BookletShutDirection BookletShut
        {
            get { return bookletShut; }
            set { bookletShut = value; }
        }

        private int printColumn = 1;

        public int PrintColumn
        {
            get { return printColumn; }
            set { printColumn = value; }
        }

        private PrintTicket printTicket;

        public void SetPrintTicket(PrintTicket ticket)
        {
            // The stored ticket is the one PrinterConfigurator returns for the current
            // printerName, not the caller's instance.
            var dm = PrinterConfigurator.GetDevModeByteArray(printerName, ticket);
            printTicket = PrinterConfigurator.ConvertDevModePrintTicket(dm, printerName);

            // Orientation is read from the caller's ticket and written to the field directly, so
            // the stored ticket is not touched again. A null orientation, or any value outside the
            // four handled ones, leaves direction unchanged.
            if (ticket.PageOrientation != null)
            {
                switch (ticket.PageOrientation ?? PageOrientation.Landscape)
                {
                    case PageOrientation.Portrait:
                    case PageOrientation.ReversePortrait:
                        direction = PrintDirection.Portrait;
                        break;
                    case PageOrientation.Landscape:
                    case PageOrientation.ReverseLandscape:
                        direction = PrintDirection.Landscape;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Copies only the name, direction, column count, text zoom and margins; the ticket, zoom,
        /// page fit and booklet settings stay as they were. Direction is set on the field, so the
        /// ticket's orientation is not updated.
        /// </summary>
        public void SetCopy(PrinterInformation information)
        {
            printerName = information.PrinterName;
            direction = information.Direction;
            printColumn = information.PrintColumn;
            textZoom = information.TextZoom;
            leftMargin = information.LeftMargin;
            topMargin = information.TopMargin;
            rightMargin = information.RightMargin;
            bottomMargin = information.BottomMargin;
        }

        public void UpdatePrintPaperAndInputBin(PrintQueue queue, string paperName, string inputName)
        {

            // Reads the queue's capabilities to translate display names into the names the ticket
            // uses.
            PrintCapabilitiesXmlManager xmlManager = new PrintCapabilitiesXmlManager(queue.GetPrintCapabilitiesAsXml());
            InputBinInformation[] def = xmlManager.GetInputBinArray();
            MediaSizeInformation[] def2 = xmlManager.GetMediaSizeArray();

            PrintTicketXmlManager myTicket = new PrintTicketXmlManager(printTicket, queue);

            // String.Equals here is ordinal and case-sensitive, and the first match wins. With no
            // match, InputBinName is not assigned; inputName must not be null.
            foreach (InputBinInformation bin in def)
            {
                if (inputName.Equals(bin.DisplayName))
                {
                    myTicket.InputBinName = bin.Name;
                    break;
                }
            }

            foreach (MediaSizeInformation paper in def2)
            {
                if (paperName.Equals(paper.DisplayName))
                {
                    myTicket.MediaPaperName = paper.Name;
                    break;
                }
            }
            // Called even when neither name matched, and it receives the full media size list.
            myTicket.UpdatePrintTicket(def2);
        }
    }
}
