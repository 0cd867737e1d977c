/// <summary>
/// Key of the game event counters: the event (x) and the object (y).
/// </summary>
public struct V2ByteUint : System.IEquatable<V2ByteUint>
{
    public byte x;
    // Held as int, as saves store it in a Vector3Int; the uint object id keeps its bits.
    public int y;

    public V2ByteUint(byte x, uint y)
    {
        this.x = x;
        this.y = (int)y;
    }

    public bool Equals(V2ByteUint other)
    {
        return x == other.x && y == other.y;
    }

    public override bool Equals(object obj)
    {
        return obj is V2ByteUint other && Equals(other);
    }

    public override int GetHashCode()
    {
        return y * 31 + x;
    }
}
