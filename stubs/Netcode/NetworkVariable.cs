// Stand-in for Unity.Netcode's NetworkVariable<T> and NetworkList<T>: values kept here, change events raised
// as the library raises them on the server, write permissions checked as the library checks them.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode {
    public enum NetworkVariableReadPermission { Everyone, Owner }
    public enum NetworkVariableWritePermission { Server, Owner }

    public abstract class NetworkVariableBase {
        public const NetworkVariableReadPermission DefaultReadPerm = NetworkVariableReadPermission.Everyone;
        public const NetworkVariableWritePermission DefaultWritePerm = NetworkVariableWritePermission.Server;

        /// <summary>
        /// ReadPerm is stored but never checked, since every read happens in this one process; the
        /// library keeps an Owner-only value from reaching other clients.
        /// </summary>
        public readonly NetworkVariableReadPermission ReadPerm;
        public readonly NetworkVariableWritePermission WritePerm;
        private protected NetworkBehaviour m_NetworkBehaviour;

        public string Name { get; internal set; }

        protected NetworkVariableBase(NetworkVariableReadPermission readPerm = DefaultReadPerm,
            NetworkVariableWritePermission writePerm = DefaultWritePerm) {
            ReadPerm = readPerm;
            WritePerm = writePerm;
        }

        public void Initialize(NetworkBehaviour networkBehaviour) => m_NetworkBehaviour = networkBehaviour;

        public bool CanClientWrite(ulong clientId) => WritePerm == NetworkVariableWritePermission.Server
            ? clientId == NetworkManager.ServerClientId
            : clientId == m_NetworkBehaviour.NetworkObject.OwnerClientId;

        /// <summary>Once the variable belongs to a spawned behaviour, only the side with write permission may change it.</summary>
        private protected void CheckWrite(string what) {
            var nm = m_NetworkBehaviour ? m_NetworkBehaviour.NetworkManager : null;
            if (nm != null && !CanClientWrite(nm.LocalClientId))
                throw new InvalidOperationException($"[Client-{nm.LocalClientId}][{m_NetworkBehaviour.name}][{Name}] Client is not allowed to write to this {what} (write permission: {WritePerm})");
        }
    }

    [Serializable]
    public class NetworkVariable<T> : NetworkVariableBase {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        [NonSerialized] public OnValueChangedDelegate OnValueChanged;

        [SerializeField] private protected T m_InternalValue;

        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = DefaultReadPerm,
            NetworkVariableWritePermission writePerm = DefaultWritePerm) : base(readPerm, writePerm) {
            m_InternalValue = value;
        }

        public virtual T Value {
            get => m_InternalValue;
            set {
                if (EqualityComparer<T>.Default.Equals(m_InternalValue, value)) return;
                CheckWrite("NetworkVariable");
                T previous = m_InternalValue;
                m_InternalValue = value;
                OnValueChanged?.Invoke(previous, m_InternalValue);
            }
        }
    }

    public struct NetworkListEvent<T> {
        public enum EventType : byte { Add, Insert, Remove, RemoveAt, Value, Clear, Full }

        public EventType Type;
        public T Value;
        public T PreviousValue;
        public int Index;
    }

    public class NetworkList<T> : NetworkVariableBase, IEnumerable<T> where T : unmanaged, IEquatable<T> {
        public delegate void OnListChangedDelegate(NetworkListEvent<T> changeEvent);

        public event OnListChangedDelegate OnListChanged;

        readonly List<T> list = new List<T>();

        public NetworkList(IEnumerable<T> values = default, NetworkVariableReadPermission readPerm = DefaultReadPerm,
            NetworkVariableWritePermission writePerm = DefaultWritePerm) : base(readPerm, writePerm) {
            if (values != null) list.AddRange(values);
        }

        public int Count => list.Count;

        public T this[int index] {
            get => list[index];
            set {
                CheckWrite("NetworkList");
                T previous = list[index];
                list[index] = value;
                Raise(NetworkListEvent<T>.EventType.Value, index, value, previous);
            }
        }

        // Enumerates the items as they were when it began (changing the list meanwhile does not throw).
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)list.ToArray()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool Contains(T item) => list.IndexOf(item) != -1;
        public int IndexOf(T item) => list.IndexOf(item);

        public void Add(T item) {
            CheckWrite("NetworkList");
            list.Add(item);
            Raise(NetworkListEvent<T>.EventType.Add, list.Count - 1, item);
        }

        public void Insert(int index, T item) {
            CheckWrite("NetworkList");
            list.Insert(Math.Min(index, list.Count), item);
            Raise(NetworkListEvent<T>.EventType.Insert, index, item);
        }

        public bool Remove(T item) {
            CheckWrite("NetworkList");
            int index = list.IndexOf(item);
            if (index == -1) return false;
            list.RemoveAt(index);
            Raise(NetworkListEvent<T>.EventType.Remove, 0, item);
            return true;
        }

        public void RemoveAt(int index) {
            CheckWrite("NetworkList");
            T value = list[index];
            list.RemoveAt(index);
            Raise(NetworkListEvent<T>.EventType.RemoveAt, index, value);
        }

        public void Clear() {
            CheckWrite("NetworkList");
            list.Clear();
            Raise(NetworkListEvent<T>.EventType.Clear, 0, default);
        }

        void Raise(NetworkListEvent<T>.EventType type, int index, T value, T previous = default) =>
            OnListChanged?.Invoke(new NetworkListEvent<T> { Type = type, Index = index, Value = value, PreviousValue = previous });
    }
}
