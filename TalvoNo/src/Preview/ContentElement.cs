/*
 * Holds the base data for one whole page in the preview area: an offset Thickness, reference
 * sizes, a side margin, a zoom ratio, the list of images placed on the page, and a set of
 * XPS-related sizes and a path kept alongside. Only OffsetMargin, SubMarginWidth and ZoomRatio
 * raise PropertyChanged, so bindings to the other values see only what was there when they were
 * read. Both constructors create the image collection, and no member reassigns it, so a binding to
 * DetailContentList keeps tracking the same collection through adds and clears.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace TalvoNo.Preview
{
    /// <summary>
    /// PropertyChanged starts with an empty handler, so the setters can raise it without a null
    /// check even when nothing has subscribed.
    /// </summary>
    sealed class ContentElement : INotifyPropertyChanged
    {
        /// <summary>
        /// プロパティが変化した事を伝える為のイベント。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (sender, args) => { };

        /// <summary>
        /// 空のコンテンツ要素を生成する。
        /// </summary>
        public ContentElement()
        {
            // This form sets up only the image list, leaving the offset at zero, the sizes at 0
            // and the zoom ratio at 1.0.
            this.detailContentElementList = new ObservableCollection<DetailContentElement>();
        }

        /// <summary>
        /// プレビューエリアにおける、ページ丸ごと1ページ分のベースデータ、をOzのSequenceから取得した値を元に作る。
        /// </summary>
        /// <param name="offset">Thickness定義の変化</param>
        /// <param name="sourceFixWidth">基準幅</param>
        /// <param name="sourceFixHeight">基準高さ</param>
        /// <param name="subMarginWidth">余白サイズ</param>
        public ContentElement(Thickness offset, double sourceFixWidth, double sourceFixHeight, double subMarginWidth)
        {
            // The collection is created here as well, so the list is never null whichever
            // constructor is used.
            this.detailContentElementList = new ObservableCollection<DetailContentElement>();
            // These fields are assigned directly rather than through the setters, so no
            // PropertyChanged fires during construction.
            this.offsetMargin = offset;
            this.sourceFixHeight = sourceFixHeight;
            this.sourceFixWidth = sourceFixWidth;
            this.subMarginWidth = subMarginWidth;
        }

        /// <summary>
        /// 画像のリストを初期化し、保持する画像、画像サイズ及びリストを破棄する。
        /// </summary>
        public void ClearDetailContent()
        {
            // Each image is released and its reference sizes are zeroed before the list is
            // emptied. Setting Source to null makes each element raise Source, SourceWidth and
            // SourceHeight changes, and those two sizes then read 1.
            foreach (DetailContentElement detailContent in detailContentElementList)
            {
                detailContent.Source = null;
                detailContent.SourceFixWidth = 0;
                detailContent.SourceFixHeight = 0;
            }
            // Clearing an ObservableCollection raises a single Reset notification to its
            // observers.
            detailContentElementList.Clear();
        }

        /// <summary>
        /// 画像のリストのみ初期化する。
        /// </summary>
        public void ClearDetailContentList()
        {
            // Unlike ClearDetailContent, this leaves the elements' images and sizes untouched, so
            // anything else still holding them sees them intact.
            detailContentElementList.Clear();
        }

        /// <summary>
        /// 画像のリストに新オブジェクト追加。
        /// </summary>
        /// <param name="newDetailContent">新画像</param>
        public void AddDetailContent(DetailContentElement newDetailContent)
        {
            // DetailContentElement does not override Equals, so Contains compares references. The
            // same object added twice is kept once, while two separate objects with equal values
            // are both added.
            if (!(detailContentElementList.Contains(newDetailContent)))
            {
                detailContentElementList.Add(newDetailContent);
            }
        }

        /// <summary>
        /// Returns the live collection itself, so callers can add or remove items directly and
        /// bypass the duplicate check in AddDetailContent.
        /// </summary>
        public ObservableCollection<DetailContentElement> DetailContentList
        {
            get { return (detailContentElementList); }
        }

        public Thickness OffsetMargin
        {
            get { return (offsetMargin); }
            set
            {
                offsetMargin = value;
                // The name string must match the property name exactly, or bindings to
                // OffsetMargin will not refresh.
                PropertyChanged(this, new PropertyChangedEventArgs("OffsetMargin"));
            }
        }

        public double SourceFixHeight
        {
            get { return (sourceFixHeight); }
            // Setting this raises no PropertyChanged, unlike OffsetMargin and SubMarginWidth.
            set { sourceFixHeight = value; }
        }

        public double SourceFixWidth
        {
            get { return (sourceFixWidth); }
            set { sourceFixWidth = value; }
        }

        public double SubMarginWidth
        {
            get { return (subMarginWidth); }
            set
            {
                subMarginWidth = value;
                PropertyChanged(this, new PropertyChangedEventArgs("SubMarginWidth"));
            }
        }

        public double ZoomRatio
        {
            get { return (zoomRatio); }
            set
            {
                zoomRatio = value;
                // ZoomRatio starts at 1.0, meaning no scaling, until it is set.
                PropertyChanged(this, new PropertyChangedEventArgs("ZoomRatio"));
            }
        }

        /// <summary>
        /// This is a plain stored reference with no notification; outside code sets it and reads it
        /// back.
        /// </summary>
        public System.Windows.Documents.FixedDocumentSequence DocumentSequence
        {
            get { return documentSequence; }
            set { documentSequence = value; }
        }

        /// <summary>
        /// XpsPath starts as an empty string rather than null.
        /// </summary>
        public string XpsPath
        {
            get { return xpsPath; }
            set { xpsPath = value; }
        }

        /// <summary>
        /// The Xps sizes and ratio are plain stored values that default to 0 and raise no
        /// notification. This includes XpsZoomRatio, which, unlike ZoomRatio, is not preset to 1.0.
        /// </summary>
        public double XpsSourceFixWidth
        {
            get { return xpsSourceFixWidth; }
            set { xpsSourceFixWidth = value; }
        }

        public double XpsFixHeight
        {
            get { return xpsFixHeight; }
            set { xpsFixHeight = value; }
        }

        public double XpsFixWidth
        {
            get { return xpsFixWidth; }
            set { xpsFixWidth = value; }
        }

        public double XpsZoomRatio
        {
            get { return xpsZoomRatio; }
            set { xpsZoomRatio = value; }
        }

        public double XpsContentFixWidth
        {
            get { return xpsContentFixWidth; }
            set { xpsContentFixWidth = value; }
        }

        public double XpsContentFixHeight
        {
            get { return xpsContentFixHeight; }
            set { xpsContentFixHeight = value; }
        }

        /// <summary>
        /// 予め関連する実寸サイズで定義されたオフセットThickness。
        /// </summary>
        private Thickness offsetMargin = new Thickness(0, 0, 0, 0);

        /// <summary>
        /// DetailContentにセットする画像の毎に定義されたオフセットThicknessを介して貼り付けられる画像オブジェクトのリスト。
        /// </summary>
        private ObservableCollection<DetailContentElement> detailContentElementList;

        /// <summary>
        /// サムネイル時にはターゲットファイルの寸法に関する実寸サイズ、プレビュー時には固定サイズ(ズーム表示時には通常と異なる場合有り)。
        /// どちらにしても、アウトラインの不要な外側を取り除いた基準サイズ。
        /// </summary>
        private double sourceFixWidth;

        /// <summary>
        /// サムネイル時にはターゲットファイルの寸法に関する実寸サイズ、プレビュー時には固定サイズ(ズーム表示時には通常と異なる場合有り)。
        /// どちらにしても、アウトラインの不要な外側を取り除いた基準サイズ。
        /// </summary>
        private double sourceFixHeight;

        /// <summary>
        /// 画像の左右に設けられた約1.5mm位の余白。
        /// </summary>
        private double subMarginWidth;

        /// <summary>
        /// 拡縮率。
        /// </summary>
        private double zoomRatio = 1.0;

        /// <summary>
        /// ファイルサイズ等の描画情報が実際の（未変換前の）ファイルを外部に持ちました
        /// </summary>
        /// <remarks>
        /// ファイルサイズ等の描画情報が実際の（未変換前の）ファイルを外部に持ちました、古いXPSバージョンを勝手に採用出来ない事から、外部にファイルの存在を持つ必要ができました。
        /// 加えて、サムネイル以外のビューにおいては、左記のファイル情報を利用しますが、その為にターゲットファイルを変換して持つ必要が無くなったので、変換前のファイルを管理する様にも変更しました。
        /// </remarks>
        private System.Windows.Documents.FixedDocumentSequence documentSequence;

        /// <summary>
        /// ズーム前の基準となる幅のサイズです
        /// </summary>
        private double xpsSourceFixWidth;
        /// <summary>
        /// ズーム前の基準となる高さのサイズです
        /// </summary>
        private double xpsFixHeight;
        /// <summary>
        /// ズーム前の基準となるレイアウトセルの幅のサイズです
        /// </summary>
        private double xpsFixWidth;
        /// <summary>
        /// 実際の(未変調前の)XPS保存パスです。
        /// </summary>
        private string xpsPath = String.Empty;
        /// <summary>
        /// ズーム前の基準となる倍率です
        /// </summary>
        private double xpsZoomRatio;
        /// <summary>
        /// ズーム前の基準となるコンテンツの幅のサイズです
        /// </summary>
        private double xpsContentFixWidth;
        /// <summary>
        /// ズーム前の基準となるコンテンツの高さのサイズです
        /// </summary>
        private double xpsContentFixHeight;
    }
}
