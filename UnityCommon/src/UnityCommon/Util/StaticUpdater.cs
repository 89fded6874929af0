/*
 * Calls static update functions once a frame. A hidden script on its own GameObject, made when an
 * update is added and none is alive (again after it was destroyed), calls each one in its Update.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UnityCommon.Util {
public class StaticUpdater : MonoBehaviour {
    public delegate void StaticUpdate();

    private static readonly Dictionary<string, StaticUpdate> updates_ = new Dictionary<string, StaticUpdate>();
    private static StaticUpdater instance_;

    // Adding under a name already used replaces that update.
    public static void Add(string name, StaticUpdate update) {
        updates_[name] = update;
        if (instance_ == null) {
            GameObject host = new GameObject("StaticUpdater");
            host.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(host);
            instance_ = host.AddComponent<StaticUpdater>();
        }
    }

    private void Update() {
        foreach (StaticUpdate update in new List<StaticUpdate>(updates_.Values)) {
            update();
        }
    }
}
}
