/*
 * Netcode-serializable wrapper that writes a string array as its length followed by each string,
 * and on read reallocates the array to that length.
 */
using Unity.Netcode;
using Unity.Collections;

public struct NetworkStringArray : INetworkSerializable
{
    public string[] Array;

    public NetworkStringArray(params string[] newArray)
    {
        Array = newArray;
    }

    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        int arrayLength = 0;

        // Only the writer knows the length; a writer with a null Array would fail here.
        if (!serializer.IsReader)
        {
            arrayLength = Array.Length;
        }

        serializer.SerializeValue(ref arrayLength);

        if (serializer.IsReader)
        {
            Array = new string[arrayLength];
        }

        for (int i = 0; i < arrayLength; i++)
        {
            // false keeps full two-byte characters instead of one-byte encoding.
            serializer.SerializeValue(ref Array[i], false);
        }
    }
}
