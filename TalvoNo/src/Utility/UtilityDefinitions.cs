/*
 * Declares public enums for booklet covers, booklet binding direction and INI key selection, plus
 * internal enums, delegates and constants for application type, booklet page roles, page zoom
 * modes and view margins.
 */
namespace TalvoNo.Utility
{
    public enum BookletCoverComposition
    {
        UnCover = 0,
        Cover = 1,
        BothCover = 2,
    }

    public enum BookletShutDirection
    {
        Left = 0,
        Right = 1,
        Top = 2,
        Bottom = 3,
    }

    /// <summary>
    /// WriteIniFile maps each value to one key string in the EWPEX section. When exporting to XML,
    /// Version, FirstTime and BrowserType are copied as text, and all other keys are merged as
    /// counters.
    /// </summary>
    public enum IniKeyType
    {
        Version = 0,
        FirstTime = 1,
        Launch = 2,
        BrowserType = 3,
        ToolbarPreview = 4,
        ToolbarClip = 5,
        ToolbarAutoClip = 6,
        ToolbarClipList = 7,
        ToolbarHelp = 8,
        AddToClipList = 9,
        PreviewPrint = 10,
        EditClip = 11,
        PrintCount = 12,
        PrintPage = 13,
        PrintCountPreview = 14,
        PrintPagePreview = 15,
        PrintCountEdit = 16,
        PrintPageEdit = 17,
        PrintCountBooklet = 18,
        PrintPageBooklet = 19,
        SavePDF = 20,
    }

    /// <summary>
    /// Which application the launcher started: the clip editor or the print preview.
    /// </summary>
    internal enum ApplicationType
    {
        Unknown = 0,
        Editor = 1,
        Preview = 2,
    }

    /// <summary>
    /// Parameterless and single-object callback signatures.
    /// </summary>
    internal delegate void MethodInvoker();

    internal delegate void MothodInvoker2(object param);

    internal enum PageBookletAttribute
    {
        Cover = 0,
        BackCover = 1,
        Body = 2,
    }

    /// <summary>
    /// Six fixed percentages, followed by fit-to-width, whole-page, two-page and thumbnail modes.
    /// </summary>
    internal enum PageViewZoomMode
    {
        Percent25 = 0,
        Percent50 = 1,
        Percent75 = 2,
        Percent100 = 3,
        Percent150 = 4,
        Percent200 = 5,
        PageWidth = 6,
        PageWhole = 7,
        TwoPages = 8,
        Thumbnail = 9,
    }

    internal static class ViewMarginDefinition
    {
        /// <summary>
        /// These are constant margins around the view and blank gaps between pages, in the same
        /// units as the view.
        /// </summary>
        public const double ViewLeftMargin = 50d;
        public const double ViewRightMargin = 50d;
        public const double ViewTopMargin = 30d;
        public const double ViewBottomMargin = 50d;
        public const double PageBlankWidth = 30d;
        public const double PageBlankHeight = 50d;
    }
}
