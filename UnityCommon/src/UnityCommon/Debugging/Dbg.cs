/*
 * Assertions that log through Unity's Debug when they fail; the message is a format string.
 */
using UnityEngine;

namespace UnityCommon.Debugging {
public static class Dbg {
    public static void Assert(bool condition) {
        Debug.Assert(condition);
    }

    public static void Assert(bool condition, string format, params object[] args) {
        if (!condition) {
            Debug.Assert(false, args.Length > 0 ? string.Format(format, args) : format);
        }
    }
}
}
