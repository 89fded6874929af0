/*
 * Counts the users of loaded assets (the page outlines, frames and background textures) and
 * unloads an asset when its last user releases it. Releasing an asset nobody tracks does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResourceHelper
{
	private static ResourceHelper instance_;
	private readonly Dictionary<Object, int> users_ = new Dictionary<Object, int>();

	public static ResourceHelper Instance
	{
		get
		{
			if (instance_ == null)
			{
				instance_ = new ResourceHelper();
			}
			return instance_;
		}
	}

	public void TrackResource(Object resource)
	{
		if (resource == null)
		{
			return;
		}
		int count;
		users_.TryGetValue(resource, out count);
		users_[resource] = count + 1;
	}

	public void ReleaseResource(Object resource)
	{
		int count;
		if (ReferenceEquals(resource, null) || !users_.TryGetValue(resource, out count))
		{
			return;
		}
		if (count > 1)
		{
			users_[resource] = count - 1;
			return;
		}
		users_.Remove(resource);
		Resources.UnloadAsset(resource);
	}
}
