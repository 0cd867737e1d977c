/*
 * On a successful roll, requests a Slow of slowPercent lasting effectDuration ticks.
 */
using UnityEngine;

public class SlowProjectileEffect : ProjectileEffectBase {
	[Range(0, 100)] [SerializeField] private int slowPercent;

	protected override bool TryAddEffect(EffectsController effectsController) {
		// The roll spans 0 to 100 inclusive, so a chance of 30 passes on 31 of 101 outcomes.
		var randomValue = Random.Range(0, 101);
		if (randomValue <= effectChance) {
			Debug.Log("Slowed by " + gameObject.name + "!");
			effectsController.AddEffectServerRpc(EffectsController.EffectType.Slow, effectDuration, slowPercent);
			return true;
		}
		return false;
	}
}
