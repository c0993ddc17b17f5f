/*
 * Immutable value carriers for the preview code: event arguments holding a view zoom ratio, a page
 * index or a progress value, plus per-page creation data and zoom settings for a creation run.
 * Each object takes all of its values in its constructor and exposes them only through read-only
 * properties, so an instance can be handed between handlers without being changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Threading;

namespace TalvoNo.Preview
{
    /// <summary>
    /// アクセスしにくい部分の値を渡すだけのイベント引数
    /// </summary>
    sealed internal class PageSizeRatioDecidedEventArgs : EventArgs
    {
        /// <summary> ビューの拡大・縮小率 </summary>
        private double ratio = 1.0;
        /// <summary>
        /// The ratio is stored exactly as given, with no range check, so the field's 1.0
        /// initializer is always replaced.
        /// </summary>
        public PageSizeRatioDecidedEventArgs(double ratio)
        {
            this.ratio = ratio;
        }

        public double Ratio
        {
            get { return ratio; }
        }
    }

    /// <summary>
    /// アクセスしにくい部分の値を渡すだけのイベント引数
    /// </summary>
    sealed internal class XpsPageUpdatedEventArgs : EventArgs
    {
        /// <summary> 当該ページ </summary>
        private int index = 0;
        /// <summary>
        /// The index is passed through without validation, so receivers must check it against the
        /// page count themselves.
        /// </summary>
        public XpsPageUpdatedEventArgs(int index)
        {
            this.index = index;
        }

        public int PageIndex
        {
            get { return index; }
        }
    }

    /// <summary>
    /// Carries a single progress value to event handlers.
    /// </summary>
    sealed internal class ProgressEventArgs : EventArgs
    {
        //現在のプロセシングのパーセンテージ格納用
        private double progressPercentage;

        //ProgressEventArgsのコンストラクタ
        public ProgressEventArgs(double current)
        {
            this.progressPercentage = current;
        }

        //進捗状況を取得するプロパティ
        public double CurrentProgress
        {
            get { return this.progressPercentage; }
        }
    }

    /// <summary>
    /// Bundles the sizes, file paths and zoom needed to render one page, all fixed at construction.
    /// </summary>
    sealed internal class PageCreationData
    {
        /// <summary> PNG幅 </summary>
        private int destinationPngWidth = 0;
        /// <summary> PNG高さ </summary>
        private int destinationPngHeight = 0;
        /// <summary> 該当するページのページ番号 </summary>
        private int pageNumber = 0;
        /// <summary> ページイメージの全長（次、次次…ページイメージの生成位置決めに使用） </summary>
        private int totalHeight = 0;
        /// <summary> Page内AncnorからXPSを切り出す場合のオリジナル幅</summary>
        private int baseXpsWidth = 0;
        /// <summary> Page内AncnorからXPSを切り出す場合のオリジナル高さ</summary>
        private int baseXpsHeight = 0;

        /// <summary> 単一Visualから生成するXPSファイル名 </summary>
        private string targetXpsFilePath = string.Empty;
        /// <summary> ColloectedVisualから生成するPNGファイル名 </summary>
        private string targetPngFilePath = string.Empty;
        /// <summary> 追加PNG生成値 </summary>
        private double pngZoom = 1.0;
        /// <summary> プロキシXPSファイル名 </summary>
        private string targetProxyXpsFileName = string.Empty;

        public PageCreationData(int pngWidth, int pngHeight,
            int pageNumber,
            string targetXpsFilePath,
            int totalHeight,
            string targetPngFilePath,
            string targetProxyXpsFileName,
            double zoom,
            int xpsWidth, int xpsHeight)
        {
            // Only a zero size is replaced, with 1, so later sizing never gets a zero dimension: 0
            // becomes 1 and 800 stays 800, while a negative value such as -5 passes through
            // unchanged.
            destinationPngWidth = 0 == pngWidth ? 1 : pngWidth;
            destinationPngHeight = 0 == pngHeight ? 1 : pngHeight;
            this.pageNumber = pageNumber;
            this.targetXpsFilePath = targetXpsFilePath;
            this.targetPngFilePath = targetPngFilePath;
            this.totalHeight = totalHeight;
            this.targetProxyXpsFileName = targetProxyXpsFileName;
            pngZoom = zoom;
            // Unlike the PNG size, the base XPS size is stored as given, so zero values are kept.
            baseXpsWidth = xpsWidth;
            baseXpsHeight = xpsHeight;
        }

        public double PngZoom { get { return pngZoom; } }
        public int BaseXpsWidth { get { return baseXpsWidth; } }
        public int BaseXpsHeight { get { return baseXpsHeight; } }

        public int TotalHeight { get { return totalHeight; } }
        public int DestinationPngWidth { get { return destinationPngWidth; } }
        public int DestinationPngHeight { get { return destinationPngHeight; } }
        public string TargetXpsFilePath { get { return targetXpsFilePath; } }
        public string TargetPngFilePath { get { return targetPngFilePath; } }
        public int PageNumber { get { return pageNumber; } }

        public string TargetProxyXpsFileName { get { return targetProxyXpsFileName; } }
    }

    sealed internal class CreationProcParameters
    {
        /// <summary>
        /// Nullable, so a run can carry no print zoom at all; the constructor always overwrites
        /// this 1.0 initializer, null included.
        /// </summary>
        private double? printZoomRatio = 1.0;
        private double viewZoomRatio = 1.0;

        public CreationProcParameters(double? printZoomRatio, double viewZoomRatio) {
            this.printZoomRatio = printZoomRatio;
            this.viewZoomRatio = viewZoomRatio;
        }

        /// <summary>
        /// Returns null when the object was built with null, so callers must handle the missing
        /// value.
        /// </summary>
        public double? PrintZoomRatio { get { return this.printZoomRatio; } }
        public double ViewZoomRatio { get { return this.viewZoomRatio; } }
    }
}
