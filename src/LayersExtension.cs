/*
 * Tests whether a layer's bit is set in a mask; for example, layer 3 checks bit value 8.
 */
using UnityEngine;

public static class LayersExtension
{
    public static bool Includes(this LayerMask mask, int layer)
    {
        return (mask.value & (1 << layer)) > 0;
    }
}
