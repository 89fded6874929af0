/*
 * Holds shared drawing types: a history entry pairs a position with brush state and fill type, and
 * IsReverseFill tells the reverse fills from the rest.
 */
using UnityEngine;

public class DrawingUtils
{
	public class HistoryEntry
	{
		public Vector2 position;
		public BrushHistory brushData;
	}

	public struct BrushHistory
	{
		public Brush brush;
		public FillType fillType;
		public int startX;
		public int startY;
	}

	public enum FillType
	{
		SOLID = 0,
		RADIAL = 1,
		RADIAL_REVERSE = 2,
		VERTICAL = 3,
		VERTICAL_REVERSE = 4,
		HORIZONTAL = 5,
		HORIZONTAL_REVERSE = 6
	}

	public static bool IsReverseFill(DrawingUtils.FillType fillType)
	{
		// Returns true only for the three _REVERSE values; SOLID and the forward fills reach
		// default.
		switch(fillType)
		{
		case DrawingUtils.FillType.RADIAL_REVERSE:
		case DrawingUtils.FillType.VERTICAL_REVERSE:
		case DrawingUtils.FillType.HORIZONTAL_REVERSE:
			return true;
		default:
			return false;
		}
	}
}
