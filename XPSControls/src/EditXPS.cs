/*
 * Reworks XPS files through WPF and System.IO.Packaging: it renders a region of the first page to
 * PNG, converts images, clips the first page to a rectangle, cuts it into page-height slices or
 * stacks several pages into one tall page. The editing methods read the first fixed page's XAML
 * twice. The first pass keeps a per-depth stack of open elements, computes each finished leaf's
 * box through its ancestors' transforms and records a write flag for every element. The second
 * pass re-reads the page, copies only flagged elements into memory inside a shifting Canvas, and
 * the result replaces the page part. SetTargetDocumentPage must run before
 * CreatePNGImageFromDocumentPage, and ReleaseDocumentPage ends that shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using System.Windows;
using System.Xml;

using System.Globalization;


namespace XPSControls
{
    /// <summary>
    /// Exposes the class to COM with an automatically generated dual interface, so COM clients bind
    /// to the public members in their declared order; adding, removing or reordering public members
    /// changes that interface for early-bound callers.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]   
    public class EditXPS
    {
        //struct
        #region Struct

        public struct  FPAttribute
        {
            /// <summary>
            /// Holds one attribute's name and value exactly as the reader returned them, prefix
            /// included, so later code can find attributes with GetAttributeIndex and parse their
            /// text.
            /// </summary>
            public string Name;
            public string value;
            public FPAttribute(string name, string val)
            {
                this.Name = name;
                this.value = val;
            }
        }

        /// <summary>
        /// One entry per element in document order. Depth is the reader depth and IsWrite says
        /// whether the second pass copies the element; both passes count elements the same way, so
        /// an entry's list index is the element's ordinal.
        /// </summary>
        public struct IsNeedWrite
        {
            public bool IsWrite;
            public int Depth;
            public IsNeedWrite(bool isWrite, int depth)
            {
                this.IsWrite = isWrite;
                this.Depth = depth;
            }
            /// <summary>
            /// Copy constructor used when an entry must be switched off: a struct read through a
            /// List indexer is a copy, so a changed copy replaces the entry instead of being edited
            /// in place.
            /// </summary>
            public IsNeedWrite(IsNeedWrite value)
            {
                this.IsWrite = value.IsWrite;
                this.Depth = value.Depth;
            }
        }

        /// <summary>
        /// A still-open element on the depth stack: its name as read, possibly prefixed, its
        /// namespace URI and all of its attributes, from which the box helpers read transforms and
        /// geometry.
        /// </summary>
        private struct FPElement
        {
            public string Element;
            public string NameSpace;
            public List<FPAttribute> Attributes;            
        }
        
        /// <summary>
        /// One ancestor's transform reduced to a uniform scale plus an offset; the box helpers
        /// apply a list of these innermost first. The helpers always construct it with an empty
        /// Rect.
        /// </summary>
        private struct LayoutInfo
        {
            public Rect ClipRect;
            public double Ratio;
            public double OffsetX;
            public double OffsetY;
            public LayoutInfo(Rect rect, double ratio, double offsetX, double offsetY)
            {
                ClipRect = rect;
                Ratio = ratio;
                OffsetX = offsetX;
                OffsetY = offsetY;
            }
        }

        public struct ResourceInfo
        {
            public string Key;
            public string value;
            public string Element;
        }
        #endregion

        //global var
        private CultureInfo _CultureInfo_us;
        /// <summary>
        /// _CultureInfo_us and this number format pin parsing and formatting to en-US, so XAML
        /// numbers use '.' as the decimal separator whatever the machine culture is.
        /// </summary>
        private NumberFormatInfo _provider;
       
        /// <summary>
        /// Page stored by SetTargetDocumentPage for CreatePNGImageFromDocumentPage; _xpsDocument,
        /// from which it was paginated, is held open alongside it until ReleaseDocumentPage closes
        /// it.
        /// </summary>
        private DocumentPage _TargetDocPage;
        private XpsDocument _xpsDocument;

        public EditXPS()
        {
            _CultureInfo_us = new CultureInfo("en-US");
            _provider = _CultureInfo_us.NumberFormat;           
        }

        /// <summary>
        /// Reads Width and Height straight from the FixedPage element of the first page of the
        /// first document and truncates each to int by cast. A ref is left unchanged when its
        /// attribute is absent; the result is always true, and open or parse failures throw
        /// instead.
        /// </summary>
        public bool GetXPSSize(string path, ref int width, ref int height)
        { 
            bool res = true;
            // S counts how many of the two size attributes have been seen; when it reaches 2 both
            // loops stop.
            int    S = 0;
            // Open the XPS document in read mode.
            XpsDocument doc = new XpsDocument(path, FileAccess.Read);

            // Make the XPS document Fixed Document Sequence reader.
            IXpsFixedPageReader fixedPageReader = doc.FixedDocumentSequenceReader.FixedDocuments[0].FixedPages[0];

            XmlReader xmlReader = fixedPageReader.XmlReader;
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if(xmlReader.Name == "FixedPage" && xmlReader.HasAttributes)
                        {
                            while(xmlReader.MoveToNextAttribute())
                            {
                                if (xmlReader.Name == "Height")
                                {
                                    // Parsed with the en-US format so a '.' decimal is read
                                    // correctly; the cast drops the fraction rather than rounding,
                                    // so "793.76" becomes 793.
                                    height = (int)Convert.ToDouble(xmlReader.Value, _provider);
                                    if (S == 0)
                                        S = 1;
                                    else if (S == 1)
                                    {
                                        S = 2;
                                        // This break leaves only the attribute loop; the S == 2
                                        // test after the switch then ends the read loop too.
                                        break;
                                    }
                                }
                                else if (xmlReader.Name == "Width")
                                {                                  
                                    width = (int)Convert.ToDouble(xmlReader.Value, _provider);
                                    if (S == 0)
                                        S = 1;
                                    else if (S == 1)
                                    {
                                        S = 2;
                                        break;
                                    }
                                }
                            }
                        }break;
                }
                if (S == 2)
                    break;
            }
            xmlReader.Close();
            doc.Close();
            return res;
        }

        /// <summary>
        /// Opens the file read-only, keeps the XpsDocument in a field and stores page 0 of its
        /// paginated fixed document sequence for later rendering. Any exception, such as a missing
        /// file or an unreadable package, is swallowed and reported as false.
        /// </summary>
        public bool SetTargetDocumentPage(string TargetXPSPath)
        {
            bool res = true;
            try
            {
                // The document stays open after this method returns and is closed only by
                // ReleaseDocumentPage.
                _xpsDocument = new XpsDocument(TargetXPSPath, System.IO.FileAccess.Read);
                FixedDocumentSequence docSeq = _xpsDocument.GetFixedDocumentSequence();
                // Only page 0 of the whole sequence is kept, however many pages it has.
                _TargetDocPage = docSeq.DocumentPaginator.GetPage(0);
            }
            catch (Exception)
            {
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Renders the region (x, y, width, height) of the stored page, in page units, into an
        /// ImageWidth by ImageHeight PNG. Returns false without writing when the output file
        /// already exists or no page has been set, so an old image must be deleted first. width and
        /// height must be non-zero because they divide the DPI.
        /// </summary>
        public bool CreatePNGImageFromDocumentPage(int x, int y, int width, int height, string OutputImageFilePath, int ImageWidth, int ImageHeight)
        {
            bool res = true;

            if (!File.Exists(OutputImageFilePath) && _TargetDocPage!=null)
            {
                // The DPI fixes the scale: at 96 * ImageWidth / width the region's width fills
                // exactly ImageWidth pixels. For width 800 and ImageWidth 400 the DPI is 48, so
                // 800 units render into 400 pixels; each axis is scaled on its own, so the aspect
                // ratio can change.
                double dpiX = 96.0 * ((double)ImageWidth / (double)width);
                double dpiY = 96.0 * ((double)ImageHeight / (double)height);

                RenderTargetBitmap target =
                       new RenderTargetBitmap(ImageWidth, ImageHeight, dpiX, dpiY, PixelFormats.Pbgra32);

                // The page visual is cast to UIElement because RenderTransform and UpdateLayout
                // belong to that type; a page visual of another kind would fail this cast.
                UIElement uiContainer = (UIElement)_TargetDocPage.Visual;
                // Translating by (-x, -y) moves the region's top-left corner to the bitmap origin;
                // content beyond the region falls outside the fixed-size bitmap. The transform
                // stays on the visual, and the next call replaces it.
                uiContainer.RenderTransform = new MatrixTransform(1, 0, 0, 1, -x, -y);
                // Lets the new transform take effect on the visual before Render captures it.
                uiContainer.UpdateLayout();
                target.Render(uiContainer);
                
                PngBitmapEncoder png = new PngBitmapEncoder();
                png.Frames.Add(BitmapFrame.Create(target));

                // Only reached when the File.Exists check found no file, so FileMode.Create never
                // overwrites an existing image here.
                FileStream fs = new FileStream(OutputImageFilePath, FileMode.Create, FileAccess.Write);
                png.Save(fs);
                fs.Close();
            }
            else
            {
                res = false;
            }
            return res;
        }
        /// <summary>
        /// Disposes the stored page and closes the stored document. Returns false when either was
        /// not set, but still releases whichever one exists.
        /// </summary>
        public bool ReleaseDocumentPage()
        {
            bool res = true;
            if (_TargetDocPage != null)
            {
                _TargetDocPage.Dispose();
                _TargetDocPage = null;
            }
            else
            {
                res = false;
            }    
            if(_xpsDocument != null)
            {
                _xpsDocument.Close();
            }
            else
            {
                res = false;
            }
            return res;
        }
        /// <summary>
        /// Self-contained form of SetTargetDocumentPage, CreatePNGImageFromDocumentPage and
        /// ReleaseDocumentPage: opens the file, renders the region of page 0 with the same DPI and
        /// translation math, writes the PNG and closes the document. Returns false only when the
        /// output already exists; other failures throw.
        /// </summary>
        public bool CreatePNGImageFromXPS(string TargetXPSPath, int x, int y, int width, int height, string OutputImageFilePath, int ImageWidth, int ImageHeight)
        {
            bool res = true;

            if (!File.Exists(OutputImageFilePath))
            {
                XpsDocument doc = new XpsDocument(TargetXPSPath, FileAccess.Read);
                FixedDocumentSequence targetSequence = doc.GetFixedDocumentSequence();
                // Only the first page of the sequence is rendered.
                DocumentPage targetDocPage = targetSequence.DocumentPaginator.GetPage(0);

                double dpiX = 96.0 * ((double)ImageWidth / (double)width);
                double dpiY = 96.0 * ((double)ImageHeight / (double)height);

                RenderTargetBitmap target =
                       new RenderTargetBitmap(ImageWidth, ImageHeight, dpiX, dpiY, PixelFormats.Pbgra32);

                UIElement uiContainer = (UIElement)targetDocPage.Visual;
                uiContainer.RenderTransform = new MatrixTransform(1, 0, 0, 1, -x, -y);
                uiContainer.UpdateLayout(); 
                target.Render(uiContainer);
                
                PngBitmapEncoder png = new PngBitmapEncoder();
                png.Frames.Add(BitmapFrame.Create(target));

                FileStream fs = new FileStream(OutputImageFilePath, FileMode.Create, FileAccess.Write);
                png.Save(fs);
                fs.Close();
                doc.Close();
            }
            else
            {
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Decodes the first frame of a JPEG file, keeping its pixel format, and re-encodes it as a
        /// single-frame PNG. Refuses with false when the output file already exists.
        /// </summary>
        public bool CreatePNGImageFromJPG(string TargetPath, string OutputImageFilePath)
        {
            bool res = true;

            if (!File.Exists(OutputImageFilePath))
            {
                System.IO.Stream imageStreamSource = new FileStream(TargetPath, FileMode.Open, FileAccess.Read);
  
                JpegBitmapDecoder decoder = new JpegBitmapDecoder(imageStreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                BitmapSource bitmapSource = decoder.Frames[0];

                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
 
                FileStream fs = new FileStream(OutputImageFilePath, FileMode.Create, FileAccess.Write);
                encoder.Save(fs);
                imageStreamSource.Close();
                fs.Close();
            }
            else
            {
                res = false;
            }
            return res;
        }
        /// <summary>
        /// Rewrites the file in place so that it keeps only its first page, cropped to the
        /// rectangle spanned by (left, top) and (right, bottom). The first document is cut down to
        /// its first page, leaves lying wholly above or below the rectangle with a 10-unit margin
        /// are dropped, and the rest is wrapped in a Canvas that shifts the rectangle to the origin
        /// and clips to it. The page's relationships are copied and rebuilt around the replaced
        /// part. Returns true whenever it finishes; failures throw.
        /// </summary>
        public bool ClipXPSDocument(string TargetXPSPath, int left, int top, int right, int bottom)
        {
            bool res = true;

            // Rect(Point, Point) normalizes the corners, so either diagonal gives the same
            // rectangle; left 100, top 200, right 500, bottom 600 gives X 100, Y 200, 400 by 400.
            Rect ClipRect = new Rect
                (
                new System.Windows.Point(left, top),
                new System.Windows.Point(right, bottom)
                );

            // The XpsDocument is used only to find the URIs of the first document and its first
            // page, and is closed before the package is opened for writing, since both would hold
            // the same file.
            XpsDocument xpsDoc = new XpsDocument(TargetXPSPath, FileAccess.Read);
            Uri FDUri = xpsDoc.FixedDocumentSequenceReader.FixedDocuments[0].Uri;
            Uri FPUri = xpsDoc.FixedDocumentSequenceReader.FixedDocuments[0].FixedPages[0].Uri;
            xpsDoc.Close();

             
            // Opened with only a path, the package is read and written in place; the first
            // document part is rewritten at once so that it lists just its first page.
            System.IO.Packaging.Package pkg = System.IO.Packaging.Package.Open(TargetXPSPath);
             //Change FixedDocument to had only first pages.
            ReplaceFDWithOnlyFirstPage(pkg, FDUri);

            // The page part is found by the URI taken from the XPS reader, and the same URI names
            // the replacement part at the end.
            System.IO.Packaging.PackagePart fpP = pkg.GetPart(FPUri);

            // Collects the clipped page XAML; it is copied into the package only after the old
            // page part has been deleted.
            System.IO.MemoryStream memStream = new MemoryStream();
           
                                                        
            // First pass: nothing is written yet; it only decides for each element whether the
            // second pass copies it.
            XmlReader reader = XmlReader.Create(fpP.GetStream());
            XmlWriter xmlWriter = XmlWriter.Create(memStream);
            





            // True inside a FixedPage.Resources element, where entries are pushed and popped
            // exactly by depth, so resource elements never reach the clip test.
            bool bResource = false;
            // Depth stack: FPElementList[d] is the open element at depth d on the current path, so
            // index 0 is FixedPage and the last entry is the element read most recently.
            List<FPElement> FPElementList = new List<FPElement>();
            List<IsNeedWrite> IsNeedWriteList = new List<IsNeedWrite>();
            // Depth of the previously read element; -1 means there is no pending leaf to test.
            int OldDepth = -1;
            // Counts every element read, so it always equals the length of the write list.
            int Element_number = 0;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        int NowDepth = reader.Depth;

                        bool IsEmptyElement = reader.IsEmptyElement;                                       // Check "XmlNodeType.EndElement" Xml node

                        // Child ouf of ClipRect Check
                        if (OldDepth >= 0 && OldDepth >= NowDepth && !bResource)
                        {
                            // Reaching this block means the previous element got no child, because
                            // the new one is not deeper, so FPElementList[OldDepth] is a finished
                            // leaf whose box can be tested. Setting IsDeleteChild to false means
                            // the leaf is not written; true keeps it.
                            bool IsDeleteChild = true;
                          
                            // Glyphs are dropped when their box lies wholly more than 10 units
                            // above the rectangle's top or below its bottom; the horizontal
                            // position is not tested.
                            if (FPElementList[OldDepth].Element == "Glyphs")
                            {
                                Rect buff = GetGlyphsRect(FPElementList);
                                if (buff.Bottom < ClipRect.Top - 10 || buff.Top > ClipRect.Bottom + 10) IsDeleteChild = false;
                                else IsDeleteChild = true;                                                       
                            }
                            else if (FPElementList[OldDepth].Element == "PolyLineSegment")
                            {
                                // Line segments use the same vertical test with the same 10-unit
                                // margin.
                                Rect buff = GetPolyLineRect(FPElementList);
                                if (buff.Bottom < ClipRect.Top - 10 || buff.Top > ClipRect.Bottom + 10) IsDeleteChild = false;
                            }
                            else if (FPElementList[OldDepth].Element == "ImageBrush")
                            {
                                bool bDraw = true;
                                // An ImageBrush sits under Path.Fill under a Path, so its Path is
                                // two levels up. Only a Path with literal Data is measured; with
                                // no Data, a value holding a brace such as a resource reference,
                                // or a brush not under a Path, bDraw stays false and the image is
                                // kept.
                                if (FPElementList[OldDepth - 2].Element == "Path")
                                {
                                    int DataIndex = GetAttributeIndex("Data", FPElementList[OldDepth - 2].Attributes);

                                    if (DataIndex < 0)
                                    {
                                        bDraw = false;
                                    }
                                    else if (FPElementList[OldDepth - 2].Attributes[DataIndex].value.Contains("{"))
                                    {
                                        bDraw = false;
                                    }
                                }
                                else
                                {//paste image is error
                                    bDraw = false;
                                }

                                if (bDraw)
                                {
                                    Rect buff = GetImageRect(FPElementList);
                                    if (buff.Bottom < ClipRect.Top - 10 || buff.Top > ClipRect.Bottom + 10)
                                        IsDeleteChild = false;
                                    else IsDeleteChild = true;                                       
                                }
                            }
                            else if (FPElementList[OldDepth].Element == "Path")
                            {
                                if (IsEmptyElement)
                                {                                   
                                    int DataIndex = GetAttributeIndex("Data", FPElementList[OldDepth].Attributes);
                                    if (DataIndex >= 0)
                                    {
                                        // The box comes from the Data coordinates mapped through
                                        // the ancestors' transforms and the Path's own
                                        // RenderTransform.
                                        Rect buff = GetPathDataRect(FPElementList);
                                        if (buff.Bottom < ClipRect.Top - 10 || buff.Top > ClipRect.Bottom + 10) IsDeleteChild = false;
                                    }
                                }
                            }

                            #region No Need Element of Write
                            if (IsDeleteChild == false)
                            {
                                // Walks the write list backwards from the leaf, switching off the
                                // leaf and then each entry at depth iBuff, one level shallower per
                                // match. A still-written entry at another depth stops the walk, so
                                // a container is dropped only when everything after it up to this
                                // leaf is dropped too. The walk also stops at depth NowDepth,
                                // because shallower ancestors stay open to receive the new
                                // element.
                                int iBuff = OldDepth;
                                for (int i = IsNeedWriteList.Count - 1; i >= 0; i--)
                                {
                                    if (IsNeedWriteList[i].Depth == iBuff)
                                    {
                                        // Example: a Canvas at depth 1 holding two Glyphs at depth
                                        // 2, followed by a Path at depth 1. If the second Glyphs
                                        // is dropped and the first was already dropped, the walk
                                        // passes the first, matches the Canvas at iBuff 1 and
                                        // drops it; had the first Glyphs been kept, the walk would
                                        // stop there and keep the Canvas.
                                        IsNeedWrite inw = new IsNeedWrite(IsNeedWriteList[i]);
                                        inw.IsWrite = false;
                                        IsNeedWriteList.RemoveAt(i);
                                        IsNeedWriteList.Insert(i, inw);
                                        iBuff = iBuff - 1;
                                    }
                                    else
                                    {
                                        if (IsNeedWriteList[i].IsWrite)
                                        {
                                            break;
                                            
                                        }
                                    }
                                    if (IsNeedWriteList[i].Depth == NowDepth)
                                        break;

                                }
                            }
                            #endregion

                            // Pops the finished leaf and every level at or below the new element's
                            // depth; with OldDepth 3 and NowDepth 1 it removes indices 1 to 3,
                            // leaving only FixedPage, so the new element lands at index 1.
                            FPElementList.RemoveRange(NowDepth, (OldDepth - NowDepth + 1));
                        }


                        #region add Element List
                        // Every element gets an entry here, resources included, so the entry's
                        // index equals the ordinal that Element_number counts again in the second
                        // pass.
                        IsNeedWriteList.Add(new IsNeedWrite(true, reader.Depth));

                        FPElement buffE = new FPElement();
                        buffE.Attributes = new List<FPAttribute>();
                        buffE.Element = reader.Name;
                        buffE.NameSpace = reader.NamespaceURI;

                        // An empty FixedPage.Resources produces no end tag, so the flag is raised
                        // only when an end tag will arrive to lower it again.
                        if (reader.Name == "FixedPage.Resources")
                        {
                            if (!IsEmptyElement)
                                bResource = true;
                        }


                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                // All attributes are kept, so any ancestor's RenderTransform or
                                // Transform and the leaf's geometry remain available to the box
                                // helpers.
                                FPAttribute buffAttribute = new FPAttribute(reader.Name, reader.Value);
                                buffE.Attributes.Add(buffAttribute);
                            } 
                        }
                        // Pushed at index NowDepth: deeper levels were popped above, so the stack
                        // index still equals the depth.
                        FPElementList.Add(buffE);
                        #endregion

                        Element_number++;
                        OldDepth = NowDepth;

                        // Inside resources an empty element is popped at once because no
                        // EndElement will come for it; outside resources leaves are popped lazily
                        // when the next element shows they are finished.
                        if (IsEmptyElement)
                        {
                            if (bResource)
                                FPElementList.RemoveAt(NowDepth);
                        }
                       break;
                      
                        
                    // Only resource elements are popped on their end tag; elsewhere end tags leave
                    // the stack alone and the next start tag trims it by depth.
                    case XmlNodeType.EndElement:
                        if (bResource)
                            FPElementList.RemoveAt(reader.Depth);

                        // Leaving the resources resets OldDepth so that the next element does not
                        // treat the last resource child as a leaf to clip.
                        if (reader.Name == "FixedPage.Resources")
                        {
                            bResource = false;
                            OldDepth = -1;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Text:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.SignificantWhitespace:
                        break;
                    
                }
            }
            // Closing the package saves the trimmed fixed document; the package is reopened for
            // the second pass and the part replacement.
            reader.Close();
            pkg.Close();


            pkg = System.IO.Packaging.Package.Open(TargetXPSPath);
            fpP = pkg.GetPart(FPUri);

            // The page's relationships part is copied into memory before the page part is deleted,
            // so the same relationships can be written back afterwards under the same name.
            string relsP = GetRelsPath(FPUri);
            System.IO.Packaging.PackagePart rel1P = pkg.GetPart(new Uri(relsP, UriKind.Relative));

            MemoryStream rel1Stream = new MemoryStream();
            CopyStream(rel1P.GetStream(), rel1Stream);

            // Second pass over the same page part; Element_number walks the write list in the
            // order the first pass filled it.
            reader = XmlReader.Create(fpP.GetStream());

            bool bFixedPage;
            bool bIsEmptyElement;
            string eName = "";
            string nameSpace = "";

            Element_number = 0;
            // Counts end tags still to be swallowed: one for each non-empty element that was not
            // written.
            int drawChk = 0;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        

                        bFixedPage = (reader.Name == "FixedPage");

                        bIsEmptyElement = reader.IsEmptyElement;
                        eName = reader.Name;
                        nameSpace = reader.NamespaceURI;
                        
                       if(reader.Name == "ResourceDictionary")
                        {
                            if(!bIsEmptyElement)
                                bResource = true;
                        }
                      

                        // A dropped element writes nothing, neither its tag nor its attributes.
                        if (IsNeedWriteList[Element_number].IsWrite)
                        {
                            // A prefixed element name is written by its local name and namespace
                            // URI, leaving the prefix to XmlWriter.
                            if (eName.Contains(":"))
                            {
                                string[] tmp = eName.Split(':');
                                xmlWriter.WriteStartElement(tmp[1], nameSpace);
                            }
                            else if (eName == "FixedPage.Resources")
                            {
                                // The page's content now sits inside the Canvas opened after
                                // FixedPage's start tag, so the resources property element is
                                // named for Canvas.
                                xmlWriter.WriteStartElement("Canvas.Resources",nameSpace);
                            }
                            else
                            {
                                xmlWriter.WriteStartElement(eName, nameSpace);
                            }


                            if (reader.HasAttributes)
                            {
                                while (reader.MoveToNextAttribute())
                                {
                                    // xmlns attributes are skipped because XmlWriter declares
                                    // namespaces from the element calls; Name attributes are not
                                    // copied either.
                                    if(IsNeedWriteList[Element_number].IsWrite)
                                    if (reader.Name != "xmlns" && reader.Name != "Name")
                                    {
                                        if(reader.Name.Contains(":"))
                                        {
                                            string[] tmp = reader.Name.Split(':');

                                            
                                            // A prefixed attribute such as xml:lang is split into
                                            // prefix and local name; a null namespace lets the
                                            // writer resolve the prefix.
                                            xmlWriter.WriteAttributeString(tmp[0], tmp[1], null, reader.Value);
                                        }
                                        else
                                        {
                                            string val = reader.Value;

                                            if (bFixedPage)
                                            {
                                                    if (reader.Name == "Height")
                                                    {
                                                        // On FixedPage the size becomes the rectangle's,
                                                        // e.g. 400 by 400 for the corners (100, 200) and
                                                        // (500, 600), written with en-US formatting.
                                                        val = ClipRect.Height.ToString(_CultureInfo_us);
                                                    }
                                                    else if (reader.Name == "Width")
                                                    {
                                                        val = ClipRect.Width.ToString(_CultureInfo_us);
                                                    }                                      
                                                
                                             }
                                             xmlWriter.WriteAttributeString(reader.Name, val);
                                        }

                                    } 
                                }
                            }
                        }

                        // An empty element is closed at once, since the reader reports no
                        // EndElement for it.
                        if (bIsEmptyElement)
                        {
                            if (IsNeedWriteList[Element_number].IsWrite)
                                 xmlWriter.WriteEndElement();
                        }
                        else if(!IsNeedWriteList[Element_number].IsWrite)
                        {                   
                            // A non-empty dropped element still produces an EndElement later; the
                            // counter makes that end tag write nothing.
                            drawChk++;
                        }

                        
                        if (bFixedPage)
                        {                             
                            // Every remaining child of FixedPage goes inside this Canvas.
                            // RenderTransform shifts it by (-X, -Y) so the rectangle's corner
                            // lands at the page origin, and Clip, given in the Canvas's
                            // untransformed coordinates, hides content outside the rectangle. For
                            // (100, 200)-(500, 600) this writes "1,0,0,1,-100,-200" and "M 100,200
                            // L100,600 500,600 500,200Z".
                            xmlWriter.WriteStartElement("Canvas",nameSpace);
                            xmlWriter.WriteAttributeString("RenderTransform", "1,0,0,1," + (-ClipRect.X).ToString(_CultureInfo_us) + "," + (-ClipRect.Y).ToString(_CultureInfo_us));                           
                            xmlWriter.WriteAttributeString("Clip", "M " + ClipRect.Left.ToString(_CultureInfo_us) + "," + ClipRect.Top.ToString(_CultureInfo_us) +
                                                                    " L" + ClipRect.Left.ToString(_CultureInfo_us) + "," + ClipRect.Bottom.ToString(_CultureInfo_us) +
                                                                    " " + ClipRect.Right.ToString(_CultureInfo_us) + "," + ClipRect.Bottom.ToString(_CultureInfo_us) +
                                                                    " " + ClipRect.Right.ToString(_CultureInfo_us) + "," + ClipRect.Top.ToString(_CultureInfo_us) + "Z");
                        }
                        

                        Element_number++;
                        break;
                    case XmlNodeType.EndElement:                        
                        // At FixedPage's end tag this extra end closes the Canvas first; the
                        // counter logic below then closes FixedPage itself.
                        if (reader.Name == "FixedPage")
                        {                           
                            xmlWriter.WriteEndElement();
                        }
                        // While drawChk is positive, an end tag is swallowed and lowers the count;
                        // otherwise it closes the most recently written open element.
                        if (drawChk > 0)
                            drawChk--;
                        else                       
                            xmlWriter.WriteEndElement();
                        
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Text:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.SignificantWhitespace:
                        break;
                }
            } 
            reader.Close();
            xmlWriter.Close();
            



            // The page part is replaced rather than edited: deleted, recreated under the same URI
            // with the fixed-page content type and fast compression, and filled from memStream
            // rewound to its start.
            pkg.DeletePart(FPUri);            
            System.IO.Packaging.PackagePart fp2P = pkg.CreatePart(FPUri, "application/vnd.ms-package.xps-fixedpage+xml", System.IO.Packaging.CompressionOption.Fast);
            memStream.Seek(0, SeekOrigin.Begin);
            CopyStream(memStream, fp2P.GetStream());
            // The relationships part is recreated under its old name from the copy taken before
            // the deletion.
            System.IO.Packaging.PackagePart fp2Rels = pkg.CreatePart(new Uri(relsP, UriKind.Relative), "application/vnd.openxmlformats-package.relationships+xml");
            rel1Stream.Seek(0, SeekOrigin.Begin);
            CopyStream(rel1Stream, fp2Rels.GetStream());


            memStream.Close();
            rel1Stream.Close();
            pkg.Close();
            return res;
        }
        /// <summary>
        /// Simulates cutting the first page into slices of PageHeight and returns the summed slice
        /// heights in the caller's units. Each iteration re-reads the whole page, lets text or
        /// small images straddling the planned cut pull LastY up to their top, adds the slice
        /// height up to the planned cut and starts the next slice at LastY. Because the band
        /// between LastY and the cut is counted in both slices, the sum can exceed the page height.
        /// Parse errors inside an iteration are swallowed.
        /// </summary>
        public double GetXPSSizeEX(string TargetXPSPath, double FirstCutLine, double PageHeight, double FixedPageHeight, double ClipRect_x, double ClipRect_y, double ClipRect_Width, double ClipRect_Height, double ratio, bool IsTextCutReduction, bool IsImageCutReduction)
        {
            double res = 0;

            // Lengths arrive scaled by ratio and are divided back to page units; ClipRect_y and
            // ClipRect_Height are used as passed, and the result is multiplied by ratio at the
            // end. ratio must not be zero.
            FirstCutLine = FirstCutLine / ratio;
            PageHeight = PageHeight / ratio;
            double ClipRect_Left = ClipRect_x / ratio;
            double ClipRect_Right = (ClipRect_x + ClipRect_Width) / ratio;

            XpsDocument doc = new XpsDocument(TargetXPSPath, FileAccess.Read);
            IXpsFixedPageReader fixedPageReader = doc.FixedDocumentSequenceReader.FixedDocuments[0].FixedPages[0];



            double newY = 0;

            double cutY = FirstCutLine;

            // Slice bound: FixedPageHeight 1000 with PageHeight 300 gives 3 + 1 = 4, plus 1 for
            // the remainder 100, so 5. The loop runs at most twice that, 10 iterations, and
            // normally ends earlier at the break once a cut reaches the page bottom.
            int fpage_count = (int)(FixedPageHeight / PageHeight) + 1;
            if (FixedPageHeight % PageHeight != 0)
                fpage_count += 1;

            int Loop_cnt = 0;
            // Stays true until the slice that ends at the page bottom; from then on no element can
            // move the cut.
            bool bIsFirst = true;
            for (Loop_cnt = 0; Loop_cnt < fpage_count * (2); Loop_cnt++)
            {

                

                // LastY starts at the planned cut cutY and can only move up, to the top of text or
                // an image that crosses the cut, so that element moves whole to the next page.
                double LastY = cutY;
                /****************************************************************
                         * 
                         * Read Xml
                         * 
                         * 
                         * *************************************************************/
                XmlReader Rreader = doc.FixedDocumentSequenceReader.FixedDocuments[0].FixedPages[0].XmlReader;

                List<FPElement> FPElementList = new List<FPElement>();
                List<IsNeedWrite> IsNeedWriteList = new List<IsNeedWrite>();
                int OldDepth = -1;
                int Element_number = 0;
                bool bResource = false;

                try
                {
                    while (Rreader.Read())
                    {
                        switch (Rreader.NodeType)
                        {
                            case XmlNodeType.Element:
                                bool IsFixedPage = false;
                                if (Rreader.Name == "FixedPage") IsFixedPage = true;

                                int NowDepth = Rreader.Depth;

                                bool IsEmptyElement = Rreader.IsEmptyElement;                                       // Check "XmlNodeType.EndElement" Xml node

                                // Child ouf of ClipRect Check
                                if (OldDepth >= 0 && OldDepth >= NowDepth && !bResource)
                                {                                   
                                    // Text moves the cut only when reduction is on, the planned
                                    // cut is above the clip rectangle's bottom, the glyph starts
                                    // at or left of its right edge and reaches the cut. A glyph
                                    // wholly below the cut has a top below LastY, so in effect
                                    // only glyphs straddling the cut can lower LastY.
                                    if (FPElementList[OldDepth].Element == "Glyphs")
                                    {
                                        Rect buff = GetGlyphsRect(FPElementList);

                                        double top = buff.Top;
                                        // Tops above the clip rectangle are clamped to ClipRect_y,
                                        // so an element starting above it cannot pull the cut
                                        // above the rectangle's top.
                                        if (top < ClipRect_y) top = ClipRect_y;

                                        if (IsTextCutReduction)
                                        {
                                            if (bIsFirst == true && cutY < ClipRect_y + ClipRect_Height && buff.Left <= ClipRect_Right && buff.Bottom >= cutY)                                            
                                            {
                                                if (LastY > top)
                                                {
                                                    LastY = top;                                                   
                                                }                                                
                                            }
                                        }
                                    }
                                    else if (FPElementList[OldDepth].Element == "PolyLineSegment")
                                    {
                                        GetPolyLineRect(FPElementList);
                                    }
                                    else if (FPElementList[OldDepth].Element == "ImageBrush")
                                    {
                                        bool bDraw = true;
                                        if (FPElementList[OldDepth - 2].Element == "Path")
                                        {
                                            int DataIndex = GetAttributeIndex("Data", FPElementList[OldDepth - 2].Attributes);

                                            if (DataIndex < 0)
                                            {
                                                bDraw = false;
                                            }
                                            else if (FPElementList[OldDepth - 2].Attributes[DataIndex].value.Contains("{"))
                                            {
                                                bDraw = false;
                                            }
                                        }
                                        else
                                        {//paste image is error
                                            bDraw = false;
                                        }
                                        if (bDraw)
                                        {
                                            // Only tested for absence: an ImageBrush that carries
                                            // any TileMode attribute never moves the cut.
                                            int TileMode = GetAttributeIndex("TileMode", FPElementList[OldDepth].Attributes);

                                            Rect buff = GetImageRect(FPElementList);

                                            double top = buff.Top;
                                            if (top < ClipRect_y) top = ClipRect_y;

                                            if (IsImageCutReduction)
                                            {
                                                // An image moves the cut only when untiled, shorter
                                                // than 40% of the page height (120 for PageHeight
                                                // 300), overlapping the clip span horizontally,
                                                // reaching the cut, and with the planned cut above
                                                // the clip rectangle's bottom.
                                                if (bIsFirst && TileMode < 0
                                                    && buff.Height < PageHeight * 0.4
                                                    && cutY < ClipRect_y + ClipRect_Height
                                                    && buff.Left <= ClipRect_Right
                                                    && buff.Right >= ClipRect_Left
                                                    && buff.Bottom >= cutY)
                                                {
                                                    // Excludes an image covering the page from top 0 to
                                                    // at least FixedPageHeight; such an image never
                                                    // moves the cut.
                                                    if (!(buff.Top <= 0 && buff.Bottom >= FixedPageHeight))
                                                    {
                                                        if (LastY > top)
                                                        {
                                                            LastY = top;                                                            
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }

                                    FPElementList.RemoveRange(NowDepth, (OldDepth - NowDepth + 1));
                                }


                                #region add Element List
                                IsNeedWriteList.Add(new IsNeedWrite(true, Rreader.Depth));

                                FPElement buffE = new FPElement();
                                buffE.Attributes = new List<FPAttribute>();
                                buffE.Element = Rreader.Name;
                                buffE.NameSpace = Rreader.NamespaceURI;

                                // Here both Canvas.Resources and FixedPage.Resources suspend the
                                // leaf tests, while ClipXPSDocument recognizes only
                                // FixedPage.Resources.
                                if (Rreader.Name == "Canvas.Resources" || Rreader.Name == "FixedPage.Resources")
                                {
                                    if (!IsEmptyElement)
                                        bResource = true;
                                }


                                if (Rreader.HasAttributes)
                                {
                                    while (Rreader.MoveToNextAttribute())
                                    {
                                        FPAttribute buffAttribute = new FPAttribute(Rreader.Name, Rreader.Value);
                                        buffE.Attributes.Add(buffAttribute);

                                        // The page's own Height attribute replaces the
                                        // FixedPageHeight argument for the end-of-page checks; the
                                        // slice bound computed before the loop still comes from
                                        // the argument.
                                        if (IsFixedPage && Rreader.Name == "Height")
                                        {
                                            FixedPageHeight = Convert.ToDouble(Rreader.Value, _provider);
                                        }
                                    }
                                }

                                FPElementList.Add(buffE);
                                #endregion

                                Element_number++;
                                OldDepth = NowDepth;

                                //Empty Check(if Empty, delete Element)
                                if (IsEmptyElement)
                                {
                                    if (bResource)
                                        FPElementList.RemoveAt(NowDepth);
                                }

                                break;

                            case XmlNodeType.EndElement:
                                if (bResource)
                                    FPElementList.RemoveAt(Rreader.Depth);

                                if (Rreader.Name == "Canvas.Resources" || Rreader.Name == "FixedPage.Resources")
                                {
                                    bResource = false;
                                    OldDepth = -1;
                                }
                                break;
                            case XmlNodeType.Attribute:
                                break;
                            case XmlNodeType.Text:
                                break;
                            case XmlNodeType.Whitespace:
                                break;
                            case XmlNodeType.SignificantWhitespace:
                                break;

                        }
                    }
                }
                catch(Exception)                
                {
                }                
                Rreader.Close();
                // This adds the height of the page that has just been laid out, from its top
                // (newY) to its cut (cutY).
                res += cutY - newY;

                // Once a slice reaches the page bottom it is the last one, and the loop stops.
                if (cutY >= FixedPageHeight)
                {
                    break;
                }
                // The next slice starts at LastY, the top of whatever straddled the cut, so that
                // element appears whole on the next slice.
                newY = LastY;

                // When a full PageHeight would run past the bottom, the last slice ends at
                // FixedPageHeight and bIsFirst is cleared so that slice is not shortened.
                if (newY + PageHeight > FixedPageHeight)
                {
                    cutY = FixedPageHeight;
                    bIsFirst = false;
                }
                else
                {
                    cutY = newY + PageHeight;
                }

            }
            
            // Trace with ratio 1, PageHeight 300, FixedPageHeight 700, FirstCutLine 300 and one
            // glyph inside the clip rectangle spanning 280 to 310: slice 1 adds 300 and the next
            // starts at 280 with cut 580; slice 2 adds 300 and, as 880 exceeds 700, the cut
            // becomes 700; slice 3 adds 120 and stops, giving 720.
            res *= ratio;
            doc.Close();
         

            return res;
        }
       
        /// <summary>
        /// Writes one slice of the first page into temp&lt;PageNumber&gt;.xps beside the source and
        /// returns where the next slice should start, in the caller's units. The slice keeps
        /// elements overlapping the band from FrontCutPoint to CutPoint_Bottom; with cut reduction,
        /// text or small images straddling CutPoint_Bottom are dropped and pull the returned start
        /// up to their top. The FixedPage is resized to the band and its content shifted so that
        /// CutPoint_Top becomes the top edge.
        /// </summary>
        public double CreateSeparateXPS(string TargetXPSPath, double CutPoint_Top, double CutPoint_Bottom, double FrontCutPoint, double PageHeight, 
                                        double FixedPageHeight, double ClipRect_x, double ClipRect_y, double ClipRect_Width, double ClipRect_Height, 
                                        double ratio, bool IsTextCutReduction, bool IsImageCutReduction, int PageNumber)
        {
            // PageHeight and the cut points are divided by ratio into page units, while
            // ClipRect_x, ClipRect_y, ClipRect_Width and ClipRect_Height are used as passed.
            PageHeight = PageHeight / ratio;
            double ClipRect_Left = ClipRect_x  ;
            double ClipRect_Right = (ClipRect_x + ClipRect_Width) ;

            XpsDocument doc = new XpsDocument(TargetXPSPath, FileAccess.Read);
            IXpsFixedPageReader fixedPageReader = doc.FixedDocumentSequenceReader.FixedDocuments[0].FixedPages[0];

            Uri FPUri = fixedPageReader.Uri;

            CutPoint_Top = CutPoint_Top / ratio;
            CutPoint_Bottom = CutPoint_Bottom / ratio;
            FrontCutPoint = FrontCutPoint / ratio;

            bool bIsFirst = true;
            // Starts at the bottom cut and can only move up; left unchanged, the next slice begins
            // exactly where this one ends.
            double newY = CutPoint_Bottom;



            // The temp file goes into the source's directory, found by cutting at the last
            // backslash, so the path must contain one; a temp file with the same number is
            // replaced.
            string dstPath = TargetXPSPath.Remove(TargetXPSPath.LastIndexOf('\\'));
            dstPath = dstPath + "\\temp" + PageNumber.ToString() + ".xps";
            if (File.Exists(dstPath) == true)
                File.Delete(dstPath);
            // The stale copy is removed first because File.Copy without overwrite throws when the
            // target already exists.
            File.Copy(TargetXPSPath, dstPath);


            


           

            // Only the copy is edited; the XpsDocument on the source serves just to find the page
            // URI.
            System.IO.Packaging.Package pkg = System.IO.Packaging.Package.Open(dstPath);
            System.IO.Packaging.PackagePart fpP = pkg.GetPart(FPUri);

            System.IO.MemoryStream memStream = new MemoryStream();
            XmlWriter xmlWriter = XmlWriter.Create(memStream);
            // The first pass reads the copy's page part; the second pass reads the same part again
            // from its start, and finally the part is overwritten.
            XmlReader reader = XmlReader.Create(fpP.GetStream());
            bool bResource = false;
            List<FPElement> FPElementList = new List<FPElement>();
            List<IsNeedWrite> IsNeedWriteList = new List<IsNeedWrite>();
            int OldDepth = -1;
            int Element_number = 0;
            try
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            bool IsFixedPage = false;
                            if (reader.Name == "FixedPage") IsFixedPage = true;

                            int NowDepth = reader.Depth;

                            bool IsEmptyElement = reader.IsEmptyElement;                                       // Check "XmlNodeType.EndElement" Xml node

                            // Child ouf of ClipRect Check
                            if (OldDepth >= 0 && OldDepth >= NowDepth && !bResource)
                            {
                                // As in ClipXPSDocument, IsDeleteChild set to false means the leaf
                                // is not written.
                                bool IsDeleteChild = true;

                                if (FPElementList[OldDepth].Element == "Glyphs")
                                {
                                    Rect buff = GetGlyphsRect(FPElementList);

                                    double top = buff.Top;
                                    if (top < ClipRect_y) top = ClipRect_y;

                                    if (IsTextCutReduction)
                                    {
                                        // A glyph straddling the bottom cut is dropped from this
                                        // slice and drags newY up to its top, so the whole line is
                                        // written on the next slice instead of being split.
                                        if (bIsFirst == true && CutPoint_Bottom < ClipRect_y + ClipRect_Height && buff.Left <= ClipRect_Right && buff.Bottom >= CutPoint_Bottom)
                                        {
                                            IsDeleteChild = false;
                                            if (newY > top)
                                            {
                                                newY = top;
                                            }
                                        }
                                    }


                                    // Independently of reduction, text wholly above FrontCutPoint,
                                    // wholly below CutPoint_Bottom or starting right of the clip
                                    // rectangle is dropped. With FrontCutPoint 300 and
                                    // CutPoint_Bottom 600, a glyph spanning 250 to 290 is dropped,
                                    // and one spanning 590 to 602 is kept unless reduction removed
                                    // it.
                                    if (buff.Bottom < FrontCutPoint || buff.Top > CutPoint_Bottom || buff.Left > ClipRect_Right)
                                        IsDeleteChild = false;
                                }
                                else if (FPElementList[OldDepth].Element == "PolyLineSegment")
                                {
                                    // Line segments are dropped only when wholly outside the
                                    // vertical band and never move the cut.
                                    Rect buff = GetPolyLineRect(FPElementList);
                                    if (buff.Bottom < FrontCutPoint || buff.Top > CutPoint_Bottom)
                                        IsDeleteChild = false;
                                }
                                else if (FPElementList[OldDepth].Element == "ImageBrush")
                                {
                                    bool bDraw = true;
                                    if (FPElementList[OldDepth - 2].Element == "Path")
                                    {
                                        int DataIndex = GetAttributeIndex("Data", FPElementList[OldDepth - 2].Attributes);

                                        if (DataIndex < 0)
                                        {
                                            bDraw = false;
                                        }
                                        else if (FPElementList[OldDepth - 2].Attributes[DataIndex].value.Contains("{"))
                                        {
                                            bDraw = false;
                                        }
                                    }
                                    else
                                    {//paste image is error
                                        bDraw = false;
                                    }
                                    if (bDraw)
                                    {
                                        int TileMode = GetAttributeIndex("TileMode", FPElementList[OldDepth].Attributes);

                                        Rect buff = GetImageRect(FPElementList);

                                        double top = buff.Top;
                                        if (top < ClipRect_y) top = ClipRect_y;

                                        if (IsImageCutReduction)
                                        {
                                            // Same conditions as in GetXPSSizeEX; a qualifying
                                            // image is dropped from this slice and moves newY up.
                                            // When reduction is on but the image does not qualify,
                                            // it is explicitly kept before the range test below.
                                            if (bIsFirst && TileMode < 0
                                                && buff.Height < PageHeight * 0.4 
                                                && CutPoint_Bottom < ClipRect_y + ClipRect_Height
                                                && buff.Left <= ClipRect_Right
                                                && buff.Right >= ClipRect_Left
                                                && buff.Bottom >= CutPoint_Bottom)
                                            {
                                                if (!(buff.Top <= 0 && buff.Bottom >= FixedPageHeight))
                                                {
                                                    IsDeleteChild = false;
                                                    if (newY > top)
                                                    {
                                                        newY = top;
                                                    }                       
                                                }
                                            }
                                            else
                                                IsDeleteChild = true;
                                               
                                        }

                                        // Images are also dropped when wholly outside the band or
                                        // outside the clip rectangle's horizontal span.
                                        if (buff.Bottom < FrontCutPoint || buff.Top > CutPoint_Bottom || buff.Left > ClipRect_Right || buff.Right < ClipRect_Left)
                                            IsDeleteChild = false;
                                    }
                                }
                                else if (FPElementList[OldDepth].Element == "Path")
                                {
                                    if (IsEmptyElement)
                                    {
                                        int DataIndex = GetAttributeIndex("Data", FPElementList[OldDepth].Attributes);
                                        if (DataIndex >= 0)
                                        {
                                            // Paths are tested against the vertical band only and
                                            // never move the cut.
                                            Rect buff = GetPathDataRect(FPElementList);
                                            if (buff.Bottom < FrontCutPoint || buff.Top > CutPoint_Bottom)
                                                IsDeleteChild = false;
                                        }
                                    }
                                }

                                #region No Need Element of Write
                                if (IsDeleteChild == false)
                                {
                                    int iBuff = OldDepth;
                                    for (int i = IsNeedWriteList.Count - 1; i >= 0; i--)
                                    {
                                        if (IsNeedWriteList[i].Depth == iBuff)
                                        {
                                            IsNeedWrite inw = new IsNeedWrite(IsNeedWriteList[i]);
                                            inw.IsWrite = false;
                                            IsNeedWriteList.RemoveAt(i);
                                            IsNeedWriteList.Insert(i, inw);
                                            iBuff = iBuff - 1;
                                        }
                                        else
                                        {
                                            if (IsNeedWriteList[i].IsWrite)
                                            {
                                                break;

                                            }
                                        }
                                        if (IsNeedWriteList[i].Depth == NowDepth)
                                            break;

                                    }
                                }
                                #endregion

                                FPElementList.RemoveRange(NowDepth, (OldDepth - NowDepth + 1));
                            }


                            #region add Element List
                            IsNeedWriteList.Add(new IsNeedWrite(true, reader.Depth));

                            FPElement buffE = new FPElement();
                            buffE.Attributes = new List<FPAttribute>();
                            buffE.Element = reader.Name;
                            buffE.NameSpace = reader.NamespaceURI;

                            if (reader.Name == "Canvas.Resources" || reader.Name == "FixedPage.Resources")
                            {
                                if (!IsEmptyElement)
                                    bResource = true;
                            }


                            if (reader.HasAttributes)
                            {
                                while (reader.MoveToNextAttribute())
                                {
                                    FPAttribute buffAttribute = new FPAttribute(reader.Name, reader.Value);
                                    buffE.Attributes.Add(buffAttribute);

                                    if (IsFixedPage && reader.Name == "Height")
                                    {
                                        FixedPageHeight = Convert.ToDouble(reader.Value, _provider);
                                        // On a slice other than the first, if a full page from
                                        // CutPoint_Top would pass the bottom, this is the last
                                        // slice and nothing may move the cut. E.g. FixedPageHeight
                                        // 700, PageHeight 300 and CutPoint_Top 580: 880 > 700
                                        // turns reduction off.
                                        if (FrontCutPoint != 0 && CutPoint_Top + PageHeight > FixedPageHeight)
                                            bIsFirst = false;
                                    }
                                }
                            }

                            FPElementList.Add(buffE);
                            #endregion

                            Element_number++;
                            OldDepth = NowDepth;

                            //Empty Check(if Empty, delete Element)
                            if (IsEmptyElement)
                            {
                                if (bResource)
                                    FPElementList.RemoveAt(NowDepth);
                            }
                            break;

                        case XmlNodeType.EndElement:
                            if (bResource)
                                FPElementList.RemoveAt(reader.Depth);

                            if (reader.Name == "Canvas.Resources" || reader.Name == "FixedPage.Resources")
                            {
                                bResource = false;
                                OldDepth = -1;
                            }
                            break;
                        case XmlNodeType.Attribute:
                            break;
                        case XmlNodeType.Text:
                            break;
                        case XmlNodeType.Whitespace:
                            break;
                        case XmlNodeType.SignificantWhitespace:
                            break;

                    }
                }
               
            }
            catch (Exception)
            {
                // A first-pass failure releases the reader, the package on the copy and the source
                // document, then rethrows the exception.
                reader.Close();
                pkg.Close();
                doc.Close();
                throw;
            }                
            reader.Close();

            /***************************************************
             * 1. Read Open File
             * 2. Write New xml
             * 3. Save
             * ************************************************/
            reader = XmlReader.Create(fpP.GetStream());
            // The second pass recounts elements from zero so that each one finds its own write
            // flag.
            Element_number = 0;
            int drawChk = 0;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:

                        bool bFixedPage = (reader.Name == "FixedPage");

                        bool bIsEmptyElement = reader.IsEmptyElement;
                        string eName = reader.Name;
                        string nameSpace = reader.NamespaceURI;



                        if (IsNeedWriteList[Element_number].IsWrite)
                        {
                            if (eName.Contains(":"))
                            {
                                string[] tmp = eName.Split(':');
                                xmlWriter.WriteStartElement(tmp[1], nameSpace);
                            }
                            else if (eName == "FixedPage.Resources")
                            {
                                xmlWriter.WriteStartElement("Canvas.Resources", nameSpace);
                            }
                            else
                            {
                                xmlWriter.WriteStartElement(eName, nameSpace);
                            }


                            if (reader.HasAttributes)
                            {
                                while (reader.MoveToNextAttribute())
                                {

                                    if (IsNeedWriteList[Element_number].IsWrite)
                                        if (reader.Name != "xmlns" && reader.Name != "Name")
                                        {
                                            if (reader.Name.Contains(":"))
                                            {
                                                string[] tmp = reader.Name.Split(':');

                                                xmlWriter.WriteAttributeString(tmp[0], tmp[1], null, reader.Value);
                                            }
                                            else
                                            {
                                                string val = reader.Value;

                                                if (bFixedPage)
                                                {
                                                    if (reader.Name == "Height")
                                                    {
                                                        // The slice height is the band in page units,
                                                        // CutPoint_Bottom - CutPoint_Top, e.g. 600 - 300 =
                                                        // 300; the width is ClipRect_Width.
                                                        val = (CutPoint_Bottom - CutPoint_Top).ToString(_CultureInfo_us);
                                                    }
                                                    else if (reader.Name == "Width")
                                                    {
                                                        val = ClipRect_Width.ToString(_CultureInfo_us);
                                                    }

                                                }
                                                xmlWriter.WriteAttributeString(reader.Name, val);
                                            }

                                        }
                                }
                            }
                        }

                        if (bIsEmptyElement)
                        {
                            if (IsNeedWriteList[Element_number].IsWrite)
                                xmlWriter.WriteEndElement();
                        }
                        else if (!IsNeedWriteList[Element_number].IsWrite)
                        {
                            drawChk++;
                        }

                        if (bFixedPage)
                        {
                            xmlWriter.WriteStartElement("Canvas", nameSpace);
                            // Shifts the content left by ClipRect_x and up by CutPoint_Top, so the
                            // band's top edge sits at y 0 of the new page; unlike ClipXPSDocument,
                            // no Clip is written.
                            xmlWriter.WriteAttributeString("RenderTransform", "1,0,0,1," + (-ClipRect_x).ToString(_CultureInfo_us) + "," + (-CutPoint_Top).ToString(_CultureInfo_us));
                        }


                        Element_number++;
                        break;
                    case XmlNodeType.EndElement:
                        // Unlike ClipXPSDocument, FixedPage's end tag gets no extra
                        // WriteEndElement here.
                        if (drawChk > 0)
                            drawChk--;
                        else
                            xmlWriter.WriteEndElement();

                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Text:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.SignificantWhitespace:
                        break;
                }
            }      
            reader.Close();
            xmlWriter.Close();



            #region FixedPage.fpage overwrite
            // The page part is overwritten in place: rewind, copy the new XAML, then SetLength
            // trims the stream so no bytes of a longer old page remain at its end.
            System.IO.Stream ss = fpP.GetStream();
            ss.Seek(0, SeekOrigin.Begin);

            memStream.Seek(0, SeekOrigin.Begin);
            CopyStream(memStream, ss);
            ss.SetLength(memStream.Length);
            #endregion
            ss.Close();
            memStream.Close();

            pkg.Close();
            doc.Close();
            // newY * ratio is the next slice's start in the caller's units; it equals
            // CutPoint_Bottom * ratio unless an element straddling the cut moved it up.
            return newY * ratio;
        }
        /// <summary>
        /// Builds a new one-page XPS file whose page is ImageWidth by ImageHeight and is filled by
        /// the image: the image bytes go into a part typed as JPEG, and the page holds a rectangle
        /// Path filled by an ImageBrush pointing at that part. Returns true whenever it finishes.
        /// </summary>
        public bool CreateXPSFromImage(string TargetImagePath, double ImageWidth, double ImageHeight, double dpiX, double dpiY, string OutputFilePath)
        {
            bool res = true;

            // FileMode.Create replaces any existing file at OutputFilePath.
            System.IO.Packaging.Package pkg = System.IO.Packaging.Package.Open(OutputFilePath, System.IO.FileMode.Create);
            XpsDocument doc = new XpsDocument(pkg);

            IXpsFixedDocumentSequenceWriter fixedDocSeqWriter = doc.AddFixedDocumentSequence();
            IXpsFixedDocumentWriter fixedDocWriter = fixedDocSeqWriter.AddFixedDocument();
            IXpsFixedPageWriter fixedPageWriter = fixedDocWriter.AddFixedPage();

            // Add an image to the package
            XpsImage imageWriter = fixedPageWriter.AddImage(XpsImageType.JpegImageType);
            // The file is copied byte for byte with no decoding, so the part holds whatever the
            // file contains under the JPEG type.
            FileStream imageStreamSource = new FileStream(TargetImagePath, FileMode.Open, FileAccess.Read);
            CopyStream(imageStreamSource, imageWriter.GetStream());
            imageStreamSource.Close();

            // Write the actual XPS document 
            // XML into the fixed page part.

            fixedPageWriter.XmlWriter.WriteStartElement("FixedPage");
            // The page size equals the image size taken as page units, formatted with the en-US
            // number format.
            fixedPageWriter.XmlWriter.WriteAttributeString("Width", ImageWidth.ToString(_provider));
            fixedPageWriter.XmlWriter.WriteAttributeString("Height", ImageHeight.ToString(_provider));
            // Declares the XPS namespace as the default namespace of the page.
            fixedPageWriter.XmlWriter.WriteAttributeString("xmlns", @"http://schemas.microsoft.com/xps/2005/06");
            fixedPageWriter.XmlWriter.WriteAttributeString("xml:lang", "en-US");

            fixedPageWriter.XmlWriter.WriteStartElement("Path");
            // A closed rectangle covering the whole page; for 800 by 600 it is "M 0,0 L 0,600
            // 800,600 800,0 z".
            fixedPageWriter.XmlWriter.WriteAttributeString("Data", "M 0,0 L 0," + ImageHeight.ToString(_provider) + " " + ImageWidth.ToString(_provider) + "," + ImageHeight.ToString(_provider) + " " + ImageWidth.ToString(_provider) + ",0 z");
            fixedPageWriter.XmlWriter.WriteStartElement("Path.Fill");
            fixedPageWriter.XmlWriter.WriteStartElement("ImageBrush");
            // ImageSource is the URI that AddImage gave the image part.
            fixedPageWriter.XmlWriter.WriteAttributeString("ImageSource", imageWriter.Uri.ToString());
            // Viewbox is the image's extent in 1/96-inch units, pixels * 96 / dpi, so a
            // 1920-pixel-wide image at 192 dpi gives 960; Viewport stretches it over the full
            // page.
            fixedPageWriter.XmlWriter.WriteAttributeString("Viewbox", "0,0," + (ImageWidth * 96d / dpiX).ToString(_provider) + "," + (ImageHeight * 96d / dpiY).ToString(_provider));
            fixedPageWriter.XmlWriter.WriteAttributeString("TileMode", "None");
            fixedPageWriter.XmlWriter.WriteAttributeString("ViewboxUnits", "Absolute");
            fixedPageWriter.XmlWriter.WriteAttributeString("ViewportUnits", "Absolute");
            fixedPageWriter.XmlWriter.WriteAttributeString("Viewport", "0,0," + ImageWidth.ToString(_provider) + "," + ImageHeight.ToString(_provider));
            fixedPageWriter.XmlWriter.WriteEndElement();
            fixedPageWriter.XmlWriter.WriteEndElement();
            fixedPageWriter.XmlWriter.WriteEndElement();
            fixedPageWriter.XmlWriter.WriteEndElement();

            // Commit the changes to the parts and close the document.
            fixedPageWriter.Commit();

            // Commits run from the page up through the document to the sequence, each finishing
            // before its parent, and then the document and package are closed.
            fixedDocWriter.Commit();
            fixedDocSeqWriter.Commit();
            doc.Close();
            pkg.Close();

            return res;
        }
        /// <summary>
        /// Merges all pages into one tall first page: the first page's content and each later
        /// page's content are placed in Canvases stacked at multiples of the first page's height.
        /// When the file is missing or its first document has one page or none, nothing changes and
        /// true is still returned. Afterwards the package holds one page part at the first page's
        /// URI, a relationships part listing every collected resource as required, and one new
        /// fixed document pointing at it.
        /// </summary>
        public bool CombineFixedPage(string TargetXPSPath)
        {
            bool res = true;
            List<Uri> FDUris = new List<Uri>();
            List<Uri> FPUris = new List<Uri>();
            List<Uri> resouceUris = new List<Uri>();
            double ClipRect_Height = 0;
            // Page count of the first document only; it sets the merged page height, while FPUris
            // collects pages from every document.
            int iPageCount = 0;

            bool bCan = true;
            if (File.Exists(TargetXPSPath))
            {

                XpsDocument xpsDoc = new XpsDocument(TargetXPSPath, FileAccess.Read);
                // The check looks at the first document's page count only.
                if (xpsDoc.FixedDocumentSequenceReader.FixedDocuments[0].FixedPages.Count <= 1)
                {
                    bCan = false;
                }
                else
                {
                    iPageCount = xpsDoc.FixedDocumentSequenceReader.FixedDocuments[0].FixedPages.Count;
                    IXpsFixedDocumentSequenceReader fixedSequenceReader = xpsDoc.FixedDocumentSequenceReader;

                    for (int docC = 0; docC < fixedSequenceReader.FixedDocuments.Count; docC++)
                    {
                        IXpsFixedDocumentReader fixedDocumentReader = fixedSequenceReader.FixedDocuments[docC];
                        FDUris.Add(fixedDocumentReader.Uri);

                        for (int pageC = 0; pageC < fixedDocumentReader.FixedPages.Count; pageC++)
                        {
                            IXpsFixedPageReader fixedPageReader = fixedDocumentReader.FixedPages[pageC];
                            FPUris.Add(fixedPageReader.Uri);

                            // Resources of every page are collected so the merged page can declare
                            // them all; a resource shared by several pages is added once per page.
                            foreach (XpsImage img in fixedPageReader.Images)
                            {
                                resouceUris.Add(img.Uri);
                            }

                            foreach (XpsFont font in fixedPageReader.Fonts)
                            {
                                resouceUris.Add(font.Uri);
                            }
                            foreach (XpsResourceDictionary rd in fixedPageReader.ResourceDictionaries)
                            {
                                resouceUris.Add(rd.Uri);
                            }
                            foreach (XpsColorContext cc in fixedPageReader.ColorContexts)
                            {
                                resouceUris.Add(cc.Uri);
                            }
                        }
                    }
                }
                // The reader is closed before the package is opened for writing on the same file.
                xpsDoc.Close();
            }
            else
            {
                bCan = false;
            }


            if (bCan)
            {
                System.IO.Packaging.Package pkg = System.IO.Packaging.Package.Open(TargetXPSPath);
                // Only the first page is streamed directly; the others are spliced in when its
                // FixedPage end tag is reached.
                System.IO.Packaging.PackagePart fp1P = pkg.GetPart(FPUris[0]);


                System.IO.MemoryStream memStream = new MemoryStream();
                XmlReader reader = XmlReader.Create(fp1P.GetStream());
                XmlWriter xmlWriter = XmlWriter.Create(memStream);
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            bool IsFixedPage = false;
                            if (reader.Name == "FixedPage")
                                IsFixedPage = true;

                            bool IsEmptyElement = reader.IsEmptyElement;

                            string eName = reader.Name;
                            string nameSpace = reader.NamespaceURI;
                            // Names and attributes follow the same rules as the other streaming
                            // copies: prefixes resolved through the namespace, FixedPage.Resources
                            // renamed to Canvas.Resources, xmlns and Name attributes left out.
                            if (eName.Contains(":"))
                            {
                                string[] tmp = eName.Split(':');
                                xmlWriter.WriteStartElement(tmp[1], nameSpace);
                            }
                            else if (eName == "FixedPage.Resources")
                            {
                                xmlWriter.WriteStartElement("Canvas.Resources", nameSpace);
                            }
                            else
                            {
                                xmlWriter.WriteStartElement(eName, nameSpace);
                            }
                            if (reader.HasAttributes)
                            {
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name != "xmlns" && reader.Name != "Name")
                                    {
                                        if (reader.Name.Contains(":"))
                                        {
                                            string[] tmp = reader.Name.Split(':');

                                            xmlWriter.WriteAttributeString(tmp[0], tmp[1], null, reader.Value);
                                        }
                                        else
                                        {
                                            string val = reader.Value;
                                            // Every page is given the first page's height, so the
                                            // merged page is that height times the page count:
                                            // Height 1000 with 3 pages becomes 3000.
                                            if (IsFixedPage && reader.Name == "Height")
                                            {
                                                ClipRect_Height = Convert.ToDouble(reader.Value, _provider);

                                                double dbuff = ClipRect_Height * iPageCount;
                                                val = dbuff.ToString(_provider);
                                            }

                                            xmlWriter.WriteAttributeString(reader.Name, val);
                                        }
                                    }


                                }
                            }

                            if (IsEmptyElement)
                            {
                                xmlWriter.WriteEndElement();
                            }

                            // The first page's children go into a Canvas with no transform, so
                            // they stay at y 0.
                            if (IsFixedPage)
                            {
                                xmlWriter.WriteStartElement("Canvas", nameSpace);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // At the first page's end its Canvas is closed and every later page is
                            // copied in before FixedPage itself is closed below.
                            if (reader.Name == "FixedPage")
                            {
                                xmlWriter.WriteEndElement();


                                // Pages are appended in the order FPUris collected them, document
                                // by document; the index i also sets each page's vertical offset.
                                for (int i = 1; i < FPUris.Count; i++)
                                {
                                    System.IO.Packaging.PackagePart fp2P = pkg.GetPart(FPUris[i]);


                                    XmlReader reader2 = XmlReader.Create(fp2P.GetStream());
                                    while (reader2.Read())
                                    {
                                        switch (reader2.NodeType)
                                        {
                                            case XmlNodeType.Element:
                                                bool IsFixedPage2 = (reader2.Name == "FixedPage");

                                                bool IsEmptyElement2 = reader2.IsEmptyElement;

                                                string nameSpace2 = reader2.NamespaceURI;
                                                // A later page's FixedPage element becomes a Canvas
                                                // shifted down by the first page's height times its
                                                // index, 1000 and 2000 for pages 2 and 3 of
                                                // 1000-high pages. That page's own FixedPage
                                                // attributes are not copied, and the namespace comes
                                                // from the outer reader, positioned on the first
                                                // page's FixedPage end tag.
                                                if (IsFixedPage2)
                                                {
                                                    xmlWriter.WriteStartElement("Canvas", reader.NamespaceURI);
                                                    xmlWriter.WriteAttributeString("RenderTransform", "1,0,0,1,0," + (ClipRect_Height * i).ToString(_CultureInfo_us));

                                                }
                                                else
                                                {

                                                    string eName2 = reader2.Name;
                                                    if (eName2.Contains(":"))
                                                    {
                                                        string[] tmp = eName2.Split(':');
                                                        xmlWriter.WriteStartElement(tmp[1], nameSpace2);
                                                    }
                                                    else if (eName2 == "FixedPage.Resources")
                                                    {
                                                        xmlWriter.WriteStartElement("Canvas.Resources", nameSpace2);
                                                    }
                                                    else
                                                    {
                                                        xmlWriter.WriteStartElement(eName2, nameSpace2);
                                                    }

                                                    if (reader2.HasAttributes)
                                                    {
                                                        while (reader2.MoveToNextAttribute())
                                                        {
                                                            if (reader2.Name != "xmlns" && reader2.Name != "Name")
                                                            {
                                                                if (reader2.Name.Contains(":"))
                                                                {
                                                                    string[] tmp = reader2.Name.Split(':');

                                                                    xmlWriter.WriteAttributeString(tmp[0], tmp[1], null, reader2.Value);
                                                                }
                                                                else
                                                                {
                                                                    string val = reader2.Value;
                                                                    xmlWriter.WriteAttributeString(reader2.Name, val);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    if (IsEmptyElement2)
                                                    {
                                                        xmlWriter.WriteEndElement();
                                                    }

                                                }
                                                break;
                                            // Every end tag in a later page closes one written
                                            // element; its FixedPage end tag closes that page's
                                            // Canvas.
                                            case XmlNodeType.EndElement:
                                                xmlWriter.WriteEndElement();
                                                break;
                                            case XmlNodeType.Attribute:
                                                break;
                                            case XmlNodeType.Text:
                                                break;
                                            case XmlNodeType.Whitespace:
                                                break;
                                            case XmlNodeType.SignificantWhitespace:
                                                break;


                                        }
                                    }
                                    reader2.Close();

                                }
                            }
                            // Closes the element whose end tag the outer reader reports; for
                            // FixedPage this runs after all spliced pages.
                            xmlWriter.WriteEndElement();
                            break;
                        case XmlNodeType.Attribute:
                            break;
                        case XmlNodeType.Text:
                            break;
                        case XmlNodeType.Whitespace:
                            break;
                        case XmlNodeType.SignificantWhitespace:
                            break;
                    }
                }

                reader.Close();
                xmlWriter.Close();


                // All page parts are deleted, and the first URI is recreated with the fixed-page
                // content type and filled with the merged XAML from memStream rewound to 0.
                for (int i = 0; i < FPUris.Count; i++)
                {
                    pkg.DeletePart(FPUris[i]);
                }
                System.IO.Packaging.PackagePart fp3P = pkg.CreatePart(FPUris[0], "application/vnd.ms-package.xps-fixedpage+xml", System.IO.Packaging.CompressionOption.Fast);
                memStream.Seek(0, SeekOrigin.Begin);
                CopyStream(memStream, fp3P.GetStream());
                memStream.Close();


                //FixedPage.rels

                string relsPath = GetRelsPath(FPUris[0]);
                // The merged page's relationships part is built from scratch under the name
                // GetRelsPath derives, rather than copied.
                Uri targetSRelsUri = System.IO.Packaging.PackUriHelper.CreatePartUri(new Uri(relsPath, UriKind.Relative));

                System.IO.Packaging.PackagePart fp3Rels = pkg.CreatePart(targetSRelsUri, "application/vnd.openxmlformats-package.relationships+xml");
                MemoryStream memStream2 = new MemoryStream();
                XmlWriter relsWriter = XmlWriter.Create(memStream2);
                int rCount = 0;
                // One required-resource relationship per collected URI, with Ids R0, R1, and so on
                // in collection order.
                relsWriter.WriteStartElement("Relationships", "http://schemas.openxmlformats.org/package/2006/relationships");
                for (int i = 0; i < resouceUris.Count; i++)
                {
                    relsWriter.WriteStartElement("Relationship");
                    relsWriter.WriteAttributeString("Target", resouceUris[i].ToString());
                    relsWriter.WriteAttributeString("Id", "R" + rCount.ToString());
                    relsWriter.WriteAttributeString("Type", @"http://schemas.microsoft.com/xps/2005/06/required-resource");
                    relsWriter.WriteEndElement();
                    rCount++;
                }
                relsWriter.WriteEndElement();
                relsWriter.Close();


                memStream2.Seek(0, SeekOrigin.Begin);
                CopyStream(memStream2, fp3Rels.GetStream());

                memStream2.Close();


                /******************************/

                for (int i = 0; i < FDUris.Count; i++)
                {
                    // Every fixed document part is deleted; right after the first one goes, a
                    // fresh FixedDocument listing only the merged page is created at the path
                    // AddFixedDocument uses.
                    pkg.DeletePart(FDUris[i]);
                    if (i == 0)
                    {
                        AddFixedDocument(pkg, FPUris[0]);
                    }
                }

                pkg.Close();
            }
            return res;
        }


        #region Test
        public void SampleMethod()
        {

        }

        #endregion

        //method
        #region Method
        private static void CopyStream(System.IO.Stream source, System.IO.Stream target)
        {
            // Simple copy stream algorithm for ZIP archive items.
            const int bufSize = 0x100000;
            // Copies through a 1 MiB (0x100000-byte) buffer until Read returns 0. Neither stream
            // is rewound or closed here, so callers seek MemoryStreams to 0 before copying and
            // close both afterwards.
            byte[] buf = new byte[bufSize];
            int bytesRead = 0;

            while ((bytesRead = source.Read(buf, 0, bufSize)) > 0)
            {

                target.Write(buf, 0, bytesRead);

            }
        }

        

        /// <summary>
        /// Builds the packaging relationships name for a part by inserting "_rels/" after the last
        /// slash and appending ".rels", so /Documents/1/Pages/1.fpage becomes
        /// /Documents/1/Pages/_rels/1.fpage.rels. A URI without a slash gets "_rels/" at the front.
        /// </summary>
        private string GetRelsPath(Uri TargetPath)
        {
            string ret = null;
            string buff;
            buff = TargetPath.ToString();

            int i = buff.LastIndexOf("/");

            ret = buff.Insert(i + 1, "_rels/");
            ret = ret + ".rels";
            return ret;
        }
        /// <summary>
        /// Bounding box of the coordinate pairs in a path-data string: tokens are split on spaces,
        /// each token holding a comma is read as x,y and grows the box, and command letters are
        /// passed over. For "M 10,20 L 5,40" the box is X 5, Y 20, width 5, height 20. With no pair
        /// the zero Rect at the origin is returned. Pairs must stand apart from command letters, or
        /// the number parse throws.
        /// </summary>
        private Rect GetRectFromPathData(String strPathData)
        {
            Rect ret = new Rect();
            bool bFirst = true;

            {
                String[] tmp = strPathData.Split(' ');

                for (int i = 0; i < tmp.Length; i++)
                {
                    if (tmp[i].Contains(","))
                    {
                        String[] tmp2 = tmp[i].Split(',');
                        double x = Convert.ToDouble(tmp2[0], _provider);
                        double y = Convert.ToDouble(tmp2[1], _provider);

                        if (bFirst)
                        {
                            ret.X = x;
                            ret.Width = 0;
                            ret.Y = y;
                            ret.Height = 0;
                            bFirst = false;
                        }
                        else
                        {
                            // Growing leftward or upward recomputes Width or Height from the fixed
                            // far edge before moving X or Y, so neither goes negative, which Rect
                            // would reject.
                            if (ret.Left > x)
                            {
                                ret.Width = ret.Right - x;
                                ret.X = x;
                            }
                            else if (ret.Right < x)
                            {
                                ret.Width = x - ret.Left;
                            }

                            if (ret.Top > y)
                            {
                                ret.Height = ret.Bottom - y;
                                ret.Y = y;
                            }
                            else if (ret.Bottom < y)
                            {
                                ret.Height = y - ret.Top;
                            }
                        }
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Box of the image whose ImageBrush is the last stack entry, in page coordinates. Index 0,
        /// the FixedPage, is skipped; each level above the leaf contributes its transform, and at
        /// the leaf the Data of the Path two levels up is measured and mapped through them.
        /// </summary>
        private Rect GetImageRect(List<FPElement> TargetList)
        {
            Rect rec = new Rect();

            List<LayoutInfo> lli = new List<LayoutInfo>();

            

            for (int index = 1; index < TargetList.Count; index++)
            {
                LayoutInfo li_Path = new LayoutInfo(new Rect(), 1, 0, 0);
                // Every level except the leaf only contributes a transform; the leaf is measured
                // only when it is an ImageBrush two levels below a Path, otherwise the zero Rect
                // is returned.
                if(index != TargetList.Count -1)
                {
                    for (int i = 0; i < TargetList[index].Attributes.Count; i++)
                    {
                        if(TargetList[index].Attributes[i].Name =="RenderTransform" || TargetList[index].Attributes[i].Name == "Transform")
                        {
                            // The matrix string m11,m12,m21,m22,offsetX,offsetY is reduced to a
                            // uniform scale, taken only when m11 and m22 are the same text, plus
                            // the two offsets; rotation, skew and unequal scales are ignored. The
                            // value must be a literal six-number matrix.
                            String[] dataBuff = TargetList[index].Attributes[i].value.Split(',');

                            if (dataBuff[0] == dataBuff[3])
                                li_Path.Ratio = Convert.ToDouble(dataBuff[0], _provider);

                            li_Path.OffsetX = Convert.ToDouble(dataBuff[4], _provider);
                            li_Path.OffsetY = Convert.ToDouble(dataBuff[5], _provider);
                        }
                    }
                    
                }
                else if(TargetList[index].Element == "ImageBrush" && TargetList[index - 2].Element == "Path")
                {
                    int li_Data = GetAttributeIndex("Data", TargetList[index - 2].Attributes);
                    if (li_Data >= 0)
                    {
                        rec = GetRectFromPathData(TargetList[index - 2].Attributes[li_Data].value);

                        // Transforms are applied innermost first: under a Canvas at scale 2 with
                        // offset (10, 20), the Path rectangle (5, 5, 10, 10) becomes (20, 30, 20,
                        // 20).
                        for (int i = lli.Count - 1; i >= 0; i--)
                        {
                            rec.X = rec.X * lli[i].Ratio + lli[i].OffsetX;
                            rec.Y = rec.Y * lli[i].Ratio + lli[i].OffsetY;
                            rec.Width = rec.Width * lli[i].Ratio;
                            rec.Height = rec.Height * lli[i].Ratio;
                        }

                    }

                }


               
                // Every level adds an entry, identity when it has no transform, so entries follow
                // the stack levels.
                lli.Add(li_Path);
            }

            return rec;
        }
        /// <summary>
        /// Box of a PolyLineSegment leaf whose parent is a PathFigure: it starts from the figure's
        /// StartPoint, grows with each x,y pair in Points and then goes through the ancestors'
        /// transforms. Without StartPoint the box stays the zero Rect before transforming; for any
        /// other leaf the zero Rect is returned.
        /// </summary>
        private Rect GetPolyLineRect(List<FPElement> TargetList)
        {
            Rect rec = new Rect();

            List<LayoutInfo> lli = new List<LayoutInfo>();
            for (int index = 1; index < TargetList.Count; index++)
            {
                LayoutInfo li_Path = new LayoutInfo(new Rect(), 1, 0, 0);
                if (index != TargetList.Count - 1)
                {
                    for (int i = 0; i < TargetList[index].Attributes.Count; i++)
                    {
                        if (TargetList[index].Attributes[i].Name == "RenderTransform" || TargetList[index].Attributes[i].Name == "Transform")
                        {
                            String[] dataBuff = TargetList[index].Attributes[i].value.Split(',');

                            if (dataBuff[0] == dataBuff[3])
                                li_Path.Ratio = Convert.ToDouble(dataBuff[0], _provider);

                            li_Path.OffsetX = Convert.ToDouble(dataBuff[4], _provider);
                            li_Path.OffsetY = Convert.ToDouble(dataBuff[5], _provider);
                        }

                    }

                }
                else if (TargetList[index].Element == "PolyLineSegment" && TargetList[index - 1].Element == "PathFigure")
                {
                    int StartPoint_i = GetAttributeIndex("StartPoint", TargetList[index - 1].Attributes);
                    int Points_i = GetAttributeIndex("Points", TargetList[index].Attributes);
                    if(StartPoint_i >= 0)
                    {
                        String[] Buff = TargetList[index - 1].Attributes[StartPoint_i].value.Split(',');
                        rec.X = Convert.ToDouble(Buff[0], _provider);
                        rec.Width = 0;
                        rec.Y = Convert.ToDouble(Buff[1], _provider);
                        rec.Height =0;

                        // Points is read as space-separated x,y pairs; the segment needs a Points
                        // attribute.
                        Buff = TargetList[index].Attributes[Points_i].value.Split(' ');
                        for(int i=0;i<Buff.Length;i++)
                        {
                            if(Buff[i].Contains(","))
                            {
                                String[] tmp2 = Buff[i].Split(',');
                                double dBuff = Convert.ToDouble(tmp2[0], _provider);
                                double dBuff2 = Convert.ToDouble(tmp2[1], _provider);
                                if (rec.Left > dBuff)
                                {
                                    rec.Width = rec.Right - dBuff;
                                    rec.X = dBuff;
                                }
                                else if (rec.Right < dBuff)
                                {
                                    rec.Width = dBuff - rec.Left;
                                }

                                if (rec.Top > dBuff2)
                                {
                                    rec.Height = rec.Bottom - dBuff2;
                                    rec.Y = dBuff2;
                                }
                                else if (rec.Bottom < dBuff2)
                                {
                                    rec.Height = dBuff2 - rec.Top;
                                }
                            }
                        }
                    }
                    for(int i = lli.Count -1; i >= 0; i--)
                    {
                        rec.X = rec.X * lli[i].Ratio + lli[i].OffsetX;
                        rec.Y = rec.Y * lli[i].Ratio + lli[i].OffsetY;
                        rec.Width = rec.Width * lli[i].Ratio;
                        rec.Height = rec.Height * lli[i].Ratio;                    
                    }
                   
                }


                lli.Add(li_Path);
            }

            return rec;
        }
        /// <summary>
        /// Box of a Path leaf from its Data coordinates, mapped through its own RenderTransform and
        /// the ancestors' transforms; any other leaf yields the zero Rect.
        /// </summary>
        private Rect GetPathDataRect(List<FPElement> TargetList)
        {
            Rect rec = new Rect();
            List<LayoutInfo> lli = new List<LayoutInfo>();
            for (int index = 1; index < TargetList.Count; index++)
            {
                LayoutInfo li_Path = new LayoutInfo(new Rect(), 1, 0, 0);
                if (index != TargetList.Count - 1)
                {
                    for (int i = 0; i < TargetList[index].Attributes.Count; i++)
                    {
                        if (TargetList[index].Attributes[i].Name == "RenderTransform" || TargetList[index].Attributes[i].Name == "Transform")
                        {
                            String[] dataBuff = TargetList[index].Attributes[i].value.Split(',');

                            if (dataBuff[0] == dataBuff[3])
                                li_Path.Ratio = Convert.ToDouble(dataBuff[0], _provider);

                            li_Path.OffsetX = Convert.ToDouble(dataBuff[4], _provider);
                            li_Path.OffsetY = Convert.ToDouble(dataBuff[5], _provider);
                        }
                    }

                }
                else if (TargetList[index].Element == "Path")
                {
                    int RenderTransform_i = GetAttributeIndex("RenderTransform", TargetList[index].Attributes);
                    if(RenderTransform_i > 0)
                    {
                        String[] buff = TargetList[index].Attributes[RenderTransform_i].value.Split(',');

                        if (buff[0] == buff[3])
                            li_Path.Ratio = Convert.ToDouble(buff[0], _provider);
                        
                        li_Path.OffsetX = Convert.ToDouble(buff[4], _provider);
                        li_Path.OffsetY = Convert.ToDouble(buff[5], _provider);
                        // Pushing the Path's own transform last makes the reverse loop apply it
                        // first, before any ancestor's.
                        lli.Add(li_Path);
                    }
                     
                    int Data_i = GetAttributeIndex("Data", TargetList[index].Attributes);
                    if (Data_i >= 0)
                    {
                        rec = GetRectFromPathData(TargetList[index].Attributes[Data_i].value);

                        for (int i = lli.Count - 1; i >= 0; i--)
                        {
                            rec.X = rec.X * lli[i].Ratio + lli[i].OffsetX;
                            rec.Y = rec.Y * lli[i].Ratio + lli[i].OffsetY;
                            rec.Width = rec.Width * lli[i].Ratio;
                            rec.Height = rec.Height * lli[i].Ratio;
                        }

                    }
                }


                lli.Add(li_Path);       
            }

            return rec;
        }
        /// <summary>
        /// Approximate text box for a Glyphs leaf: x from OriginX, baseline y from OriginY and
        /// height from FontRenderingEmSize, all mapped through the transforms, with width left at
        /// 0. The box is then raised by its height so it spans from one em above the baseline down
        /// to the baseline, and 2 units are added below. With no transforms, OriginY 100 and size
        /// 12 give Y 88 and height 14, covering 88 to 102.
        /// </summary>
        private Rect GetGlyphsRect(List<FPElement> TargetList)
        {
            Rect rec = new Rect();

            List<LayoutInfo> lli = new List<LayoutInfo>();
            for (int index = 1; index < TargetList.Count; index++)
            {
                LayoutInfo li_Path = new LayoutInfo(new Rect(), 1, 0, 0);
                if (index != TargetList.Count - 1)
                {
                    for (int i = 0; i < TargetList[index].Attributes.Count; i++)
                    {
                        if (TargetList[index].Attributes[i].Name == "RenderTransform" || TargetList[index].Attributes[i].Name == "Transform")
                        {
                            String[] dataBuff = TargetList[index].Attributes[i].value.Split(',');

                            if (dataBuff[0] == dataBuff[3])
                                li_Path.Ratio = Convert.ToDouble(dataBuff[0], _provider);

                            li_Path.OffsetX = Convert.ToDouble(dataBuff[4], _provider);
                            li_Path.OffsetY = Convert.ToDouble(dataBuff[5], _provider);
                        }
                    }

                }
                else if (TargetList[index].Element == "Glyphs")
                {
                    // The Glyphs' own RenderTransform is pushed last, so it is applied before the
                    // ancestors' transforms.
                    int RenderTransform_i = GetAttributeIndex("RenderTransform", TargetList[index].Attributes);
                    if (RenderTransform_i > 0)
                    {
                        String[] buff = TargetList[index].Attributes[RenderTransform_i].value.Split(',');

                        if (buff[0] == buff[3])
                            li_Path.Ratio = Convert.ToDouble(buff[0], _provider);

                        li_Path.OffsetX = Convert.ToDouble(buff[4], _provider);
                        li_Path.OffsetY = Convert.ToDouble(buff[5], _provider);
                        lli.Add(li_Path);
                    }

                    // A missing OriginX or OriginY leaves that coordinate at 0, and a missing
                    // FontRenderingEmSize leaves the height at 0 before the final 2 is added.
                    int OriginX_i = GetAttributeIndex("OriginX", TargetList[index].Attributes);
                    if (OriginX_i >= 0)
                    {
                        rec.X = Convert.ToDouble(TargetList[index].Attributes[OriginX_i].value, _provider);
                    }

                    int OriginY_i = GetAttributeIndex("OriginY", TargetList[index].Attributes);
                    int FSize_i = GetAttributeIndex("FontRenderingEmSize", TargetList[index].Attributes);
                    if (OriginY_i >= 0)
                    {
                        rec.Y = Convert.ToDouble(TargetList[index].Attributes[OriginY_i].value, _provider);                        
                    }
                    if (FSize_i >= 0)
                    {
                        rec.Height = Convert.ToDouble(TargetList[index].Attributes[FSize_i].value, _provider);
                    }

                    for (int i = lli.Count - 1; i >= 0; i--)
                    {
                        rec.X = rec.X * lli[i].Ratio + lli[i].OffsetX;
                        rec.Y = rec.Y * lli[i].Ratio + lli[i].OffsetY;
                        rec.Width = rec.Width * lli[i].Ratio;
                        rec.Height = rec.Height * lli[i].Ratio;
                    }
                    rec.Y = rec.Y - rec.Height;

                }


                lli.Add(li_Path);
            }
                rec.Height = rec.Height + 2;
            return rec;
        }
        
        /// <summary>
        /// Linear search for the first attribute whose name, prefix included, matches exactly;
        /// returns its index, or -1 when absent.
        /// </summary>
        private int GetAttributeIndex(string TargetAttribute, List<FPAttribute> TargetList)
        {
            int TargetChildDepth = -1;
            for (int i = 0; i < TargetList.Count; i++)
            {
                if (TargetList[i].Name == TargetAttribute)
                {
                    TargetChildDepth = i;
                    break;
                }
            }
            return TargetChildDepth;
        }
        

        /// <summary>
        /// Writes start tags with filtered attributes for the stack entries WriteDepth_Start
        /// through WriteDepth_End inclusive, leaving every one open for the caller to close. It
        /// uses the same renames and attribute rules as the streaming copies, and with IsFixedPage
        /// true every written Width and Height becomes the clip rectangle's size.
        /// </summary>
        private void WriteElementForClip(XmlWriter xmlWriter, List<FPElement> FPElementList, int WriteDepth_Start, int WriteDepth_End, Rect ClipRect, bool IsFixedPage)
        {
            for (int writeNum = WriteDepth_Start; writeNum < WriteDepth_End + 1; writeNum++)
            {
                if (FPElementList[writeNum].Element.Contains(":"))
                {
                    string[] tmp = FPElementList[writeNum].Element.Split(':');
                    xmlWriter.WriteStartElement(tmp[1], FPElementList[writeNum].NameSpace);
                }
                else if(FPElementList[writeNum].Element == "FixedPage.Resources")
                {
                    xmlWriter.WriteStartElement("Canvas.Resources", FPElementList[writeNum].NameSpace);
                }
                else
                {
                    xmlWriter.WriteStartElement(FPElementList[writeNum].Element, FPElementList[writeNum].NameSpace);
                }


                for (int i = 0; i < FPElementList[writeNum].Attributes.Count; i++)
                {
                    if (FPElementList[writeNum].Attributes[i].Name != "xmlns" && FPElementList[writeNum].Attributes[i].Name != "Name")
                    {
                        if (FPElementList[writeNum].Attributes[i].Name.Contains(":"))
                        {
                            string[] tmp = FPElementList[writeNum].Attributes[i].Name.Split(':');
                            xmlWriter.WriteAttributeString(tmp[0], tmp[1], null, FPElementList[writeNum].Attributes[i].value);
                        }
                        else
                        {
                            string val = FPElementList[writeNum].Attributes[i].value;
                            if (IsFixedPage)
                            {
                                if (FPElementList[writeNum].Attributes[i].Name == "Height")
                                {
                                    val = ClipRect.Height.ToString(_CultureInfo_us);
                                }
                                else if (FPElementList[writeNum].Attributes[i].Name == "Width")
                                {
                                    val = ClipRect.Width.ToString(_CultureInfo_us);
                                }

                            }
                            xmlWriter.WriteAttributeString(FPElementList[writeNum].Attributes[i].Name, val);
                        }
                    }


                }
            }
        }
        
        /// <summary>
        /// Creates a fixed document part whose single PageContent points at FPUri. CreatePart
        /// throws when the part already exists, so the target URI must be free beforehand.
        /// </summary>
        private void AddFixedDocument(System.IO.Packaging.Package TargetPackage, Uri FPUri)
        {
            MemoryStream partStream = new MemoryStream();
            XmlWriter xmlWriter = XmlWriter.Create(partStream);
            xmlWriter.WriteStartElement("FixedDocument", @"http://schemas.microsoft.com/xps/2005/06");
            xmlWriter.WriteStartElement("PageContent");
            xmlWriter.WriteAttributeString("Source", FPUri.ToString());
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.Close();


            // The part URI is fixed, so a package can hold only one document created this way.
            Uri targetDUri = System.IO.Packaging.PackUriHelper.CreatePartUri(new Uri("\\Documents\\1\\FixedDocument.fdoc", UriKind.Relative));
            System.IO.Packaging.PackagePart targetDPart = TargetPackage.CreatePart(targetDUri, "application/vnd.ms-package.xps-fixeddocument+xml");

            partStream.Seek(0, SeekOrigin.Begin);
            CopyStream(partStream, targetDPart.GetStream());
            partStream.Close();

        }
        /// <summary>
        /// Rewrites a fixed document part in place so only its first PageContent survives: the XAML
        /// is streamed into memory, skipping every later PageContent and everything inside it, then
        /// copied back over the part stream, which is trimmed to the new length.
        /// </summary>
        private void ReplaceFDWithOnlyFirstPage(System.IO.Packaging.Package TargetPackage, Uri FDUri)
        {
            MemoryStream partStream = new MemoryStream();
            XmlWriter xmlWriter = XmlWriter.Create(partStream);

            // The same part stream is read now and overwritten afterwards; the new XAML is built
            // in partStream in between.
            System.IO.Packaging.PackagePart targetDPart = TargetPackage.GetPart(FDUri);

            System.IO.Stream SourceStream = targetDPart.GetStream();
            XmlReader reader = XmlReader.Create(SourceStream);


            int iCount = 0;
            int iSkipDepth = -1;
            while (reader.Read())
            { 
                bool bIsEmpty = reader.IsEmptyElement;
                bool bDelete = false;
                // While iSkipDepth is set, nodes deeper than the skipped PageContent are ignored;
                // its own end tag, at iSkipDepth, still reaches the switch and clears the skip.
                if (iSkipDepth >= 0 && reader.Depth > iSkipDepth)
                    continue;
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Prefixed elements are copied by local name and namespace and are never
                        // treated as PageContent.
                        if (reader.Name.Contains(":"))
                        {
                            string[] tmp = reader.Name.Split(':');                            
                            xmlWriter.WriteStartElement(tmp[1], reader.NamespaceURI);
                        }      
                        else
                        {
                            // The assignment inside the condition both flags PageContent and
                            // counts it; the first one raises iCount to 1 and is written, any
                            // later one is not.
                            if(bDelete = reader.Name.Equals("PageContent"))
                            {
                                iCount += 1;
                            }

                            if(!bDelete || iCount == 1)
                            {
                                xmlWriter.WriteStartElement(reader.Name, reader.NamespaceURI);
                            }
                            else if (!bIsEmpty)
                            {
                                iSkipDepth = reader.Depth;
                            }
                        
                        }
                        // Attributes are copied only for elements that were written, including the
                        // first PageContent's Source.
                        if (!bDelete || iCount == 1)
                        {
                            if (reader.HasAttributes)
                            {
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name.Contains(":"))
                                    {
                                        string[] tmp = reader.Name.Split(':');
                                        xmlWriter.WriteAttributeString(tmp[0], tmp[1], null, reader.Value);
                                    }
                                    else
                                    {
                                        xmlWriter.WriteAttributeString(reader.Name, reader.Value);
                                    }
                                }
                            }
                        }

                        if(bIsEmpty)
                        {
                            if (!bDelete || iCount == 1)
                            {
                                xmlWriter.WriteEndElement();
                            }
                        }
                        break;
                    
                    case XmlNodeType.EndElement:
                        // A PageContent end tag is written only while just one has been seen, so
                        // the first one's end is kept and later ones are swallowed.
                        bDelete = reader.Name.Equals("PageContent");
                        if (reader.Depth == iSkipDepth)
                            iSkipDepth = -1;

                        if (!bDelete || iCount == 1)
                        {
                            xmlWriter.WriteEndElement();
                        }
                        break;
                }
  
            }
            reader.Close();
            xmlWriter.Close();

            // Copies the new XAML over the original stream from its start, and SetLength trims it
            // so the shorter document leaves no trailing bytes.
            SourceStream.Seek(0, SeekOrigin.Begin);


            partStream.Seek(0, SeekOrigin.Begin);
            CopyStream(partStream, SourceStream);
            SourceStream.SetLength(partStream.Length);
            

            partStream.Close();
            SourceStream.Close();

        }
        #endregion
    }
}
