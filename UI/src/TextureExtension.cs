/*
 * Texture2D helpers for drawing. They blend two textures, resize on the GPU through a temporary
 * RenderTexture, and flood-fill a region with a solid color or a gradient. Both fills call
 * _FloodFillAreaPixels, a scanline fill over a byte mask in which 0xFF means fillable. The
 * gradient fill also gets the region's bounding box from _FloodFillAreaRect to scale its values.
 * Both fills write the resulting pixels straight back into the texture.
 */
using UnityEngine;

using System;
using System.Linq;
using System.Collections.Generic;

public static class TextureExtension
{
	public static Texture2D AlphaBlend(this Texture2D aBottom, Texture2D aTop)
	{
		// Pixels are paired by array index, so the sizes must match exactly.
		if(aBottom.width != aTop.width || aBottom.height != aTop.height)
			throw new InvalidOperationException("AlphaBlend only works with two equal sized images");
		Color[] bottomC = aBottom.GetPixels();
		Color[] topC = aTop.GetPixels();
		int len = bottomC.Length;
		Color[] finalC = new Color[len];
		for(int i = 0; i < len; i++)
		{
			// Alpha blending <Color * Frac(SrcAlpha) + Color * Frac(DestAlpha) * (1 - Frac(SrcAlpha))>
			var bc = bottomC[i];
			var tc = topC[i];
			float a = tc.a;
			float a1 = (1 - tc.a);
			// Example: top red at alpha 0.5 over opaque blue gives a2 = 0.5 + 0.5 × 1 = 1, and the
			// result is (0.5, 0, 0.5) at alpha 1.
			float a2 = (a + a1 * bc.a);
			var final = tc * a + bc * bc.a * a1;
			// When both pixels are fully transparent, a2 is 0; the division is skipped and the
			// pixel stays fully transparent.
			if(a2 > 0)
				final /= a2;
			final.a = a2;
			finalC[i] = final;
		}
		// The result is a new texture; neither input is modified.
		Texture2D res = new Texture2D(aTop.width, aTop.height);
		res.SetPixels(finalC);
		res.Apply();
		return res;
	}

	public static void ResizeWithPixels(this Texture2D source, int newWidth, int newHeight)
	{
		if(source.width == newWidth && source.height == newHeight)
			return;

		source.filterMode = FilterMode.Bilinear;
		// The GPU scales the image during the Blit into the temporary target, using the source's
		// bilinear filtering.
		RenderTexture rt = RenderTexture.GetTemporary(newWidth, newHeight);
		rt.filterMode = FilterMode.Point;
		// ReadPixels copies from the active RenderTexture, so the target must be active before the
		// read.
		RenderTexture.active = rt;
		Graphics.Blit(source, rt);
		// The texture is resized in place, and its pixels are then replaced by the scaled image
		// read back from the render target.
		source.Resize(newWidth, newHeight);
		source.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
		source.Apply();
		// The active target is cleared before the temporary texture is released, so nothing keeps
		// drawing to a released texture.
		RenderTexture.active = null;
		RenderTexture.ReleaseTemporary(rt);
	}

    /// <summary>
    /// Creates a non-readable resized texture
    /// </summary>
	public static Texture2D CreateResizedTexture(this Texture2D source, int newWidth, int newHeight)
    {
        // The caller's filter mode is saved here and restored after the Blit, so the source comes
        // back unchanged.
        var filterMode = source.filterMode;
        source.filterMode = FilterMode.Bilinear;
        RenderTexture rt = RenderTexture.GetTemporary(newWidth, newHeight);
        rt.filterMode = FilterMode.Point;
        RenderTexture.active = rt;
        Graphics.Blit(source, rt);
        // The copy keeps the source's format, has no mipmaps, and is filled from the active render
        // target.
        var nTex = new Texture2D(newWidth, newHeight, source.format, false);
        nTex.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
        nTex.Apply();
        nTex.name = source.name + " (resized)";
        source.filterMode = filterMode;
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(rt);
        
        return nTex;
    }

