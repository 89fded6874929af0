/*
 * The host side of the Unity engine stand-in (its own, not a Unity API): a device with or without a
 * mouse, as Input.mousePresent reports; a touch screen has none, and its input comes as touches.
 */
namespace UnityEngine
{
    public static partial class Engine
    {
        public static void SetMousePresent(bool present) { Input.mousePresent = present; }
    }
}
