using System;
using System.Collections.Generic;

namespace Items.UsableInventoryItem
{
    /// <summary>
    /// A row of the potion and food tables: what using the item does to the player.
    /// </summary>
    [Serializable]
    public class UsableInventoryItem
    {
        public ItemData itemData;
        public List<InstantEffect> instantEffects = new List<InstantEffect>();
        public List<ContinuousEffect> continuousEffects = new List<ContinuousEffect>();
    }

    /// <summary>
    /// Applied once on use (heal, teleport).
    /// </summary>
    [Serializable]
    public class InstantEffect
    {
        public EffectsController.EffectType effectType;
        public List<EffectProperty> effectProperties = new List<EffectProperty>();
    }

    /// <summary>
    /// Added to the player's effects for duration seconds; the first three properties are its values.
    /// </summary>
    [Serializable]
    public class ContinuousEffect
    {
        public EffectsController.EffectType effectType;
        public float duration;
        public List<EffectProperty> effectProperties = new List<EffectProperty>();
    }

    [Serializable]
    public class EffectProperty
    {
        public int value;
    }
}