    /// <summary>
    /// Fills an area of this texture starting at the x, y position of the same color as the clicked position. Color of the result is fill color.
    /// </summary>
    /// <param name="texture">Texture to apply fill color</param>
    /// <param name="colors">Current texture color array</param>
	/// <param name="brushPixels">Array of pixel references to paint colors with</param>
    /// <param name="startX">X position to perform fill</param>
    /// <param name="startY">Y position to perform fill</param>
    /// <param name="fillColor">Color to apply to texture</param>
    /// <param name="maskColors">Optional area to specify mask</param>
    public static void FloodFillArea(this Texture2D texture, Color32[] colors, DrawingUtils.BrushHistory[] brushPixels, int startX, int startY, Color32 fillColor, DrawingUtils.BrushHistory brushHistory, byte[] maskColors)
    {
        int textureWidth = texture.width;
        int textureHeight = texture.height;

        // Mask values: 0xFF can be filled, and any other value stops the scan. The default mask
        // sets the one-pixel frame to 0x00, so runs stop before the texture edge. For example, in
        // a 4×3 texture only indices 5 and 6 are 0xFF.
        bool hasMask = true;
        if(maskColors == null)
        {
            maskColors = new byte[colors.Length];
            for (var i = 0; i < maskColors.Length; i++)
            {
                var x = i % textureWidth;
                var y = i/textureWidth;
                if(x == 0 || x == textureWidth-1 || y == 0 || y == textureHeight-1)
                {
                    maskColors[i] = 0x00;
                }
                else
                {
                    maskColors[i] = 0xFF;
                }
            }
            // Without a caller mask, the fill is treated as shading: each filled pixel keeps its
            // old alpha and is darkened by its old red channel.
            hasMask = false;
        }

        Color32[] newColors = new Color32[colors.Length];
        // The fill works on a copy, so the caller's colors array is left unchanged.
        System.Array.Copy(colors, newColors, colors.Length);

        byte[] coloredPixels = _FloodFillAreaPixels(texture, startX, startY, maskColors);

        for (var i = 0; i < coloredPixels.Length; i++)
        {
            if (coloredPixels[i] == 0xFF)
            {
                newColors[i] = fillColor;
                if (!hasMask)
                {
                    newColors[i].a = colors[i].a;
                    // Example: fill color (200, 100, 0) over an old red of 128 gives f ≈ 0.502 and
                    // a result of (100, 50, 0).
                    var f = colors[i].r / (float)0xFF;
                    newColors[i].r = (byte)(newColors[i].r * f);
                    newColors[i].g = (byte)(newColors[i].g * f);
                    newColors[i].b = (byte)(newColors[i].b * f);
                }
                if (brushPixels != null)
                {
                    // Records which brush painted each filled pixel, index for index with the
                    // texture.
                    brushPixels[i] = brushHistory;
                }
            }
        }

        texture.SetPixels32(newColors);
        texture.Apply();
    }

    public static void FloodFillGradientArea(this Texture2D texture, DrawingUtils.FillType gradientType, Color32[] colors, DrawingUtils.BrushHistory[] brushPixels, int startX, int startY, Gradient gradient, DrawingUtils.BrushHistory brushHistory, byte[] maskColors)
    {
        int textureWidth = texture.width;
        int textureHeight = texture.height;

        bool hasMask = true;
        if (maskColors == null)
        {
            maskColors = new byte[colors.Length];
            for (var i = 0; i < maskColors.Length; i++)
            {
                var x = i % textureWidth;
                var y = i / textureWidth;
                if (x == 0 || x == textureWidth - 1 || y == 0 || y == textureHeight - 1)
                {
                    maskColors[i] = 0x00;
                }
                else
                {
                    maskColors[i] = 0xFF;
                }
            }
            hasMask = false;
        }

        // The region is found before the bounding box, because the box is computed from the
        // filled-pixel map.
        byte[] coloredPixels = _FloodFillAreaPixels(texture, startX, startY, maskColors);
        Rect fillRect = _FloodFillAreaRect(texture, coloredPixels, startX, startY, maskColors);

        Color32[] newColors = new Color32[colors.Length];
        System.Array.Copy(colors, newColors, colors.Length);

        // x0 starts at -1 so the first increment gives 0 for index 0. It tracks the column and row
        // of i without a division.
        int x0 = -1;
        int y0 = 0;
        for (var i = 0; i < coloredPixels.Length; i++)
        {
            if(++x0 >= textureWidth)
            {
                x0 = 0;
                ++y0;
            }

            if (coloredPixels[i] != 0xFF)
                continue;

            // Offsets are measured from the fill's starting point, so the gradient's zero is where
            // the user clicked.
            var xC = ((x0) - startX);
            var yC = ((y0) - startY);

            float val = 0;
            if (gradientType == DrawingUtils.FillType.RADIAL || gradientType == DrawingUtils.FillType.RADIAL_REVERSE)
            {
                // The radial value is twice the distance divided by the box diagonal. Example: in
                // a 100×100 box (diagonal ≈ 141.4), a pixel 50 px away gives 100 / 141.4 ≈ 0.71.
                float distance = (Approximate.Sqrt(xC*xC + yC*yC) * 2);
                val = distance * ( 1 / fillRect.size.magnitude );
            }
            else if (gradientType == DrawingUtils.FillType.VERTICAL || gradientType == DrawingUtils.FillType.VERTICAL_REVERSE)
            {
                // The vertical value is the row offset over half the box height. Example: height
                // 100 and yC = -25 give 0.5.
                val = Mathf.Abs(yC / (fillRect.height*0.5f));
            }
            else if (gradientType == DrawingUtils.FillType.HORIZONTAL || gradientType == DrawingUtils.FillType.HORIZONTAL_REVERSE)
            {
                val = Mathf.Abs(xC / (fillRect.width*0.5f));
            }
            if (DrawingUtils.IsReverseFill(gradientType))
            {
                // Reverse fill types flip the value, so the gradient runs from its end colour at
                // the start point.
                val = 1 - val;
            }

            // The Color returned by the gradient is converted to Color32 on assignment.
            newColors[i] = gradient.Evaluate(val);
            if (!hasMask)
            {
                newColors[i].a = colors[i].a;
                var f = colors[i].r / (float)0xFF;
                newColors[i].r = (byte)(newColors[i].r * f);
                newColors[i].g = (byte)(newColors[i].g * f);
                newColors[i].b = (byte)(newColors[i].b * f);
            }
            if (brushPixels != null)
            {
                brushPixels[i] = brushHistory;
            }
        }

        texture.SetPixels32(newColors);
        texture.Apply();
    }

