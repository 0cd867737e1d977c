/*
 * Holds current and maximum health, energy, water, oxygen and stamina, all starting at 100,
 * reachable through the static Instance.
 */
using UnityEngine;

public class PlayerStatus : MonoBehaviour
{
    public static PlayerStatus Instance;

    public float curHealth = 100f;
    public float maxHealth = 100f;
    public float curEnergy = 100f;
    public float maxEnergy = 100f;
    public float curWater = 100f;
    public float maxWater = 100f;
    public float curOxygen = 100f;
    public float maxOxygen = 100f;
    public float curStamina = 100f;
    public float maxStamina = 100f;

    void OnEnable()
    {
        // The first enabled instance keeps Instance; any later one logs an error and leaves it
        // unchanged.
        if (Instance != null)
        {
            Debug.LogError("PlayerStatus");
            Debug.LogError("Instance duplicate");
            return;
        }
        Instance = this;
    }

    void Update()
    {
    }
}
