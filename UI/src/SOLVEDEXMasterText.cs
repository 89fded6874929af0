/*
 * Asset holding one data entry per language, looked up by entry name. Languages caches the names
 * and rebuilds them only when the cache length differs from data's length.
 */
using UnityEngine;

public class SOLVEDEXMasterText : ScriptableObject
{
	public SOLVEDEXLanguageData[] data;
	string[] languages = null;

	public string[] Languages
	{
		get{
			if (languages == null || languages.Length != data.Length) {
				languages = new string[data.Length];
				for (int i = 0; i < data.Length; i++) {
					languages[i] = data[i].name;
				}
			}
			return languages;
		}
	}

	public SOLVEDEXLanguageData getLanguage( string lang )
	{
		// The match is exact and case-sensitive, and the first entry with that name wins; an
		// unknown name returns null.
		int i = System.Array.IndexOf( Languages, lang );
		if( i >= 0 )
		{
			return data[i];
		}
		return null;
	}
}
