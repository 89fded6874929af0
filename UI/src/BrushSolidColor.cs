/*
 * Paints a flood-filled region in one color or, for other fill types, in a two-color gradient,
 * then uploads the texture.
 */
using UnityEngine;

[AdvancedInspector.AdvancedInspector(ShowScript = false)]
public class BrushSolidColor : Brush
{
	[System.NonSerialized]
	Gradient gradient;

	[AdvancedInspector.Inspect]
	public Color color = Color.white;
	[AdvancedInspector.Inspect]
	public Color gradientColor = Color.gray;

	public override void Apply(Texture2D texture, DrawingUtils.FillType fillType, Color32[] texturePixelCols, DrawingUtils.BrushHistory[] brushPixels, byte[] originaltexturePixelCols, int brushPosX, int brushPosY)
	{
		// Record of where and how this fill was made, handed to the fill routine.
		DrawingUtils.BrushHistory newBrushHistory;
		newBrushHistory = new DrawingUtils.BrushHistory();
		newBrushHistory.startX = brushPosX;
		newBrushHistory.startY = brushPosY;
		newBrushHistory.brush = this;
		newBrushHistory.fillType = fillType;

		if(fillType == DrawingUtils.FillType.SOLID)
		{
			TextureExtension.FloodFillArea(texture, texturePixelCols, brushPixels, brushPosX, brushPosY, color, newBrushHistory, originaltexturePixelCols);
		}
		else
		{
			// Built once from color to gradientColor and cached, so later edits to either color do
			// not reach gradient fills. It is not serialized.
			if (gradient == null)
			{
				gradient = new Gradient();
				GradientAlphaKey[] alphaKey = new GradientAlphaKey[2];
				alphaKey[0].alpha = color.a;
				alphaKey[0].time = 0.0f;
				alphaKey[1].alpha = gradientColor.a;
				alphaKey[1].time = 1.0f;

				GradientColorKey[] colorKey = new GradientColorKey[2];
				colorKey[0].color = color;
				colorKey[0].time = 0.0f;
				colorKey[1].color = gradientColor;
				colorKey[1].time = 1.0f;

				gradient.SetKeys(colorKey, alphaKey);
			}

			TextureExtension.FloodFillGradientArea(texture, fillType, texturePixelCols, brushPixels, brushPosX, brushPosY, gradient, newBrushHistory, originaltexturePixelCols);
		}
		
		// Pushes the changed pixels to the GPU.
		texture.Apply();
	}

}
