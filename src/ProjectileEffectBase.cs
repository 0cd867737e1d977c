/*
 * Base for on-hit projectile effects: it subscribes to the sibling ProjectileBase's OnHit in Awake
 * and passes each hit's EffectsController to TryAddEffect, which subclasses override. The base
 * version adds nothing.
 */
using UnityEngine;

[RequireComponent(typeof(HostileProjectile))]
public class ProjectileEffectBase : MonoBehaviour {
	[Range(0, 100)] [SerializeField] protected int effectChance;
	[SerializeField] protected int effectDuration;
	private ProjectileBase projectile;

	private void Awake() {
		projectile = GetComponent<ProjectileBase>();
		projectile.OnHit += OnHit;
	}

	private void OnDestroy() {
		// Guards against the projectile component already being destroyed.
		if (projectile != null)
			projectile.OnHit -= OnHit;
	}

	private void OnHit(EffectsController effectsController) {
		TryAddEffect(effectsController);
	}

	protected virtual bool TryAddEffect(EffectsController effectsController) {
		return false;
	}
}
