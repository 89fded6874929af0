/*
 * Compares SystemLanguage values directly and hashes each one to its underlying integer, exposing
 * one shared Instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class SystemLanguageComparer : IEqualityComparer<SystemLanguage>
{
	public bool Equals(SystemLanguage s1, SystemLanguage s2)
	{
		return s1 == s2;
	}

	public int GetHashCode(SystemLanguage obj)
	{
		return (int)obj;
	}

	public static readonly SystemLanguageComparer Instance = new SystemLanguageComparer();
}
