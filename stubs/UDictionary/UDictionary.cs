// Stand-in for the asset-store UDictionary (a dictionary the engine can serialize): the entries live in
// two serialized lists, keys and values, so Instantiate and JsonUtility copy them; lookups search them.
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public static class UDictionary {
    /// <summary>Inspector layout: the widths given to the key and the value column.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SplitAttribute : PropertyAttribute {
        public float Key { get; }
        public float Value { get; }
        public SplitAttribute(float key, float value) { Key = key; Value = value; }
    }
}

[Serializable, JsonObject]
public class UDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>> {
    [SerializeField] List<TKey> keys = new List<TKey>();
    [SerializeField] List<TValue> values = new List<TValue>();

    public List<TKey> Keys => keys;
    public int Count => keys.Count;

    int IndexOf(TKey key) {
        if (key == null) throw new ArgumentNullException(nameof(key));
        var comparer = EqualityComparer<TKey>.Default;
        for (int i = 0; i < keys.Count; i++)
            if (comparer.Equals(keys[i], key)) return i;
        return -1;
    }

    public TValue this[TKey key] {
        get {
            int i = IndexOf(key);
            if (i < 0) throw new KeyNotFoundException($"The given key '{key}' was not present in the dictionary.");
            return values[i];
        }
    }

    public bool ContainsKey(TKey key) => IndexOf(key) >= 0;

    /// <summary>Fills the dictionary as the inspector would (for the host and tests).</summary>
    public void Add(TKey key, TValue value) {
        if (IndexOf(key) >= 0) throw new ArgumentException($"An item with the same key has already been added. Key: {key}");
        keys.Add(key);
        values.Add(value);
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
        for (int i = 0; i < keys.Count; i++)
            yield return new KeyValuePair<TKey, TValue>(keys[i], i < values.Count ? values[i] : default);
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
