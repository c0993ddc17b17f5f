/*
 * Deletes a clip's temporary files and removes data folders that no clip still uses. Folders sit
 * under ApplicationConfigurations.DataFolderPath and are named by the clip ID padded to four
 * digits, so ID 7 gives "0007". Every delete error is swallowed, so both methods return normally
 * even when nothing could be deleted.
 */
using System;
using System.Collections.Generic;
using TalvoNo.Editor;
using System.IO;

namespace TalvoNo.Utility
{
    class TemporaryFileRemover
    {
        public static void RemoveTemporaryFiles(ClipData clipData)
        {
            // Text clips are skipped.
            if (clipData.GetClipType() == ClipTypes.Text)
            {
                return;
            }
            int i = 0;
            string pngFilepath = ApplicationConfigurations.DataFolderPath
                                   + string.Format("\\{0:D4}\\Original{1}.png", clipData.GetID(), i);
            // Indices are tried from 0 upward and the loop stops at the first missing file, so
            // after a gap (say Original1 absent) Original2 and later files are left in place.
            while (File.Exists(pngFilepath))
            {
                try
                {
                    File.Delete(pngFilepath);
                }
                catch (Exception ex)
                {
                    //なにもしない
                }
                // Advances even when the delete failed, so a locked file is passed over instead of
                // retried forever.
                i++;
                pngFilepath = ApplicationConfigurations.DataFolderPath
                                   + string.Format("\\{0:D4}\\Original{1}.png", clipData.GetID(), i);
            }

            // Same scan for the temp{n}.xps files, starting again at index 0.
            i = 0;
            string xpsFilepath = ApplicationConfigurations.DataFolderPath
                                   + string.Format("\\{0:D4}\\temp{1}.xps", clipData.GetID(), i);
            while (File.Exists(xpsFilepath))
            {
                try
                {
                    File.Delete(xpsFilepath);
                }
                catch (Exception ex)
                {
                    //なにもしない
                }
                i++;
                xpsFilepath = ApplicationConfigurations.DataFolderPath
                                   + string.Format("\\{0:D4}\\temp{1}.xps", clipData.GetID(), i);
            }
        }

        public static void RemoveTempDataFolder(List<ClipData> clipList, List<int> tempID)
        {
            bool remove;
            foreach (int id in tempID)
            {
                remove = true;
                // A folder is kept when any clip in clipList has its ID; the others are deleted
                // along with everything inside them.
                foreach (ClipData clip in clipList)
                {
                    if (id == clip.GetID())
                    {
                        remove = false;
                        break;
                    }
                }
                if (remove == true)
                {
                    try
                    {
                        // D4 is a minimum width, so ID 12345 maps to "12345"; a folder that does
                        // not exist throws and the exception is ignored.
                        Directory.Delete(Path.Combine(ApplicationConfigurations.DataFolderPath, string.Format("{0:D4}", id)), true);
                    }
                    catch (Exception ex) { }
                }
            }
        }
    }
}
