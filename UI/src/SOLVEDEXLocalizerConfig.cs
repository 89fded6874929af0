/*
 * Asset holding master-text entries; MTFs returns the mtfAll array itself.
 */
using UnityEngine;

public class SOLVEDEXLocalizerConfig : ScriptableObject
{
	public SOLVEDEXMasterText[] mtfAll;

	public SOLVEDEXMasterText[] MTFs{
		get{
			return mtfAll;
		}
	}
}
