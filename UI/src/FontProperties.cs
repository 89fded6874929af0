/*
 * A text style kept as an asset: UIFontProperties puts its font, size, style, line spacing and
 * colour on a Text. A style without a font keeps the Text's own font.
 */
using UnityEngine;
using UnityEngine.UI;

public class FontProperties : ScriptableObject
{
	public Font font;
	public int fontSize = 14;
	public FontStyle fontStyle = FontStyle.Normal;
	public float lineSpacing = 1f;
	public Color color = Color.black;

	public static void ApplyProperties(FontProperties properties, Text text)
	{
		if (properties.font != null)
		{
			text.font = properties.font;
		}
		text.fontSize = properties.fontSize;
		text.fontStyle = properties.fontStyle;
		text.lineSpacing = properties.lineSpacing;
		text.color = properties.color;
	}
}
