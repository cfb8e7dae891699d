/*
 * Keeps the language table and language-dependent settings in static fields. Init must run before
 * GetCultureID, which searches LangList and falls back to the first entry, English with "en-GB".
 * UpdateExtraFolderName derives a folder name and a fallback folder from a culture name.
 * GetLibraryExtraPath uses both to find a language subfolder under a base path, trying the native
 * folder first and the fallback only when asked.
 */
using System;
using System.Collections.Generic;

namespace Ralvidor.CommonData
{
	/// <summary>
	/// One row of the language table: ID, culture name, the language's name written in that
	/// language, and an enabled flag.
	/// </summary>
	public struct LanguageParameters
	{
		public LanguageID LangID;
		public string CultureID;
		public string NativeName;
		public bool Enabled;

		public LanguageParameters(LanguageID LangID, string CultureID, string NativeName, bool Enabled)
		{
			this.LangID = LangID;
			this.CultureID = CultureID;
			this.NativeName = NativeName;
			this.Enabled = Enabled;
		}
	}
	
	public static class LanguageData
	{
		public const string NativeNameEng = "English";
		public const string NativeNameRus = "Русский";
		public const string NativeNameFra = "Français";
		public const string NativeNameDeu = "Deutsch";
		public const string NativeNameSpa = "Español";
		public const string NativeNamePor = "Português";
		public const string NativeNamePol = "Polski";
		public const string NativeNameBul = "Български";
		public const string NativeNameUkr = "Українська";
		public const string NativeNameJap = "日本語";
		public const string NativeNameChn = "中文";

		public static string ShortDateFormat = "";
		public static string TimeOffsetFormatS_ = "";
		public static string TimeOffsetFormatMS_ = "";
		public static string TimeOffsetFormatHMS_ = "";
		public static string TimeOffsetFormatS = "";
		public static string TimeOffsetFormatMS = "";
		public static string TimeOffsetFormatHMS = "";
		public static string MillisecondsSeparator = "";

		public static string LibraryExtraFolderName = "";
		/// <summary>
		/// Fallback folder name for GetLibraryExtraPath; UpdateExtraFolderName sets it to "ru" for
		/// bg and uk and to "en" for any other language.
		/// </summary>
		private static string LibraryExtraFolderNameDefault = "en";

		// contacts
		public static string Contacts_EmailAddressSupport = "";
		public static string Contacts_EmailAddressOfficial = "";
		public static string Contacts_WWWAddressOfficial = "";
		public static string Contacts_PhoneOfficial = "";
		public static string Contacts_FaxOfficial = "";

		/// <summary>
		/// Set by Init to the first LangList entry; GetCultureID returns its culture for IDs that
		/// are not in the list.
		/// </summary>
		private static LanguageParameters DefLangPars;
		public static List<LanguageParameters> LangList = null;

		/// <summary>
		/// Takes the part before the first '-': "uk-UA" gives folder "uk" with fallback "ru", and
		/// "de-DE" gives "de" with fallback "en". A null or empty name clears the folder name and
		/// leaves the fallback unchanged.
		/// </summary>
		public static void UpdateExtraFolderName(string LangName)
		{
			LibraryExtraFolderName = "";
			if (!String.IsNullOrEmpty(LangName))
			{
				string[] fields = LangName.Split('-');
				if ((fields != null) && (fields.Length>0))
				{
					LibraryExtraFolderName = fields[0];
					LibraryExtraFolderNameDefault = "en";

					//	ru для bg и uk:
					if ((LibraryExtraFolderName == "bg") || (LibraryExtraFolderName == "uk"))
						LibraryExtraFolderNameDefault = "ru";
				}
			}
		}

		/// <summary>
		/// Looks only for the native folder; the fallback folder is neither tried nor created.
		/// </summary>
		public static string GetLibraryExtraPath(
			string basePath
			, bool CreateIfAbsentEnabled	// create native folder if absent
		)
		{
			string _LibraryExtraFolderName = null;

			return
				LanguageData.GetLibraryExtraPath(
				basePath															// route
				, ref _LibraryExtraFolderName								// passing (ignoring)
				, CreateIfAbsentEnabled // create native folder if absent
				, false // create similar folder if absent
				, false													// override route to similar
				);
		}		
		/// <summary>
		/// Runs the same search as the ref overload and discards the folder name that search
		/// settles on.
		/// </summary>
		public static string GetLibraryExtraPath(
			  string basePath
			, bool CreateIfNativeAbsentEnabled	// create native folder if absent
			, bool CreateIfSimilarAbsentEnabled	// create similar folder if absent
			, bool OverrideToSimilarEnabled		// override basePath to similar route
		)
		{
			string _LibraryExtraFolderName	= null;

			return
				LanguageData.GetLibraryExtraPath(
					  basePath              // route
					, ref _LibraryExtraFolderName				// passing (ignoring)
					, CreateIfNativeAbsentEnabled                    // create native folder if absent
					, CreateIfSimilarAbsentEnabled                    // create similar folder if absent
					, OverrideToSimilarEnabled                    // override route to similar
				);
		}

