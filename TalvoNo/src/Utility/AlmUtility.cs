/*
 * Keeps per-key usage counters and settings in an INI file in a chosen folder. It uses the Win32
 * profile functions and can export a merged copy as a hidden XML file. Set AlmFilePath first,
 * because both paths start empty. WriteIniFile adds an increment to one counter. WriteXmlFromIni
 * reads every key line from the INI file, adds matching counters from a second INI file in the
 * same folder, caps them, and writes one XML element per key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

namespace TalvoNo.Utility
{
    /// <summary>
    /// イニシャルファイルアクセスクラス
    /// </summary>
    public class AlmUtility
    {
        #region Keys
        /// <summary>
        /// Every key is read and written under this section. getAllKeyValue and
        /// getAllKeyValueFromACIni skip the literal "[EWPEX]" header line when parsing by hand.
        /// </summary>
        private const string sectionName = "EWPEX";

        private const string keyVarsion = "Version";
        private const string keyFristTime = "FirstTime";
        private const string keyLaunch = "Launch";
        private const string keyBrowserType = "BrowserType";

        private const string keyPreview = "ToolBarPreview";
        private const string keyClip = "ToolBarClip";
        private const string keyAoutClip = "ToolBarAutoClip";
        private const string keyClipList = "ToolBarClipList";
        private const string keyHelp = "ToolBarHelpMenu";

        private const string keyAddClip = "AddToClipList";
        private const string keyPreviewPrint = "PreviewPrint";
        private const string keyEditClip = "EditClip";

        /// <summary>
        /// The numeric suffixes 1 to 4 split print and page counters by where printing happened:
        /// plain, preview, edit and booklet.
        /// </summary>
        private const string keyPrintCount = "PrintCount1";
        private const string keyPrintPage = "PageCount1";
        private const string keyPreviewPrintCount = "PrintCount2";
        private const string keyPreviewPrintPage = "PageCount2";
        private const string keyEditPrintCount = "PrintCount3";
        private const string keyEditPrintPage = "PageCount3";
        private const string keyBookletPrintCount = "PrintCount4";
        private const string keyBookletPrintPage = "PageCount4";
        private const string keySavePdf = "SaveAsPDF";
        #endregion

        #region dll imports
        /// <summary>
        /// Win32 returns nDefault when the key or file is missing, so absent counters read as 0.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileInt")]
        private static extern uint GetPrivateProfileInt(
                    string lpAppName,
                    string lpKeyName,
                    int nDefault,
                    string lpFileName);

        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString")]
        private static extern bool WritePrivateProfileString(
                    string lpAppName,
                    string lpKeyName,
                    string lpString,
                    string lpFileName);
        #endregion

        #region Properties
        /// <summary>
        /// This property is write-only. It derives both file paths from one folder.
        /// </summary>
        public string AlmFilePath
        {
            set
            {
                iniFilePath = Path.Combine(value, "alminfo.ini");
                xmlFilePath = Path.Combine(value, "EWP-EX.xml");
            }
        }
        #endregion

        #region Fields
        string iniFilePath = string.Empty;
        string xmlFilePath = string.Empty;

        #endregion

        #region Methods
        /// <summary>
        /// Constructer
        /// </summary>
        public AlmUtility()
        {
        }

        /// <summary>
        /// Write INI file.
        /// </summary>
        /// <param name="keyType">key type.</param>
        /// <param name="value">value to write.</param>
        /// <returns>True,if success.</returns>
        public bool WriteIniFile(IniKeyType keyType, uint value)
        {
            // Stays empty if keyType matches no case.
            string keyString = string.Empty;

            switch (keyType)
            {
                case IniKeyType.Version:
                    keyString = keyVarsion;
                    break;
                case IniKeyType.FirstTime:
                    keyString = keyFristTime;
                    break;
                case IniKeyType.Launch:
                    keyString = keyLaunch;
                    break;
                case IniKeyType.BrowserType:
                    keyString = keyBrowserType;
                    break;
                case IniKeyType.ToolbarPreview:
                    keyString = keyPreview;
                    break;
                case IniKeyType.ToolbarClip:
                    keyString = keyClip;
                    break;
                case IniKeyType.ToolbarAutoClip:
                    keyString = keyAoutClip;
                    break;
                case IniKeyType.ToolbarClipList:
                    keyString = keyClipList;
                    break;
                case IniKeyType.ToolbarHelp:
                    keyString = keyHelp;
                    break;
                case IniKeyType.AddToClipList:
                    keyString = keyAddClip;
                    break;
                case IniKeyType.PreviewPrint:
                    keyString = keyPreviewPrint;
                    break;
                case IniKeyType.EditClip:
                    keyString = keyEditClip;
                    break;
                case IniKeyType.PrintCount:
                    keyString = keyPrintCount;
                    break;
                case IniKeyType.PrintPage:
                    keyString = keyPrintPage;
                    break;
                case IniKeyType.PrintCountPreview:
                    keyString = keyPreviewPrintCount;
                    break;
                case IniKeyType.PrintPagePreview:
                    keyString = keyPreviewPrintPage;
                    break;
                case IniKeyType.PrintCountEdit:
                    keyString = keyEditPrintCount;
                    break;
                case IniKeyType.PrintPageEdit:
                    keyString = keyEditPrintPage;
                    break;
                case IniKeyType.PrintCountBooklet:
                    keyString = keyBookletPrintCount;
                    break;
                case IniKeyType.PrintPageBooklet:
                    keyString = keyBookletPrintPage;
                    break;
                case IniKeyType.SavePDF:
                    keyString = keySavePdf;
                    break;
                default:
                    break;
            }

            // The read-add-write makes value an increment. For example, a stored 5 with value 2
            // writes "7" as a decimal string.
            value += GetPrivateProfileInt(sectionName, keyString, 0, iniFilePath);
            string sValue = value.ToString();

            // Returns the Win32 success flag.
            return WritePrivateProfileString(sectionName, keyString, sValue, iniFilePath);
        }

        /// <summary>
        /// Write XML file from INI file.
        /// </summary>
        /// <returns>True,if success.</returns>
        public bool WriteXmlFromIni()
        {
            // With no INI file there is nothing to export, so the method returns false.
            if (!System.IO.File.Exists(iniFilePath))
            {
                return false;
            }

            // A failed delete is ignored. The StreamWriter below opens with append false and
            // truncates the file anyway.
            if (System.IO.File.Exists(xmlFilePath))
            {
                try
                {
                    System.IO.File.Delete(xmlFilePath);
                }
                catch
                {
                }
            }

            try
            {
                using (StreamWriter writer = new StreamWriter(xmlFilePath, false))
                {
                    XmlTextWriter xmlWriter = new XmlTextWriter(writer);
                    // Reads both INI files before anything is written.
                    List<KeyElement> keyElements = getAllKeyValue();

                    // An exception while writing elements is swallowed. The method then still
                    // hides the file and returns true.
                    try
                    {
                        //// Application 
                        xmlWriter.WriteStartElement("Application");
                        // The root element carries a fixed NAME attribute.
                        xmlWriter.WriteStartAttribute("NAME", "");
                        xmlWriter.WriteString("Easy-WebPrint EX");

                        xmlWriter.WriteEndAttribute();

                        //// 印刷回数 

                        foreach (KeyElement elem in keyElements)
                        {
                            // Each key becomes an element named after the key, with its value as
                            // text, in the order the list holds them.
                            xmlWriter.WriteStartElement(elem.keName);

                            xmlWriter.WriteString(elem.keyValue);
                            xmlWriter.WriteEndElement();
                        }

                        xmlWriter.WriteEndElement();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        xmlWriter.Close();
                    }

                    // Runs after the XML writer is closed. A failure here, or in opening the file,
                    // ends in the outer catch and returns false.
                    System.IO.File.SetAttributes(xmlFilePath, FileAttributes.Hidden);

                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Builds the export list in INI line order. Version, FirstTime and BrowserType are copied
        /// as the raw text after '='. Every other key is its Win32 value plus the same key's value
        /// from the second file, capped at 65535 and written as uppercase hex. For example, 65000 +
        /// 1000 = 66000 is capped to 65535 and written as "FFFF".
        /// </summary>
        private List<KeyElement> getAllKeyValue()
        {
            List<KeyElement> keyElements = new List<KeyElement>();

            Dictionary<string, object> acKeyValue = getAllKeyValueFromACIni();

            using (StreamReader sr = new StreamReader(iniFilePath))
            {
                string strIni = string.Empty;
                // A single struct is reused for every key. List.Add stores a copy, so later
                // changes do not alter earlier entries.
                KeyElement element = new KeyElement();
                while ((strIni = sr.ReadLine()) != null)
                {
                    // Only that exact header line is skipped. Lines without '=' are ignored.
                    if (strIni.Equals("[EWPEX]"))
                    {
                        continue;
                    }

                    if (strIni.Contains('='))
                    {
                        // The key is everything before the first '=', with no trimming.
                        int index = strIni.IndexOf('=');
                        element.keName = strIni.Substring(0, index);
                        if (element.keName.Equals(keyVarsion)
                            || element.keName.Equals(keyFristTime)
                            || element.keName.Equals(keyBrowserType))
                        {
                            element.keyValue = strIni.Substring(index + 1);
                        }
                        else
                        {
                            // The counter is re-read through Win32 rather than parsed from this
                            // line.
                            uint curVal = GetPrivateProfileInt(sectionName, element.keName, 0, iniFilePath);
                            uint acValue = 0;
                            object objectValue = null;
                            acKeyValue.TryGetValue(element.keName, out objectValue);
                            // A key absent from the second file yields null, which counts as 0.
                            acValue = (objectValue is uint) ? (uint)objectValue : 0;
                            curVal += acValue;

                            // overflow
                            if (curVal > 65535)
                            {
                                curVal = 65535;
                            }

                            element.keyValue = curVal.ToString("X");
                            // Removing matched keys leaves only keys found solely in the second
                            // file for the loop below.
                            acKeyValue.Remove(element.keName);
                        }

                        keyElements.Add(element);
                    }
                }

                // Keys only the second file has are appended after the INI keys, capped and
                // hex-formatted the same way.
                if (acKeyValue.Count != 0)
                {
                    uint acValue;
                    foreach (var item in acKeyValue)
                    {
                        acValue = (item.Value is uint) ? (uint)item.Value : 0;
                        if (acValue > 65535)
                        {
                            acValue = 65535;
                        }

                        element.keName = item.Key;
                        element.keyValue = acValue.ToString("X");
                        keyElements.Add(element);
                    }
                }
            }

            return keyElements;
        }

        /// <summary>
        /// Reads counters from alminfo2.ini, found by swapping the file name in iniFilePath. Values
        /// are stored boxed as uint and capped at 65535. Version, FirstTime and BrowserType are
        /// skipped. If the file contains the same key twice, Dictionary.Add throws.
        /// </summary>
        private Dictionary<string, object> getAllKeyValueFromACIni()
        {
            Dictionary<string, object> keyValue = new Dictionary<string, object>();

            // open "alminfo2.ini" file
            string acFilePath = iniFilePath.Replace("alminfo.ini", "alminfo2.ini");
            // A missing file yields an empty dictionary, so only the main INI values are exported.
            if (!System.IO.File.Exists(acFilePath))
                return keyValue;

            using (StreamReader sr = new StreamReader(acFilePath))
            {
                string strIni = string.Empty;
                while ((strIni = sr.ReadLine()) != null)
                {
                    string key = "";
                    object value = null;

                    if (strIni.Equals("[EWPEX]"))
                    {
                        continue;
                    }
                    if (strIni.Contains('='))
                    {
                        int index = strIni.IndexOf('=');
                        key = strIni.Substring(0, index);
                        if (key.Equals(keyVarsion)
                            || key.Equals(keyFristTime)
                            || key.Equals(keyBrowserType))
                        {
                            // Nothing
                        }
                        else
                        {
                            // カウンタ値取得
                            uint acValue = GetPrivateProfileInt(sectionName, key, 0, acFilePath);

                            // max値オーバー対策
                            if (acValue > 65535)
                            {
                                acValue = 65535;
                            }
                            // Stored as a boxed uint because getAllKeyValue only accepts values
                            // that pass its "is uint" check.
                            value = acValue;
                            keyValue.Add(key, value);
                        }
                    }
                }
            }

            return keyValue;
        }

        #endregion

        #region KeyElement
        /// <summary>
        /// Key設定値
        /// </summary>
        internal struct KeyElement
        {
            /// <summary>
            /// keName becomes the XML element name, and keyValue becomes its text.
            /// </summary>
            internal string keName;
            internal string keyValue;
        }
        #endregion
    }
}
