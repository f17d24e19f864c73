/*
 * Manages the active localization language and its string tables. LoadBundle stores the bundle,
 * reads the settings asset from it and builds availableLanguages, which SwitchLanguage checks
 * before DoSwitch loads every configured sheet into currentEntrySheets. DoSwitch then refreshes
 * each LocalizedAsset and broadcasts ChangedLanguage. Get and HasKey read those tables and load
 * the System sheet on demand. LoadBundle must run before SwitchLanguage, GetLanguages or Get,
 * because they read settings and availableLanguages.
 */
using System.IO;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;
using System.Globalization;

public static class Language {

	/// <summary>
	/// Sheets are looked up here by title outside the editor.
	/// </summary>
	public static CompositeBundle LocalizationBundle;

	public static string settingsAssetPath = "Assets/Localization/Resources/Languages/LocalizationSettings.asset";
	public static LocalizationSettings settings;
	private static string EditorLang;
	/// <summary>
	/// Holds LanguageCode names as strings, so membership is tested against code.ToString() or code
	/// + string.Empty.
	/// </summary>
	private static List<string> availableLanguages;
	private static LanguageCode currentLanguage;
	
	/// <summary>
	/// Maps each sheet title to a key-to-text table for the current language, and is replaced
	/// entirely on each switch.
	/// </summary>
	private static Dictionary<string, Hashtable> currentEntrySheets;

	public static void LoadBundle(CompositeBundle cb){
		LocalizationBundle = cb;

		// load language settings 
		settings = (LocalizationSettings)cb.GetGameObject("Settings");
		LoadAvailableLanguages();
		bool useSystemLangIfFound = settings.useSystemLanguagePerDefault;
		LanguageCode defaultLang = LocalizationSettings.GetLanguageEnum(settings.defaultLangCode);
		
		if ( useSystemLangIfFound == true ) {
			LanguageCode lang = LanguageNameToCode(Application.systemLanguage);
			// LanguageNameToCode returns N for Unknown and for unmapped system languages.
			if (lang == LanguageCode.N) {		// Look for the two-letter ISO 639-1 Name if we did not find it with the systemLanguage
				string twoLetterISOLanguageName = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
				// The invariant culture reports "iv" as its two-letter name, so that value is
				// never looked up.
				if (twoLetterISOLanguageName != "iv"){
					lang = LocalizationSettings.GetLanguageEnum(twoLetterISOLanguageName);
				}
			}
			// A detected language counts only if a language file was found for it.
			if ( availableLanguages.Contains( lang.ToString() + string.Empty ) ){
				defaultLang = lang;
			}
		}
	}

	public static void LoadEditor(string editorLang = "EN"){

	}
	
	/// <summary>
	/// Every LanguageCode value is tested for a file. With no sheet titles configured the list
	/// stays empty, so every later switch fails.
	/// </summary>
	private static void LoadAvailableLanguages() { 
		availableLanguages = new List<string>();
						
		if(settings.sheetTitles == null || settings.sheetTitles.Length <= 0) {
			return;
		}
		
		foreach (LanguageCode lc in Enum.GetValues(typeof(LanguageCode))) {
			if(HasLanguageFile(lc.ToString())) {
				GameLog.info("Found language: " + lc + "_" + settings.sheetTitles[0]);
				availableLanguages.Add(lc + string.Empty);
			}
		}

		Resources.UnloadUnusedAssets();
	} 
	
	/// <summary>
	/// Returns a new array, so callers cannot change availableLanguages through it.
	/// </summary>
	public static string[] GetLanguages() {
		return availableLanguages.ToArray();
	}
	
	public static bool SwitchLanguage (string langCode) {
		return SwitchLanguage(LocalizationSettings.GetLanguageEnum(langCode));
	}
	
	/// <summary>
	/// Returns true only for a code in availableLanguages. When switching fails while
	/// currentLanguage is still N, it falls back to the first available language, or pauses the
	/// editor through Debug.Break if none exist. The result is false in both cases.
	/// </summary>
	public static bool SwitchLanguage (LanguageCode code) {
		
		if (availableLanguages.Contains(code + string.Empty)) {
			DoSwitch(code);
			return true;
		}
		
		Debug.LogError("Could not switch from language " + currentLanguage + " to " + code);
		if (currentLanguage == LanguageCode.N) {
			if (availableLanguages.Count > 0) {
				DoSwitch(LocalizationSettings.GetLanguageEnum(availableLanguages[0]));
				Debug.LogError("Switched to " + currentLanguage + " instead");
			}
			else{
				Debug.LogError("Please verify that you have the prefab in : Resources/Languages/Prefab" + code + string.Empty);
				Debug.Break();
			}
		}
		return false;
	}
	
