/*
 * Keeps a player's timed status effects on the server and syncs them to clients through a
 * NetworkList. Effects arrive through ServerRpcs; adding one first removes any effect of the same
 * type, undoing its PlayerNet modifiers, then applies the new one's modifiers. On the server,
 * FixedUpdate runs UpdateEffects once per interval, which counts durations down, applies poison
 * and regeneration, and removes expired entries. When hp reaches 0, OnHpChanged sets a flag so the
 * next tick strips every effect and resets the modifiers. Scale and particle visuals go to all
 * clients through ClientRpcs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Values holds up to three integers whose meaning depends on type; for example, Feather passes x
/// and y as two jump-force percentages.
/// </summary>
[Serializable]
public struct NetworkEffect : INetworkSerializable, IEquatable<NetworkEffect> {
	public EffectsController.EffectType type;
	public float duration;
	public Vector3Int values;

	public NetworkEffect(EffectsController.EffectType newEffectType, float newDuration, Vector3Int newValues) {
		type = newEffectType;
		duration = newDuration;
		values = newValues;
	}
	
	/// <summary>
	/// The two-value form leaves z at 0.
	/// </summary>
	public NetworkEffect(EffectsController.EffectType newEffectType, float newDuration, Vector2Int newValues) {
		type = newEffectType;
		duration = newDuration;
		values = new Vector3Int(newValues.x, newValues.y);
	}
	
	public NetworkEffect(EffectsController.EffectType newEffectType, float newDuration, int newValue) {
		type = newEffectType;
		duration = newDuration;
		values = new Vector3Int(newValue, 0, 0);
	}

	/// <summary>
	/// Field-wise equality; elsewhere a default-constructed value (Poison, zero duration, zero
	/// values) serves as the not-found marker.
	/// </summary>
	public bool Equals(NetworkEffect other) {
		return other.type == type && other.duration == duration && other.values == values;
	}

	public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter {
		serializer.SerializeValue(ref type);
		serializer.SerializeValue(ref duration);
		serializer.SerializeValue(ref values);
	}
}

public class EffectsController : NetworkBehaviour {
	/// <summary>
	/// Set only on the owning instance, so it refers to the local player's controller.
	/// </summary>
	public static EffectsController Instance;
	[HideInInspector] public NetworkList<NetworkEffect> effects;

	/// <summary>
	/// Seconds between ticks; each tick subtracts 1 from a duration, so durations count in ticks.
	/// </summary>
	public const int updateInterval = 1;

	/// <summary>
	/// Pairs a damage effect type with the type that resists it, the kind of entry GetEffectResist
	/// searches.
	/// </summary>
	[Serializable]
	public struct Resist {
		public EffectType effect;
		public EffectType resist;
	}
	
	[SerializeField] private EffectResists effectResists;
	[SerializeField] private GameObject drunkParticles;

	private PlayerNet playerNet;
	private float currentTimerValue;
	/// <summary>
	/// Set in the hp callback and consumed by the next UpdateEffects tick.
	/// </summary>
	private bool needResetEffects;

	public enum EffectType {
		Poison = 0,
		ResistPoison = 1,
		Slow = 2,
		ResistSlow = 3,
		Physical = 4,
		ResistPhysical = 5,
		Stun = 6,
		Speed = 7,
		Damage = 8,
		Drunk = 9,
		Feather = 10,
		Light = 11,
		MaxHealthIncrease = 12,
		
		HealthRegeneration = 14,
		HealthRestore = 15,
		ModelSize = 16,

		Teleportation = 17,
		Wormhole = 18,
		
		Warrior = 19,
		Ranger = 20,
	}
	
	private void Awake() {
		// Created in Awake, before the object spawns, so Netcode can register the list for
		// synchronisation.
		effects = new NetworkList<NetworkEffect>();
		playerNet = GetComponent<PlayerNet>();
	}
	
	public override void OnNetworkSpawn() {
		if (IsOwner)
			Instance = this;
		// Only the server watches hp, since only the server runs effect ticks.
		if(IsServer)
			playerNet.hp.OnValueChanged += OnHpChanged;
	}

	public override void OnNetworkDespawn() {
		if(IsServer)
			playerNet.hp.OnValueChanged -= OnHpChanged;
	}

	private void FixedUpdate() {
		if(!IsServer)
			return;
		
		currentTimerValue -= Time.deltaTime;
		// Starts at 0, so the first tick is immediate; the timer is reset to the interval rather
		// than carried over, so any overshoot is dropped.
		if (!(currentTimerValue <= 0)) 
			return;
		
		UpdateEffects();
		currentTimerValue = updateInterval;
	}

	private void OnHpChanged(short previousValue, short newValue) {
		// Only sets a flag; clearing waits for the next tick.
		if(newValue == 0)
			needResetEffects = true;
	}

	private void RemoveSameTypeEffect(EffectType effectType) {
		var foundEffect = effects.ToList().Find(x => x.type == effectType);
		// Find returns the default value when nothing matches, so comparing against a fresh
		// default detects absence; at most the first match is removed.
		if(!foundEffect.Equals(new NetworkEffect()))
			RemoveEffect(foundEffect);
	}

	/// <summary>
	/// Each modifier here has an inverse in RemoveEffect, so the two switches must stay paired.
	/// Slow and Stun pass a negated percentage: a slow of 30 calls IncreaseSpeedPercentage(-30),
	/// and removal calls it with 30.
	/// </summary>
	private void OnNewEffectAdded(NetworkEffect newEffect) {
		switch(newEffect.type){
			case EffectType.Slow:
			case EffectType.Stun:
				playerNet.IncreaseSpeedPercentage(-newEffect.values.x);
				break;
			case EffectType.Feather:
				playerNet.IncreaseJumpForcePercentage(newEffect.values.x, newEffect.values.y);
				break;
			case EffectType.Speed:
				playerNet.IncreaseSpeedPercentage(newEffect.values.x);
				break;
			case EffectType.MaxHealthIncrease:
				playerNet.IncreaseMaxHealth(newEffect.values.x);
				break;
			case EffectType.Drunk:
				playerNet.SetDrunk(true);
				SetDrunkParticlesClientRpc(true);
				break;
			case EffectType.ModelSize:
				// The int overload of Range returns 0 or 1, giving 1.5 or 0.5 with equal odds.
				var scale = UnityEngine.Random.Range(0, 2) == 0 ? 1.5f : 0.5f;
				ChangePlayerScaleClientRpc(scale);
				break;
		}

		CheckTankAchievement();
	}

	/// <summary>
	/// Without an ownership requirement, any client, such as one whose projectile hits, can request
	/// effects on any player.
	/// </summary>
	[ServerRpc(RequireOwnership = false)]
	public void AddEffectServerRpc(EffectType effectType, float duration, int value) {
		AddEffect(new NetworkEffect(effectType, duration, value));
	}

	[ServerRpc(RequireOwnership = false)]
	public void AddEffectServerRpc(EffectType effectType, float duration, Vector3Int values) {
		AddEffect(new NetworkEffect(effectType, duration, values));
	}

	// A new effect replaces the one of its type (whose modifiers are undone first).
	private void AddEffect(NetworkEffect newEffect) {
		// Runs before the Add, so the lookup cannot find the new entry.
		RemoveSameTypeEffect(newEffect.type);
		effects.Add(newEffect);
		OnNewEffectAdded(newEffect);
	}

	public void UpdateEffects() {
		if (needResetEffects) {
			// Goes backwards because RemoveEffect deletes entries; clearing and resetting
			// modifiers afterwards removes whatever is left.
			for (int i = effects.Count - 1; i >= 0; i--) {
				Debug.Log("IncreaseSpeedPercentage");
				RemoveEffect(effects[i]);
			}
			
			effects.Clear();
			needResetEffects = false;
			playerNet.ResetEffectModifiers();
			return;
		}
		
		// Backwards, so removing the current entry does not shift entries not yet visited.
		for (int i = effects.Count - 1; i >= 0; i--) {
			// List elements are structs, so the decremented copy is written back by index to sync
			// it. A duration of 3 gives 2, 1, 0: Poison hits on three ticks and is removed on the
			// third.
			var networkEffect = new NetworkEffect(effects[i].type, effects[i].duration - 1, effects[i].values);
			effects[i] = networkEffect;

			switch(networkEffect.type) {
				case EffectType.Poison:
					playerNet.HitServerRpc((short)networkEffect.values.x, EffectType.Poison);
					break;
				case EffectType.HealthRegeneration:
					// x is a percent of max hp: 5 with max 200 heals (int)(0.05 * 200) = 10, and
					// fractions truncate.
					var healAmount = (int)((networkEffect.values.x / 100f) * playerNet.GetMaxHpValue());
					playerNet.AddHealth(healAmount);
					break;
			}
			
			if (effects[i].duration <= 0)
				RemoveEffect(networkEffect);
		}
	}

	/// <summary>
	/// Applies the inverse of OnNewEffectAdded's modifier, then removes the entry by equality, so
	/// callers must pass the value exactly as stored.
	/// </summary>
	public void RemoveEffect(NetworkEffect newEffect) {
		switch(newEffect.type){
			case EffectType.Slow:
			case EffectType.Stun:
				playerNet.IncreaseSpeedPercentage(newEffect.values.x);
				break;
			case EffectType.Speed:
				playerNet.IncreaseSpeedPercentage(-newEffect.values.x);
				break;
			case EffectType.Feather:
				playerNet.IncreaseJumpForcePercentage(-newEffect.values.x, -newEffect.values.y);
				break;
			case EffectType.MaxHealthIncrease:
				playerNet.DecreaseMaxHealth(newEffect.values.x);
				break;
			case EffectType.ModelSize:
				ChangePlayerScaleClientRpc(1f);
				break;
			case EffectType.Drunk:
				playerNet.SetDrunk(false);
				SetDrunkParticlesClientRpc(false);
				break;
		}
		effects.Remove(newEffect);
	}

	public byte GetEffectValue(EffectType type) {
		var foundEffect = effects.ToList().Find(x => x.type == type);
		// An absent type yields the default entry, so the result is 0; the byte cast keeps only
		// the low 8 bits.
		return (byte)foundEffect.values.x;
	}

	public ushort GetEffectDuration(EffectType type) {
		var foundEffect = effects.ToList().Find(x => x.type == type);
		// Floors the remaining ticks; an absent type gives 0.
		return (ushort)Mathf.FloorToInt(foundEffect.duration);
	}

	/// <summary>
	/// Finds which type resists damageType, then returns that resist's x, or 0 when the player
	/// lacks it.
	/// </summary>
	public byte GetEffectResist(EffectType damageType) {
		var resistType = effectResists.resists.Find(x => x.effect == damageType).resist;
		var foundResist = effects.ToList().Find(x => x.type == resistType);
		return (byte)foundResist.values.x;
	}

	[ClientRpc]
	public void ChangePlayerScaleClientRpc(float newValue) {
		// Tweens to a uniform scale over 2 seconds on each client; OutBack overshoots slightly
		// before settling.
		transform.DOScale(newValue, 2).SetEase(Ease.OutBack);
	}

	[ClientRpc]
	public void SetDrunkParticlesClientRpc(bool newValue) {
		drunkParticles.SetActive(newValue);
	}

	private void CheckTankAchievement() {
		var temp = effects.ToList();
		// Runs after every added effect, so GotTank is raised again on each new effect while both
		// remain active.
		if (temp.Exists(x => x.type == EffectType.ResistPhysical))
			if (temp.Exists(x => x.type == EffectType.MaxHealthIncrease))
				Game.Instance.InvokeGameEvent(GameEvent.GotTank);
	}
}
