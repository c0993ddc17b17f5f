/*
 * Loads the application's settings from an XML file once at startup and exposes them through
 * static read-only properties. Initialize must run first. It records the application type and
 * debug flag and works out a data folder and an ini parent folder, taken from a shell known folder
 * in debug mode or from the ID argument otherwise. It hands the ini folder to the shared
 * AlmUtility, then reads the "Common" table and, for previews, the "ContentInformation" and
 * "Preview" tables. RemoveConfigurationFiles rebuilds the same file path and deletes it.
 * WriteIniFile and WriteXmlFile forward to AlmUtility.
 */
using System;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Windows;

namespace TalvoNo.Utility
{
	/// <summary>
	/// XPS Applicationで使用するメンバを管理する静的クラス
	/// </summary>
	internal static class ApplicationConfigurations
	{
		#region Windows API

		/// <summary>
		/// Shell known-folder lookup; the returned string buffer belongs to the caller and must be
		/// released with Marshal.FreeCoTaskMem, which Initialize does in its finally block.
		/// </summary>
		[DllImport("shell32.dll")]
		static extern int SHGetKnownFolderPath(
			[MarshalAs(UnmanagedType.LPStruct)] Guid rfid,
			uint dwFlags,
			System.IntPtr hToken,
			out System.IntPtr pszPath);

