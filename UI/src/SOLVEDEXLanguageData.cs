/*
 * Looks up localized strings kept in two parallel arrays. An id becomes a rolling hash (h*31+c, so
 * "ab" gives 3105), and its first index in hashes selects the string, or empty when absent.
 */
using UnityEngine;

public class SOLVEDEXLanguageData : ScriptableObject
{
	public int[] hashes;
	public string[] strings;

	private int getHash(string id)
	{
		int h = 0; foreach (char c in id) h = h * 31 + c; return h;
	}

	public string GetString(string id)
	{
		var hash = this.getHash(id);
		var index = System.Array.IndexOf(this.hashes, hash);
		if (index >= 0)
			return this.strings[index];
		return string.Empty;
	}

	public bool HasString(string id)
	{
		if (id == null)
			return false;

		var hash = this.getHash(id);
		var index = System.Array.IndexOf(this.hashes, hash);
		return index >= 0;
	}

}
