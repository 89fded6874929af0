/*
 * Base for brushes; Apply does nothing here, and subclasses override it to paint into a texture.
 */
using UnityEngine;

public class Brush : ScriptableObject
{
	public virtual void Apply (Texture2D texture, DrawingUtils.FillType fillType, Color32[] texturePixelCols, DrawingUtils.BrushHistory[] brushPixels, byte[] originaltexturePixelCols, int brushPosX, int brushPosY)
	{

	}
}
