/*
 * The client's version that the DLC lookup sends, and the content revision the client starts
 * from: the version of the packaged catalogue, known once GlobalLookupManager.Startup has run.
 */
using UnityEngine;
using DLC;

public static class ClientVersion
{
	public static string GetClientVersionString()
	{
		return Application.version;
	}

	public static int Revision
	{
		get { return GlobalLookupManager.Instance.localVersion; }
	}
}
