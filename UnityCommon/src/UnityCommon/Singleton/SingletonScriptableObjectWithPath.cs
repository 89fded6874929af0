/*
 * Holds the one loaded asset of a ScriptableObject type. Whoever loads it (AllData.Load from its
 * bundle) sets Instance; the readers take it from there.
 */
using UnityEngine;

namespace UnityCommon.Singleton {
public class SingletonScriptableObjectWithPath<T> : ScriptableObject where T : ScriptableObject {
    public static T Instance { get; set; }
}
}
