/*
 * Defines a circular spawn region and picks a creature type from it by weighted random choice,
 * using separate day and night weights that Awake sums once.
 */
using UnityEngine;

public class SpawnArea : MonoBehaviour 
{
	[System.Serializable]
	public class SpawnRule
	{
		public Spawnable.Type type;
		public float dayChance;
		public float nightChance;
		public byte minLevel;
	}

	public float radius;
	private float totalDayChance;
	private float totalNightChance;

	[SerializeField]
	private SpawnRule[] _spawnRules;

	public bool drawGizmo;

	private void Awake()
	{
		foreach (var entry in _spawnRules)
		{
			totalDayChance += entry.dayChance;
			totalNightChance += entry.nightChance;
		}		
	}

	public Spawnable.Type GetEnemyType()
	{
		var result = Spawnable.Type.Boar;
		var isDay = DayNight.Instance.dayTime > 5f && DayNight.Instance.dayTime < 22f;
		var totalChance = isDay ? totalDayChance : totalNightChance;
		var chance = Random.Range(0f, totalChance);

		// Weighted pick: with day weights 3 and 1 the roll spans 0 to 4, and a roll of 3.5 passes
		// the first rule, which leaves 0.5 and selects the second.
		foreach (var entry in _spawnRules)
		{
			var currentChance = isDay ? entry.dayChance : entry.nightChance;
			if (chance <= currentChance)
			{
				result = entry.type;
				break;
			}

			chance -= currentChance;
		}
		
		return result;
	}

	private void OnDrawGizmos()
	{
		if (drawGizmo)
		{
			Gizmos.DrawWireSphere(transform.position, radius);
		}
	}

	public bool IsInArea(Vector3 pos)
	{
		var posCenter = transform.position;
		posCenter.y = 0f;
		// Height is dropped so only horizontal distance counts.
		pos.y = 0f;

		return Vector3.Distance(posCenter, pos) <= radius;
	}
}
