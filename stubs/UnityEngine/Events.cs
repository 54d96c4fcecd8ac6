// Stand-in for Unity: UnityEvent with runtime listeners, and the pointer handler interfaces.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Listeners added at run time are not serialized (as in Unity), so a clone made by Instantiate
    // starts without them; the list is created on first use in case the clone skipped the initializer.
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] List<UnityAction> calls;

        public void AddListener(UnityAction call) { (calls ??= new List<UnityAction>()).Add(call); }

        public void Invoke()
        {
            if (calls == null) return;
            foreach (var call in calls.ToArray()) call?.Invoke();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] List<UnityAction<T0>> calls;

        public void AddListener(UnityAction<T0> call) { (calls ??= new List<UnityAction<T0>>()).Add(call); }

        public void Invoke(T0 arg0)
        {
            if (calls == null) return;
            foreach (var call in calls.ToArray()) call?.Invoke(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }

    public class PointerEventData
    {
    }
}
