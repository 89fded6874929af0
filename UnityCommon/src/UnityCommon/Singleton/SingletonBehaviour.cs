/*
 * Base of the scripts that live once in a scene. Instance is the live one: found in the scene, or
 * added to a new GameObject named after the type on first use. OnDestroy lets it go.
 */
using UnityEngine;

namespace UnityCommon.Singleton {
public class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour {
    private static T instance_;

    public static T Instance {
        get {
            // A destroyed instance compares equal to null, so a new one is found or made.
            if (instance_ == null) {
                instance_ = FindObjectOfType<T>();
                if (instance_ == null) {
                    instance_ = new GameObject(typeof(T).Name).AddComponent<T>();
                }
            }
            return instance_;
        }
    }

    protected virtual void OnDestroy() {
        if (instance_ == this) {
            instance_ = null;
        }
    }
}
}
