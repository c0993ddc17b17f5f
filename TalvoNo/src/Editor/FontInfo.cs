/*
 * Keeps a font choice in a form that can be serialized: the family as a name string and the color
 * as three separate bytes instead of FontFamily and Color. FontColor rebuilds a Color from the
 * bytes on each read, and both constructors funnel through SetInfo. The default constructor gives
 * Meiryo at 120 px, not bold, italic or underlined, with color bytes 0, 0, 0.
 */
using System;
using System.Windows.Media;
using System.Windows;

namespace TalvoNo.Editor
{
    /// <summary>
    /// フォント情報クラス
    /// </summary>
    /// <remarks>
    /// シリアライズ可能とするためFontFamilyをstring型のFontNameに置き換えていたり、
    /// Colorの代わりにbyte型に置き換えていたりしている。
    /// </remarks>
    [Serializable]
    class FontInfo
    {
        //デフォルトのフォントサイズ(px)
        private const double defaultFontSize = 120d;
        //デフォルトのフォントファミリ
        private const string defaultFontFamilyName = "Meiryo";

        private string fontName;
        /// <summary>
        /// フォントファミリ
        /// </summary>
        public string FontName
        {
            get { return this.fontName; }
            set { this.fontName = value; }
        }

        /// <summary>
        /// Only red, green and blue are kept; any alpha given on the way in is dropped.
        /// </summary>
        private byte colorR;
        private byte colorG;
        private byte colorB;
        /// <summary>
        /// フォントカラー
        /// </summary>
        public Color FontColor
        {
            // Color.FromRgb sets alpha to 255, so a read always gives an opaque color; stored
            // bytes (0, 0, 0) read back as opaque black.
            get { return Color.FromRgb(this.colorR, this.colorG, this.colorB); }
            set { this.colorR = value.R; this.colorG = value.G; this.colorB = value.B; }
        }

        private double fontSize;
        /// <summary>
        /// フォントサイズ
        /// </summary>
        public double FontSize
        {
            get { return this.fontSize; }
            // No range check; zero or negative sizes are stored as given.
            set { this.fontSize = value; }
        }

        private bool bold;
        /// <summary>
        /// フォントの太さ
        /// </summary>
        public bool Bold
        {
            get { return this.bold; }
            set { this.bold = value; }
        }

        private bool italic;
        /// <summary>
        /// フォントの斜体
        /// </summary>
        public bool Italic
        {
            get { return this.italic; }
            set { this.italic = value; }
        }

        private bool underLine;
        /// <summary>
        /// フォントの下線
        /// </summary>
        public bool UnderLine
        {
            get { return this.underLine; }
            set { this.underLine = value; }
        }

        /// <summary>
        /// 引数なしコンストラクタ(デフォルト値を設定)
        /// </summary>
        public FontInfo()
        {
            // The color passed is fully transparent black, but only its R, G and B (all 0) are
            // kept, so FontColor later returns opaque black.
            SetInfo(FontInfo.defaultFontFamilyName, false, false, false, FontInfo.defaultFontSize, Color.FromArgb(0, 0, 0, 0));
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="fontFamilyName">フォントファミリの名前</param>
        /// <param name="bold">文字の太さ</param>
        /// <param name="italic">文字の斜体</param>
        /// <param name="underLine">フォントの下線</param>
        /// <param name="fontSize">文字の大きさ</param>
        /// <param name="fontColor">文字の色</param>
        public FontInfo(string fontFamilyName, bool bold, bool italic, bool underLine, double fontSize, Color fontColor)
        {
            SetInfo(fontFamilyName, bold, italic, underLine, fontSize, fontColor);
        }

        /// <summary>
        /// Writes the color bytes directly, the same three values the FontColor setter would store.
        /// </summary>
        private void SetInfo(string fontFamilyName, bool bold, bool italic, bool underLine, double fontSize, Color fontColor)
        {
            this.FontName = fontFamilyName;
            this.colorR = fontColor.R;
            this.colorG = fontColor.G;
            this.colorB = fontColor.B;
            this.FontSize = fontSize;
            this.Bold = bold;
            this.Italic = italic;
            this.UnderLine = underLine;
        }
    }
}
