/*
 * Serializable record of the page settings and clip entries that RelocateFileManager writes to and
 * reads from the data file; the print options sit alongside the list of clips so a layout can be
 * restored with its page setup.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Printing;
using TalvoNo.Utility;

namespace TalvoNo.Editor
{
    /// <summary>
    /// With Serializable and no data contract attributes, DataContractSerializer writes every
    /// field, including the backing fields of these auto-properties.
    /// </summary>
    [Serializable()]
    class RelocateInformation
    {
        /// <summary>
        /// 縦横情報を取得設定します
        /// </summary>
        public bool Landscape { get; set; }

        /// <summary>
        /// 左マージン情報を取得設定します
        /// </summary>
        public double LeftMargin { get; set; }

        /// <summary>
        /// 右マージン情報を取得設定します
        /// </summary>
        public double RightMargin { get; set; }

        /// <summary>
        /// 上マージン情報を取得設定します
        /// </summary>
        public double TopMargin { get; set; }

        /// <summary>
        /// 下マージン情報を取得設定します
        /// </summary>
        public double BottomMargin { get; set; }

        /// <summary>
        /// 選択されているページ情報を取得設定します
        /// </summary>
        public PageMediaSizeName PageName { get; set; }

        /// <summary>
        /// 選択されているページ情報幅を取得設定します
        /// </summary>
        public double PageWidth { get; set; }

        /// <summary>
        /// 選択されているページ情報高さを取得設定します
        /// </summary>
        public double PageHeight { get; set; }

        /// <summary>
        /// 製本印刷可能かを取得設定します
        /// </summary>
        public bool BookletPrint { get; set; }

        /// <summary>
        /// 製本印刷に表紙合成を含むかを取得設定します
        /// </summary>
        public BookletCoverComposition BookletCover { get; set; }

        /// <summary>
        /// 印刷の綴じ方を取得設定します
        /// </summary>
        public BookletShutDirection BookletShut { get; set; }

        /// <summary>
        /// 製本印刷にページ番号付加効果を含むかを取得設定します
        /// </summary>
        public bool BookletPageNumber { get; set; }

        /// <summary>
        /// クリップ情報を取得設定します
        /// </summary>
        public List<RelocateClipData> ClipList { get; set; }

        /// <summary>
        /// Defaults for a new instance: portrait, zero margins and size, no booklet printing, no
        /// cover composition, left binding, and an empty clip list that Save can add to directly.
        /// DataContractSerializer does not run this constructor when reading, so restored values
        /// all come from the file.
        /// </summary>
        public RelocateInformation()
        {
            Landscape = false;
            LeftMargin = 0;
            RightMargin = 0;
            TopMargin = 0;
            BottomMargin = 0;
            PageWidth = 0;
            PageHeight = 0;
            BookletPrint = false;
            BookletCover = BookletCoverComposition.UnCover;
            BookletPageNumber = false;
            BookletShut = BookletShutDirection.Left;
            ClipList = new List<RelocateClipData>();

        }
    }
}
