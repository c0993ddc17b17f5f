/*
 * Loads and saves the editor's clip list together with the layout stored beside it. CreateClipList
 * first fills the list from numbered entries, then merges the stored layout into those clips and
 * copies its margins and orientation into the PrinterInformation. SaveClipList writes the entries
 * and then the layout. Clips are matched to layout entries only by GetID, so a clip with no stored
 * entry falls back to its original size.
 */
using System.Collections.Generic;
using TalvoNo.Utility;

namespace TalvoNo.Editor
{
    internal class EditorDataManager
    {
        /// <summary>
        /// The list is appended to, not cleared, so any items already in it stay in front of the
        /// read clips. With isDeleteRelocateInfo true, every clip is reset and the stored layout is
        /// ignored.
        /// </summary>
        public static void CreateClipList(List<ClipData> clipList, PrinterInformation printerInfo, bool isDeleteRelocateInfo)
        {
            ReadRegisty(clipList);
            ReadRelocateInfoWithSetClipList(clipList, printerInfo, isDeleteRelocateInfo);
        }

        public static void SaveClipList(List<ClipData> clipList, PrinterInformation printerInfo)
        {
            WriteRegistry(clipList);
            WriteRelocateInfo(clipList, printerInfo);
        }

        private static void ReadRegisty(List<ClipData> clipList)
        {
            ClipData clip = null;
            int index = 0;
            // Keys are the one-based index padded to four digits: "0001", "0002" and so on.
            // Reading stops at the first key that returns null, so a gap ends the list.
            while ((clip = ClipDataReader.ReadClip(string.Format("{0:D4}", index + 1))) != null)
            {
                clipList.Add(clip);
                index++;
            }
        }
        private static void WriteRegistry(List<ClipData> clipList)
        {
            // Called with the new count before the numbered entries are rewritten from "0001" in
            // list order.
            ClipDataWriter.DeleteRegKeys(clipList.Count);

            for (int i = 0; i < clipList.Count; i++)
            {
                ClipDataWriter.WriteClip(string.Format("{0:D4}", i + 1), clipList[i]);
            }
        }

        private static void ReadRelocateInfoWithSetClipList(List<ClipData> clipList, PrinterInformation printerInfo, bool isDeleteRelocateInfo)
        {
            var info = RelocateFileManager.Read();

            // When there is no stored layout, or the caller asks to discard it, each clip gets its
            // original size and Restore false, and printerInfo is left unchanged.
            if (info == null || isDeleteRelocateInfo)
            {
                foreach (var data in clipList)
                {
                    data.EditedData.EditedSize = data.EditedData.SourceData.OriginalSize;
                    data.Restore = false;
                }
                return;
            }

            printerInfo.LeftMargin = info.LeftMargin;
            printerInfo.RightMargin = info.RightMargin;
            printerInfo.TopMargin = info.TopMargin;
            printerInfo.BottomMargin = info.BottomMargin;
            // Assigning Direction also sets the print ticket's orientation when printerInfo
            // already holds a ticket.
            if (info.Landscape)
            {
                printerInfo.Direction = PrinterInformation.PrintDirection.Landscape;
            }
            else
            {
                printerInfo.Direction = PrinterInformation.PrintDirection.Portrait;
            }

            List<RelocateClipData> relocateList = new List<RelocateClipData>();
            bool setFlg;
            relocateList = info.ClipList;
            foreach (ClipData data in clipList)
            {
                setFlg = false;
                // The first entry with a matching id wins; the scan costs the clip count times the
                // entry count.
                foreach (RelocateClipData relocateClip in relocateList)
                {
                    if (data.GetID() == relocateClip.Id)
                    {
                        data.Restore = relocateClip.Restore;
                        data.ZOrder = relocateClip.Zorder;
                        data.PageNumber = relocateClip.PageNumber;
                        data.PageLeftTop = relocateClip.PagePoint;
                        data.EditLeftTop = relocateClip.EditPoint;
                        data.EditedData.ClipZoom = relocateClip.Zoom;
                        data.EditedData.EditedSize = relocateClip.ClipSize;
                        data.EditedData.BookletType = relocateClip.Cover;
                        setFlg = true;
                        break;
                    }
                }
                // A clip with no stored entry gets the same reset as in the no-layout case; its
                // page and position fields are not assigned here.
                if (!setFlg)
                {
                    data.EditedData.EditedSize = data.EditedData.SourceData.OriginalSize;
                    data.Restore = false;
                }
            }
        }
        /// <summary>
        /// Applies only the stored page settings and returns false when nothing could be read.
        /// Unlike the clip merge, it can also replace the paper size.
        /// </summary>
        public static bool ReadRelocateInfo(PrinterInformation printerInfo)
        {
            var info = RelocateFileManager.Read();

            if(info == null)
            {
                return false;
            }

            // When either dimension is zero the ticket's media size is kept; otherwise
            // SettingPrintTicket is dereferenced, so SetPrintTicket must have run first.
            if (info.PageWidth != 0 && info.PageHeight != 0)
            {
                printerInfo.SettingPrintTicket.PageMediaSize = new System.Printing.PageMediaSize(info.PageName, info.PageWidth, info.PageHeight);
            }

            printerInfo.LeftMargin = info.LeftMargin;
            printerInfo.RightMargin = info.RightMargin;
            printerInfo.TopMargin = info.TopMargin;
            printerInfo.BottomMargin = info.BottomMargin;
            if (info.Landscape)
            {
                printerInfo.Direction = PrinterInformation.PrintDirection.Landscape;
            }
            else
            {
                printerInfo.Direction = PrinterInformation.PrintDirection.Portrait;
            }
            return true;
        }

        private static void WriteRelocateInfo(List<ClipData> clipList, PrinterInformation PrinterInfo)
        {
            RelocateFileManager.Save(clipList, PrinterInfo);
        }


    }
}
