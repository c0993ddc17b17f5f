/*
 * Wraps a ClipEditedData as a bindable model for text editing. Each setter stores its backing
 * field, mirrors the value into the clip or its FontInfo, and raises PropertyChanged. Font setters
 * then call UpdateFontInfo, which swaps in a new FontInfo instance. The three alignment flags act
 * like radio buttons, each clearing the others through their setters. The clip-taking constructor
 * is required, because every setter writes to the clip.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace TalvoNo.Editor
{
    internal class TextEditData : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged メンバ
        private string text;
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                // Text goes to the clip directly and does not touch FontInfo.
                clip.Text = value;
                PropertyChanged(this, new PropertyChangedEventArgs("Text"));
            }
        }

        private string familyName;
        public string FamilyName
        {
            get
            {
                return familyName;
            }
            set
            {
                familyName = value;
                clip.FontInfo.FontName = value;
                PropertyChanged(this, new PropertyChangedEventArgs("FamilyName"));
                UpdateFontInfo();
            }
        }

        private double fontSize;

        /// <summary>
        /// point
        /// </summary>
        public double FontSize
        {
            get
            {
                return fontSize;
            }
            set
            {
                fontSize = value;
                // The clip keeps tenths of a point, so 12 pt is stored as 120.
                clip.FontInfo.FontSize = value * 10f;                //  画面上の表示はpointだが10倍の値で保持
                PropertyChanged(this, new PropertyChangedEventArgs("FontSize"));
                UpdateFontInfo();
            }
        }

        private bool bold;
        public bool Bold
        {
            get
            {
                return bold;
            }
            set
            {
                bold = value;
                clip.FontInfo.Bold = value;
                PropertyChanged(this, new PropertyChangedEventArgs("Bold"));
                UpdateFontInfo();
            }
        }

        private bool underLine;
        public bool UnderLine
        {
            get
            {
                return underLine;
            }
            set
            {
                underLine = value;
                clip.FontInfo.UnderLine = value;
                PropertyChanged(this, new PropertyChangedEventArgs("UnderLine"));
                UpdateFontInfo();
            }
        }

        private bool italic;
        public bool Italic
        {
            get
            {
                return italic;
            }
            set
            {
                italic = value;
                clip.FontInfo.Italic = value;
                PropertyChanged(this, new PropertyChangedEventArgs("Italic"));
                UpdateFontInfo();
            }
        }

        private bool leftAlign;
        public bool LeftAlign
        {
            get
            {
                return leftAlign;
            }
            set
            {
                leftAlign = value;

                // Only setting true changes the clip's alignment and clears the other two flags;
                // setting false alone leaves TextAlign as it was. The cleared flags receive false,
                // so their setters do not recurse back.
                if (value)
                {
                    CenterAlign = false;
                    RightAlign = false;
                    clip.TextAlign = TextAlignment.Left;
                }
                PropertyChanged(this, new PropertyChangedEventArgs("LeftAlign"));
            }
        }

        private bool centerAlign;
        public bool CenterAlign
        {
            get
            {
                return centerAlign;
            }
            set
            {
                centerAlign = value;

                // 状態を変更したときはほかの状態を切る
                if (value)
                {
                    LeftAlign = false;
                    RightAlign = false;
                    clip.TextAlign = TextAlignment.Center;
                }

                PropertyChanged(this, new PropertyChangedEventArgs("CenterAlign"));
            }
        }

        private bool rightAlign;
        public bool RightAlign
        {
            get
            {
                return rightAlign;
            }
            set
            {
                rightAlign = value;

                if (value)
                {
                    LeftAlign = false;
                    CenterAlign = false;
                    clip.TextAlign = TextAlignment.Right;
                }
                PropertyChanged(this, new PropertyChangedEventArgs("RightAlign"));
            }
        }

        private Color color;
        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
                clip.FontInfo.FontColor = value;
                PropertyChanged(this, new PropertyChangedEventArgs("Color"));
                UpdateFontInfo();
            }
        }
        private ClipEditedData clip;
        /// <summary>
        /// Starts with an empty handler, so raising it never needs a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TextEditData()
        {
        }

        /// <summary>
        /// False during construction, so UpdateFontInfo does nothing until every field has been
        /// loaded.
        /// </summary>
        private bool updateInfoFlg;

        public TextEditData(ClipEditedData clip)
        {
            this.clip = clip;
            updateInfoFlg = false;

            // Defaults to a regular, opaque black font of size 120 in tenths, that is 12 pt.
            if (clip.FontInfo == null)
            {
                clip.FontInfo = new FontInfo("ＭＳ Ｐゴシック", false, false, false, 120.0, Color.FromArgb(255, 0, 0, 0));
            }
            // Any other alignment value leaves all three flags false.
            switch (this.clip.TextAlign)
            {
                case TextAlignment.Left:
                    LeftAlign = true;
                    break;
                case TextAlignment.Center:
                    CenterAlign = true;
                    break;
                case TextAlignment.Right:
                    RightAlign = true;
                    break;
                default:
                    break;
            }

            this.Text = this.clip.Text;

            // Each assignment reads a value from clip.FontInfo and writes the same value back
            // through the setter, which fills the backing field and raises PropertyChanged.
            this.Bold = this.clip.FontInfo.Bold;
            this.Italic = this.clip.FontInfo.Italic;
            this.UnderLine = this.clip.FontInfo.UnderLine;
            this.Color = this.clip.FontInfo.FontColor;
            this.FamilyName = this.clip.FontInfo.FontName;

            // A stored 120 becomes 12 here, and the setter writes 12 * 10 = 120 back, so the round
            // trip keeps the value.
            this.FontSize = this.clip.FontInfo.FontSize / 10;

            updateInfoFlg = true;
            // Runs once now that the flag is set, instead of once per font setter above.
            this.UpdateFontInfo();
        }

        /// <summary>
        /// Builds a new FontInfo from the current one's six values. The setters have already put
        /// those values in place, so what changes is the clip's FontInfo reference.
        /// </summary>
        public void UpdateFontInfo()
        {
            if (!updateInfoFlg)
            {
                return;
            }

            clip.FontInfo = new FontInfo(clip.FontInfo.FontName, clip.FontInfo.Bold,
                clip.FontInfo.Italic, clip.FontInfo.UnderLine, clip.FontInfo.FontSize, clip.FontInfo.FontColor);
        }

    }
}
