/*
 * Copies a NetworkList's items in order into a new List, giving a snapshot that later network
 * changes do not touch.
 */
using System.Collections.Generic;
using Unity.Netcode;

public static class StringExtension
{
    public static List<T> ToList<T>(this NetworkList<T> networkList) where T : unmanaged, System.IEquatable<T>
    {
        var list = new List<T>();

        foreach (var item in networkList)
        {
            list.Add(item);
        }

        return list;
    }

}
