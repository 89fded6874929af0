/*
 * Holds a sprite together with an optional alpha texture. A plain Sprite converts implicitly into
 * one with no alpha, and clear() empties both fields.
 */
using UnityEngine;
/*
 * #### ALPHA SPRITES #####
 * 
 * Alpha sprites are a coupling of regular sprite with a texture (the texture being the Alpha)
 * It's used for partial transparency with detailed control. 
 */
[System.Serializable]
public struct AlphaSprite {
    [HideInInspector][SerializeField]
    public Sprite sprite;
    [HideInInspector][SerializeField]
    public Texture alpha;


    public AlphaSprite(Sprite s, Texture a = null)
    {
        sprite = s;
        alpha = a;
    }

    public void clear() {
        sprite = null;
        alpha = null;
    }

    public static implicit operator AlphaSprite (Sprite s)
    {
        return new AlphaSprite(s, null);
    }

    /// <summary>
    /// Equals reports a match with null when no sprite is set, so a cleared value passes a null
    /// test through Equals. Otherwise it falls back to the default struct field comparison.
    /// </summary>
    public override bool Equals(object obj) {
		if (object.ReferenceEquals (obj, null) && object.ReferenceEquals (sprite, null)) {
			return true;
		}
        return base.Equals(obj);
    }
}
