/*
 * Stores and restores the clip layout with its print settings in a file under the application data
 * folder, using DataContractSerializer. Save copies the media size, orientation, booklet options,
 * margins and each visible clip into a RelocateInformation and writes it, returning false on an
 * IOException. Read returns the stored object, or null when the file is missing, cannot be
 * deserialized, or an IOException occurs.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using TalvoNo.Utility;

namespace TalvoNo.Editor
{
    class RelocateFileManager
    {
        public static bool Save(System.Collections.Generic.List<ClipData> clipDataList, PrinterInformation printerInformation)
        {
            // Read builds the same path, so the two must stay in step.
            String path = ApplicationConfigurations.DataFolderPath + "\\" + "RelocateInfo2.dat";
            RelocateInformation relocate = new RelocateInformation();
            System.Printing.PageMediaSizeName? pageMediaSizeName = printerInformation.SettingPrintTicket.PageMediaSize.PageMediaSizeName;
            // Media name, width and height are copied only when present; otherwise the constructor
            // defaults remain.
            if (pageMediaSizeName.HasValue)
            {
                relocate.PageName = pageMediaSizeName.Value;
            }
            double? pageMediaSizeWidth = printerInformation.SettingPrintTicket.PageMediaSize.Width;
            if (pageMediaSizeWidth.HasValue)
            {
                relocate.PageWidth = pageMediaSizeWidth.Value;
            }
            double? pageMediaSizeHeight = printerInformation.SettingPrintTicket.PageMediaSize.Height;
            if (pageMediaSizeHeight.HasValue)
            {
                relocate.PageHeight = pageMediaSizeHeight.Value;
            }
            // Only the Landscape direction is stored as true; any other direction is saved as
            // portrait.
            if (printerInformation.Direction == PrinterInformation.PrintDirection.Landscape)
            {
                relocate.Landscape = true;
            }
            else
            {
                relocate.Landscape = false;
            }
            relocate.BookletPrint = printerInformation.Booklet;
            relocate.BookletPageNumber = printerInformation.BookletNumber;
            relocate.BookletCover = printerInformation.BookletCover;
            relocate.BookletShut = printerInformation.BookletShut;
            relocate.LeftMargin = printerInformation.LeftMargin;
            relocate.RightMargin = printerInformation.RightMargin;
            relocate.TopMargin = printerInformation.TopMargin;
            relocate.BottomMargin = printerInformation.BottomMargin;
            RelocateClipData relocateClipData;
            foreach (ClipData clipData in clipDataList)
            {
                // Hidden clips are not written, so they are absent after a restore.
                if (clipData.EditedData.Visible)
                {
                    relocateClipData = new RelocateClipData();
                    relocateClipData.Id = clipData.EditedData.SourceData.ID;
                    relocateClipData.EditPoint = clipData.EditLeftTop;
                    relocateClipData.ClipSize = clipData.EditedData.EditedSize;
                    relocateClipData.Cover = clipData.EditedData.BookletType;
                    relocateClipData.PageNumber = clipData.PageNumber;
                    relocateClipData.PagePoint = clipData.PageLeftTop;
                    // Every saved clip is marked for restoring.
                    relocateClipData.Restore = true;
                    relocateClipData.Zoom = clipData.EditedData.ClipZoom;
                    relocateClipData.Zorder = clipData.ZOrder;
                    relocate.ClipList.Add(relocateClipData);
                }
            }
            bool result = false;
            // Only IOException is turned into a false result; any other exception propagates to
            // the caller.
            try
            {
                saveToBinaryFile(relocate, path);
                result = true;
            }
            catch (IOException)
            {
            }
            return result;
        }

        public static RelocateInformation Read()
        {
            String path = ApplicationConfigurations.DataFolderPath + "\\RelocateInfo2.dat";
            RelocateInformation relocate = null;
            try
            {
                relocate = (RelocateInformation)readFromBinaryFile(path);
            }
            catch (IOException)
            {
                relocate = null;
            }
            return relocate;
        }

        private static object readFromBinaryFile(string path)
        {
            // A missing file yields null rather than an exception, so Read also returns null in
            // this case.
            if (!File.Exists(path))
            {
                return null;
            }

            FileStream fs = new FileStream(path,
                FileMode.Open,
                FileAccess.Read);

            DataContractSerializer serializer = new DataContractSerializer(typeof(RelocateInformation));
            object obj = null;
            try
            {
                obj = serializer.ReadObject(fs);
            }
            catch (SerializationException)
            {
            }
            fs.Close();
            return obj;
        }

        private static void saveToBinaryFile(object obj, string path)
        {
            // FileMode.Create replaces any existing file, so each save overwrites the previous
            // layout.
            FileStream fs = new FileStream(path,
                FileMode.Create,
                FileAccess.Write);
            // The serializer is built from the object's runtime type, which is RelocateInformation
            // when called from Save, matching the type used for reading.
            DataContractSerializer serializer = new DataContractSerializer(obj.GetType());
            serializer.WriteObject(fs, obj);
            fs.Close();
        }
    }
}
