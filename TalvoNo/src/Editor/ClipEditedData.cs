using System;
using System.Windows;

namespace TalvoNo.Editor
{
    /// <summary>
    /// The edited state of one clip: its source, size, zoom, text and font. ClipData copies the
    /// values that raise an event to its control parts.
    /// </summary>
    /// <remarks>
    /// Clip lists are deep-copied by serialization, so every field must be serializable.
    /// </remarks>
    [Serializable]
    class ClipEditedData
    {
        /// <summary>
        /// Like the events of ClipSourceData, each one starts as an empty delegate and is raised on
        /// every assignment, even when the value has not changed.
        /// </summary>
        public event EventHandler VisibleValueChanged = delegate(object sender, EventArgs args) { return; };
        public event EventHandler TextValueChanged = delegate(object sender, EventArgs args) { return; };
        public event EventHandler FontInfoChanged = delegate(object sender, EventArgs args) { return; };
        public event EventHandler TextAlignmentChanged = delegate(object sender, EventArgs args) { return; };
        public event EventHandler ZoomValueChanged = delegate(object sender, EventArgs args) { return; };

        private ClipSourceData sourceData;
        private Size editedSize;
        private double clipZoom;
        private bool visible;
        private string text;
        private TextAlignment textAlign;
        private FontInfo fontInfo;
        private bool unConfirmed;
        private BookletClipMode bookletType;

        /// <summary>Gets the source data of the clip.</summary>
        public ClipSourceData SourceData
        {
            get
            {
                return this.sourceData;
            }
        }

        /// <summary>Gets or sets the edited size, before the clip zoom.</summary>
        public Size EditedSize
        {
            get
            {
                return this.editedSize;
            }

            set
            {
                this.editedSize = value;
            }
        }

        /// <summary>Gets or sets the clip zoom.</summary>
        public double ClipZoom
        {
            get
            {
                return this.clipZoom;
            }

            set
            {
                this.clipZoom = value;
                ZoomValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>Gets or sets whether the clip is shown.</summary>
        public bool Visible
        {
            get
            {
                return this.visible;
            }

            set
            {
                this.visible = value;
                VisibleValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>Gets or sets the text of a text clip.</summary>
        public string Text
        {
            get
            {
                return this.text;
            }

            set
            {
                this.text = value;
                TextValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>Gets or sets the text alignment of a text clip.</summary>
        public TextAlignment TextAlign
        {
            get
            {
                return this.textAlign;
            }

            set
            {
                this.textAlign = value;
                TextAlignmentChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>Gets or sets the font of a text clip.</summary>
        public FontInfo FontInfo
        {
            get
            {
                return this.fontInfo;
            }

            set
            {
                this.fontInfo = value;
                FontInfoChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>Gets or sets whether the text clip is still unconfirmed.</summary>
        public bool UnConfirmed
        {
            get
            {
                return this.unConfirmed;
            }

            set
            {
                this.unConfirmed = value;
            }
        }

        /// <summary>Gets or sets the booklet role of the clip.</summary>
        public BookletClipMode BookletType
        {
            get
            {
                return this.bookletType;
            }

            set
            {
                this.bookletType = value;
            }
        }

        #region Constructor

        /// <summary>Initializes a new instance of the class.</summary>
        public ClipEditedData()
        {
            // A zoom of 1 keeps the divisions by ClipZoom in ClipData valid before a zoom is set.
            this.sourceData = new ClipSourceData();
            this.EditedSize = new Size(0d, 0d);
            this.ClipZoom = 1d;
            this.Visible = true;
            this.Text = "";
            this.TextAlign = TextAlignment.Left;
            this.FontInfo = new FontInfo();
            this.UnConfirmed = false;
            this.BookletType = BookletClipMode.Nomal;
        }
        #endregion
    }
}
