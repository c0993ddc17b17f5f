/*
 * Saves the editor's print and grid settings as DWORD values under two subkeys of the
 * application's current-user registry root, and loads them back into an EditorApplicationData. The
 * writer stores booleans as 1 or 0, and the reader substitutes a default for any absent entry.
 * Both classes must use identical key and entry names, or the reader silently falls back to
 * defaults.
 */
using System.Windows;
using Microsoft.Win32;
using TalvoNo.Utility;
using TalvoNo.Editor;

namespace TalvoNo.Editor
{
    //PRINT_OPTION 기본값
    //EVICTION_IMAGE: 1
    //EVICTION_TEXT:  1

    static class EditorDataWriter
    {
        /// <summary>
        /// Must match the names in EditorDataReader.
        /// </summary>
        static string optionDataKeyName = "PRINT_OPTION";
        static string evictionImageEntryName = "EVICTION_IMAGE";
        static string evictionTextEntryName = "EVICTION_TEXT";
        
        /// <summary>
        /// The grid subkey and its three entries, mirrored in EditorDataReader.
        /// </summary>
        static string GridKeyName = "GRID";
        static string GridOnEntryName = "GRID_ONOFF";
        static string GridOnSnap = "GRID_SNAP";
        static string GridWidth = "GRID_WIDTH";

        /// <summary>
        /// CreateSubKey opens or creates each subkey, so the first save also builds the key path,
        /// and later saves overwrite the values.
        /// </summary>
        public static void SetEditorData(EditorApplicationData optionData)
        {
            RegistryKey optionDataKey = Registry.CurrentUser.CreateSubKey(ApplicationConfigurations.HKCURegistryRootPath + @"\" + optionDataKeyName);

            optionDataKey.SetValue(evictionImageEntryName, convertBoolToUint(optionData.EvictionImage), RegistryValueKind.DWord);
            optionDataKey.SetValue(evictionTextEntryName,  convertBoolToUint(optionData.EvictionText), RegistryValueKind.DWord);

            optionDataKey.Close();

            RegistryKey gridDataKey = Registry.CurrentUser.CreateSubKey(ApplicationConfigurations.HKCURegistryRootPath + @"\" + GridKeyName);

            gridDataKey.SetValue(GridOnEntryName, convertBoolToUint(optionData.GridOn), RegistryValueKind.DWord);
            gridDataKey.SetValue(GridOnSnap, convertBoolToUint(optionData.GridSnap), RegistryValueKind.DWord);
            gridDataKey.SetValue(GridWidth, optionData.GridWidth, RegistryValueKind.DWord);

            gridDataKey.Close();
        }

        /// <summary>
        /// Stores true as 1 and false as 0.
        /// </summary>
        static uint convertBoolToUint(bool value)
        {
            if (value == true)
                return 1;
            else
                return 0;
        }

    }

    static class EditorDataReader
    {
        static string optionDataKeyName = "PRINT_OPTION";
        static string evictionImageEntryName = "EVICTION_IMAGE";
        static string evictionTextEntryName = "EVICTION_TEXT";

        static string GridKeyName = "GRID";
        static string GridOnEntryName = "GRID_ONOFF";
        static string GridOnSnap = "GRID_SNAP";
        static string GridWidth = "GRID_WIDTH";

        /// <summary>
        /// Only groups whose subkey exists are overwritten, so a missing subkey leaves that group
        /// at the new object's initial values. Any exception, such as a value of another registry
        /// type failing the int cast, is swallowed and the partly filled object is returned.
        /// </summary>
        public static EditorApplicationData GetEditorData()
        {
            EditorApplicationData optionData = new EditorApplicationData();

            try 
            {
                RegistryKey optionKey = Registry.CurrentUser.OpenSubKey(ApplicationConfigurations.HKCURegistryRootPath + @"\" + optionDataKeyName);
                if (optionKey != null)
                {
                    // Missing entries read as 1, so both eviction flags default to true.
                    optionData.EvictionImage = convertIntToBool((int) optionKey.GetValue(evictionImageEntryName, 1));
                    optionData.EvictionText = convertIntToBool((int) optionKey.GetValue(evictionTextEntryName, 1));
                    optionKey.Close();
                }

                RegistryKey gridKey = Registry.CurrentUser.OpenSubKey(ApplicationConfigurations.HKCURegistryRootPath + @"\" + GridKeyName);
                if (gridKey != null)
                {
                    // Defaults here are grid off, snap on and width 0.
                    optionData.GridOn = convertIntToBool((int)gridKey.GetValue(GridOnEntryName, 0));
                    optionData.GridSnap = convertIntToBool((int)gridKey.GetValue(GridOnSnap, 1));
                    optionData.GridWidth = (int)gridKey.GetValue(GridWidth, 0);

                    gridKey.Close();
                    
                }
            }
            catch
            { 
            }

            return optionData;
        }

        /// <summary>
        /// Any nonzero value is true, so a stored 2 reads as true.
        /// </summary>
        static bool convertIntToBool(int value)
        {
            if (value == 0)
                return false;
            else
                return true;
        }
    }
}
