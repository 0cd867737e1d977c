// Stand-in for Unity.Collections: the fixed-size strings and the allocator labels the netcode API takes.
using System;
using System.Text;

namespace Unity.Collections {
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    /// <summary>A string of at most 61 UTF-8 bytes; a longer one is cut at a character boundary.</summary>
    [Serializable]
    public struct FixedString64Bytes : IEquatable<FixedString64Bytes> {
        const int UTF8MaxLengthInBytes = 61;
        [UnityEngine.SerializeField] string value;

        public FixedString64Bytes(string source) {
            value = source ?? "";
            if (Encoding.UTF8.GetByteCount(value) <= UTF8MaxLengthInBytes) return;
            int n = value.Length;
            while (n > 0 && Encoding.UTF8.GetByteCount(value.Substring(0, n)) > UTF8MaxLengthInBytes) n--;
            if (n > 0 && char.IsHighSurrogate(value[n - 1])) n--;
            value = value.Substring(0, n);
        }

        public static implicit operator FixedString64Bytes(string s) => new FixedString64Bytes(s);
        public static bool operator ==(FixedString64Bytes a, FixedString64Bytes b) => a.Equals(b);
        public static bool operator !=(FixedString64Bytes a, FixedString64Bytes b) => !a.Equals(b);

        public bool Equals(FixedString64Bytes other) => (value ?? "") == (other.value ?? "");
        public override bool Equals(object obj) => obj is FixedString64Bytes f && Equals(f);
        public override int GetHashCode() => (value ?? "").GetHashCode();
        public override string ToString() => value ?? "";
    }
}
