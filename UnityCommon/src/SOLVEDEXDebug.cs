/*
 * The game's log calls. They hand on to Unity's Debug.
 */
namespace UnityEngine {
public static class SOLVEDEXDebug {
    public static void Log(object message) {
        Debug.Log(message);
    }

    public static void LogError(object message) {
        Debug.LogError(message);
    }

    public static void LogError(object message, Object context) {
        Debug.LogError(message, context);
    }

    public static void LogErrorFormat(string format, params object[] args) {
        Debug.LogErrorFormat(format, args);
    }
}
}
