// Part of the Unity engine stand-in: UnityEvent and UnityAction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // Listeners added while a scene is being built count as set in the inspector (persistent): Instantiate
    // copies them, pointed into the copy, and RemoveAllListeners keeps them, as in Unity.
    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<KeyValuePair<Delegate, bool>> calls = new List<KeyValuePair<Delegate, bool>>();

        protected void Add(Delegate call) { if (call != null) calls.Add(new KeyValuePair<Delegate, bool>(call, Engine.Quiet)); }
        protected void Remove(Delegate call)
        {
            // Only the last matching entry is removed here, and it may be one marked persistent;
            // Unity's RemoveListener drops every matching runtime listener and never a persistent
            // one.
            var i = calls.FindLastIndex(c => Equals(c.Key, call));
            if (i >= 0) calls.RemoveAt(i);
        }
        public void RemoveAllListeners() { calls.RemoveAll(c => !c.Value); }
        protected IEnumerable<T> Calls<T>() where T : Delegate { return calls.Select(c => (T)c.Key).ToList(); }

        internal UnityEventBase CopyFor(Dictionary<object, object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var c in calls.Where(c => c.Value))
            {
                var d = c.Key;
                if (d.Target != null && map.TryGetValue(d.Target, out var target)) d = Delegate.CreateDelegate(d.GetType(), target, d.Method);
                copy.calls.Add(new KeyValuePair<Delegate, bool>(d, true));
            }
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (var call in Calls<UnityAction>()) call(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { foreach (var call in Calls<UnityAction<T0>>()) call(arg0); }
    }
}
