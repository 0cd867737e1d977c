/*
 * A quest entry made of an id, a type and a Vector3Int payload. It is serialized for Netcode in a
 * fixed field order, and two entries are equal only when all three fields match.
 */
using UnityEngine;

[System.Serializable]
public struct GenericQuestRaw : Unity.Netcode.INetworkSerializable, System.IEquatable<GenericQuestRaw>
{
    public ushort id;
    public GenericQuestType type;
    public Vector3Int data;

    public void NetworkSerialize<T>(Unity.Netcode.BufferSerializer<T> serializer) where T : Unity.Netcode.IReaderWriter
    {
        // Reading and writing use this same order, so both sides must have the same field layout.
        serializer.SerializeValue(ref id);
        serializer.SerializeValue(ref type);
        serializer.SerializeValue(ref data);
    }

    public bool Equals(GenericQuestRaw other)
    {
        return id == other.id && type == other.type && data == other.data;
    }

    public override string ToString()
    {
        return $"GenericQuestRaw(id={id}, type={type}, data={data})";
    }
}
