/*
 * Plays the game's sound effects on its AudioSource; the one in the scene, or a new one on first use.
 */
using UnityCommon.Singleton;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SoundManager : MonoBehaviour
{
	public static SoundManager Instance()
	{
		return SingletonBehaviour<SoundManager>.Instance;
	}

	public void PlaySound(AudioClip clip)
	{
		AudioSource source = GetComponent<AudioSource>();
		source.clip = clip;
		source.Play();
	}
}
