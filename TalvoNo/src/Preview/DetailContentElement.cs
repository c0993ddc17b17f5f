/*
 * Represents one image placed on a preview page, together with the offset Thickness used to
 * position it and its reference sizes. SourceWidth and SourceHeight are computed from the image on
 * every read, so the Source setter also announces changes to them.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;

namespace TalvoNo.Preview
{
    sealed class DetailContentElement : INotifyPropertyChanged
    {
        /// <summary>
        /// プロパティが変化した事を伝える為のイベント。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (sender, args) => { };

        /// <summary>
        /// パフォーマンス向上ため、ウエイトの高いプロセスにおいて直接参照して高速化。
        /// </summary>
        public BitmapSource Source
        {
            get { return (image); }
            set
            {
                image = value;

                // 画像変更イベント、画像サイズ変更イベント
                PropertyChanged(this, new PropertyChangedEventArgs("Source"));
                // SourceWidth and SourceHeight have no setters of their own, so these two
                // notifications are the only way bindings to them learn that the image changed.
                PropertyChanged(this, new PropertyChangedEventArgs("SourceWidth"));
                PropertyChanged(this, new PropertyChangedEventArgs("SourceHeight"));
            }
        }

        public Thickness OffsetMargin
        {
            get { return (offsetMargin); }
            set
            {
                offsetMargin = value;
                // OffsetMargin notifies, but SourceFixHeight and SourceFixWidth do not.
                PropertyChanged(this, new PropertyChangedEventArgs("OffsetMargin"));
            }
        }

        public double SourceFixHeight
        {
            get { return (sourceFixHeight); }
            set { sourceFixHeight = value; }
        }

        public double SourceFixWidth
        {
            get { return (sourceFixWidth); }
            set { sourceFixWidth = value; }
        }

        public int SourceWidth
        {
            get
            {
                if (image != null)
                {
                    // PixelWidth is the pixel count of the bitmap, independent of its DPI.
                    return (this.image.PixelWidth);
                }
                else
                {
                    // With no image this returns 1 rather than 0, so the width is never zero. For
                    // example, after ContentElement.ClearDetailContent sets Source to null, both
                    // SourceWidth and SourceHeight read 1.
                    return (1);
                }
            }
        }

        public int SourceHeight
        {
            get
            {
                if (image != null)
                {
                    return (this.image.PixelHeight);
                }
                else
                {
                    return (1);
                }
            }
        }

        /// <summary>
        /// 貼付け対象のWPFオブジェクト
        /// </summary>
        private BitmapSource image;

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
        /// 矩形化に伴い参照しているオブジェクトから離れた位置にオフセットさせる為の定義です。
        /// レイアウトサイズ決定後に、レイアウトセルに対しキャンバスをその状態を維持しながらターゲットWPFオブジェクトをドロップする時に使用されます。
        /// </summary>
        private Thickness offsetMargin = new Thickness(0, 0, 0, 0);
    }
}
