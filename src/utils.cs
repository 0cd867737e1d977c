/*
 * Provides static helpers: a Gaussian sampler, extension methods for arrays, ScriptableObjects and
 * components, and routines that pick distinct random integers or random children of a transform.
 * GetRandomChildrenArray relies on GetUniqueRandomIntsFromRange to choose distinct child indices.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Utils
{
    /// <summary>
    /// Uses the Box–Muller transform: two uniform samples give one standard normal value, which is
    /// scaled by stddev and shifted by mean.
    /// </summary>
    public static float SampleGaussian(float mean, float stddev)
    {
        var u1 = 1 - Random.value;
        var u2 = 1 - Random.value;

        return Mathf.Sqrt(-2 * Mathf.Log(u1)) * Mathf.Cos(2 * Mathf.PI * u2) * stddev + mean;
    }

    /// <summary>
    /// True when index lies in the range from zero up to the dimension's length; for a 3×5 array,
    /// index 4 is valid in dimension 1 but not in dimension 0.
    /// </summary>
    public static bool ContainsIndex(this System.Array array, int index, int dimension)
    {
        if (index < 0)
        {
            return false;
        }

        return (index < array.GetLength(dimension));
    }

    /// <summary>
    /// A null input logs an error and returns a fresh default instance. The copy is given the
    /// source's name, replacing the "(Clone)" suffix Instantiate adds.
    /// </summary>
    public static T Clone<T>(this T scriptableObject) where T : ScriptableObject
    {
        if (scriptableObject == null)
        {
            Debug.LogError($"ScriptableObject was null. Returning default {typeof(T)} object.");
            return (T)ScriptableObject.CreateInstance(typeof(T));
        }

        T instance = Object.Instantiate<T>(scriptableObject);
        instance.name = scriptableObject.name;
        return instance;
    }

    /// <summary>
    /// Checks obj, then walks up parents; with depth 3 it checks obj and at most three ancestors,
    /// and it returns false early at the hierarchy root.
    /// </summary>
    public static bool TryGetComponentInParent<T>(this Component obj, out T comp, byte depth=3)
    {
        if (obj == null)
        {
            comp = default;
            return false;
        }
        if (obj.TryGetComponent(out comp)) return true;
        var curObj = obj;
        byte curDepth = 0;
        do
        {
            if (curObj.TryGetComponent(out comp)) return true;
            var parent = curObj.transform.parent;
            if (parent == null)
            {
                return false;
            }
            curObj = parent;
            curDepth++;
        } while (curDepth <= depth);
        comp = default;
        return false;
    }

    /// <summary>
    /// Always prefixes "byte[] {" whatever the element type, and keeps a trailing separator; an
    /// array of 1 and 2 gives "byte[] { 1, 2, }".
    /// </summary>
    public static string ToStringSeq(this System.Array array)
    {
        var sb = new StringBuilder("byte[] { ");
        foreach (var obj in array) sb.Append($"{obj}, ");
        sb.Append("}");
        return sb.ToString();
    }

    /// <summary>
    /// A count above the range size is clamped to it. When count equals the range, every value is
    /// returned in order; otherwise values are drawn until count distinct ones exist. For example,
    /// (0,5,3) gives three distinct values from 0 to 4 in draw order, and (0,5,8) gives
    /// [0,1,2,3,4].
    /// </summary>
    public static int[] GetUniqueRandomIntsFromRange(int minIncl, int maxExcl, int count)
    {
        if (count == 0)
        {
            throw new System.ArgumentException("count can not be 0");
        }
        if (minIncl >= maxExcl)
        {
            throw new System.ArgumentException("minIncl can not be greater or equal to maxExcl");
        }
        int range = maxExcl - minIncl;
        if (range < count)
        {
            count = range;
        }
        if (count == range)
        {
            int[] res = new int[count];
            for (int i = 0; i < count; i++)
            {
                res[i] = minIncl + i;
            }
            return res;
        }
        var numbers = new List<int>();
        while (numbers.Count < count)
        {
            int number = Random.Range(minIncl, maxExcl);
            if (!numbers.Contains(number))
                numbers.Add(number);
        }
        return numbers.ToArray();
    }

    /// <summary>
    /// When minCount equals childCount, returns every child in order. Otherwise it picks a count
    /// between minCount and maxCount, and GetUniqueRandomIntsFromRange clamps that count to
    /// childCount and chooses distinct children; for example, 5 children with min 1 and max 3 yield
    /// one to three of them.
    /// </summary>
    public static bool GetRandomChildrenArray<T>(this Transform obj, out Transform[] arr, int minCount, int maxCount)
    {
        if (obj.childCount == 0)
        {
            arr = null;
            return false;
        }
        if ((minCount > maxCount) && (obj.childCount == 0))
        {
            arr = null;
            return false;
        }
        else
        {
            var list = new List<Transform>();
            if (minCount == obj.childCount)
            {
                foreach (Transform child in obj)
                {
                    list.Add(child);
                }
                arr = list.ToArray();
                return true;
            }
            // The +1 is needed because integer Random.Range excludes its upper bound.
            int numberCount = Random.Range(minCount, maxCount+1);
            // A drawn count of zero gives an empty array, yet the method still returns true.
            var index = numberCount == 0 ? new int[0] : GetUniqueRandomIntsFromRange(0, obj.childCount, numberCount);
            for (int i = 0; i < index.Length; i++)
            {
                list.Add(obj.GetChild(index[i]));
            }
            arr = list.ToArray();
            return true;
        }
    }

    /// <summary>
    /// Distance in the ground plane; the heights are ignored.
    /// </summary>
    public static float FlatDistanceTo(this Vector3 from, Vector3 to)
    {
        return Vector2.Distance(new Vector2(from.x, from.z), new Vector2(to.x, to.z));
    }
}
