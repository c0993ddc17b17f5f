/*
 * Loads and saves two preview print options under the current user's registry path
 * ApplicationConfigurations.HKCURegistryRootPath plus PRINT_OPTION. One option prints the title
 * with page numbers; the other prints paper information with the print date. The constructor reads
 * both once, and SavePreviewOptionData writes the current property values back as DWORD 1 or 0.
 * Both options stay true when the key or a value is missing.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using TalvoNo.Utility;

namespace TalvoNo.Preview
{
    /// <summary>
    /// プレビューオプションデータ
    /// </summary>
    /// <remarks>
    /// プレビューオプションのデータに関する情報
    /// </remarks>
    sealed class PreviewOptionData
    {
        /// <summary>
        /// プレビュー印刷を有効にする際に参照する、レジストリ等に値を格納する際に必要なベースキーの名前
        /// </summary>
        static string optionDataKeyName = "PRINT_OPTION";

        /// <summary>
        /// 文章と頁数印刷の状態を表示するためのキー
        /// </summary>
        static string printTitleAndPageNumberEntryName = "DOC_TITLE_CHECKED";

        /// <summary>
        /// 用紙情報と印刷日の状態を表示するためのキー
        /// </summary>
        static string printAddressAndDateEntryName = "PAGE_ADDRESS_CHECKED";

        /// <summary>
        /// ファイル名と頁数を印刷するかどうかの状態　デフォルトは印刷する
        /// </summary>
        private bool printTitleAndPageNumber = true;

        /// <summary>
        /// 用紙情報と印刷日を出力するかどうか　デフォルトは印刷する
        /// </summary>
        private bool printAddressAndDate = true;

        /// <summary>
        /// レジストリからプレビューオプションを読み込みます。
        /// </summary>
        public PreviewOptionData()
        {
            // Any exception while reading is swallowed, so construction never fails; options not
            // yet read keep their default of true.
            try
            {
                RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(ApplicationConfigurations.HKCURegistryRootPath + @"\" + optionDataKeyName);

                // OpenSubKey returns null when the key does not exist, for example before the
                // first save, and both defaults are then kept.
                if (registryKey != null)
                {
                    // A missing value falls back to 1, which maps to true. The cast to int expects
                    // the stored value to be a DWORD.
                    ShouldTitleAndPageNumber = convertIntToBool((int)registryKey.GetValue(printTitleAndPageNumberEntryName, 1));
                    ShouldPrintAddressAndDate = convertIntToBool((int)registryKey.GetValue(printAddressAndDateEntryName, 1));

                    registryKey.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// レジストリ(プレビューオプション)に格納を行う
        /// </summary>
        /// <remarks>
        /// ユーザー下のプレビュー印刷オプション情報をレジストリーに書き込む
        /// </remarks>
        public void SavePreviewOptionData()
        {
            // CreateSubKey opens the key or creates it along with any missing parents, so saving
            // works even when nothing was stored before.
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(ApplicationConfigurations.HKCURegistryRootPath + @"\" + optionDataKeyName);

            // Writes 1 for true and 0 for false. Loading maps any non-zero value back to true, so
            // a save followed by a load gives the same settings.
            registryKey.SetValue(printTitleAndPageNumberEntryName, convertBoolToUint(ShouldTitleAndPageNumber), RegistryValueKind.DWord);
            registryKey.SetValue(printAddressAndDateEntryName, convertBoolToUint(ShouldPrintAddressAndDate), RegistryValueKind.DWord);

            registryKey.Close();
        }

        /// <summary>
        /// Int型リターンの値がはBool型で返す
        /// </summary>
        /// <param name="value"> 0か1 </param>
        /// <returns> Bool型 </returns>
        private static bool convertIntToBool(int value)
        {
            // Only 0 gives false; any other value, for example 2 or -1, gives true.
            if (value == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Bool型をUint型に変換
        /// </summary>
        /// <param name="value"> Bool型 </param>
        /// <returns> Bool型のTrueとFalseをUintにして返す（1とか0） </returns>
        private static uint convertBoolToUint(bool value)
        {
            if (value)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// 文章/ページ番号…タイトルと頁数の印刷の状態を外に出す
        /// </summary>
        public bool ShouldTitleAndPageNumber
        {
            get { return (printTitleAndPageNumber); }
            set { printTitleAndPageNumber = value; }
        }

        /// <summary>
        /// 用紙情報と印刷日を外に出す
        /// </summary>
        public bool ShouldPrintAddressAndDate
        {
            get { return (printAddressAndDate); }
            set { printAddressAndDate = value; }
        }
    }
}
