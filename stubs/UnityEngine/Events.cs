// Stand-in for the engine's UnityEngine.Events: UnityAction delegates and UnityEvent listeners.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events {
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract partial class UnityEventBase {
        public void RemoveAllListeners() => Clear();
        internal abstract void Clear();
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        internal override void Clear() => calls.Clear();
        public void Invoke() { foreach (var c in calls.ToList()) c(); }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        internal override void Clear() => calls.Clear();
        public void Invoke(T0 arg0) { foreach (var c in calls.ToList()) c(arg0); }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1> : UnityEventBase {
        readonly List<UnityAction<T0, T1>> calls = new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> call) => calls.Add(call);
        internal override void Clear() => calls.Clear();
        public void Invoke(T0 arg0, T1 arg1) { foreach (var c in calls.ToList()) c(arg0, arg1); }
    }
}
