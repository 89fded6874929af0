/*
 * Stand-in for Unity's Collider (its world bounds) and immediate-mode GUI: each frame, before
 * Update, every active script's OnGUI runs, and GUI.Button answers a mouse click inside its rect.
 */
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Collider : Component
    {
        /// <summary>The world box of a unit cube on the object's transform (a default BoxCollider).</summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }

    public static partial class GUI
    {
        /// <summary>True when the left mouse button was released this frame inside the rect (GUI y runs down).</summary>
        public static bool Button(Rect position, string text)
        {
            Vector3 m = Input.mousePosition;
            return Input.GetMouseButtonUp(0) && position.Contains(new Vector2(m.x, Screen.height - m.y));
        }
    }

    public static partial class Engine
    {
        [ModuleInitializer]
        internal static void HookOnGUI() { FrameHooks += () => Send("OnGUI"); }
    }
}