		/// <summary>
		/// ResultExtraFolderName is both input and output; when empty it starts as
		/// LibraryExtraFolderName. The native folder under basePath is checked with
		/// CommonProc.CheckPath using the native create flag. If that gives no path and
		/// OverrideToSimilarEnabled is set, the fallback folder is checked with the similar create
		/// flag. The method returns null when neither check succeeds, e.g. with an empty folder
		/// name and no override.
		/// </summary>
		public static string GetLibraryExtraPath(
			string basePath
			, ref string ResultExtraFolderName
			, bool CreateIfNativeAbsentEnabled	// create native folder if absent
			, bool CreateIfSimilarAbsentEnabled	// create similar folder if absent
			, bool OverrideToSimilarEnabled		// override basePath to similar route
		)
		{
			string resultPath								= null;

			if (String.IsNullOrEmpty(ResultExtraFolderName))
				ResultExtraFolderName						= LibraryExtraFolderName;

			// native path
			if (!String.IsNullOrEmpty(ResultExtraFolderName))
			{
				string testPath							= CommonProc.IncludeSeparator(
																			CommonProc.IncludeSeparator(basePath)
																			+ ResultExtraFolderName
																		);
				if (CommonProc.CheckPath(testPath, CreateIfNativeAbsentEnabled))
					resultPath							= testPath;
			}

			// similar path
			if (String.IsNullOrEmpty(resultPath))
			{
				if (OverrideToSimilarEnabled)
				{
					// The ref name switches to the fallback before its folder is checked, so it
					// names the fallback even when null is returned.
					ResultExtraFolderName					= LibraryExtraFolderNameDefault;
					{
						string testPath						= CommonProc.IncludeSeparator(
																				CommonProc.IncludeSeparator(basePath)
																				+ LibraryExtraFolderNameDefault
																			);
						if (CommonProc.CheckPath(testPath, CreateIfSimilarAbsentEnabled))
							resultPath						= testPath;
					}
				}
			}

			return resultPath;
		}

		/// <summary>
		/// Rebuilds LangList on every call; entry order matters because DefLangPars is taken from
		/// index 0.
		/// </summary>
		public static void Init(bool TestMode)
		{
			// list 
			LangList								= new List<LanguageParameters>();

			LangList.Add(new LanguageParameters(LanguageID.English,		"en-GB", NativeNameEng, true));
			LangList.Add(new LanguageParameters(LanguageID.Russian,		"ru-RU", NativeNameRus, true));
			LangList.Add(new LanguageParameters(LanguageID.German,		"de-DE", NativeNameDeu, true));
			LangList.Add(new LanguageParameters(LanguageID.Spanish,		"es-ES", NativeNameSpa, true));
			LangList.Add(new LanguageParameters(LanguageID.Portuguese,	"pt-PT", NativeNamePor, true));
			LangList.Add(new LanguageParameters(LanguageID.Polish,		"pl-PL", NativeNamePol, true));
			LangList.Add(new LanguageParameters(LanguageID.Bulgarian,	"bg-BG", NativeNameBul, true));
			LangList.Add(new LanguageParameters(LanguageID.Ukrainian,	"uk-UA", NativeNameUkr, true));
			LangList.Add(new LanguageParameters(LanguageID.Chineese,	"zh-CN", NativeNameChn, true));
			LangList.Add(new LanguageParameters(LanguageID.Japaneese,	"ja-JP", NativeNameJap, true));

			DefLangPars								= LangList[0];
		}

		/// <summary>
		/// Linear search by ID; it throws NullReferenceException if Init has not run, because
		/// LangList starts as null.
		/// </summary>
		public static string GetCultureID(LanguageID LangID)
		{
			foreach (LanguageParameters p in LangList)
			{
				if (p.LangID == LangID)
					return p.CultureID;
			}
			return DefLangPars.CultureID;
		}

	}
}
