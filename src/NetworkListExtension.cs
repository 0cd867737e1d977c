/*
 * Converts between sequences and Netcode NetworkList: builds a list that everyone can read and
 * only the server can write, and copies a list's current items into an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;

public static class NetworkListExtension
{
    public static NetworkList<T> ToNetworkList<T>(this IEnumerable<T> obj) where T : unmanaged, IEquatable<T>
    {
        return new NetworkList<T>(obj, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    }

    public static T[] ToArray<T>(this NetworkList<T> obj) where T : unmanaged, IEquatable<T>
    {
        return ((IEnumerable<T>)obj).ToArray();
    }
}
