/*
 * Saves a ClipData as named values in a numbered subkey under the current user's clips registry
 * root, counts those subkeys and removes numbered subkeys above a given count. WriteClip opens the
 * subkey for writing, or creates it, then stores every field with SetValue through WriteDWORD and
 * WriteString. ClipDataReader.ReadClip reads the same names back, so the names, value encodings
 * and four-digit key format must stay in step with it. DeleteRegKeys relies on GetRegClipCount to
 * find the upper end of the keys it deletes.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Xps.Packaging;
using TalvoNo.Utility;

namespace TalvoNo.Editor {
    internal static class ClipDataWriter {

        private const string REG_KEY_CLIPS = "Software\\AppDataLow\\Software\\Selnevel\\Easy-WebPrint EX\\CLIPS2\\";
        private const string REG_KEY_CLIPS_EPM = "Software\\Classes\\Local Settings\\Software\\Microsoft\\Windows\\CurrentVersion\\AppContainer\\Storage\\windows_ie_ac_001\\Software\\AppData\\Software\\Selnevel\\Easy-WebPrint EX\\CLIPS2\\";
        private const string REG_KEY_TYPE = "TYPE";
        private const string REG_KEY_URL = "URL";
        private const string REG_KEY_TITLE = "TITLE";
        private const string REG_KEY_FILE_NAME = "FILE_NAME";
        private const string REG_KEY_BMP_SIZE_X = "BMP_SIZE_X";
        private const string REG_KEY_BMP_SIZE_Y = "BMP_SIZE_Y";
        private const string REG_KEY_EMF_SIZE_ORG_X = "EMF_SIZE_ORG_X";
        private const string REG_KEY_EMF_SIZE_ORG_Y = "EMF_SIZE_ORG_Y";
        private const string REG_KEY_CHECKED = "CHECKED";
        private const string REG_KEY_TEXT = "TEXT";
        private const string REG_KEY_FONT_COLOR = "FONT_COLOR";
        private const string REG_KEY_FONT_NAME = "FONT_NAME";
        private const string REG_KEY_FONT_CHARSET = "FONT_CHARSET";
        private const string REG_KEY_FONT_SIZE = "FONT_SIZE";
        private const string REG_KEY_FONT_BOLD = "FONT_BOLD";
        private const string REG_KEY_FONT_ITALIC = "FONT_ITALIC";
        private const string REG_KEY_FONT_UNDER_LINE = "FONT_UNDER_LINE";
        private const string REG_KEY_TEXT_ALIGN = "TEXT_ALIGN";
        private const string REG_KEY_EMF_PART_X = "EMF_PART_X";
        private const string REG_KEY_EMF_PART_Y = "EMF_PART_Y";
        private const string REG_KEY_EMF_PIECES_X = "EMF_PIECES_X";
        private const string REG_KEY_EMF_PIECES_Y = "EMF_PIECES_Y";
        private const string REG_KEY_BOOKLET_CLIP_TYPE = "BOOKLET_CLIP_TYPE";
        private const string REG_KEY_UNCONFIRMED_CLIP = "UNCONFIRMED_CLIP";

        #region  Register Key Writer

        /// <summary>
        /// Overwrites values in an existing subkey, or creates the subkey first; values this method
        /// does not write keep their old contents. The result is always true.
        /// </summary>
        public static bool WriteClip(string KeyName, ClipData clipData) {

            RegistryKey registryKeyOfClipData =
                Registry.CurrentUser.OpenSubKey(GetRegKeyClips() + KeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);

            if (registryKeyOfClipData == null) {
                registryKeyOfClipData = Registry.CurrentUser.CreateSubKey(GetRegKeyClips() + KeyName);
            }

            // D4 pads to at least four digits: ID 7 becomes "0007", which ReadClip parses back to
            // 7 and also uses as the clip's data folder name. IDs of 10000 or more keep all their
            // digits.
            WriteString(registryKeyOfClipData, REG_KEY_FILE_NAME, String.Format("{0:D4}",
                                clipData.EditedData.SourceData.ID));
            WriteDWORD(registryKeyOfClipData, REG_KEY_TYPE, (int)clipData.EditedData.SourceData.Type);
            WriteString(registryKeyOfClipData, REG_KEY_URL, clipData.EditedData.SourceData.Url);
            WriteString(registryKeyOfClipData, REG_KEY_TITLE, clipData.EditedData.SourceData.Title);
            // Width and height are truncated to int, so a size of 120.7 by 80 is stored as 120 and
            // 80.
            WriteDWORD(registryKeyOfClipData, REG_KEY_EMF_SIZE_ORG_X,
                             (int)clipData.EditedData.SourceData.OriginalSize.Width);
            WriteDWORD(registryKeyOfClipData, REG_KEY_EMF_SIZE_ORG_Y,
                             (int)clipData.EditedData.SourceData.OriginalSize.Height);
            WriteDWORD(registryKeyOfClipData, REG_KEY_CHECKED, ConvertBooleanToInt(clipData.EditedData.Visible));
            WriteDWORD(registryKeyOfClipData, REG_KEY_BOOKLET_CLIP_TYPE, (int)clipData.EditedData.BookletType);
            // Always stored as 0, so a clip read back after this write has UnConfirmed false
            // whatever the in-memory value was.
            WriteDWORD(registryKeyOfClipData, REG_KEY_UNCONFIRMED_CLIP, 0);
            WriteString(registryKeyOfClipData, REG_KEY_TEXT, clipData.EditedData.Text);
            WriteDWORD(registryKeyOfClipData, REG_KEY_TEXT_ALIGN, (int)clipData.EditedData.TextAlign);
            WriteString(registryKeyOfClipData, REG_KEY_FONT_NAME, clipData.EditedData.FontInfo.FontName);

            // Packs the channels into one DWORD as 0x00BBGGRR, so R 0x99, G 0x66, B 0x33 gives
            // 0x00336699. Alpha is not stored, and ReadClip unpacks the value with the same
            // layout.
            int colorR = clipData.EditedData.FontInfo.FontColor.R;
            int colorG = clipData.EditedData.FontInfo.FontColor.G;
            colorG <<= 8;
            int colorB = clipData.EditedData.FontInfo.FontColor.B;
            colorB <<= 16;
            int color = colorR | colorG | colorB;

            WriteDWORD(registryKeyOfClipData, REG_KEY_FONT_COLOR, color);
            WriteDWORD(registryKeyOfClipData, REG_KEY_FONT_SIZE, (int)clipData.EditedData.FontInfo.FontSize);
            WriteDWORD(registryKeyOfClipData, REG_KEY_FONT_BOLD,
                             ConvertBooleanToInt(clipData.EditedData.FontInfo.Bold));
            WriteDWORD(registryKeyOfClipData, REG_KEY_FONT_ITALIC,
                             ConvertBooleanToInt(clipData.EditedData.FontInfo.Italic));
            WriteDWORD(registryKeyOfClipData, REG_KEY_FONT_UNDER_LINE,
                             ConvertBooleanToInt(clipData.EditedData.FontInfo.UnderLine));
            WriteDWORD(registryKeyOfClipData, REG_KEY_BMP_SIZE_X, (int)clipData.EditedData.SourceData.BmpSize.Width);
            WriteDWORD(registryKeyOfClipData, REG_KEY_BMP_SIZE_Y, (int)clipData.EditedData.SourceData.BmpSize.Height);
            // These five values are written as fixed zeros and ReadClip does not read them back.
            WriteDWORD(registryKeyOfClipData, REG_KEY_FONT_CHARSET, 0);
            WriteDWORD(registryKeyOfClipData, REG_KEY_EMF_PART_X, 0);
            WriteDWORD(registryKeyOfClipData, REG_KEY_EMF_PART_Y, 0);
            WriteDWORD(registryKeyOfClipData, REG_KEY_EMF_PIECES_X, 0);
            WriteDWORD(registryKeyOfClipData, REG_KEY_EMF_PIECES_Y, 0);

            registryKeyOfClipData.Close();

            return true;
        }

        /// <summary>
        /// It returns 0 if the clips root key is missing.
        /// </summary>
        public static int GetRegClipCount() {
            RegistryKey registryRecentFolders = Registry.CurrentUser.OpenSubKey(
                                                                    GetRegKeyClips());
            if (registryRecentFolders == null)
                return 0;

            string[] subKeyNames = registryRecentFolders.GetSubKeyNames();
            registryRecentFolders.Close();

            return (subKeyNames.GetLength(0));
        }

        /// <summary>
        /// Deletes the subkeys named count+1 through the current subkey count in D4 form. With
        /// count 3 and five subkeys, it removes "0004" and "0005"; when count is at or above the
        /// subkey count, nothing is deleted. Each name in that range must exist, because
        /// DeleteRegKey throws on a missing key.
        /// </summary>
        public static void DeleteRegKeys(int count) {
            int countMax = GetRegClipCount();

            for (int count2 = count + 1; count2 <= countMax; count2++) {
                DeleteRegKey(String.Format("{0:D4}", count2));
            }
        }

        /// <summary>
        /// SetValue with an int stores a DWORD entry, which is the type ReadDWORD casts back to
        /// int.
        /// </summary>
        private static void WriteDWORD(RegistryKey key, string name, int value) {
            key.SetValue(name, value);
        }

        /// <summary>
        /// SetValue rejects a null value, so the string written here must not be null.
        /// </summary>
        private static void WriteString(RegistryKey key, string name, string value) {
            key.SetValue(name, value);
        }

        #endregion

        #region Register Key Deleter

        /// <summary>
        /// DeleteSubKey throws if the key is missing or still has subkeys, so callers must pass an
        /// existing leaf key.
        /// </summary>
        private static void DeleteRegKey(string keyName) {
            Registry.CurrentUser.DeleteSubKey(GetRegKeyClips() + keyName);
        }

        #endregion

        #region Utils

        /// <summary>
        /// Writes 1 for true and 0 for false; the reader accepts any nonzero value as true.
        /// </summary>
        private static int ConvertBooleanToInt(bool boolValue) {
            int intValue = 0;

            if (boolValue == true) {
                intValue = 1;
            }

            return intValue;
        }

        #endregion

        #region RegKeyClips

        /// <summary>
        /// Makes the same path choice as ClipDataReader.GetRegKeyClips, so for a given IsEpmMode
        /// both classes address the same subkeys.
        /// </summary>
        private static string GetRegKeyClips() {
            string RegKeyClips = REG_KEY_CLIPS;
            if (ApplicationConfigurations.IsEpmMode) {
                RegKeyClips = GetRegKyeClipsForEpm();
            }
            return RegKeyClips;
        }

        private static string GetRegKyeClipsForEpm() {
            return REG_KEY_CLIPS_EPM;
        }
        #endregion
    }
}
