/*
 * Drives the interactive placement of a new image or text clip on the editor's pages, from the
 * first mouse feedback to committing the clip or cancelling it. A caller first arms a mode with
 * InsertImage(path) or InsertText(), then forwards mouse events to the On… handlers. A mouse move
 * previews the image or the text rectangle, a left press commits the image or anchors the text
 * drag, and a left release commits the text. Preview geometry and drawing flags are pushed into
 * the shared EditorMainCanvasRender. A committed clip goes to ClipListHelper with a page-relative
 * position in unzoomed units. Commit and cancel paths raise CompleteInsertTemporaryClip, and a
 * release of mouse capture counts as a cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

using TalvoNo.Utility;


namespace TalvoNo.Editor
{
    /// <summary>
    /// Event data of insert temporary
    /// </summary>
    public sealed class InsertTemporaryClipEventArgs : EventArgs
    {
        /// <summary>
        /// Defaults describe "nothing created, no page, not text"; the cancel paths pass (false,
        /// -1) and only the commit paths pass true.
        /// </summary>
        public InsertTemporaryClipEventArgs(bool bCreate = false, int PageIndex = -1, bool text = false)
        {
            this.isCreateClip = bCreate;
            this.pageIndex = PageIndex;
            this.isText =text;
        }

        /// <summary>
        /// Set true by the image and text commit paths; the image path sets it even when
        /// ClipListHelper returned no clip data.
        /// </summary>
        private bool isCreateClip;
        public bool IsCreateClip { get { return this.isCreateClip; } }

        /// <summary>
        /// -1 when no page is involved, as on every cancel path; otherwise the index into
        /// PageManager.PageList where the clip was placed.
        /// </summary>
        private int pageIndex = -1;
        public int PageIndex { get { return this.pageIndex; } }

        /// <summary>
        /// Only InsertTextClip raises the event with this set to true.
        /// </summary>
        private bool isText;
        public bool IsText { get { return this.isText; } }
    }

    /// <summary>
    /// Temporary clip creator
    /// </summary>
    class TemporaryClipCreater
    {
        /// <summary>
        /// Clip list data
        /// </summary>
        private ClipListHelper clipListHelper;

         /// <summary>
        /// Page manager
        /// </summary>
        private PageManager pageManager;

        /// <summary>
        /// Parent control(PageEditor)
        /// </summary>
        private UserControl parentControl;

        /// <summary>
        /// Whether sizing text area or not
        /// </summary>
        private bool _IsSizingText;
        /// <summary>
        /// PrepareSizingInsertText sets this when the left press lands inside a page, and commit
        /// and cancel clear it. OnMouseMove reads it to choose between tracking the cursor before
        /// the press and resizing the rectangle after it.
        /// </summary>
        public bool IsSizingText
        {
            get { return this._IsSizingText; }
            set { this._IsSizingText = value; }
        }

        /// <summary>
        /// Page rect
        /// </summary>
        private Rect TextResizableArea;
        
        /// <summary>
        /// Main canvas control
        /// </summary>
        private Canvas mainCanvas;

        /// <summary>
        /// Editor element
        /// </summary>
        private EditorElement editorElement;

        /// <summary>
        /// The renderer receives the preview state from this class: IsInsertingTemporaryClip,
        /// IsInsertingImage, IsinsertingText, TemporaryClipRects, TemporaryClipPageIndex and
        /// TemporaryImagePath, followed by InvalidateVisual on the parent.
        /// </summary>
        private EditorMainCanvasRender canvasRender;
        
        /// <summary>
        /// Insert image control
        /// </summary>
        private Image insertImage;

        /// <summary>
        /// Insert text control
        /// </summary>
        private Rectangle insertText;

        /// <summary>
        /// Insert image size
        /// </summary>
        private Size imageSize;
        
        /// <summary>
        /// Insert image path
        /// </summary>
        private string imagePath;

        /// <summary>
        /// Whether inserting image or not
        /// </summary>
        private bool _IsInsertingImage;
        /// <summary>
        /// Becomes true in InsertImage only after all file and size checks pass.
        /// </summary>
        public bool IsInsertingImage
        {
            get { return this._IsInsertingImage; }
        }

        /// <summary>
        /// Whether inserting text or not
        /// </summary>
        private bool _IsInsertingText;
        /// <summary>
        /// Becomes true when InsertText starts text mode.
        /// </summary>
        public bool IsInsertingText
        {
            get { return this._IsInsertingText; }
        }

        /// <summary>
        /// Page index of page to insert text clip
        /// </summary>
        private int insertPageIndex = -1;

        /// <summary>
        /// Point of start for insert text
        /// </summary>
        private Point insertStartPos = new Point(-1, -1);

        /// <summary>
        /// InsertTemporaryClip event
        /// </summary>
        public event EventHandler<InsertTemporaryClipEventArgs> CompleteInsertTemporaryClip = delegate { };

        /// <summary>
        /// Constructor
        /// </summary>
        public TemporaryClipCreater()
        {

        }

         /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="manager"></param>
        public TemporaryClipCreater(ClipListHelper helper, PageManager manager, UserControl parent, Canvas canvas, EditorElement element, EditorMainCanvasRender render)
        {
            // The mouse handlers dereference all six references; an instance built with the
            // parameterless constructor has none of them set.
            this.clipListHelper = helper;
            this.pageManager = manager;
            this.parentControl = parent;
            this.mainCanvas = canvas;
            this.editorElement = element;
            this.canvasRender = render;
            // Neither mode is active until InsertImage or InsertText is called.
            this._IsInsertingImage = false;
            this._IsInsertingText = false;
        }

        /// <summary>
        /// MouseMove 
        /// </summary>
        public void OnMouseMove(Point pt)
        {
            // In image mode every move recomputes the preview size and position, including the
            // parts that spill onto the following pages.
            if (_IsInsertingImage)
            {
                SizingInsertImage(pt);
            }

            if (_IsInsertingText)
            {
                // Before the press only the cursor and the rectangle's top-left follow the mouse;
                // after the press the rectangle stretches from insertStartPos to the pointer.
                if (!this._IsSizingText)
                {
                    this.PrepareInsertText(pt);
                    return;
                }

                this.SizingInsertText(pt);
            }
        }

        /// <summary>
        /// MouseLeftButtonDown
        /// </summary>
        public void OnMouseLeftButtonDown(Point pt, Size editedSize) 
        {
            // In image mode a single left press is the commit; there is no drag step.
            if (_IsInsertingImage)
            {
                this.InsertImageClip(pt, editedSize);
            }

            if (_IsInsertingText)
            {
                // (-1, -1) marks "no anchor yet". Only the first press stores the anchor, and the
                // release resets it, so extra presses during one drag keep the original start
                // point.
                if(this.insertStartPos == new Point(-1, -1))
                {
                    this.insertStartPos = pt;
                }
                // Validates that the press is inside a page and starts sizing, or cancels the text
                // insert if it is not.
                this.PrepareSizingInsertText(pt);
            }
        }
        #region MouseLeftButtonUp領域

        /// <summary>
        /// MouseLeftButtonUp
        /// </summary>
        /// <param name="pt">Mouse position</param>
        /// <param name="editedSize">Edited size</param>
        /// <returns></returns>
        public bool OnMouseLeftButtonUp(Point pt, Size editedSize)
        {
            // Tells the caller whether this class consumed the release; that is true only in text
            // mode.
            bool isMouseUp = false;

            if (this._IsInsertingText)
            {
                isMouseUp = true;
                // A final resize with isMouseUp gives a click without a drag its default size.
                // This must run before InsertTextClip reads the rectangle's Margin and
                // ActualWidth/ActualHeight.
                this.SizingInsertText(pt, true);
                // The anchor is cleared so the next drag starts fresh.
                this.insertStartPos = new Point(-1, -1);
                this.InsertTextClip(pt, editedSize);
            }

            return isMouseUp;
        }

        /// <summary>
        /// LoastMouseCapture
        /// </summary>
        public void OnLostMouseCapture()
        {
            // Losing mouse capture is handled as a cancel: listeners get (false, -1) and the
            // temporary control is taken off the canvas.
            if (_IsInsertingImage)
            {
                this.CompleteInsertTemporaryClip(this, new InsertTemporaryClipEventArgs(false, -1));

                this.mainCanvas.Children.Remove(this.insertImage);
                this.insertImage = null;

                // A null Cursor returns the control to its inherited cursor.
                this.parentControl.Cursor = null;
            }

            if (_IsInsertingText)
            {
                this.CompleteInsertTemporaryClip(this, new InsertTemporaryClipEventArgs(false, -1));

                this.mainCanvas.Children.Remove(this.insertText);
                this.insertText = null;

                this._IsSizingText = false;
                this.parentControl.Cursor = null;
            }

            // Like the other ends of an insert, the cancellation stops the renderer's insert guides.
            this.canvasRender.IsInsertingTemporaryClip = false;
            // All three renderer flags are cleared whichever mode was active, so the preview stops
            // drawing.
            this.canvasRender.IsInsertingImage = false;
            this.canvasRender.IsinsertingText = false;
            this.parentControl.InvalidateVisual();
        }

        /// <summary>
        /// MouseRightButtonDown
        /// </summary>
        public void OnMouseRightButtonDown()
        {
            // The cancel path below does not clear the preview rectangles, so they are dropped
            // here first.
            this.canvasRender.TemporaryClipRects = null;
            this.OnLostMouseCapture();
        }
        #endregion

        #region 挿入図形|Image関数

        /// <summary>
        /// Check whether image file is supported or not
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <returns>result</returns>
        private bool IsSupportImageFile(string filePath)
        {
            // The GDI+ Bitmap constructor throws on a file it cannot read. That case shows a
            // message, raises a cancel event and rejects the file.
            System.Drawing.Bitmap imageInfo;
            try
            {
                imageInfo = new System.Drawing.Bitmap(filePath);
            }
            catch
            {
                MessageBoxEx.ShowMessage
                    (Properties.Resources.messageImageSizeOver2, Properties.Resources.messageTitle,
                     MessageBoxButton.OK, MessageBoxImage.Stop);

                this.CompleteInsertTemporaryClip(this.parentControl, new InsertTemporaryClipEventArgs(false, -1));
                return false;
            }

            // Finds the installed GDI+ decoder whose FormatID matches the bitmap's RawFormat, so
            // the file's actual format is checked rather than its extension.
            System.Drawing.Imaging.ImageCodecInfo[] Decoders = System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders();
            foreach (System.Drawing.Imaging.ImageCodecInfo Decoder in Decoders)
            {
                if (Decoder.FormatID == imageInfo.RawFormat.Guid)
                {
                    // The file is accepted only when the matching decoder has this one fixed
                    // format GUID. Any other recognized format gets a message and a cancel event.
                    // If no decoder matches at all, the method returns false with no message and
                    // no event.
                    if (Decoder.FormatID.ToString() == "b96b3cae-0728-11d3-9d7b-0000f81ef32e")
                    {
                        imageInfo.Dispose();
                        return true;
                    }

                    MessageBoxEx.ShowMessage
                        (Properties.Resources.messageImageSizeOver2, Properties.Resources.messageTitle,
                         MessageBoxButton.OK, MessageBoxImage.Stop);

                    this.CompleteInsertTemporaryClip(this.parentControl, new InsertTemporaryClipEventArgs(false, -1));
                    imageInfo.Dispose();
                    return false;
                }
            }

            imageInfo.Dispose();
            return false;
        }

        /// <summary>
        /// Insert image file
        /// </summary>
        /// <param name="FilePath">file path</param>
        /// <returns>result</returns>
        public bool InsertImage(string FilePath)
        {
            // The checks below run in order. Each failure shows a message, raises
            // CompleteInsertTemporaryClip(false, -1) with the parent control as sender, and
            // returns false without entering image mode.
            if (!System.IO.File.Exists(FilePath))
            {
                MessageBoxEx.ShowMessage
                    (Properties.Resources.messageFileOpenError, Properties.Resources.messageTitle,
                     MessageBoxButton.OK, MessageBoxImage.Stop);

                this.CompleteInsertTemporaryClip(this.parentControl, new InsertTemporaryClipEventArgs(false, -1));
                return false;
            }

            // Confurm whether image file is supported or not
            if (!IsSupportImageFile(FilePath))
            {
                return false;
            }

            this.imagePath = FilePath;

            BitmapImage bitmapSrc = new BitmapImage();

            // With BitmapCacheOption.OnLoad the whole image is decoded during EndInit, so decoding
            // errors surface inside this try block rather than at first draw.
            try
            {
                bitmapSrc.BeginInit();
                bitmapSrc.CacheOption = BitmapCacheOption.OnLoad;
                bitmapSrc.UriSource = new Uri(FilePath);
                bitmapSrc.EndInit();
            }
            catch
            {
                MessageBoxEx.ShowMessage
                    (Properties.Resources.messageImageSizeOver2, Properties.Resources.messageTitle,
                     MessageBoxButton.OK, MessageBoxImage.Stop);

                this.CompleteInsertTemporaryClip(this.parentControl, new InsertTemporaryClipEventArgs(false, -1));
                return false;
            }

            // Either side above 10000 pixels is rejected; for example, a 12000 x 800 image fails
            // here.
            if (bitmapSrc.PixelWidth > 10000 || bitmapSrc.PixelHeight > 10000)
            {
                MessageBoxEx.ShowMessage
                    (Properties.Resources.messageImageSizeOver, Properties.Resources.messageTitle,
                     MessageBoxButton.OK, MessageBoxImage.Stop);

                this.CompleteInsertTemporaryClip(this.parentControl, new InsertTemporaryClipEventArgs(false, -1));
                return false;
            }
            // Either side below ClipMinMaxInfo.minInsertImage pixels is rejected with the same
            // message as an unreadable file.
            if (bitmapSrc.PixelWidth < ClipMinMaxInfo.minInsertImage || bitmapSrc.PixelHeight < ClipMinMaxInfo.minInsertImage)
            {
                MessageBoxEx.ShowMessage
                    (Properties.Resources.messageImageSizeOver2, Properties.Resources.messageTitle,
                     MessageBoxButton.OK, MessageBoxImage.Stop);

                this.CompleteInsertTemporaryClip(this.parentControl, new InsertTemporaryClipEventArgs(false, -1));
                return false;
            }

            // The pixel size is kept as the image's natural size. Later aspect-ratio, zoom and
            // minimum-size calculations all divide by it.
            this.imageSize.Width = bitmapSrc.PixelWidth;
            this.imageSize.Height = bitmapSrc.PixelHeight;

            // The renderer is told an image insert is in progress and which file to draw before
            // any mouse move arrives.
            this.canvasRender.IsInsertingTemporaryClip = true;
            this.canvasRender.IsInsertingImage = true;
            this.canvasRender.TemporaryImagePath = this.imagePath;
            this.parentControl.InvalidateVisual();

            this._IsInsertingImage = true;

            // Create an Image to insert
            this.insertImage = new Image();
            this.insertImage.Visibility = Visibility.Hidden;
            this.mainCanvas.Children.Add(this.insertImage);

            return true;
        }

        /// <summary>
        /// Inserting image
        /// </summary>
        /// <param name="pt">point</param>
        public void SizingInsertImage(Point pt)
        {
            // Capture is taken on the first move, so moves and the later loss of capture are
            // delivered to the parent even outside it.
            if (!this.parentControl.IsMouseCaptured)
            {
                this.parentControl.CaptureMouse();
            }

            Rect outerRect;
            // With the pointer outside every page's content area, the cursor becomes "No" and the
            // preview list is cleared, so nothing is drawn.
            int ptInRectIndex = GetPtInPageRect(pt, out outerRect);
            if (ptInRectIndex == -1)
            {
                this.parentControl.Cursor = Cursors.No;
                this.insertImage.Visibility = Visibility.Hidden;
                this.canvasRender.TemporaryClipRects = null;
                return;
            }

            this.canvasRender.TemporaryClipPageIndex = ptInRectIndex;
            this.parentControl.Cursor = Cursors.Cross;

            // The candidate width runs from the pointer to the page content's right edge.
            Rect clipRect = new Rect(pt.X, pt.Y, outerRect.Right - pt.X, outerRect.Bottom - pt.Y);
            // The height keeps the natural aspect ratio. For example, with a 400 x 200 image, the
            // right edge at 500 and pt.X at 300, the width is 200 and the height 100.
            this.insertImage.Height = (this.imageSize.Height * clipRect.Width / this.imageSize.Width);
            this.insertImage.Width = clipRect.Width;

            // The size is capped at the natural size times PaperZoom. With PaperZoom 1 and pt.X at
            // 50, the 450 x 225 candidate becomes 400 x 200.
            if (this.insertImage.Height > (imageSize.Height * pageManager.PaperZoom))
            {
                insertImage.Width = imageSize.Width * pageManager.PaperZoom;
                insertImage.Height = imageSize.Height * pageManager.PaperZoom;
            }

            // The size is floored at ClipMinMaxInfo.minZoom of the natural size, scaled by
            // PaperZoom, keeping the aspect ratio.
            if ((insertImage.Height / (imageSize.Height * pageManager.PaperZoom)) < ClipMinMaxInfo.minZoom)
            {
                insertImage.Height = imageSize.Height * ClipMinMaxInfo.minZoom * pageManager.PaperZoom;
                insertImage.Width = imageSize.Width * ClipMinMaxInfo.minZoom * pageManager.PaperZoom;
            }

            // If the capped or floored width runs past the right edge, the point moves left. A
            // 400-wide image at X 200 with the right edge at 500 shifts by -100 to X 100.
            if (pt.X + this.insertImage.Width > outerRect.Right)
            {
                pt.Offset(outerRect.Right - (pt.X + this.insertImage.Width), 0);
            }
            this.insertImage.Margin = new Thickness(pt.X, pt.Y, 0, 0);

            List<Rect> showClipRects = new List<Rect>();

            // Put the rectangle of beginning into overList
            Rect overRect = new Rect(pt.X, pt.Y, insertImage.Width, insertImage.Height);
            showClipRects.Add(overRect);

            // This is the room left between the pointer and the bottom of the start page, used to
            // line continuation rects up on the following pages.
            double tmp_Bottom_Margin = outerRect.Bottom - pt.Y;
            
            // pageCount is floor((pt.Y - top + height) / page height). With a page top at 0, a
            // height of 1000, pt.Y 900 and an image 300 tall, one continuation rect is added. Its
            // bottom lands 200 below the next page's top, the same 200 that overflows the start
            // page.
            if (pt.Y + insertImage.Height > outerRect.Bottom)
            {
                int pageCount = (int)((pt.Y - outerRect.Top + insertImage.Height) / outerRect.Height);
                for (int i = 0; i < pageCount; i++)
                {
                    // Move to the next page
                    Rect nextRect = overRect;
                    ptInRectIndex++;
                    nextRect.Offset(0, -(pt.Y - outerRect.Top + outerRect.Height * i));

                    // Get a page next to the pages
                    Rect nextPageRect = this.GetPageRect(ptInRectIndex);

                    // Break if "nextPageRect" is empty
                    if (nextPageRect.Width == 0)
                    {
                        // GetPageRect returns a zero-width rect past the last page, so the loop
                        // stops when the pages run out.
                        break;
                    }

                    // Shift the position from Canvas
                    Rect shiftedPosition = nextRect;
                    shiftedPosition.Offset(nextPageRect.Left - outerRect.Left, nextPageRect.Top - outerRect.Top - tmp_Bottom_Margin);

                    // Put into list
                    showClipRects.Add(shiftedPosition);
                }
            }
            
            this.canvasRender.TemporaryClipRects = showClipRects;
        }

        /// <summary>
        /// Click on mouse
        /// </summary>
        /// <param name="pt">point</param>
        public void InsertImageClip(Point pt, Size editedSize)
        {
            Rect outerRect;

            // A click outside every page cancels the insert. Both branches then fall through to
            // the shared cleanup below.
            int ptInRectIndex = GetPtInPageRect(pt, out outerRect);

            if (ptInRectIndex == -1)
            {
                this.CompleteInsertTemporaryClip(this.parentControl, new InsertTemporaryClipEventArgs(false, -1));
            }
            else
            {
                Thickness imgMargin = insertImage.Margin;
                // The first entry is the start-page preview rect that SizingInsertImage put in
                // TemporaryClipRects, so a move inside a page must come before this click.
                Rect imgRect = this.canvasRender.TemporaryClipRects[0];

                // zoom is the preview width in unzoomed units over the natural width. A 200-wide
                // preview at PaperZoom 2 of a 400-pixel image gives 0.25.
                double zoom = imgRect.Width / pageManager.PaperZoom / this.imageSize.Width;

                // TextResizableArea is reused here to hold the clicked page's content rect, which
                // the position calculation below is relative to.
                this.GetPtInPageRect(pt, out TextResizableArea);
                Size imgSize = new Size(imgRect.Width, imgRect.Height);

                // A preview below the minimum image width or height, scaled by PaperZoom, is
                // enlarged. A tall image (ratio > 1) gets the minimum width, otherwise it gets the
                // minimum height. The other side follows the natural aspect ratio, the left edge
                // moves so the image ends at the content's right edge, and zoom is recomputed.
                if (imgSize.Height < (ClipMinMaxInfo.minImageHeight * pageManager.PaperZoom) || imgSize.Width < (ClipMinMaxInfo.minImageWidth * pageManager.PaperZoom))
                {
                    double ratio = imgSize.Height / imgSize.Width;

                    if (ratio > 1)
                    {
                        imgSize.Width = (ClipMinMaxInfo.minImageWidth * pageManager.PaperZoom);
                        imgSize.Height = (this.imageSize.Height * (imgSize.Width / this.imageSize.Width));
                        imgMargin.Left = TextResizableArea.Right- imgSize.Width;
                        zoom = imgSize.Height / pageManager.PaperZoom / this.imageSize.Height;
                    }
                    else
                    {
                        imgSize.Height = (ClipMinMaxInfo.minImageHeight * pageManager.PaperZoom);
                        imgSize.Width = (this.imageSize.Width * (imgSize.Height / this.imageSize.Height));
                        imgMargin.Left = TextResizableArea.Right - imgSize.Width;
                        zoom = imgSize.Width / pageManager.PaperZoom / this.imageSize.Width;
                    }
                }

                // The canvas position becomes an unzoomed offset from the page content's top-left.
                // A margin of 150 with the content's left at 50 and PaperZoom 2 gives X 50.
                Point pos = new Point((imgMargin.Left - TextResizableArea.Left) / pageManager.PaperZoom,
                                       (imgMargin.Top - TextResizableArea.Top) / pageManager.PaperZoom);
                ClipData newClipData = this.clipListHelper.InsertImageTemporaryClip(pageManager.PaperZoom,
                                                                                 imgSize, 
                                                                                 new Size(this.imageSize.Width, this.imageSize.Height), 
                                                                                 pos, 
                                                                                 ptInRectIndex, 
                                                                                 this.imagePath, 
                                                                                 zoom,
                                                                                 editedSize);

                // Only a clip actually returned by ClipListHelper is re-rendered; the completion
                // event below still reports success.
                if (newClipData != null)
                {
                    List<ClipData> retList = new List<ClipData>();
                    retList.Add(newClipData);

                    this.canvasRender.RefreshClipXps(retList);
                }
               
                this.CompleteInsertTemporaryClip(this.parentControl, new InsertTemporaryClipEventArgs(true, ptInRectIndex));
            }

            // This cleanup runs after both commit and cancel: the temporary Image is removed, the
            // cursor reset, capture released and the preview state cleared.
            this.mainCanvas.Children.Remove(this.insertImage);
            this.insertImage = null;

            this.parentControl.Cursor = null;

            if (this.parentControl.IsMouseCaptured)
            {
                this.parentControl.ReleaseMouseCapture();
            }
            this.canvasRender.IsInsertingTemporaryClip = false;
            this.canvasRender.IsInsertingImage = false;
            this.canvasRender.TemporaryClipRects = null;

            this.parentControl.InvalidateVisual();
        }

        #endregion

        #region 挿入図形|Text領域
        /// <summary>
        /// Start of insert text
        /// </summary>
        public void InsertText()
        {
            // Unlike image mode, text mode captures the mouse immediately rather than on the first
            // move.
            this.canvasRender.IsInsertingTemporaryClip = true;
            this.parentControl.InvalidateVisual();

            this._IsInsertingText = true;

            // Create a Rectangle to insert
            this.insertText = new Rectangle();
            // The rectangle stays hidden until SizingInsertText first gives it a size.
            this.insertText.Visibility = Visibility.Hidden;
            this.mainCanvas.Children.Add(this.insertText);

            this.parentControl.CaptureMouse();
        }

        /// <summary>
        /// Preperation of insert text
        /// </summary>
        /// <param name="pt"></param>
        public void PrepareInsertText(Point pt)
        {
            Rect outerRect;
            
            // get the mouse position and page index
            this.insertPageIndex = GetPtInPageRect(pt, out outerRect);
            
            if (this.insertPageIndex != -1)
            {
                this.parentControl.Cursor = Cursors.Cross;

                // Before the press only the rectangle's top-left follows the pointer.
                this.insertText.Margin = new Thickness(pt.X, pt.Y, 0, 0);
            }

            if (this.insertPageIndex == -1)
            {
                this.parentControl.Cursor = Cursors.No;
            }
        }

        /// <summary>
        /// Preperation of sizing insert text
        /// </summary>
        /// <param name="pt">point</param>
        public void PrepareSizingInsertText(Point pt)
        {
            // The renderer switches to text-insert drawing at the moment of the press.
            this.canvasRender.IsinsertingText = true;
            this.parentControl.InvalidateVisual();
            
            // TextResizableArea becomes the content rect of the pressed page. SizingInsertText
            // clamps the drag to it, and InsertTextClip measures the final position from it.
            int index = GetPtInPageRect(pt, out TextResizableArea);
            
            if (index != -1)
            {
                // Sizing text area
                this._IsSizingText = true;
            }
            else
            {
                // Cancel insert text clip
                this.CancelInsertTextClip();
            }
        }

        /// <summary>
        /// Inserting text
        /// </summary>
        /// <param name="pt">point</param>
        public void SizingInsertText(Point pt,bool isMouseUp = false)
        {
            // Point correction
            if (pt.X > TextResizableArea.Right)
            {
                // The pointer is clamped into TextResizableArea on both axes, so the rectangle
                // never leaves the pressed page's content area.
                pt.X = TextResizableArea.Right;
            }
            else if (pt.X < TextResizableArea.Left)
            {
                pt.X = TextResizableArea.Left;
            }

            if (pt.Y > TextResizableArea.Bottom)
            {
                pt.Y = TextResizableArea.Bottom;
            }
            else if (pt.Y < TextResizableArea.Top)
            {
                pt.Y = TextResizableArea.Top;
            }

            // These are signed drag extents from the anchor, negative when dragging left or up.
            double tmp_x = pt.X - insertStartPos.X;
            double tmp_y = pt.Y - insertStartPos.Y;

            // A release with no movement uses TextClipDefaultSize scaled by PaperZoom, reduced to
            // fit the area if it is larger.
            if (isMouseUp && tmp_x == 0 && tmp_y == 0)
            {
                tmp_x = TextClipDefaultSize.width * pageManager.PaperZoom;
                tmp_y = TextClipDefaultSize.height * pageManager.PaperZoom;

                if (tmp_x > TextResizableArea.Width){ tmp_x = TextResizableArea.Width; }
                if (tmp_y > TextResizableArea.Height) { tmp_y = TextResizableArea.Height; }
            }
            
            // A magnitude below the scaled minimum is raised to the minimum while keeping its
            // sign. With minTextWidth 20 and PaperZoom 1.5, a drag of -10 becomes -30.
            if (Math.Abs(tmp_x) < ClipMinMaxInfo.minTextWidth * pageManager.PaperZoom)
            {
                if(tmp_x >= 0){ tmp_x = ClipMinMaxInfo.minTextWidth * pageManager.PaperZoom; }
                else { tmp_x = -(ClipMinMaxInfo.minTextWidth * pageManager.PaperZoom); }
            }

            if (Math.Abs(tmp_y) < ClipMinMaxInfo.minTextHeight * pageManager.PaperZoom)
            {
                if(tmp_y >= 0){ tmp_y = ClipMinMaxInfo.minTextHeight * pageManager.PaperZoom; }
                else { tmp_y = -(ClipMinMaxInfo.minTextHeight * pageManager.PaperZoom); }
            }

            Thickness imgMargin = new Thickness();

            // A negative extent moves the left or top edge back from the anchor so the width and
            // height stay positive. An anchor at X 300 with tmp_x -50 gives Left 250 and width 50.
            if (tmp_x < 0) { imgMargin.Left = this.insertStartPos.X + tmp_x; }
            else { imgMargin.Left = this.insertStartPos.X; }
            if (tmp_y < 0) { imgMargin.Top = this.insertStartPos.Y + tmp_y; }
            else { imgMargin.Top = this.insertStartPos.Y; }
            
            this.insertText.Margin = imgMargin;
            this.insertText.Width = Math.Abs(tmp_x);
            this.insertText.Height = Math.Abs(tmp_y);

            // Layout is forced so ActualWidth and ActualHeight already hold the new size when
            // InsertTextClip reads them on release.
            this.insertText.UpdateLayout();
            this.insertText.Visibility = Visibility.Visible;
            
            
            Rect showClipRect = new Rect(imgMargin.Left, imgMargin.Top, this.insertText.Width, this.insertText.Height);
            List<Rect> showClipRects = new List<Rect>();
            showClipRects.Add(showClipRect);

            // Text mode always hands the renderer a single rect; it never spills onto other pages.
            this.canvasRender.TemporaryClipRects = showClipRects;
        }

        /// <summary>
        /// Inserting text clip
        /// </summary>
        /// <param name="pt">point</param>
        public void InsertTextClip(Point pt, Size editedSize)
        {
            // Get page rect
            Rect pageRect = pageManager.PageList[this.insertPageIndex].EditorialArea;
            // The content rect of insertPageIndex is built from EditorialArea inset by
            // ContentMargin scaled by PaperZoom, with 3 added to the width.
            Rect outerRect = new Rect(
                                pageRect.Left + this.editorElement.ContentMargin.Left * pageManager.PaperZoom,
                                pageManager.PageList[this.insertPageIndex].EditorialArea.Top + this.editorElement.ContentMargin.Top * pageManager.PaperZoom,
                                pageManager.PageList[this.insertPageIndex].EditorialArea.Width - this.editorElement.ContentMargin.Left * pageManager.PaperZoom - this.editorElement.ContentMargin.Right * pageManager.PaperZoom + 3,
                                pageManager.PageList[this.insertPageIndex].EditorialArea.Height - this.editorElement.ContentMargin.Top * pageManager.PaperZoom - this.editorElement.ContentMargin.Bottom * pageManager.PaperZoom);

            Thickness clipMargin = insertText.Margin;
            // The margin and the actual size are converted to unzoomed units so the overflow
            // checks below compare in page units.
            clipMargin = new Thickness(
                            clipMargin.Left / pageManager.PaperZoom,
                            insertText.Margin.Top / pageManager.PaperZoom,
                            insertText.Margin.Right / pageManager.PaperZoom,
                            insertText.Margin.Bottom / pageManager.PaperZoom);
            Size clipSize = new Size(
                            insertText.ActualWidth / pageManager.PaperZoom,
                            insertText.ActualHeight / pageManager.PaperZoom);
            // A rectangle extending past the content's right edge is shifted left by the overflow.
            // With PaperZoom 1, a right edge of 500, Left 480 and width 40, it moves to 460.
            if (clipMargin.Left + clipSize.Width > outerRect.Right / pageManager.PaperZoom)
            {
                clipMargin.Left -= clipMargin.Left + clipSize.Width - outerRect.Right / pageManager.PaperZoom;
            }
            // The same shift is applied upward when the rectangle extends past the content's
            // bottom edge.
            if (clipMargin.Top + clipSize.Height > outerRect.Bottom / pageManager.PaperZoom)
            {
                clipMargin.Top -= clipMargin.Top + clipSize.Height - outerRect.Bottom / pageManager.PaperZoom;
            }

            // The margin is scaled back to canvas units, then made relative to the pressed page's
            // content area and divided by PaperZoom again for the clip position.
            clipMargin = new Thickness(
                            clipMargin.Left * pageManager.PaperZoom,
                            clipMargin.Top * pageManager.PaperZoom,
                            clipMargin.Right * pageManager.PaperZoom,
                            clipMargin.Bottom * pageManager.PaperZoom);
            Point clipPosition = new Point((clipMargin.Left - TextResizableArea.Left) / pageManager.PaperZoom,
                                            (clipMargin.Top - TextResizableArea.Top) / pageManager.PaperZoom);
            
            // The new text clip is created with an empty string as its text.
            this.clipListHelper.InsertTextTemporaryClip(clipSize, clipPosition, this.insertPageIndex, "", editedSize);

            // Text commits raise the event with IsText true and the page that was under the
            // pointer before the press.
            this.CompleteInsertTemporaryClip(this.parentControl, new InsertTemporaryClipEventArgs(true, this.insertPageIndex, true));
            
            this.mainCanvas.Children.Remove(this.insertText);
            this.insertText = null;

            this._IsSizingText = false;
            this.parentControl.Cursor = null;

            if (this.parentControl.IsMouseCaptured)
            {
                this.parentControl.ReleaseMouseCapture();
            }
            this.canvasRender.TemporaryClipRects = null;
            this.canvasRender.IsinsertingText = false;
            this.canvasRender.IsInsertingTemporaryClip = false;

            this.parentControl.InvalidateVisual();
        }

        /// <summary>
        /// Cancel of insert text
        /// </summary>
        public void CancelInsertTextClip()
        {
            // Cancel undoes text mode in the same order as a commit, but adds no clip. Listeners
            // are notified last, after the renderer state has been reset.
            this.parentControl.Cursor = null;

            if (this.parentControl.IsMouseCaptured)
            {
                this.parentControl.ReleaseMouseCapture();
            }

            this.mainCanvas.Children.Remove(this.insertText);
            this.insertText = null;
            this._IsSizingText = false;
            this.parentControl.Cursor = null;
            this.canvasRender.TemporaryClipRects = null;
            this.canvasRender.IsinsertingText = false;
            this.canvasRender.IsInsertingTemporaryClip = false;
            
            this.parentControl.InvalidateVisual();

            this.CompleteInsertTemporaryClip(this, new InsertTemporaryClipEventArgs(false, -1));
        }

        #endregion

        #region 共通関数領域
        /// <summary>
        /// Get page rect from point
        /// </summary>
        /// <param name="pt">point</param>
        /// <param name="rect">rect</param>
        /// <returns>result</returns>
        private int GetPtInPageRect(Point pt, out Rect rect)
        {
            // Pages are scanned in list order and the first content rect containing the point
            // wins. Each rect is EditorialArea inset by ContentMargin times PaperZoom and widened
            // by 3 times PaperZoom. When no rect contains the point, the result is -1 with an
            // empty Rect.
            for (int index = 0; index < pageManager.PageList.Count; index++)
            {
                Rect pageRect = pageManager.PageList[index].EditorialArea;
                Rect outerRect = new Rect
                                    (
                                        pageRect.Left + this.editorElement.ContentMargin.Left * pageManager.PaperZoom,
                                        pageManager.PageList[index].EditorialArea.Top + this.editorElement.ContentMargin.Top * pageManager.PaperZoom,
                                        pageManager.PageList[index].EditorialArea.Width - this.editorElement.ContentMargin.Left * pageManager.PaperZoom - this.editorElement.ContentMargin.Right * pageManager.PaperZoom + 3 * pageManager.PaperZoom,
                                        pageManager.PageList[index].EditorialArea.Height - this.editorElement.ContentMargin.Top * pageManager.PaperZoom - this.editorElement.ContentMargin.Bottom * pageManager.PaperZoom
                                    );
                if (outerRect.Contains(pt))
                {
                    rect = outerRect;
                    return index;
                }
            }
            rect = new Rect();
            return -1;
        }

        /// <summary>
        /// Get page rect 
        /// </summary>
        /// <param name="pageIndex">page index</param>
        /// <returns></returns>
        private Rect GetPageRect(int pageIndex)
        {
            // An index at or past the page count yields a zero rect. SizingInsertImage treats its
            // zero width as "no further page".
            if (pageManager.PageList.Count <= pageIndex)
            {
                return new Rect(0, 0, 0, 0);
            }

            // This rect uses the same inset as GetPtInPageRect but without the extra width.
            Rect pageRect = pageManager.PageList[pageIndex].EditorialArea;
            Rect outerRect =  new Rect
                            (
                                    pageRect.Left + this.editorElement.ContentMargin.Left * pageManager.PaperZoom,
                                    pageManager.PageList[pageIndex].EditorialArea.Top + this.editorElement.ContentMargin.Top * pageManager.PaperZoom,
                                    pageManager.PageList[pageIndex].EditorialArea.Width - this.editorElement.ContentMargin.Left * pageManager.PaperZoom - this.editorElement.ContentMargin.Right * pageManager.PaperZoom,
                                    pageManager.PageList[pageIndex].EditorialArea.Height - this.editorElement.ContentMargin.Top * pageManager.PaperZoom - this.editorElement.ContentMargin.Bottom * pageManager.PaperZoom
                             );
            return outerRect;
        }

        #endregion
    }
}
