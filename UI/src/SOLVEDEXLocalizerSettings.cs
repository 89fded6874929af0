/*
 * Asset holding one main platform entry plus an array of further ones.
 */
using UnityEngine;

public class SOLVEDEXLocalizerSettings : ScriptableObject
{
	public SOLVEDEXLocalizationPlatform main; 
	public SOLVEDEXLocalizationPlatform[] platforms;
}
