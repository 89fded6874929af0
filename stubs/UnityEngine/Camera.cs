/*
 * Stand-in for the Unity engine's Camera. It renders nothing: world space is screen space, and its
 * target texture stays blank.
 */
namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        public static Camera main { get { return Object.FindObjectOfType<Camera>(); } }

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;

        public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }
}
