/*
 * Shows the fire object while the energy source's synced charge is above zero and hides it
 * otherwise. Start applies the current charge once, and after that the handler follows each
 * change.
 */
using UnityEngine;

public class EnergySourceFire : MonoBehaviour
{
	public EnergySource energySource;
	public GameObject fireGO;

	private void Awake()
	{
		energySource.charge.OnValueChanged += OnCharge;
	}

	private void Start()
	{
		OnCharge(energySource.charge.Value, energySource.charge.Value);
	}

	private void OnDestroy()
	{
		energySource.charge.OnValueChanged -= OnCharge;
	}

	private void OnCharge(float previousValue, float newValue)
	{
		// The activeSelf checks call SetActive only when the visibility actually has to flip.
		if (newValue > 0 && !fireGO.activeSelf)
		{
			fireGO.SetActive(true);
		}
		else if (newValue <= 0 && fireGO.activeSelf)
		{
			fireGO.SetActive(false);
		}
	}
}
