/*
 * Declares the clip editor's shared enumerations: clip kind, selection, copy, movement, capture,
 * booklet and grip states. It also declares constant limits for clip sizes, zoom, image dimensions
 * and the default text clip size.
 */
namespace TalvoNo.Editor
{
    internal enum BookletClipMode
    {
        Nomal = 0,
        Front = 1,
        Back = 2,
    }

    internal enum CaptureTypes
    {
        Moving = 0,
        Trimming = 1,
        Zooming = 2,
        None = 3,
    }

    internal enum ClipCopyState
    {
        Copy = 0,
        Cut = 1,
        Normal = 2,
    }

    internal static class ClipMinMaxInfo
    {
        /// <summary>
        /// Size limits are in the same units as clip sizes. Zoom limits are factors, from 0.05 to 5
        /// times.
        /// </summary>
        public const double minImageWidth = 40d;
        public const double minImageHeight = 40d;
        public const double maxImageWidth = 2560d;
        public const double maxImageHeight = 10000d;
        public const double minZoom = 0.05;
        public const double maxZoom = 5d;
        public const double minTextWidth = 30d;
        public const double minTextHeight = 30d;
        public const double minInsertImage = 15d;
    }

    internal enum ClipMoveMode
    {
        Mouse = 0,
        ArrowKey = 1,
        None = 2,
    }

    internal enum ClipPageOffsetMode
    {
        PageDelete = 0,
        PageInsert = 1,
    }

    internal enum ClipPartTypes
    {
        Alone = 0,
        Top = 1,
        Middle = 2,
        Bottom = 3,
    }

    internal enum ClipSelectedState
    {
        Active = 0,
        Selected = 1,
        Nomal = 2,
    }

    internal enum ClipSelectionMode
    {
        Tab = 0,
        ShiftTab = 1,
        Normal = 2,
    }

    /// <summary>
    /// ClipAutoArrange treats these two kinds differently: only Image clips are rescaled to the
    /// editor width, and only Text clips are clamped in size and kept from crossing page bottoms.
    /// </summary>
    internal enum ClipTypes
    {
        Image = 0,
        Text = 1,
    }

    internal enum GripShowMode
    {
        Hidden = 0,
        Selected = 1,
        Edited = 2,
    }

    /// <summary>
    /// The values Move and None come after the eight resize and trim grips.
    /// </summary>
    internal enum GripTypes
    {
        ZoomLeftTop = 0,
        TrimTop = 1,
        ZoomRightTop = 2,
        TrimLeft = 3,
        TrimRight = 4,
        ZoomLeftBottom = 5,
        TrimBottom = 6,
        ZoomRightBottom = 7,
        Move = 8,
        None = 9,
    }

    internal static class ImageMaxInfo
    {
        /// <summary>
        /// These limits are smaller than the 2560 by 10000 maximums in ClipMinMaxInfo.
        /// </summary>
        public const double maxImageWidth = 1600d;
        public const double maxImageHeight = 1600d;
    }

    internal static class TextClipDefaultSize
    {
        /// <summary>
        /// Default text clip size when no other size is given.
        /// </summary>
        public const double width = 200d;
        public const double height = 100d;
    }
}
