/*
 * Empty attribute derived from FieldAttribute; UILocalizeSOLVEDEX puts it on its key field.
 */
using UnityEngine;
using AdvancedInspector;

public class SOLVEDEXLocalizedAttribute : FieldAttribute
{
	public SOLVEDEXLocalizedAttribute ()
	{
	}
}
