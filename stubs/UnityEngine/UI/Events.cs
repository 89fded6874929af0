/*
 * Stand-in for Unity's events (UnityEngine.Events), event system (UnityEngine.EventSystems) and
 * scene management (UnityEngine.SceneManagement, which the files only name in a using).
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>A listener wired as in a scene: saved with the object, so a copy calls the copy's component.</summary>
    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public System.Reflection.MethodInfo method;
        public object[] arguments; // the argument saved with the call, as the editor saves Click(true)
    }

    [Serializable]
    public class UnityEvent
    {
        internal List<PersistentCall> calls_ = new List<PersistentCall>();
        private readonly List<UnityAction> listeners_ = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners_.Add(call); }
        public void RemoveListener(UnityAction call) { listeners_.Remove(call); }
        public void RemoveAllListeners() { listeners_.Clear(); }

        public void Invoke()
        {
            foreach (PersistentCall c in calls_.ToArray())
                if (c.target != null) c.method.Invoke(c.target, System.Reflection.BindingFlags.DoNotWrapExceptions, null, c.arguments, null);
            foreach (UnityAction a in listeners_.ToArray()) a();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public int pixelDragThreshold { get; set; } = 10;

        private void OnEnable() { current = this; }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public InputButton button { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Scenes are not loaded here; nothing of it is called.</summary>
    public static class SceneManager { }
}
