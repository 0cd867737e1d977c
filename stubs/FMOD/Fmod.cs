// Stand-in for FMOD's core API types (namespace FMOD): results, vectors, 3D attributes and GUIDs.
using System;

namespace FMOD {
    public enum RESULT { OK = 0, ERR_INVALID_HANDLE = 30, ERR_INVALID_PARAM = 31 }

    [Serializable]
    public struct VECTOR {
        public float x, y, z;
    }

    public struct ATTRIBUTES_3D {
        public VECTOR position, velocity, forward, up;
    }

    [Serializable]
    public struct GUID {
        public int Data1, Data2, Data3, Data4;

        public override string ToString() => $"{{{Data1:x8}-{Data2:x8}-{Data3:x8}-{Data4:x8}}}";
    }
}
