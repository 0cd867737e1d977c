/*
 * On a successful hit roll, asks the server to apply Poison dealing poisonDamagePerTick every tick
 * for effectDuration ticks.
 */
using UnityEngine;

public class PoisonedProjectileEffect : ProjectileEffectBase {
	[SerializeField] private int poisonDamagePerTick;
	protected override bool TryAddEffect(EffectsController effectsController) {
		var randomValue = Random.Range(0, 101);
		if (randomValue <= effectChance) {
			effectsController.AddEffectServerRpc(EffectsController.EffectType.Poison, effectDuration, poisonDamagePerTick);
			return true;
		}
		return false;
	}
}
