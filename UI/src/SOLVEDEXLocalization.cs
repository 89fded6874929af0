using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DLC;
using UnityCommon.Singleton;

public class SOLVEDEXLocalization : SingletonBehaviour<SOLVEDEXLocalization>
{
	public SOLVEDEXLocalizerConfigRef localization;
	public SOLVEDEXLocalizerConfig preloaded;

	static Dictionary<SystemLanguage, string> LanguageMap;

	// ar, cs, da, de, el, en, es, fi, fr, hu, in, it, iw, ja, ko, nl, no, pl, pt, ro, ru, sv, th, tr, zh_CN, zh_TW, zh

	static Dictionary<string, SystemLanguage> LanguageMapReverse;

	static SOLVEDEXLocalization()
	{
		// Codes from: http://developer.android.com/reference/java/util/Locale.html
		LanguageMap = new Dictionary<SystemLanguage, string>(SystemLanguageComparer.Instance)
		{
			{ SystemLanguage.Afrikaans, "af" },
			{ SystemLanguage.Arabic, "ar" },
			{ SystemLanguage.Basque, "eu" },
			{ SystemLanguage.Belarusian, "be" },
			{ SystemLanguage.Bulgarian, "bg" },
			{ SystemLanguage.Catalan, "ca" },
			{ SystemLanguage.Chinese, "zh" },
			{ SystemLanguage.ChineseSimplified, "zh" },
			{ SystemLanguage.ChineseTraditional, "zh" },
			{ SystemLanguage.Czech, "cs" },
			{ SystemLanguage.Danish, "da" },
			{ SystemLanguage.Dutch, "nl" },
			{ SystemLanguage.English, "en" },
			{ SystemLanguage.Estonian, "et" },
			{ SystemLanguage.Faroese, "fo" },
			{ SystemLanguage.Finnish, "fi" },
			{ SystemLanguage.French, "fr" },
			{ SystemLanguage.German, "de" },
			{ SystemLanguage.Greek, "el" },
			{ SystemLanguage.Hebrew, "he" },
			{ SystemLanguage.Hungarian, "hu" },
			{ SystemLanguage.Icelandic, "is" },
			{ SystemLanguage.Indonesian, "id" },
			{ SystemLanguage.Italian, "it" },
			{ SystemLanguage.Japanese, "ja" },
			{ SystemLanguage.Korean, "ko" },
			{ SystemLanguage.Latvian, "lv" },
			{ SystemLanguage.Lithuanian, "lt" },
			{ SystemLanguage.Norwegian, "nb" },
			{ SystemLanguage.Polish, "pl" },
			{ SystemLanguage.Portuguese, "pt" },
			{ SystemLanguage.Romanian, "ro" },
			{ SystemLanguage.Russian, "ru" },
			{ SystemLanguage.SerboCroatian, "hr" },
			{ SystemLanguage.Slovak, "sk" },
			{ SystemLanguage.Slovenian, "sl" },
			{ SystemLanguage.Spanish, "es" },
			{ SystemLanguage.Swedish, "sv" },
			{ SystemLanguage.Thai, "th" },
			{ SystemLanguage.Turkish, "tr" },
			{ SystemLanguage.Ukrainian, "uk" },
			{ SystemLanguage.Vietnamese, "vi" },
			{ SystemLanguage.Unknown, "UNKNOWN" },
		};

		LanguageMapReverse = new Dictionary<string, SystemLanguage>();
		foreach (var kv in LanguageMap)
		{
			LanguageMapReverse[kv.Value] = kv.Key;
		}
	}

	class NamedLanguageData
	{
		public string name;
		public SOLVEDEXLanguageData data;
	}
	List<NamedLanguageData> dataCollection = new List<NamedLanguageData>(); 

	public void addConfiguration(SOLVEDEXLocalizerConfig config)
	{
		if( config == null )
		{
			SOLVEDEXDebug.LogError("Invalid configuration found in Resources.  Please open Window->SOLVEDEX Localizer");
			return;
		}

		List<string> languages = new List<string>();
		for( int i = 0; i < config.MTFs.Length; i++ ) {
			SOLVEDEXMasterText masterText = config.MTFs[i];
			for( int j = 0, jlen = masterText.data.Length; j < jlen; j++ ){
				if (!languages.Contains (masterText.data [j].name))
				{
					languages.Add(masterText.data[j].name);
				}
			}
		}

		// Load the current language if we haven't loaded it yet
		if (currentLanguage == null) {
			currentLanguage = getActualLanguage ("en", languages);
		}

		// Let's id the beginning of the block --- very important for "override element" functionality to work
		// because we need to know where the most recent view is located in the List (remember, .Add always goes at the end)
		int targetInsertLocation = -1;
		for (int i = 0; i < dataCollection.Count; i++) {
			// Let's do a few things here
			// One - find the first insert location of these data
			// Two - Remove any NamedLanguageData of the same NAME
			//			this way, we always use the most recent load --- the newest config.
			//			this also enables removal if we need to somehow unload configs
			if( dataCollection [i].name.CompareTo( config.name ) == 0 )
			{
				if( targetInsertLocation < 0 ){
					targetInsertLocation = i;
				}
				dataCollection.RemoveAt(i);
				i--;
			}
		}

		// If we didn't allocate a targetInsertLocation
		if( targetInsertLocation < 0 ){
			// it goes to the end...
			targetInsertLocation = dataCollection.Count;
		}

		
		for (int i = 0; i < config.MTFs.Length; i++) {
			SOLVEDEXMasterText item = config.MTFs [i];
			SOLVEDEXLanguageData langData = item.getLanguage (currentLanguage);
			if (langData != null) {
				dataCollection.Insert (targetInsertLocation++, new NamedLanguageData () {
						name = config.name,
						data = langData
					});
			}
		}
	}

	void Start(){
		if (preloaded != null) {
			addConfiguration (preloaded);
		}
	}

	public IEnumerator Load()
	{

		var req = GlobalLookupManager.Instance.LoadObjectAsync( localization );
		var waiting = true;
		req.ManagedWait((objref, o) => waiting = false);
		while (waiting)
			yield return null;

		var config = req.ResultObject;
		addConfiguration( config );
	}

	public bool hasData
	{
		get
		{
			return dataCollection.Count != 0;
		}
	}

	string currentLanguage = null;

	public string CurrentLanguage { get { return currentLanguage; } }

	public string getString(string id)
	{
		for (int i = dataCollection.Count-1; i >= 0; i--) {
			if (dataCollection [i].data.HasString (id)) {
				return dataCollection [i].data.GetString (id);
			}
		}
		return id;
	}

	public bool hasString(string id)
	{
		for (int i = dataCollection.Count-1; i >= 0; i--) {
			if (dataCollection [i].data.HasString (id)) {
				return true;
			}
		}
		return false;
	}

	string getActualLanguage(string defaultLang, List<string> referenceLangs)
	{
		string trySystemLanguage = LanguageMap [Application.systemLanguage];
		if( referenceLangs.Contains( trySystemLanguage ) ){
			return trySystemLanguage;
		}

		return defaultLang;
	}
}