	/// <summary>
	/// Rebuilds every sheet table from scratch, so keys from the previous language never linger. A
	/// sheet that does not load stays empty, making Get return the key itself.
	/// </summary>
	private static void DoSwitch(LanguageCode newLang) {
		string newLangTag = newLang + string.Empty;
		string lastLang = PlayerPrefs.GetString("MINEVEL_lastLanguage", newLangTag);
		
		// Load into memory
		currentLanguage = newLang;
		currentEntrySheets = new Dictionary<string, Hashtable>();
		foreach (string title in settings.sheetTitles) {
			currentEntrySheets[title] = new Hashtable();

			GameObject sheet = null;
			// The bundle lookup uses only the title, so the bundle given to LoadBundle decides
			// which language's text is read outside the editor.
			if (GameConstants.isEditor) {
				sheet = (GameObject)Resources.Load("Languages/Prefab/" + newLangTag + "/" + title);
			} else {
				sheet = (GameObject)LocalizationBundle.GetGameObject(title);
			}
			
			LocalizationComponent component = null;
			if(sheet != null) {
				if (sheet.HasComponent<LocalizationComponent>()) {
					component = sheet.GetComponent<LocalizationComponent>();
				}
				else {
					GameLog.fatal("Sheet " + currentLanguage + "_" + title + " does not have a localization component");					
				}
				
				// Keys and Values are index-matched arrays, and a key repeated later in the arrays
				// overwrites the earlier value.
				for (int i=0; i<component.Keys.Length; i++) {
					string key = component.Keys[i];
					string val = component.Values[i];
					
					currentEntrySheets[title][key] = val;				
				} 
			}	
		}
		
		// LoadSystemLoc takes its folder from GameConstants.CurrentLanguage rather than newLang,
		// so the System sheet follows that value.
		LoadSystemLoc ();
		
		// Update all assets
		LocalizedAsset[] localizedAssets = (LocalizedAsset[])UnityEngine.Object.FindObjectsOfType(typeof(LocalizedAsset));
		foreach (LocalizedAsset asset in localizedAssets) {
			asset.LocalizeAsset();
		}

		// Send out a changed language event
		SendMonoMessage("ChangedLanguage", currentLanguage);
	}

	/// <summary>
	/// Creates the dictionary if needed, so Get and HasKey can load System before any switch has
	/// happened. Keys are copied from an instantiated copy of the prefab.
	/// </summary>
	private static void LoadSystemLoc () {
		
		if(currentEntrySheets == null) {
			currentEntrySheets = new Dictionary<string, Hashtable>();
		}
		
		currentEntrySheets["System"] = new Hashtable();
		
		GameObject sheet = (GameObject)Resources.Load("Languages/Prefab/" + GameConstants.CurrentLanguage.ToString() + "/System");
		GameObject object1 = UnityEngine.Object.Instantiate(sheet) as GameObject;
		LocalizationComponent component = null;
		if(object1 != null) {
			if (object1.HasComponent<LocalizationComponent>()) {
				component = object1.GetComponent<LocalizationComponent>();
			}
			else {
				GameLog.fatal("Sheet " + GameConstants.CurrentLanguage + "_System does not have a localization component");
			}
			
			for (int i=0; i<component.Keys.Length; i++) {
				string key = component.Keys[i];
				string val = component.Values[i];
				
				currentEntrySheets["System"][key] = val;				
			} 
		}				
	}
	
	/// <summary>
	/// In the editor this checks for a compiled text file under the project. Otherwise it asks the
	/// resource cache for a version, and a negative value means no file.
	/// </summary>
	private static bool HasLanguageFile(string lang) {
		if (GameConstants.isEditor) {
			return File.Exists("Assets/Localization/Compiled/" + lang + ".txt");
		} else {
			return ServiceLocator.ResourceCache.GetAssetVersion("Localization-" + lang, "1x") >= 0;
		}
	}
	
	public static LanguageCode CurrentLanguage () {
		return currentLanguage;
	}

	// returns the value of a key from the current language
	public static string Get(string key){
		// Uses the first configured sheet as the default sheet.
		return Get(key, settings.sheetTitles[0]);
	}

	// returns the value of the key in the specified sheet (from the current language)
	public static string Get (string key, string sheetTitle) {
		if(currentEntrySheets == null ||  (!currentEntrySheets.ContainsKey(sheetTitle))) {
			if(sheetTitle.Equals("System")) {
				LoadSystemLoc ();
			}
			else {
				Debug.LogError("The sheet with title \"" + sheetTitle + "\" does not exist!!");
				return string.Empty;
			}
		}

		string val = string.Empty;
		if (currentEntrySheets[sheetTitle].ContainsKey(key)) {
			val = (string)currentEntrySheets[sheetTitle][key];
		} else {
			GameLog.warnSample("Missing locale key: " + sheetTitle + ":" + key);
			val = key;
		}
		return val;
	}

