// Stand-in for the engine's coroutines (UnityEngine.Coroutine and the yield instructions): run by the
// player loop in Engine.cs, resumed at the point of the frame the yielded instruction names.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public partial class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction {
        internal enum Wait { Frame, FixedUpdate, EndOfFrame }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        /// <summary>When a WaitForSeconds yielded ends: kept per coroutine, as one instance may be yielded by several.</summary>
        float until;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
            Engine.coroutines.Add(this);
        }

        internal void Stop() {
            done = true;
            owner.coroutines.Remove(this);
        }

        internal bool Ready(Wait kind) {
            switch (waitingOn) {
                case null: return kind == Wait.Frame;
                case WaitForFixedUpdate _: return kind == Wait.FixedUpdate;
                case WaitForEndOfFrame _: return kind == Wait.EndOfFrame;
                case WaitForSeconds _: return kind == Wait.Frame && Time.time >= until;
                case WaitForSecondsRealtime w: return kind == Wait.Frame && !w.keepWaiting;
                case CustomYieldInstruction c: return kind == Wait.Frame && !c.keepWaiting;
                case Coroutine c: return kind == Wait.Frame && c.done;
                case AsyncOperation op: return kind == Wait.Frame && op.isDone;
                default: return kind == Wait.Frame;
            }
        }

        /// <summary>Runs the routine to its next yield.</summary>
        internal void Step() {
            while (!done) {
                if (owner.destroyed) { Stop(); return; }
                var top = stack.Peek();
                bool more;
                try {
                    more = top.MoveNext();
                } catch (Exception e) {
                    Debug.LogException(e, owner);
                    Stop();
                    return;
                }
                if (!more) {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                if (y is WaitForSeconds w) until = Time.time + w.seconds;
                if (y is WaitForSecondsRealtime r) r.Begin();
                waitingOn = y;
                return;
            }
        }
    }

    public sealed partial class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction { }

    public sealed partial class WaitForFixedUpdate : YieldInstruction { }

    public abstract partial class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public partial class WaitForSecondsRealtime : CustomYieldInstruction {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        internal void Begin() => until = Time.realtimeSinceStartup + waitTime;
        public override bool keepWaiting {
            get {
                if (until < 0f) Begin();
                return Time.realtimeSinceStartup < until;
            }
        }
    }

    public sealed partial class WaitUntil : CustomYieldInstruction {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed partial class WaitWhile : CustomYieldInstruction {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public partial class AsyncOperation : YieldInstruction {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress here is only 0 before completion and 1 after it, whereas Unity reports values
        /// in between while the operation runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        /// <summary>
        /// A handler added after Complete has run is never called in this stub, whereas Unity calls
        /// it at once when the operation is already done.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }
}
