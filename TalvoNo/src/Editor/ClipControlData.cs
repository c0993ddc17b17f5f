using System;
using System.Windows;
using System.Windows.Documents;

namespace TalvoNo.Editor
{
    /// <summary>
    /// One drawn part of a clip: the piece of the clip that lies on one page. A clip that spans
    /// several pages has one part per page, numbered from 0.
    /// </summary>
    /// <remarks>
    /// Clip lists are deep-copied by serialization. Thickness cannot be serialized, so margins are
    /// kept as plain doubles, and the loaded print document is not copied.
    /// </remarks>
    [Serializable]
    class ClipControlData
    {
        /// <summary>
        /// Gets or sets the ID of the clip the part belongs to.
        /// </summary>
        public int ClipID { get; set; }

        /// <summary>
        /// Gets or sets the index of the part within its clip.
        /// </summary>
        public int ClipPartNumber { get; set; }

        /// <summary>
        /// Gets or sets where the part sits when the clip is split across pages.
        /// </summary>
        public ClipPartTypes ClipPartType { get; set; }

        /// <summary>
        /// Gets or sets the page the part is drawn on.
        /// </summary>
        public int PageNumber { get; set; }

        /// <summary>
        /// Gets or sets the kind of clip.
        /// </summary>
        public ClipTypes Type { get; set; }

        /// <summary>
        /// Gets or sets whether the clip is shown.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or sets the selection state of the clip.
        /// </summary>
        public ClipSelectedState State { get; set; }

        /// <summary>
        /// Gets or sets the edit operation the clip is captured for.
        /// </summary>
        public CaptureTypes Capture { get; set; }

        /// <summary>
        /// Gets or sets the Z-order of the clip.
        /// </summary>
        public int ZOrder { get; set; }

        /// <summary>
        /// Gets or sets the width of the part.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the part.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Gets or sets the position of the part in its page as the left and top of a Thickness.
        /// </summary>
        public Thickness Margin
        {
            get { return new Thickness(marginLeft, marginTop, marginRight, marginBottom); }
            set
            {
                marginLeft = value.Left;
                marginTop = value.Top;
                marginRight = value.Right;
                marginBottom = value.Bottom;
            }
        }

        private double marginLeft;
        private double marginTop;
        private double marginRight;
        private double marginBottom;

        /// <summary>
        /// Gets or sets the zoom of the clip.
        /// </summary>
        public double ClipZoom { get; set; }

        /// <summary>
        /// Gets or sets the clip zoom at the start of a zoom drag.
        /// </summary>
        public double StartZoom { get; set; }

        /// <summary>
        /// Gets or sets the view zoom the part is shown at.
        /// </summary>
        public double ViewZoom { get; set; }

        /// <summary>
        /// Gets or sets the point of the clip source where the part starts.
        /// </summary>
        public Point XpsStartPosition { get; set; }

        /// <summary>
        /// Gets or sets the top-left of the part as rendered, scaled by clip and view zoom.
        /// </summary>
        public Point RenderLeftTop { get; set; }

        /// <summary>
        /// Gets or sets the height of the editable page area.
        /// </summary>
        public double EditorialHeight { get; set; }

        /// <summary>
        /// Gets or sets the height of the first PNG of the clip.
        /// </summary>
        public double FirstPngHeight { get; set; }

        /// <summary>
        /// Gets or sets the path of the clip's PNG.
        /// </summary>
        public string PngPath { get; set; }

        /// <summary>
        /// Gets or sets the text of a text clip.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the font of a text clip.
        /// </summary>
        public FontInfo FontInfo { get; set; }

        /// <summary>
        /// Gets or sets the text alignment of a text clip.
        /// </summary>
        public TextAlignment TextAlign { get; set; }

        /// <summary>
        /// Gets or sets the width of the document viewer that prints the part.
        /// </summary>
        public double DocumentViewerWidth { get; set; }

        /// <summary>
        /// Gets or sets the height of the document viewer that prints the part.
        /// </summary>
        public double DocumentViewerHeight { get; set; }

        /// <summary>
        /// Gets or sets the width of the printed content.
        /// </summary>
        public double PrintContentWidth { get; set; }

        /// <summary>
        /// Gets or sets the height of the printed content.
        /// </summary>
        public double PrintContentHeight { get; set; }

        /// <summary>
        /// Gets or sets the zoom, in percent, at which the document viewer prints the part.
        /// </summary>
        public double DocumentViewerZoom { get; set; }

        /// <summary>
        /// Gets or sets the margin that centres a small part in its document viewer.
        /// </summary>
        public Thickness DocumentViewerAdjustMargin
        {
            get { return new Thickness(adjustMarginLeft, adjustMarginTop, adjustMarginRight, adjustMarginBottom); }
            set
            {
                adjustMarginLeft = value.Left;
                adjustMarginTop = value.Top;
                adjustMarginRight = value.Right;
                adjustMarginBottom = value.Bottom;
            }
        }

        private double adjustMarginLeft;
        private double adjustMarginTop;
        private double adjustMarginRight;
        private double adjustMarginBottom;

        /// <summary>
        /// Gets or sets the XPS document of the part loaded for printing. It is not copied with
        /// the clip list.
        /// </summary>
        public FixedDocumentSequence XpsDocumentSequence
        {
            get { return xpsDocumentSequence; }
            set { xpsDocumentSequence = value; }
        }

        [NonSerialized]
        private FixedDocumentSequence xpsDocumentSequence;

        /// <summary>
        /// Initializes a new instance of the class. Zooms start at 1, and the part is shown,
        /// unselected and not captured.
        /// </summary>
        public ClipControlData()
        {
            this.Visible = true;
            this.State = ClipSelectedState.Nomal;
            this.Capture = CaptureTypes.None;
            this.ClipZoom = 1d;
            this.StartZoom = 1d;
            this.ViewZoom = 1d;
        }
    }
}
