/*
 * Removes its game object on Awake, then unloads unused assets.
 */
using UnityEngine;

public class DevelopmentOnly : MonoBehaviour
{
	private void Awake()
	{
		DestroyImmediate(gameObject);
		Resources.UnloadUnusedAssets();
	}
}
