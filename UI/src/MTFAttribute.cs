/*
 * Defines a Unity property attribute with no fields or behaviour of its own.
 */
using UnityEngine;

public class MTFAttribute : UnityEngine.PropertyAttribute
{
	public MTFAttribute()
		: base()
	{
	}
}
