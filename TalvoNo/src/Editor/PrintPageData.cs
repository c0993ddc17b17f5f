/*
 * Holds the values bound to one printed page in the editor: its page data, clip collection,
 * content margin, editor element and zoom. Setting PageData derives the paper size from its page
 * area and the printable size by subtracting ContentMargin, so ContentMargin has to be set first;
 * changing it later does not recompute the printable size. Most setters store the value and raise
 * PropertyChanged with their own name through OnPropertyChanged, while ViewZoom raises nothing.
 */
using System.ComponentModel;
using System.Windows;
using TalvoNo.Utility;


namespace TalvoNo.Editor
{
    internal class PrintPageData : INotifyPropertyChanged  
    {
        #region 変数宣言

        /// <summary>
        /// ページデータ
        /// </summary>
        private PageData pageData = new PageData();

        /// <summary>
        /// ページクリップ
        /// </summary>
        private ClipControlDataCollection clipDataList = new ClipControlDataCollection();

        /// <summary>
        /// 余白サイズ
        /// </summary>
        private Thickness contentMargin = new Thickness();

        /// <summary>
        /// ページ情報
        /// </summary>
        private EditorElement editorElement;

        /// <summary>
        /// 用紙サイズ
        /// </summary>
        private Size paperSize = new Size();

        /// <summary>
        /// 印字範囲サイズ
        /// </summary>
        private Size printSize = new Size();

        /// <summary>
        /// 表示倍率
        /// </summary>
        private double viewZoom = 1.0;

        #endregion

        #region イベント

        /// <summary>
        /// Backing delegate for the explicit PropertyChanged accessors; it starts null, which is
        /// why OnPropertyChanged checks for a subscriber before invoking.
        /// </summary>
        private PropertyChangedEventHandler onPropertyChangedHandler = null;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { onPropertyChangedHandler += value; }
            remove { onPropertyChangedHandler -= value; }
        }
        #endregion

        #region プロパティ
        
        /// <summary>
        /// ページ情報
        /// </summary>
        public PageData PageData
        {
            set 
            {
                this.pageData = value;

                // These assignments go through the property setters, so one PageData assignment
                // raises PageWidth, PageHeight, PrintAreaWidth, PrintAreaHeight and then PageData,
                // in that order.
                PageWidth = pageData.PageArea.Width;
                PageHeight = pageData.PageArea.Height;

                // Example: a page area 210 wide with left margin 10 and right margin 15 gives
                // PrintAreaWidth 185. Margins wider than the page give a negative value, which the
                // Size Width setter rejects with an ArgumentException.
                PrintAreaWidth = pageData.PageArea.Width - this.contentMargin.Left - this.contentMargin.Right;
                PrintAreaHeight = pageData.PageArea.Height - this.contentMargin.Top - this.contentMargin.Bottom;
                OnPropertyChanged("PageData");
            }
            get
            {
                return this.pageData;
            }
        }

        /// <summary>
        /// ページ情報
        /// </summary>
        public ClipControlDataCollection ClipDataList
        {
            set
            {
                // The whole collection is replaced, and a single ClipDataList notification reports
                // the replacement.
                this.clipDataList = value;
                OnPropertyChanged("ClipDataList");
            }
            get
            {
                return this.clipDataList;
            }
        }

        /// <summary>
        /// コンテントの表示域
        /// </summary>
        public Thickness ContentMargin
        {
            get
            {
                return this.contentMargin;
            }
            set
            {
                this.contentMargin = value;
                OnPropertyChanged("ContentMargin");
            }
        }

        /// <summary>
        /// 用紙サイズ（幅）
        /// </summary>
        public double PageWidth
        {
            get
            {
                return this.paperSize.Width;
            }
            set
            {
                // paperSize is a struct field, so its Width is changed in place; the PageData
                // setter writes the paper size through this property.
                this.paperSize.Width = value;
                OnPropertyChanged("PageWidth");
            }
        }

        /// <summary>
        /// 用紙サイズ（高さ）
        /// </summary>
        public double PageHeight
        {
            get
            {
                return this.paperSize.Height;
            }
            set
            {
                this.paperSize.Height = value;
                OnPropertyChanged("PageHeight");
            }
        }

        /// <summary>
        /// 印字範囲サイズ（幅）
        /// </summary>
        public double PrintAreaWidth
        {
            get
            {
                return this.printSize.Width;
            }
            set
            {
                this.printSize.Width = value;
                OnPropertyChanged("PrintAreaWidth");
            }
        }

        /// <summary>
        /// 印字範囲サイズ（高さ）
        /// </summary>
        public double PrintAreaHeight
        {
            get
            {
                return this.printSize.Height;
            }
            set
            {
                this.printSize.Height = value;
                OnPropertyChanged("PrintAreaHeight");
            }
        }

        /// <summary>
        /// ページ情報
        /// </summary>
        public EditorElement EditorElement
        {
            set
            {
                this.editorElement = value;
                OnPropertyChanged("EditorElement");
            }
            get
            {
                return this.editorElement;
            }
        }

        /// <summary>
        /// 表示倍率
        /// </summary>
        public double ViewZoom
        {
            set
            {
                // Unlike the other setters this one raises no PropertyChanged, so bindings to
                // ViewZoom are not refreshed by an assignment.
                this.viewZoom = value; 
            }
            get
            {
                return this.viewZoom;
            }
        }

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PrintPageData()
        {
        }

        #region 独自でOnPropertyChanged関数を実装

        /// <summary>
        /// プロパティ値が変わった場合イベントが発生する
        /// </summary>
        /// <param name="name">プロパティ名</param>
        protected void OnPropertyChanged(string name)
        {
            // With no subscriber nothing happens; otherwise every subscriber receives this object
            // and the given property name.
            PropertyChangedEventHandler handler = onPropertyChangedHandler;
            if (handler != null)
            {
                onPropertyChangedHandler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
