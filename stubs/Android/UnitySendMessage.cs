/*
 * Stand-in for the device's way back into the game, UnityPlayer.UnitySendMessage, on the host side
 * of the engine stand-in (its own, not a Unity API): a test plays the Java side's answer.
 */
namespace UnityEngine
{
    public static partial class Engine
    {
        /// <summary>Calls method(message) on the active GameObject named objectName, as the Java side does.</summary>
        public static void UnitySendMessage(string objectName, string method, string message)
        {
            GameObject.Find(objectName)?.SendMessage(method, message);
        }
    }
}
