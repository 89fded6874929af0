/*
 * The host side of the UI stand-in (the stand-in's own, not a Unity API): taps on UI objects as the
 * event system would deliver them, and buttons wired as a scene wires them.
 */
using System;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class Engine
    {
        /// <summary>Hears every change of a Text's text, as a host watches the screen.</summary>
        public static Action<UI.Text> TextChanged;

        /// <summary>Taps the middle of a UI object; see Click(go, position).</summary>
        public static bool Click(GameObject go)
        {
            Vector3[] corners = new Vector3[4];
            ((RectTransform)go.transform).GetWorldCorners(corners);
            return Click(go, (corners[0] + corners[2]) / 2f);
        }

        /// <summary>
        /// Taps a UI object at a screen position: OnPointerClick goes to the enabled IPointerClickHandlers of
        /// the nearest object from go up its parents that has any (a Button runs onClick when interactable).
        /// False when the object is inactive, a CanvasGroup above it blocks no raycasts, or no handler took it.
        /// </summary>
        public static bool Click(GameObject go, Vector2 position)
        {
            if (go == null || !go.activeInHierarchy) return false;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && !g.blocksRaycasts) return false;
            }
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                IPointerClickHandler[] handlers = t.gameObject.GetComponents<IPointerClickHandler>()
                    .Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();
                if (handlers.Length == 0) continue;
                PointerEventData data = new PointerEventData(EventSystem.current) { position = position };
                foreach (IPointerClickHandler h in handlers) h.OnPointerClick(data);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Wires a listener as a scene does: it is saved with the object, so a copy made by Instantiate calls
        /// the same method on the copy of the target. The target must be a UnityEngine.Object.
        /// </summary>
        public static void Wire(UnityEvent unityEvent, UnityAction call) { Wire(unityEvent, call, new object[0]); }

        /// <summary>Wires a call with the one argument that the scene saves with it, as the editor wires Click(true).</summary>
        public static void Wire<T>(UnityEvent unityEvent, Action<T> call, T argument) { Wire(unityEvent, call, new object[] { argument }); }

        private static void Wire(UnityEvent unityEvent, Delegate call, object[] arguments)
        {
            if (!(call.Target is Object target)) throw new ArgumentException("a wired listener needs an Object target");
            unityEvent.calls_.Add(new PersistentCall { target = target, method = call.Method, arguments = arguments });
        }
    }
}
