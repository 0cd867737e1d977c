/*
 * Asset holding an editable list of effect resist entries.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "EffectResists")]
public class EffectResists : ScriptableObject
{
    public List<EffectsController.Resist> resists = new List<EffectsController.Resist>();
}