		#endregion

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="appType">プレビューを表示するユーザーインターフェイスのタイプ</param>
		/// <param name="appDetailType">アプリケーションの詳細種別の文字列</param>
		/// <param name="ID">プレビュー用アプリケーションにのみ渡ってくる、編集用アプリケーションと連動するためのID</param>
		/// <param name="ID2">デバッグ用のID</param>
		/// <returns>真偽値</returns>
		public static bool Initialize(ApplicationType appType, string appDetailType, string ID, string ID2 = null)
		{
			contentAppType_ = appType;
			// ランチャーから渡ってくるArgumentsにTestIDが含まれているかをチェックして、Debugモードかを記録する
			if (ID.CompareTo("TestID") == 0)
			{
				// isDebug_ is only ever set to true in this class, so once a "TestID" call has
				// been made it stays true for the process.
				isDebug_ = true;
			}

			applicationDetailTypeString_ = appDetailType;

			string bufferString = string.Empty;

			// DebugとReleaseでパスの作り方が異なる
			if (isDebug_)
			{
				IntPtr pPath = IntPtr.Zero;

				try
				{
					// A negative HRESULT is turned into an exception that leaves Initialize
					// uncaught, after the finally block has freed pPath.
					int hr = SHGetKnownFolderPath(localLowGuid_, 0, IntPtr.Zero, out pPath);
					if (hr < 0)
					{
						throw Marshal.GetExceptionForHR(hr);
					}

					bufferString = Marshal.PtrToStringAuto(pPath) + @"\" + "Selnevel Easy-WebPrint EX2\\XpsApplicationDebug";

					iniFileParentDirectry_ = Path.GetDirectoryName(bufferString);
					// Drops the last character of the parent folder. "...\Selnevel Easy-WebPrint
					// EX2\XpsApplicationDebug" gives "...\Selnevel Easy-WebPrint EX2" from
					// GetDirectoryName, and then "...\Selnevel Easy-WebPrint EX" here.
					iniFileParentDirectry_ = iniFileParentDirectry_.Remove(iniFileParentDirectry_.Length - 1);

					// プレビュー用アプリケーションの場合は、PrintXpsディレクトリを追加する
					if (contentAppType_ == ApplicationType.Preview)
					{
						// The settings file lies one level above this PrintXps folder; Initialize
						// and RemoveConfigurationFiles strip this segment again with LastIndexOf.
						bufferString += @"\PrintXps";
					}
				}
				finally
				{
					if (pPath != System.IntPtr.Zero)
						Marshal.FreeCoTaskMem(pPath);
				}
			}
			else
			{
				// Outside debug mode, ID is the data folder itself. The Editor uses it as the ini
				// parent, and the Preview uses its parent directory.
				bufferString = ID;
				if (contentAppType_ == ApplicationType.Editor)
				{
					iniFileParentDirectry_ = ID;
				}
				else if (contentAppType_ == ApplicationType.Preview)
				{
					iniFileParentDirectry_ = Path.GetDirectoryName(ID);
				}
				// As in the debug branch, the last character is dropped: for an Editor ID of
				// "C:\a\b1", the ini parent becomes "C:\a\b".
				iniFileParentDirectry_ = iniFileParentDirectry_.Remove(iniFileParentDirectry_.Length - 1);

			}

			//続く変数の代入処理結果は、参照回数が多いのでstatic変数に格納しておく
			dataFolderPath_ = bufferString;
			// AlmUtility must receive this folder before WriteIniFile or WriteXmlFile are used.
			alm.AlmFilePath = iniFileParentDirectry_;

			string tempFileName = dataFolderPath_;
			if (contentAppType_ == ApplicationType.Preview)
			{
				// Strips the last path segment, for example "C:\d\PrintXps" becomes "C:\d".
				tempFileName = dataFolderPath_.Substring(0, dataFolderPath_.LastIndexOf('\\'));
			}else if(ID2 == "TestID")
			{
				// A non-preview call with ID2 "TestID" reads the file from a debug subfolder of
				// the data folder.
				tempFileName+="\\XpsApplicationDebug";
			}
			tempFileName += @"\" + fileName_;

			FileInfo fileInfo = new FileInfo(tempFileName);
			if (!fileInfo.Exists)
			{
				// isInitialized_ stays false, but the type, debug flag and data folder assigned
				// above keep their new values.
				return false;
			}


			using (FileStream fs = new FileStream(tempFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
			using (DataSet ds = new DataSet())
			{
				// 設定情報をロード
				try
				{
					ds.ReadXml(fs);
					// Each value comes from the first row. A missing table or column, or a
					// non-string cell, throws and is caught below, and fields assigned before the
					// failure keep their new values.
					commonDevModePath_ = (string)ds.Tables["Common"].Rows[0]["DevModeFilePath"];
					commonCurrentPrinterName_ = (string)ds.Tables["Common"].Rows[0]["CurrentPrinter"];
					commonPaperSizeName_ = (string)ds.Tables["Common"].Rows[0]["PaperSizeName"];


					string startupRect = (string)ds.Tables["Common"].Rows[0]["StartupRect"];
					string[] startupRectElements = startupRect.Split(',');
					// The expected format is "x,y,width,height" as integers, for example
					// "10,20,800,600". Fewer than four parts or a non-integer throws and makes
					// Initialize return false.
					commonStartupRect_ = new Rect(Int32.Parse(startupRectElements[0]), Int32.Parse(startupRectElements[1]), Int32.Parse(startupRectElements[2]), Int32.Parse(startupRectElements[3]));

					string margins = (string)ds.Tables["Common"].Rows[0]["PaperMargin"];
					string[] marginsElements = margins.Split(',');
					// Each margin is divided by 25.4 and passed as left, top, right, bottom, so
					// "25.4,12.7,0,0" gives 1, 0.5, 0, 0.
					commonMargins_ = new Thickness(
						Double.Parse(marginsElements[0]) / Mm,
						Double.Parse(marginsElements[1]) / Mm,
						Double.Parse(marginsElements[2]) / Mm,
						Double.Parse(marginsElements[3]) / Mm);

					if (contentAppType_ == ApplicationType.Preview)
					{
						previewTitle_ = (string)ds.Tables["ContentInformation"].Rows[0]["Title"];
						previewUrl_ = (string)ds.Tables["ContentInformation"].Rows[0]["Url"];
						// PrintColumn is stored as a string and parsed to an int;
						// previewPrintColumn_ keeps its default of 1 on non-preview runs.
						previewPrintColumn_ = Int32.Parse((string)ds.Tables["Preview"].Rows[0]["PrintColumn"]);
					}
				}
				catch (Exception)
				{
					return false;
				}
			}

			// This is set only after every read succeeded; RemoveConfigurationFiles checks it
			// before deleting anything.
			isInitialized_ = true;

			return true;
		}

		/// <summary>
		/// 設定ファイル（XpsAppInfo.xml）を削除する
		/// </summary>
		public static void RemoveConfigurationFiles()
		{
			if (!isInitialized_)
			{
				return;
			}

			// The path is built as in Initialize but without the ID2 debug segment; debug runs
			// skip the deletion anyway.
			string tempFileName = dataFolderPath_;
			if (contentAppType_ == ApplicationType.Preview)
			{
				tempFileName = dataFolderPath_.Substring(0, dataFolderPath_.LastIndexOf('\\'));
			}

			tempFileName += @"\" + fileName_;

			// Any failure from either delete is silently ignored.
			try
			{
				if (!isDebug_)
				{
					File.Delete(tempFileName);
					File.Delete(commonDevModePath_);
				}
			}
			catch
			{
			}
		}

		public static bool WriteIniFile(IniKeyType type, uint value)
		{
			return alm.WriteIniFile(type, value);
		}

		public static bool WriteXmlFile()
		{
			return alm.WriteXmlFromIni();
		}

		#region プロパティ

		/// <summary>
		/// このアプリケーションが編集用か？プレビュー用かを意味するタイプを返す
		/// </summary>
		public static ApplicationType AppType
		{
			get
			{
				return contentAppType_;
			}
		}

		public static string CommonDevModePath
		{
			get
			{
				return commonDevModePath_;
			}
		}

		public static string CommonCurrentPrinterName
		{
			get
			{
				return commonCurrentPrinterName_;
			}
		}

		public static Thickness CommonMargins
		{
			get
			{
				return commonMargins_;
			}
		}

		public static Rect CommonStartupRect
		{
			get
			{
				return commonStartupRect_;
			}
		}

		public static string PreviewTitle
		{
			get
			{
				return previewTitle_;
			}
		}

		public static string PreviewUrl
		{
			get
			{
				return previewUrl_;
			}
		}

		public static int PreviewPrintColumn
		{
			get
			{
				return previewPrintColumn_;
			}
		}

		public static bool IsDebug
		{
			get
			{
				return isDebug_;
			}
		}

		public static bool IsEpmMode
		{
			get
			{
				return EpmModeFlag;
			}
			set
			{
				EpmModeFlag = value;
			}
		}

		public static string DataFolderPath
		{
			get
			{
				return dataFolderPath_;
			}
		}

		/// <summary>
		/// The result depends on IsEpmMode, which starts false and changes only through its setter.
		/// </summary>
		public static string HKCURegistryRootPath
		{
			get
			{
				if (IsEpmMode)
				{
					return @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppContainer\Storage\windows_ie_ac_001\Software\AppData\Software\Selnevel\Easy-WebPrint EX\";
				}
				else
				{
					return @"Software\AppDataLow\Software\Selnevel\Easy-WebPrint EX";
				}
			}
		}

		public static string HKLMRegistryRootPath
		{
			get
			{
				return @"SOFTWARE\Selnevel\Easy-WebPrint EX";
			}
		}

		public static string InternetExplorerFileName
		{
			get
			{
				return "iexplore.exe";
			}
		}

		public static string CommonPaperSizeName
		{
			get
			{
				return commonPaperSizeName_;
			}
		}

		public static double ApplicationXDpi
		{
			get
			{
				return xDpi_;
			}
		}

		public static double ApplicationYDpi
		{
			get
			{
				return yDpi_;
			}
		}

		public static string ApplicationDetailTypeString
		{
			get
			{
				return applicationDetailTypeString_;
			}
		}

		#endregion

		#region プロパティで使用するフィールド

		/// <summary>
		/// Folder id passed to SHGetKnownFolderPath in debug mode.
		/// </summary>
		private static Guid localLowGuid_ = new Guid("A520A1A4-1780-4FF6-BD18-167343C5AF16");
		private const string fileName_ = "XpsAppInfo.xml";

		/// <summary>
		/// Divisor applied to each PaperMargin value.
		/// </summary>
		private const double Mm = 25.4;

		private static string dataFolderPath_ = string.Empty;
		private static string commonDevModePath_ = string.Empty;
		private static string commonCurrentPrinterName_ = string.Empty;
		private static string commonPaperSizeName_ = string.Empty;
		private static Thickness commonMargins_ = new Thickness();
		/// <summary>
		/// Startup rectangle used until Initialize successfully reads StartupRect.
		/// </summary>
		private static Rect commonStartupRect_ = new Rect(0, 0, 1, 1);

		private static string previewTitle_ = string.Empty;
		private static string previewUrl_ = string.Empty;
		private static int previewPrintColumn_ = 1;

		private static bool isDebug_ = false;
		private static bool isInitialized_ = false;

		private static bool EpmModeFlag = false;

		/// <summary>
		/// The resolution stays fixed at 96 in both axes, because nothing in this class changes it.
		/// </summary>
		private static double xDpi_ = 96.0;
		private static double yDpi_ = 96.0;

		private static string applicationDetailTypeString_ = string.Empty;
		/// <summary>
		/// A single instance shared by Initialize, WriteIniFile and WriteXmlFile.
		/// </summary>
		private static AlmUtility alm = new AlmUtility();

		private static string iniFileParentDirectry_ = string.Empty;
		private static ApplicationType contentAppType_ = ApplicationType.Unknown;

		#endregion


	}
}