	public static bool HasKey(string key, string sheetTitle) {
		// Loads System on demand like Get, but answers false without logging for any other missing
		// sheet.
		if(!currentEntrySheets.ContainsKey(sheetTitle) && sheetTitle.Equals("System")) {
			LoadSystemLoc ();
		}
		
		if (currentEntrySheets.ContainsKey(sheetTitle) && (currentEntrySheets[sheetTitle].ContainsKey(key))) {
			return true;
		} 
		else {
			return false;
		}		
	}

	/// <summary>
	/// Only the first parameter is sent. Broadcasting from each root object, skipping destroyed
	/// ones, reaches the objects beneath it without sending twice to children.
	/// </summary>
	private static void SendMonoMessage (string methodString, params object[] parameters) {
			
		if(parameters != null && parameters.Length > 1) {
			Debug.LogError("We cannot pass more than one argument currently!");
		}
		
		GameObject[] objects = (GameObject[])UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
		foreach (GameObject go in objects) {
			if (go && go.transform.parent == null){
				if(parameters != null && parameters.Length == 1)
					go.gameObject.BroadcastMessage (methodString, parameters[0], SendMessageOptions.DontRequireReceiver);
				else
					go.gameObject.BroadcastMessage (methodString, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	// QUERY METHODS
	
	public static bool IsLatinLanguage { get {return GameConstants.CurrentLanguage==LanguageCode.DE ||
			GameConstants.CurrentLanguage==LanguageCode.IT ||
				GameConstants.CurrentLanguage==LanguageCode.FR ||
					GameConstants.CurrentLanguage==LanguageCode.ES ||
						GameConstants.CurrentLanguage==LanguageCode.EN;}}
	/// <summary>
	/// These query properties read GameConstants.CurrentLanguage, not the currentLanguage field set
	/// by DoSwitch.
	/// </summary>
	public static bool  IsEnglish { get { return GameConstants.CurrentLanguage == LanguageCode.EN; } }
	/// <summary>
	/// Maps the system language over a fixed list that defaults to EN, then lets a stored
	/// "LANGUAGE" preference override it. The result must pass IsLanguageSupported with
	/// localization enabled, otherwise EN is returned. For example, Japanese maps to JA, which is
	/// unsupported, so the method returns EN.
	/// </summary>
	public static LanguageCode DeriveCurrentLanguage()
	{
		LanguageCode resultCode;

		if (Application.systemLanguage == SystemLanguage.Chinese)
			resultCode = LanguageCode.ZH;
		else if (Application.systemLanguage == SystemLanguage.French)
			resultCode = LanguageCode.FR;
		else if (Application.systemLanguage == SystemLanguage.German)
			resultCode = LanguageCode.DE;
		else if (Application.systemLanguage == SystemLanguage.Italian)
			resultCode = LanguageCode.IT;
		else if (Application.systemLanguage == SystemLanguage.Japanese)
			resultCode = LanguageCode.JA;
		else if (Application.systemLanguage == SystemLanguage.Korean)
			resultCode = LanguageCode.KO;
		else if (Application.systemLanguage == SystemLanguage.Spanish)
			resultCode = LanguageCode.ES;
		else if (Application.systemLanguage == SystemLanguage.Turkish)
			resultCode = LanguageCode.TR;
		else if (Application.systemLanguage == SystemLanguage.Portuguese)
			resultCode = LanguageCode.PT;
		else if (Application.systemLanguage == SystemLanguage.Russian)
			resultCode = LanguageCode.RU;
		else
			resultCode = LanguageCode.EN;
		
		// Override from Prefs
		if(PlayerPrefs.HasKey("LANGUAGE")) {
			string lang = PlayerPrefs.GetString("LANGUAGE");
			// An unrecognized stored string becomes N, which is unsupported and therefore ends as
			// EN.
			resultCode = LanguageStringNameToCode(lang);
		}
			
		if (IsLanguageSupported(resultCode) && GameConstants.ENABLE_LOCALIZATION) {
			return resultCode;
		}

		return LanguageCode.EN;
	}

	/// <summary>
	/// ZH, JA and KO can be derived above but are not in this set, so they resolve to EN.
	/// </summary>
	public static bool IsLanguageSupported(LanguageCode code) {
		if (
			code == LanguageCode.DE || 
			code == LanguageCode.IT || 
			code == LanguageCode.FR || 
			code == LanguageCode.ES || 
			code == LanguageCode.TR || 
			code == LanguageCode.PT || 
			code == LanguageCode.RU || 
			code == LanguageCode.EN )
			return true;
		return false; 
	}

	public static LanguageCode LanguageNameToCode(SystemLanguage name) {
		
		if( name == SystemLanguage.Afrikaans ) return LanguageCode.AF; 
		else if( name == SystemLanguage.Arabic ) return LanguageCode.AR; 
		else if( name == SystemLanguage.Basque ) return LanguageCode.BA;
		else if( name == SystemLanguage.Belarusian ) return LanguageCode.BE;
		else if( name == SystemLanguage.Bulgarian ) return LanguageCode.BG;
		else if( name == SystemLanguage.Catalan ) return LanguageCode.CA; 
		else if( name == SystemLanguage.Chinese ) return LanguageCode.ZH; 
		else if( name == SystemLanguage.Czech ) return LanguageCode.CS; 
		else if( name == SystemLanguage.Danish ) return LanguageCode.DA; 
		else if( name == SystemLanguage.Dutch ) return LanguageCode.NL; 
		else if( name == SystemLanguage.English ) return LanguageCode.EN; 
		else if( name == SystemLanguage.Estonian ) return LanguageCode.ET;
		else if( name == SystemLanguage.Faroese ) return LanguageCode.FA;
		else if( name == SystemLanguage.Finnish ) return LanguageCode.FI;
		else if( name == SystemLanguage.French ) return LanguageCode.FR; 
		else if( name == SystemLanguage.German ) return LanguageCode.DE; 
		else if( name == SystemLanguage.Greek ) return LanguageCode.EL;
		else if( name == SystemLanguage.Hebrew ) return LanguageCode.HE;
		else if( name == SystemLanguage.Hungarian ) return LanguageCode.HU; 
		else if( name == SystemLanguage.Icelandic ) return LanguageCode.IS;
		else if( name == SystemLanguage.Indonesian ) return LanguageCode.ID;
		else if( name == SystemLanguage.Italian ) return LanguageCode.IT; 
		else if( name == SystemLanguage.Japanese ) return LanguageCode.JA; 
		else if( name == SystemLanguage.Korean ) return LanguageCode.KO; 
		else if( name == SystemLanguage.Latvian ) return LanguageCode.LA;
		else if( name == SystemLanguage.Lithuanian ) return LanguageCode.LT;
		else if( name == SystemLanguage.Norwegian ) return LanguageCode.NO; 
		else if( name == SystemLanguage.Polish ) return LanguageCode.PL; 
		else if( name == SystemLanguage.Portuguese ) return LanguageCode.PT; 
		else if( name == SystemLanguage.Romanian ) return LanguageCode.RO;
		else if( name == SystemLanguage.Russian ) return LanguageCode.RU;
		else if( name == SystemLanguage.SerboCroatian ) return LanguageCode.SH; // srpskohrvatski, ... [sh] 
		else if( name == SystemLanguage.Slovak ) return LanguageCode.SK;
		else if( name == SystemLanguage.Slovenian ) return LanguageCode.SL;
		else if( name == SystemLanguage.Spanish ) return LanguageCode.ES; 
		else if( name == SystemLanguage.Swedish ) return LanguageCode.SW; 
		else if( name == SystemLanguage.Thai ) return LanguageCode.TH;
		else if( name == SystemLanguage.Turkish ) return LanguageCode.TR; 
		else if( name == SystemLanguage.Ukrainian ) return LanguageCode.UK; 
		else if( name == SystemLanguage.Vietnamese ) return LanguageCode.VI;
		else if( name == SystemLanguage.Hungarian ) return LanguageCode.HU;
		else if( name == SystemLanguage.Unknown ) return LanguageCode.N; 
		return LanguageCode.N;
	}
	
	
	/// <summary>
	/// Matches only the exact uppercase codes listed, and any other string, including lowercase,
	/// yields N.
	/// </summary>
	public static LanguageCode LanguageStringNameToCode(string name) {	
		if( name == "ZH" ) return LanguageCode.ZH;
		else if( name == "EN" ) return LanguageCode.EN;
		else if( name == "FR" ) return LanguageCode.FR;
		else if( name == "DE" ) return LanguageCode.DE;
		else if( name == "IT" ) return LanguageCode.IT;
		else if( name == "JA" ) return LanguageCode.JA;
		else if( name == "KO" ) return LanguageCode.KO; 
		else if( name == "ES" ) return LanguageCode.ES;
		else if( name == "PT" ) return LanguageCode.PT;
		else if( name == "TR" ) return LanguageCode.TR;
		else if( name == "RU" ) return LanguageCode.RU;
		else if( name == "N" ) return LanguageCode.N;
		return LanguageCode.N;
	}
}
