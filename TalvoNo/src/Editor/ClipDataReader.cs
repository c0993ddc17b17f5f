/*
 * Loads one saved clip from a numbered subkey under the current user's clips registry root into a
 * ClipData, and counts those subkeys. ReadClip pulls each value through ReadDWORD or ReadString.
 * When a value is absent, these overwrite the caller's variable with -1 or null, so the gap flows
 * straight into the matching property rather than leaving it unchanged. The root path is picked on
 * each call by GetRegKeyClips from ApplicationConfigurations.IsEpmMode. ClipDataWriter holds the
 * same value names and the same path choice, so the two classes must change together.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using System.IO;
using TalvoNo.Utility;

namespace TalvoNo.Editor {
    internal static class ClipDataReader {
        /// <summary>
        /// Root under HKEY_CURRENT_USER in normal mode; clip key names are appended straight to it,
        /// so the trailing separator is required.
        /// </summary>
        private const string REG_KEY_CLIPS = "Software\\AppDataLow\\Software\\Selnevel\\Easy-WebPrint EX\\CLIPS2\\";
        /// <summary>
        /// Root used instead when IsEpmMode is set; it lies under the Windows AppContainer storage
        /// area.
        /// </summary>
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

        #region Register Key Reader

        /// <summary>
        /// Returns null when the clip's subkey is missing, or when an image clip lacks any of its
        /// three files in the data folder. Otherwise every property is filled, with absent DWORDs
        /// arriving as -1 and absent strings as null.
        /// </summary>
        public static ClipData ReadClip(string keyName) {

            // Open registry key
            RegistryKey registryKeyOfClipData =
                Registry.CurrentUser.OpenSubKey(GetRegKeyClips() + keyName);

            if (registryKeyOfClipData == null)
                return null;

            ClipData clipData = new ClipData();

            // Shared by all string reads: it still holds the FILE_NAME text when the image file
            // check runs, so that check must stay between the ID read and the URL read.
            string dwValue = null;

            // Read value of registry key

            int intKeyValue = -1;
            int intTempKeyValue1 = -1;
            int intTempKeyValue2 = -1;

            // ID
            ReadString(registryKeyOfClipData, REG_KEY_FILE_NAME, ref dwValue);
            // TryParse sets intKeyValue to 0 on failure, so a missing or non-numeric FILE_NAME
            // gives ID 0, while "0007" gives 7.
            Int32.TryParse(dwValue, out intKeyValue);
            clipData.EditedData.SourceData.ID = intKeyValue;

            // Type
            ReadDWORD(registryKeyOfClipData, REG_KEY_TYPE, ref intKeyValue);
            // A missing TYPE reads as -1 and is cast as is, with no range check against the enum.
            clipData.EditedData.SourceData.Type = (ClipTypes)intKeyValue;

            // ソースが無い場合は無視
            if (clipData.EditedData.SourceData.Type == ClipTypes.Image) {
                // The folder is DataFolderPath plus the FILE_NAME text; for FILE_NAME "0007" the
                // checks look for DataFolderPath\0007\0-0.xps, Original.png and Thumb.bmp.
                string strTmp = String.Format("{0}\\{1}", ApplicationConfigurations.DataFolderPath, dwValue);

                if (System.IO.File.Exists(strTmp + @"\0-0.xps") == false) {
                    return null;
                }

                if (System.IO.File.Exists(strTmp + @"\Original.png") == false) {
                    return null;
                }

                if (System.IO.File.Exists(strTmp + @"\Thumb.bmp") == false) {
                    return null;
                }
            }
            
            // url
            ReadString(registryKeyOfClipData, REG_KEY_URL, ref dwValue);
            clipData.EditedData.SourceData.Url = dwValue;

            // title
            ReadString(registryKeyOfClipData, REG_KEY_TITLE, ref dwValue);
            clipData.EditedData.SourceData.Title = dwValue;

            // A missing size value reads as -1, and the size is then left unset, since the Size
            // constructor throws on a negative width or height.
            ReadDWORD(registryKeyOfClipData, REG_KEY_EMF_SIZE_ORG_X, ref intTempKeyValue1);
            ReadDWORD(registryKeyOfClipData, REG_KEY_EMF_SIZE_ORG_Y, ref intTempKeyValue2);
            if (intTempKeyValue1 >= 0 && intTempKeyValue2 >= 0)
                clipData.EditedData.SourceData.OriginalSize = new Size(intTempKeyValue1, intTempKeyValue2);

            ReadDWORD(registryKeyOfClipData, REG_KEY_BMP_SIZE_X, ref intTempKeyValue1);
            ReadDWORD(registryKeyOfClipData, REG_KEY_BMP_SIZE_Y, ref intTempKeyValue2);
            if (intTempKeyValue1 >= 0 && intTempKeyValue2 >= 0)
                clipData.EditedData.SourceData.BmpSize = new Size(intTempKeyValue1, intTempKeyValue2);

            ReadDWORD(registryKeyOfClipData, REG_KEY_CHECKED, ref intKeyValue);
            // ConvertIntToBoolean treats any nonzero value as true, so a missing CHECKED (read as
            // -1) makes the clip visible.
            clipData.EditedData.Visible = ConvertIntToBoolean(intKeyValue);

            ReadDWORD(registryKeyOfClipData, REG_KEY_BOOKLET_CLIP_TYPE, ref intKeyValue);
            clipData.EditedData.BookletType = (BookletClipMode)intKeyValue;

            ReadDWORD(registryKeyOfClipData, REG_KEY_UNCONFIRMED_CLIP, ref intKeyValue);
            // A missing UNCONFIRMED_CLIP likewise reads as -1 and so becomes true.
            clipData.EditedData.UnConfirmed = ConvertIntToBoolean(intKeyValue);

            ReadString(registryKeyOfClipData, REG_KEY_TEXT, ref dwValue);
            clipData.EditedData.Text = dwValue;
            ReadDWORD(registryKeyOfClipData, REG_KEY_TEXT_ALIGN, ref intKeyValue);
            clipData.EditedData.TextAlign = (TextAlignment)intKeyValue;

            ReadString(registryKeyOfClipData, REG_KEY_FONT_NAME, ref dwValue);
            clipData.EditedData.FontInfo.FontName = dwValue;

            ReadDWORD(registryKeyOfClipData, REG_KEY_FONT_COLOR, ref intKeyValue);
            // FONT_COLOR holds red in the low byte, green in the next and blue in the third:
            // 0x00336699 gives R 0x99, G 0x66, B 0x33, the inverse of ClipDataWriter's packing. A
            // missing value (-1) yields 255 for each channel, which is white.
            int keyValueR = intKeyValue & 0x000000ff;
            int keyValueG = intKeyValue & 0x0000ff00;
            keyValueG >>= 8;
            int keyValueB = intKeyValue & 0x00ff0000;
            keyValueB >>= 16;

            clipData.EditedData.FontInfo.FontColor = Color.FromArgb(0, (byte)keyValueR, (byte)keyValueG, (byte)keyValueB);

            ReadDWORD(registryKeyOfClipData, REG_KEY_FONT_SIZE, ref intKeyValue);
            // Stored as a whole number; the writer truncates FontSize to int, so fractional sizes
            // do not survive a save and reload.
            clipData.EditedData.FontInfo.FontSize = intKeyValue;

            ReadDWORD(registryKeyOfClipData, REG_KEY_FONT_BOLD, ref intKeyValue);
            clipData.EditedData.FontInfo.Bold = ConvertIntToBoolean(intKeyValue);

            ReadDWORD(registryKeyOfClipData, REG_KEY_FONT_ITALIC, ref intKeyValue);
            clipData.EditedData.FontInfo.Italic = ConvertIntToBoolean(intKeyValue);

            ReadDWORD(registryKeyOfClipData, REG_KEY_FONT_UNDER_LINE, ref intKeyValue);
            clipData.EditedData.FontInfo.UnderLine = ConvertIntToBoolean(intKeyValue);
            
            registryKeyOfClipData.Close();
            
            return clipData;
        }

        /// <summary>
        /// Same count as ClipDataWriter.GetRegClipCount. It returns 0 if the clips root key is
        /// missing.
        /// </summary>
        public static int GetClipCount() {
            RegistryKey registryRecentFolders = Registry.CurrentUser.OpenSubKey(
                                                                    GetRegKeyClips());
            if (registryRecentFolders == null)
                return 0;

            string[] subKeyNames = registryRecentFolders.GetSubKeyNames();
            registryRecentFolders.Close();

            // Counts every subkey under the root, whatever its name.
            return (subKeyNames.GetLength(0));
        }

        /// <summary>
        /// Overwrites value with -1 when the name is absent, so callers see -1 rather than their
        /// old value; a stored -1 cannot be told apart from a missing entry. ReadClip ignores the
        /// return value and relies on that -1. The cast expects a DWORD entry.
        /// </summary>
        private static bool ReadDWORD(RegistryKey key, string keyName, ref int value) {
            value = (int)key.GetValue(keyName, -1);
            if (value == -1) {
                return false;
            }

            return true;
        }
 
        /// <summary>
        /// Sets value to null when the name is absent; the cast expects a string-typed entry.
        /// </summary>
        private static bool ReadString(RegistryKey key, string keyName, ref string value) {
            value = (string)key.GetValue(keyName, null);
            if (value == null) {
                return false;
            }
            
            return true;
        }
        #endregion

        #region Utils

        /// <summary>
        /// Builds a Typeface from the stored font name. Nonzero italic and bold flags switch the
        /// style and weight, and the stretch stays normal.
        /// </summary>
        private static Typeface GetTypeFace(string fontName, int italicValue, int boldValue) {
            FontFamily fontFamily = new FontFamily(fontName);
            FontStyle fontStyle = FontStyles.Normal;
            FontWeight fontWeight = FontWeights.Normal;

            if (italicValue != 0) {
                fontStyle = FontStyles.Italic;
            }

            if (boldValue != 0) {
                fontWeight = FontWeights.Bold;
            }

            Typeface typeface = new Typeface(fontFamily, fontStyle, fontWeight, FontStretches.Normal);
            return typeface;
        }

        /// <summary>
        /// Returns an empty collection when underLineValue is 0, and otherwise a collection holding
        /// the underline decoration.
        /// </summary>
        private static TextDecorationCollection GetDecoration(int underLineValue) {
            TextDecorationCollection decorations = new TextDecorationCollection();

            if (underLineValue != 0) {
                decorations.Add(TextDecorations.Underline);
            }

            return decorations;
        }

        /// <summary>
        /// Any nonzero value, including the -1 that marks a missing DWORD, maps to true.
        /// </summary>
        private static bool ConvertIntToBoolean(int intValue) {
            bool boolValue = true;

            if (intValue == 0) {
                boolValue = false;
            }

            return boolValue;
        }
        #endregion

        #region RegClips

        /// <summary>
        /// Evaluated on every call, so a change to IsEpmMode takes effect on the next registry
        /// access.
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
