/*
 * Loads a sprite and its optional alpha texture asynchronously through GlobalLookupManager and
 * passes the pair to the callback. The alpha is only requested after the sprite has arrived. If a
 * watch object was given and has since been destroyed, the callback is skipped.
 */
using UnityEngine;
using System;
using DLC;
using AdvancedInspector;


[Serializable]
[AdvancedInspector]
public struct AlphaSpriteRef
{
	public SpriteRef sprite;
	public TextureRef alpha;

	public bool IsNull { get { return (sprite == null || string.IsNullOrEmpty(sprite.guid)); } }

	public void load(Component watchObject, Action<AlphaSprite> cb)
	{
		// This is recorded up front because a destroyed component later compares equal to null.
		// That lets the code tell "never given" apart from "destroyed".
		bool watching = watchObject != null;
		if (IsNull) {
			// An empty reference calls back at once with an empty pair.
			cb(new AlphaSprite(null, null));
			return;
		} 

		// Copied to a local because lambdas inside a struct cannot capture its instance fields.
		var loc_alpha = alpha;
		GlobalLookupManager.ObjLoadRequest<Sprite> spriteRequest = UnityCommon.Singleton.SingletonBehaviour<GlobalLookupManager>.Instance.LoadObjectAsync<Sprite>(sprite);
		spriteRequest.ManagedWait((objref, s) => {
			if (s != null) {
				if (loc_alpha != null && !string.IsNullOrEmpty(loc_alpha.guid)) {
					GlobalLookupManager.ObjLoadRequest<Texture> alphaRequest = UnityCommon.Singleton.SingletonBehaviour<GlobalLookupManager>.Instance.LoadObjectAsync<Texture>(loc_alpha);
					alphaRequest.ManagedWait((textureObjref, a) => {
						// A failed alpha load still delivers the sprite alone.
						if (((!watching || watchObject != null) && a != null))
							cb(new AlphaSprite(s, a));
						else if (!watching || watchObject != null)
							cb(new AlphaSprite(s, null));
					});
				} else {
					if (!watching || watchObject != null)
						cb(new AlphaSprite(s, null));
				}
			} else {
				if (!watching || watchObject != null)
					cb(new AlphaSprite(null, null));
			}
		});
	}
}
