// Stand-in for Unity.Collections' fixed-size strings.
namespace Unity.Collections {
    public struct FixedString64Bytes {
        string value;
        public FixedString64Bytes(string s) { value = s; }
        public override string ToString() => value ?? "";
    }
}
