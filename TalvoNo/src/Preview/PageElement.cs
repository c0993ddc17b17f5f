/*
 * Holds the settings for one page of the print preview: its page number and total, title, content
 * address, header and footer switches, scale and three margin sets each for screen layout and for
 * XPS drawing. Bindable display properties raise PropertyChanged on assignment, and
 * PageCountString is reported together with the page number and total it is built from. TargetUrl,
 * FixedWidth, IsProxy and the XPS values are plain storage that raise nothing. Header and footer
 * heights are not stored but read from the top and bottom of the option margins.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;

namespace TalvoNo.Preview
{
    /// <summary>
    /// プレビュー印刷で一頁ごとの印刷物の生成を担当するクラスです。
    /// 印刷物の生成に必要な必要なデータの保持の役割も兼ねています。 
    /// </summary>
    internal sealed class PageElement : INotifyPropertyChanged
    {
        /// <summary>
        /// ページにコンテントを表示するURL
        /// </summary>
        private ObservableCollection<ContentElement> contentSourceList = new ObservableCollection<ContentElement>();

        /// <summary>
        /// ページ印刷時のタイトル文字列
        /// </summary>
        private string title = "SAMPLE PREVIEW PAGE DATA";

        /// <summary>
        /// 印刷物の全ページ数
        /// </summary>
        private int totalPageCount = 1;

        /// <summary>
        /// 印刷物の現在のページ番号
        /// </summary>
        private int pageNumber = 1;

        /// <summary>
        /// Host.xamlのURL
        /// </summary>
        private string targetUrl = "http://xxxxxx.co.jp/";

        /// <summary>
        /// Host.xamlに渡すコンテントのURL
        /// </summary>
        private string contentUri = string.Empty;

        /// <summary>
        /// 物理マージン
        /// </summary>
        private Thickness hardMargin = new Thickness(10, 10, 10, 10);

        /// <summary>
        /// 計算上のマージン
        /// </summary>
        private Thickness optionMargin = new Thickness(0, 0, 0, 0);

        /// <summary>
        /// コンテントのHost.xaml上での描画領域
        /// </summary>
        private Thickness contentMargin = new Thickness(10, 10, 10, 10);

        /// <summary>
        /// XPSの描画時の物理マージン
        /// </summary>
        private Thickness xpsHardMargin = new Thickness(10, 10, 10, 10);

        /// <summary>
        /// XPSの描画時の計算上のマージン
        /// </summary>
        private Thickness xpsOptionMargin = new Thickness(0, 0, 0, 0);

        /// <summary>
        /// XPSの描画時のコンテント描画領域
        /// </summary>
        private Thickness xpsContentMargin = new Thickness(10, 10, 10, 10);

        /// <summary>
        /// ヘッダーを印刷する場合はtrue
        /// </summary>
        private bool isHeaderEnabled = true;

        /// <summary>
        /// フッターを印刷する場合はtrue
        /// </summary>
        private bool isFooterEnabled = true;

        /// <summary>
        /// レンダリング倍率
        /// </summary>
        private double scaleRatio = 1.0;

        /// <summary>
        /// 通常印刷の場合はtrue
        /// ※以前は業務アプリケーション起動(プロキシ)接続印刷/通常印刷
        /// で利用しておりまだ影響ものが残っています。
        /// </summary>
        private bool isProxy = true;
        
        /// <summary>
        /// コンテント幅
        /// </summary>
        private double fixedWidth = 280;

        /// <summary>
        /// Starting with an empty handler keeps the delegate non-null even after every outside
        /// subscriber is removed, so the setters invoke it without a null check.
        /// </summary>
        private PropertyChangedEventHandler onPropertyChangedHandler = (sender, args) => { };
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { onPropertyChangedHandler += value; }
            remove { onPropertyChangedHandler -= value; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pageIndex">印刷物全体から見た自身の頁</param>
        /// <param name="contentUri">リソースを取得するURL</param>
        public PageElement(int pageIndex, string contentUri)
        {
            // The page index is stored as given; PageCountString adds one when it formats it, so
            // index 0 is shown as the first page.
            this.pageNumber = pageIndex;
            this.contentUri = contentUri;
        }

        /// <summary>
        /// Leaves every field at its declared default, including an empty content address.
        /// </summary>
        public PageElement()
        {
        }

        public double ScaleRatio
        {
            get { return this.scaleRatio; }
            set
            {
                // No equality check here: every assignment raises ScaleRatio, even when the value
                // is unchanged.
                this.scaleRatio = value;
                onPropertyChangedHandler(this, new PropertyChangedEventArgs("ScaleRatio"));
            }
        }

        /// <summary>
        /// ページ番号設定プロパティ
        /// </summary>
        /// <value>ページ番号</value>
        public int PageNumber
        {
            get
            {
                return this.pageNumber;
            }
            set
            {
                // Assigning the current number returns early, so neither PageNumber nor
                // PageCountString is raised for a no-op.
                if (this.pageNumber == value)
                {
                    return;
                }
                this.pageNumber = value;
                // PageCountString is computed from pageNumber, so its change is raised
                // together with this one.
                onPropertyChangedHandler(this, new PropertyChangedEventArgs("PageNumber"));
                onPropertyChangedHandler(this, new PropertyChangedEventArgs("PageCountString"));
            }
        }

        /// <summary>
        /// タイトル設定プロパティ
        /// </summary>
        /// <value>タイトル</value>
        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                // Raised on every assignment, whether or not the title actually changes.
                this.title = value;
                onPropertyChangedHandler(this, new PropertyChangedEventArgs("Title"));
            }
        }

        /// <summary>
        /// 印刷物の総ページ数設定プロパティ
        /// </summary>
        /// <value>総ページ数</value>
        public int TotalPageCount
        {
            get
            {
                return this.totalPageCount;
            }
            set
            {
                this.totalPageCount = value;
                // PageCountString uses the total as its second format argument, so its change is
                // raised right after TotalPageCount.
                onPropertyChangedHandler(this, new PropertyChangedEventArgs("TotalPageCount"));
                onPropertyChangedHandler(this, new PropertyChangedEventArgs("PageCountString"));
            }
        }

        /// <summary>
        /// Iframeに表示するURL設定プロパティ
        /// </summary>
        /// <value>URL</value>
        public string ContentUri
        {
            get
            {
                return this.contentUri;
            }
            set
            {
                // Only stores the address and notifies; nothing here loads or checks the content.
                this.contentUri = value;
                onPropertyChangedHandler(this, new PropertyChangedEventArgs("ContentUri"));
            }
        }

        #region マージン設定プロパティ

        /// <summary>
        /// 端末の物理マージン設定プロパティ
        /// </summary>
        public Thickness HardMargin
        {
            get
            {
                return this.hardMargin;
            }
            set
            {
                // Margins are Thickness structs, so each assignment replaces the whole value and
                // raises one notification for it.
                this.hardMargin = value;
                onPropertyChangedHandler(this, new PropertyChangedEventArgs("HardMargin"));
            }
        }

        /// <summary>
        /// ヘッダー、フッター位置調整数値設定プロパティ
        /// </summary>
        public Thickness OptionMargin
        {
            get
            {
                return this.optionMargin;
            }
            set
            {
                // HeaderHeight and FooterHeight are read from this margin but are not raised here,
                // so bindings to them refresh only when they are read again.
                this.optionMargin = value;
                onPropertyChangedHandler(this, new PropertyChangedEventArgs("OptionMargin"));
            }
        }

        /// <summary>
        /// 余白位置調整数値設定プロパティ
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
                onPropertyChangedHandler(this, new PropertyChangedEventArgs("ContentMargin"));
            }
        }
        #endregion

        #region IsHeaderEnabled

        /// <summary>
        /// ヘッダーを印刷するか否かの設定プロパティ
        /// </summary>
        public bool IsHeaderEnabled
        {
            get
            {
                return this.isHeaderEnabled;
            }
            set
            {
                // The equality check stops a repeated value from raising IsHeaderEnabled again.
                if (this.isHeaderEnabled == value)
                {
                    return;
                }
                this.isHeaderEnabled = value;
                onPropertyChangedHandler(this, new PropertyChangedEventArgs("IsHeaderEnabled"));
            }
        }
        #endregion

        #region IsFooterEnabled

        /// <summary>
        /// フッターを印刷するか否かの設定プロパティ
        /// </summary>
        public bool IsFooterEnabled
        {
            get
            {
                return this.isFooterEnabled;
            }
            set
            {
                // Same as the header switch: an unchanged value raises nothing.
                if (this.isFooterEnabled == value)
                {
                    return;
                }
                this.isFooterEnabled = value;
                onPropertyChangedHandler(this, new PropertyChangedEventArgs("IsFooterEnabled"));
            }
        }
        #endregion

        /// <summary>
        /// ヘッダーやフッターなどに印刷するページ番号設定プロパティ
        /// </summary>
        public string PageCountString
        {
            get
            {
                string strFormat = TalvoNo.Properties.Resources.labelPrintHeaderPageNumber;
                // The two format arguments are the zero-based page number plus one and the total;
                // for example page index 0 of 3 gives the arguments 1 and 3. The text around them
                // comes from the resource format string.
                return string.Format(strFormat, this.pageNumber + 1, this.totalPageCount);
            }
        }

        /// <summary>
        /// ヘッダーやフッターなどに印刷する日付設定プロパティ
        /// </summary>
        public string DateString
        {
            get
            {
                // Built on each read from the current local date in the current culture's short
                // date format; no notification is raised as the date changes.
                return System.DateTime.Now.ToShortDateString();
            }
            // Assigned values are discarded; every read still returns the current date.
            set
            {
            }
        }

        /// <summary>
        /// Host.xamlのURL取得プロパティ
        /// </summary>
        public string TargetUrl
        {
            get
            {
                return this.targetUrl;
            }
            set
            {
                // Stored without notification, so bindings see a new value only when they read it
                // again.
                this.targetUrl = value;
            }
        }

        /// <summary>
        /// プレビューに表示するコンテント一覧
        /// </summary>
        public ObservableCollection<ContentElement> ContentSourceList
        {
            get
            {
                // Get-only, so the same collection instance lasts for the object's lifetime;
                // callers add and remove items, and the collection reports those changes itself.
                return this.contentSourceList;
            }
        }

        /// <summary>
        /// プロキシ印刷か否かを取得設定するプロパティ
        /// 通常印刷の場合はtrueを取得します。
        /// </summary>
        public bool IsProxy
        {
            get { return this.isProxy; }
            set
            {
                // An unchanged value returns early, and a changed value is stored without raising
                // PropertyChanged.
                if (this.isProxy == value)
                {
                    return;
                }
                this.isProxy = value;
            }
        }

        /// <summary>
        /// ヘッダー高さを取得します。
        /// (optionMargin.Topから取得)
        /// </summary>
        public double HeaderHeight
        {
            // Follows Thickness order (left, top, right, bottom): OptionMargin (0, 20, 0, 15)
            // gives a header height of 20.
            get { return this.optionMargin.Top; }
        }

        /// <summary>
        /// フッター高さを取得します。
        /// (optionMargin.Bottomから取得)
        /// </summary>
        public double FooterHeight
        {
            // With the same margin (0, 20, 0, 15) the footer height is 15.
            get { return this.optionMargin.Bottom; }
        }

        /// <summary>
        /// ページに表示するコンテントの固定幅
        /// </summary>
        public double FixedWidth
        {
            get { return this.fixedWidth; }
            // Stored without notification or range check, so zero or negative widths are kept as
            // given.
            set { this.fixedWidth = value; }
        }

        #region XPS用プロパティ

        /// <summary>
        /// XPSの描画時のハードマージンを設定、取得します。
        /// </summary>
        public Thickness XpsHardMargin
        {
            get { return this.xpsHardMargin; }
            // The XPS margins are stored separately from the screen margins and raise nothing, so
            // setting one set never changes the other.
            set { this.xpsHardMargin = value; }
        }

        /// <summary>
        /// XPSの描画時のオプションマージンを設定、取得します。
        /// </summary>
        public Thickness XpsOptionMargin
        {
            get { return this.xpsOptionMargin; }
            set { this.xpsOptionMargin = value; }
        }

        /// <summary>
        /// XPSの描画時のコンテントマージンを設定、取得します。
        /// </summary>
        public Thickness XpsContentMargin
        {
            get { return this.xpsContentMargin; }
            set { this.xpsContentMargin = value; }
        }

        /// <summary>
        /// XPSの描画時のヘッダー高さを取得します。
        /// (xpsOptionMargin.Topから取得)
        /// </summary>
        public double XpsHeaderHeight
        {
            // Read from the XPS option margin, not OptionMargin: XpsOptionMargin (0, 30, 0, 25)
            // gives 30 here while HeaderHeight still follows OptionMargin.
            get { return this.xpsOptionMargin.Top; }
        }

        /// <summary>
        /// XPSの描画時のフッター高さを取得します。
        /// (xpsOptionMargin.Bottomから取得)
        /// </summary>
        public double XpsFooterHeight
        {
            // With the same XPS option margin (0, 30, 0, 25) this returns 25.
            get { return this.xpsOptionMargin.Bottom; }
        }

        #endregion
    }
}