    // Starting from a x, y position, check all area of the same color at the position and create a 1 or 0xFF colored map of them to be used for an overlay
    // mask is used to limit the color fill area
    private static byte[] _FloodFillAreaPixels(Texture2D texture, int startX, int startY, byte[] maskColors)
    {
        int textureWidth = texture.width;

        // A copy of the mask is used so pixels can be marked as visited (0x01) without changing
        // the caller's array.
        byte[] baseColors = new byte[maskColors.Length];
        System.Array.Copy(maskColors, baseColors, maskColors.Length);

        byte[] result = new byte[maskColors.Length];
        Queue<int> queue = new Queue<int>();
        // Pixels are indexed row-major: index = y × width + x.
        queue.Enqueue(startY * textureWidth + startX);
        while (queue.Count > 0)
        {
            int index = queue.Dequeue();

            byte c1 = 0;
            byte c2 = 0;
            // The first loop starts at index and walks toward higher indices. It also marks the
            // pixel that stops it, so the filled area includes its one-pixel boundary.
            int current = index-1;
            while(++current >= 0)
            {
                result[current] = 0xFF;
                if (baseColors[current] == 0xFF)
                {
                    baseColors[current] = 0x01;

                    // Neighbours are read without bounds checks, so every mask edge needs non-0xFF
                    // values, as the default mask has.
                    int up = current + textureWidth;
                    // c1 holds the previous pixel's upper neighbour. Only the first fillable pixel
                    // of each run in the row above is queued, and that run is scanned when
                    // dequeued.
                    if (c1 != 0xFF && baseColors[up] == 0xFF)
                        queue.Enqueue(up);
                    result[up] = 0xFF;
                    c1 = baseColors[up];

                    int down = current - textureWidth;
                    if (c2 != 0xFF && baseColors[down] == 0xFF)
                        queue.Enqueue(down);
                    result[down] = 0xFF;
                    c2 = baseColors[down];
                }
                else
                {
                    break;
                }
            }


            current = index;
            result[current] = 0xFF;
            // The left scan's neighbour trackers start from the start pixel's neighbours, so a run
            // already queued by the right scan is not queued again.
            c1 = baseColors[current+textureWidth];
            c2 = baseColors[current-textureWidth];
            // This loop walks toward lower indices from index - 1 and uses the same marking and
            // queuing rules.
            while(--current < result.Length)
            {
                result[current] = 0xFF;
                if (baseColors[current] == 0xFF)
                {
                    baseColors[current] = 0x01;
                    int up = current + textureWidth;
                    if (c1 != 0xFF && baseColors[up] == 0xFF)
                        queue.Enqueue(up);
                    result[up] = 0xFF;
                    c1 = baseColors[up];

                    int down = current - textureWidth;
                    if (c2 != 0xFF && baseColors[down] == 0xFF)
                        queue.Enqueue(down);
                    result[down] = 0xFF;
                    c2 = baseColors[down];
                }
                else
                {
                    break;
                }
            }
        }

        // The result holds 0xFF for every covered pixel, boundary included, and 0 elsewhere.
        return result;
    }

    /// <summary/>
    /// Create a rect that is enclosing the starting point and a coloredPixels map
    /// <summary/>
    private static Rect _FloodFillAreaRect(Texture2D texture, byte[] coloredPixels, int startX, int startY, byte[] maskColors)
    {
        int textureWidth = texture.width;

        // The rect starts as a single point at the start, so the start is always inside the box
        // even if it was not filled.
        Rect rect = new Rect();
        rect.xMin = startX;
        rect.xMax = startX;
        rect.yMin = startY;
        rect.yMax = startY;

        int x0 = 0;
        int y0 = 0;
        for (int i = 0; i < coloredPixels.Length; i++)
        {
            if (coloredPixels[i] == 0xFF)
            {
                // else-if is enough, because the bounds start equal; a value cannot be both below
                // the minimum and above the maximum.
                if (x0 < rect.xMin)
                    rect.xMin = x0;
                else if (x0 > rect.xMax)
                    rect.xMax = x0;

                if (y0 < rect.yMin)
                    rect.yMin = y0;
                else if (y0 > rect.yMax)
                    rect.yMax = y0;
            }

            // The column and row advance after the check, because they describe index i itself.
            if(++x0 >= textureWidth)
            {
                x0 = 0;
                ++y0;
            }
        }

        return rect;
    }

}
