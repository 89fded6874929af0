/*
 * Paints with a two-colour gradient built from a solid brush. Init must run first to build the
 * gradient. Apply then records the stroke start, brush and fill type in a history entry and hands
 * the fill to TextureExtension. A plain flood fill gets only the gradient's start colour; other
 * fill types get the whole gradient.
 */
using UnityEngine;
using AdvancedInspector;

[AdvancedInspector(ShowScript = false)]
public class BrushGradientColor : Brush
{
	[Inspect]
	public Gradient gradient = new Gradient();


	/// <summary>
	/// Keys at times 0 and 1 give a linear blend, alpha included, from brush.color to
	/// brush.gradientColor.
	/// </summary>
	public void Init (BrushSolidColor brush)
	{


		GradientAlphaKey[] alphaKeys = new GradientAlphaKey[2];

		// Populate the alpha  keys at relative time 0 and 1  (0 and 100%)

		alphaKeys[0].alpha = brush.color.a;

		alphaKeys[0].time = 0.0f;

		alphaKeys[1].alpha = brush.gradientColor.a;

		alphaKeys[1].time = 1.0f;

		GradientColorKey[] colourKeys = new GradientColorKey[2];

		// Populate the color keys at relative time 0 and 1 (0 and 100%)

		colourKeys[0].color = brush.color;

		colourKeys[0].time = 0.0f;

		colourKeys[1].color = brush.gradientColor;

		colourKeys[1].time = 1.0f;

		// Assign the color keys to the gradient

		gradient.SetKeys(colourKeys, alphaKeys);
	}

	public override void Apply (Texture2D texture, DrawingUtils.FillType fillType, Color32[] texturePixelCols, DrawingUtils.BrushHistory[] brushPixels, byte[] originaltexturePixelCols, int brushPosX, int brushPosY)
	{
		DrawingUtils.BrushHistory history = new DrawingUtils.BrushHistory();

		history.startX = brushPosX;
		history.startY = brushPosY;
		history.brush = this;
		history.fillType = fillType;

		// A plain flood fill uses a single colour: the gradient evaluated at 0, which is
		// brush.color after Init.
		if (fillType == DrawingUtils.FillType.SOLID)
		{
			TextureExtension.FloodFillArea(texture, texturePixelCols, brushPixels, brushPosX, brushPosY, gradient.Evaluate (0), history, originaltexturePixelCols);
		}
		else
		{
			TextureExtension.FloodFillGradientArea (texture, fillType, texturePixelCols, brushPixels, brushPosX, brushPosY, gradient, history, originaltexturePixelCols);
		}
		// Uploads the modified pixels so the fill becomes visible.
		texture.Apply ();
	}
}
