/*
 * The host side of the Unity engine stand-in. This class is the stand-in's own, not a Unity API: it
 * plays the part of the engine's player loop and of the device. The example and the tests drive the
 * game only through it: run frames (time advances by the frame), send the pause message, set the
 * input, the screen, the paths, the platform and the language, and read the captured log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static partial class Engine
    {
        private static readonly List<Object> objects_ = new List<Object>();
        private static readonly List<MonoBehaviour> starts_ = new List<MonoBehaviour>();
        private static readonly List<Coroutine> routines_ = new List<Coroutine>();
        private static readonly List<Object> destroys_ = new List<Object>();
        private static readonly object lock_ = new object();

        /// <summary>Every message that went through Debug, as "Log: text", "Error: text" ...</summary>
        public static readonly List<string> Logs = new List<string>();

        /// <summary>Seconds that one frame lasts.</summary>
        public static float FrameTime = 1f / 30f;

        /// <summary>Clears the scene, the time, the input and the log; paths, settings and DontSave objects stay.</summary>
        public static void Reset()
        {
            Object[] all;
            lock (lock_) all = objects_.ToArray();
            // the scene unloads: its objects get OnDisable and OnDestroy, as in Unity
            foreach (GameObject go in all.OfType<GameObject>())
            {
                if (go.destroyed_ || Kept(go) || go.transform.parent != null) continue;
                try { go.DestroyNow(); } catch (Exception e) { Debug.LogException(e); }
            }
            lock (lock_) all = objects_.ToArray();
            // objects kept across scene loads (HideFlags.DontSave) survive, as in Unity
            List<Object> kept = all.Where(o => (o as Component)?.gameObject_ is GameObject g ? Kept(g) : o is GameObject go && Kept(go)).ToList();
            foreach (Object o in all) if (!kept.Contains(o)) o.destroyed_ = true;
            lock (lock_)
            {
                objects_.Clear();
                objects_.AddRange(kept);
                starts_.Clear();
                routines_.Clear();
                destroys_.Clear();
            }
            Logs.Clear();
            Time.Reset();
            Input.Reset();
            ResetHost();
        }

        static partial void ResetHost();

        private static bool Kept(GameObject go) { return (go.hideFlags & HideFlags.DontSave) == HideFlags.DontSave && !go.destroyed_; }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Frame()
        {
            Time.Advance(FrameTime);
            foreach (MonoBehaviour mb in TakeStarts())
            {
                if (mb.destroyed_ || !mb.isActiveAndEnabled) { mb.startPending_ = false; continue; }
                mb.started_ = true;
                mb.startPending_ = false;
                Lifecycle.Call(mb, "Start");
            }
            FrameHooks?.Invoke();
            Broadcast("Update");
            RunRoutines(false);
            Broadcast("LateUpdate");
            RunRoutines(true);
            foreach (Object o in TakeDestroys()) o.DestroyNow();
            Input.EndFrame();
            lock (lock_) objects_.RemoveAll(o => o.destroyed_);
        }

        /// <summary>Called each frame before Update, for stand-in parts that tick (audio, web).</summary>
        public static event Action FrameHooks;

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        /// <summary>Runs frames until the condition holds; false when it did not within maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 1000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        /// <summary>Sends OnApplicationPause(paused) to every active script, as the device does.</summary>
        public static void Pause(bool paused) { Send("OnApplicationPause", paused); }

        public static void Send(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.destroyed_ && mb.isActiveAndEnabled) Lifecycle.Call(mb, message, args);
            }
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.destroyed_ || !mb.started_ || !mb.isActiveAndEnabled) continue;
                try
                {
                    Lifecycle.Call(mb, message);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static MonoBehaviour[] Behaviours()
        {
            lock (lock_) return objects_.OfType<MonoBehaviour>().ToArray();
        }

        private static void RunRoutines(bool endOfFrame)
        {
            Coroutine[] running;
            lock (lock_) running = routines_.ToArray();
            foreach (Coroutine c in running)
            {
                if (c.Ready(endOfFrame)) c.Step();
            }
            lock (lock_) routines_.RemoveAll(c => c.done_);
        }

        private static List<MonoBehaviour> TakeStarts()
        {
            lock (lock_)
            {
                List<MonoBehaviour> list = new List<MonoBehaviour>(starts_);
                starts_.Clear();
                return list;
            }
        }

        private static List<Object> TakeDestroys()
        {
            lock (lock_)
            {
                List<Object> list = new List<Object>(destroys_);
                destroys_.Clear();
                return list;
            }
        }

        internal static void Track(Object o) { lock (lock_) objects_.Add(o); }
        internal static void QueueStart(MonoBehaviour mb) { lock (lock_) starts_.Add(mb); }
        internal static void QueueDestroy(Object o) { lock (lock_) if (!destroys_.Contains(o)) destroys_.Add(o); }

        internal static void StartRoutine(Coroutine c)
        {
            c.Step();
            if (!c.done_) lock (lock_) routines_.Add(c);
        }

        internal static IEnumerable<Object> Objects(Type type)
        {
            lock (lock_) return objects_.Where(o => !o.destroyed_ && type.IsInstanceOfType(o)).ToArray();
        }

        // ---- device settings ----

        /// <summary>Sets Application's paths; the folders are created.</summary>
        public static void SetPaths(string dataPath, string persistentDataPath)
        {
            Directory.CreateDirectory(persistentDataPath);
            Application.dataPath = dataPath;
            Application.persistentDataPath = persistentDataPath;
            Application.temporaryCachePath = Path.Combine(persistentDataPath, "tmp");
            Directory.CreateDirectory(Application.temporaryCachePath);
        }

        public static void SetPlatform(RuntimePlatform platform) { Application.platform = platform; }
        public static void SetLanguage(SystemLanguage language) { Application.systemLanguage = language; }

        public static void SetScreen(int width, int height, float dpi)
        {
            Screen.width = width;
            Screen.height = height;
            Screen.dpi = dpi;
        }

        // ---- input ----

        public static void SetMouse(Vector3 position) { Input.mousePosition = position; }

        /// <summary>A touch screen has no mouse: its input comes as touches.</summary>
        public static void SetMousePresent(bool present) { Input.mousePresent = present; }

        /// <summary>Presses or releases a mouse button for the next frame.</summary>
        public static void SetMouseButton(int button, bool down) { Input.SetButton(button, down); }

        public static void SetTouches(params Touch[] touches) { Input.touches = touches; }

        public static void SetKey(KeyCode key, bool down) { Input.SetKey(key, down); }

        public static void SetScroll(float delta) { Input.scroll = delta; }

        internal static void Log(string kind, string text)
        {
            lock (Logs) Logs.Add(kind + ": " + text);
            Console.WriteLine(kind + ": " + text);
        }
    }
}
