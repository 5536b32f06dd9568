// Stand-in for UnityEngine.Events: UnityEvent and UnityAction. Listeners the host adds as "persistent" (as the
// Inspector would) are cloned with their target remapped by Instantiate; runtime listeners are not, as in Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<(Object target, MethodInfo method, object[] args)> persistent = new List<(Object, MethodInfo, object[])>();
        protected readonly List<Delegate> listeners = new List<Delegate>();

        /// <summary>Wires a method as the Inspector does (kept by Instantiate, target remapped into the clone).</summary>
        public void AddPersistentListener(Object target, string methodName, params object[] args)
        {
            var m = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Array.ConvertAll(args, a => a.GetType()), null)
                    ?? target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            persistent.Add((target, m, args));
        }

        protected void InvokeAll(object[] dynamicArgs)
        {
            foreach (var (target, method, args) in persistent.ToArray())
                if (target) method.Invoke(target, args.Length > 0 ? args : (method.GetParameters().Length == dynamicArgs.Length ? dynamicArgs : null));
            // Runtime listeners still run here when their target Object is destroyed, which Unity
            // skips. Both loops call through reflection, so a listener's exception arrives wrapped
            // in TargetInvocationException, where Unity passes on the exception itself.
            foreach (var l in listeners.ToArray()) l.DynamicInvoke(dynamicArgs);
        }

        internal UnityEventBase CloneFor(Dictionary<object, object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (var (t, m, a) in persistent) copy.persistent.Add((map.TryGetValue(t, out var nt) ? (Object)nt : t, m, a));
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() => InvokeAll(Array.Empty<object>());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 });
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => listeners.Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(new object[] { arg0, arg1 });
    }
}
