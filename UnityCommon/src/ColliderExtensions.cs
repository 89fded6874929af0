/*
 * Projects a collider's world-space bounding box onto the screen as a GUI rectangle. It converts
 * all eight box corners to screen points with y flipped to a top-left origin, then takes the
 * smallest rectangle that encloses them.
 */
using UnityEngine;

public static class ColliderExtensions
{
	public static Vector2 WorldToGUIPoint(Vector3 world, Camera camera) {
		Vector2 screenPoint = camera.WorldToScreenPoint(world);
		// Screen y grows upward from the bottom while GUI y grows downward from the top, so y is
		// mirrored against the screen height: with height 1080, screen y 80 becomes GUI y 1000.
		screenPoint.y = Screen.height - screenPoint.y;
		return screenPoint;
	}

	public static Rect ToScreenSpace(this Collider collider, Camera camera) {
		Vector3 center = collider.bounds.center;
		Vector3 extents = collider.bounds.extents;
		Vector2[] edges = new Vector2[]{
			WorldToGUIPoint(new Vector3(center.x - extents.x, center.y - extents.y, center.z - extents.z), camera),
			WorldToGUIPoint(new Vector3(center.x + extents.x, center.y - extents.y, center.z - extents.z), camera),
			WorldToGUIPoint(new Vector3(center.x - extents.x, center.y - extents.y, center.z + extents.z), camera),
			WorldToGUIPoint(new Vector3(center.x + extents.x, center.y - extents.y, center.z + extents.z), camera),
			WorldToGUIPoint(new Vector3(center.x - extents.x, center.y + extents.y, center.z - extents.z), camera),
			WorldToGUIPoint(new Vector3(center.x + extents.x, center.y + extents.y, center.z - extents.z), camera),
			WorldToGUIPoint(new Vector3(center.x - extents.x, center.y + extents.y, center.z + extents.z), camera),
			WorldToGUIPoint(new Vector3(center.x + extents.x, center.y + extents.y, center.z + extents.z), camera)
		};
		// Min and max start at the first corner and widen to cover all eight, so the rect encloses
		// the whole projected box.
		Vector2 min = edges[0];
		Vector2 max = edges[0];
		foreach (Vector2 v in edges) {
			min = Vector2.Min(min, v);
			max = Vector2.Max(max, v);
		}
		return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
	}
}
