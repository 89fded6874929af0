/*
 * Serializable holder for an array of master-text assets; it has no behaviour.
 */
using System;

[ Serializable]
public class SOLVEDEXLocalizationPlatform
{
	public SOLVEDEXMasterText[] masterText;

	public SOLVEDEXLocalizationPlatform()
	{
	}
}
