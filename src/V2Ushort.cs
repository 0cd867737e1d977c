/// <summary>
/// A pair of ushorts (an id and a value: client and item, quest and order, quest and seconds, dish
/// and count), kept in network lists and saves.
/// </summary>
[System.Serializable]
public struct V2Ushort : Unity.Netcode.INetworkSerializable, System.IEquatable<V2Ushort>
{
    public ushort x;
    public ushort y;

    public V2Ushort(ushort x, ushort y)
    {
        this.x = x;
        this.y = y;
    }

    public void NetworkSerialize<T>(Unity.Netcode.BufferSerializer<T> serializer) where T : Unity.Netcode.IReaderWriter
    {
        serializer.SerializeValue(ref x);
        serializer.SerializeValue(ref y);
    }

    public bool Equals(V2Ushort other)
    {
        return x == other.x && y == other.y;
    }

    public override bool Equals(object obj)
    {
        return obj is V2Ushort other && Equals(other);
    }

    public override int GetHashCode()
    {
        return (x << 16) | y;
    }
}
