// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with persistent (scene) and runtime listeners called in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    /// <summary>
    /// Delegates and events stop at three arguments here; Unity also has a four-argument
    /// UnityAction and UnityEvent.
    /// </summary>
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> _listeners = new List<Delegate>();
        private List<PersistentCall> _persistentCalls = new List<PersistentCall>();

        protected void Add(Delegate d) { if (d != null) Listeners.Add(d); }
        protected void Remove(Delegate d) => Listeners.Remove(d);
        protected Delegate[] Snapshot() => Listeners.ToArray();
        private List<Delegate> Listeners => _listeners ?? (_listeners = new List<Delegate>());

        public void RemoveAllListeners() => Listeners.Clear();

        // A listener set in a scene or prefab file (Unity's persistent call): a target and a method name, with an optional
        // fixed argument; Instantiate copies it with the object, pointing at the copy's target. Called before runtime listeners.
        [Serializable]
        private class PersistentCall
        {
            public Object target;
            public string methodName;
            public bool hasArgument;
            public int intArgument;
        }

        public void AddPersistentListener(Object target, string methodName) =>
            _persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });

        /// <summary>
        /// Only an int fixed argument is kept here; Unity's persistent calls also take float,
        /// string, bool and Object arguments, and Unity adds them through
        /// UnityEditor.Events.UnityEventTools rather than through a method on the event.
        /// </summary>
        public void AddPersistentListener(Object target, string methodName, int argument) =>
            _persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, hasArgument = true, intArgument = argument });

        protected void InvokePersistent(object[] dynamicArgs)
        {
            foreach (PersistentCall call in _persistentCalls.ToArray())
            {
                if (call.target == null) continue;
                object[] args = call.hasArgument ? new object[] { call.intArgument } : dynamicArgs;
                System.Reflection.MethodInfo method = call.target.GetType().GetMethod(call.methodName,
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                    null, Array.ConvertAll(args, a => a?.GetType() ?? typeof(object)), null)
                    ?? call.target.GetType().GetMethod(call.methodName, Type.EmptyTypes);
                try { method.Invoke(call.target, method.GetParameters().Length == 0 ? null : args); }
                catch (System.Reflection.TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { InvokePersistent(new object[0]); foreach (Delegate d in Snapshot()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { InvokePersistent(new object[] { arg0 }); foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { InvokePersistent(new object[] { arg0, arg1 }); foreach (Delegate d in Snapshot()) ((UnityAction<T0, T1>)d)(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { InvokePersistent(new object[] { arg0, arg1, arg2 }); foreach (Delegate d in Snapshot()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2); }
    }
}
