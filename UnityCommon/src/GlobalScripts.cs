/*
 * Keeps an inspector-edited map of string keys to ScriptableObject assets and returns one by key,
 * cast to the requested type, or the first value of that type.
 */
using System.Collections.Generic;
using AdvancedInspector;
using UnityEngine;
using UnityCommon.Singleton;

[AdvancedInspector(false, true)]
public class GlobalScripts : SingletonBehaviour<GlobalScripts>
{
	[Inspect]
	public ScriptableDictionary references;
	
	[System.Serializable]
	public class ScriptableDictionary : UDictionary<string, ScriptableObject> {}
	
	public T GetAs<T>(string name) where T : ScriptableObject
	{
		ScriptableObject result;
		
		// A missing key or a value of another type both yield null.
		if (references != null && references.TryGetValue(name, out result))
			return result as T;
		
		return null;
	}
	
	public T Get<T>() where T : ScriptableObject
	{
		if (references == null)
			return null;
		
		foreach (KeyValuePair<string, ScriptableObject> pair in references)
			if (pair.Value is T)
				return pair.Value as T;
		
		return null;
	}
}
