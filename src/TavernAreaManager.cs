/*
 * Opens tavern areas as the networked tavern level rises. The server unlocks areas in Awake from
 * the saved level, or level 0 for a new game, while clients do so in Start from the synced level;
 * both then follow level changes. An area opens once the level reaches its unlockLevel, at which
 * point its walls sink out of view and its mess area is registered.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using DG.Tweening;

public class TavernAreaManager : MonoBehaviour
{
    [System.Serializable]
    public class UnlockableArea
    {
        public string name;
        public int messArea;
        public int unlockLevel;
        public bool isUnlocked;
        public List<Transform> areaWalls = new List<Transform>();
    }

    public List<UnlockableArea> unlockableAreas = new List<UnlockableArea>();

    /// <summary>
    /// Highest messArea among areas unlocked so far.
    /// </summary>
    public int lastUnlockedTavernAreaId;

    private void Awake()
    {
        if (NetworkManager.Singleton.IsServer)
        {
            byte tavernLevel = SaveManager.Instance.isLoadingGame ? SaveManager.Instance.saveData.level : (byte)0;
            InitializeTavernAreas(tavernLevel);
        }
    }

    private void Start()
    {
        GameStatus.Instance.level.OnValueChanged += OnTavernLevelChanged;

        if (!NetworkManager.Singleton.IsServer)
        {
            InitializeTavernAreas(GameStatus.Instance.level.Value);
        }
    }

    private void OnDestroy()
    {
        GameStatus.Instance.level.OnValueChanged -= OnTavernLevelChanged;
    }

    private void OnTavernLevelChanged(byte prevValue, byte newValue)
    {
        // updating only the area that we needed
        for (int i = 0; i < unlockableAreas.Count; i++)
        {
            // isUnlocked stops an area being unlocked twice; e.g. an area with unlockLevel 2 opens
            // when the level goes from 1 to 3.
            if (!unlockableAreas[i].isUnlocked && newValue >= unlockableAreas[i].unlockLevel)
            {
                UnlockArea(i);
                MessManager.Instance.AddWebArea(unlockableAreas[i].messArea);
                // Junk is added only on a live level change; InitializeTavernAreas registers web
                // areas alone.
                MessManager.Instance.AddJunkArea(unlockableAreas[i].messArea);
                if (unlockableAreas[i].messArea > lastUnlockedTavernAreaId)
                {
                    lastUnlockedTavernAreaId = unlockableAreas[i].messArea;
                }
            }
        }
    }

    private void InitializeTavernAreas(byte newValue)
    {
        // updating all area which tavern level is less than actual
        for (int i = 0; i < unlockableAreas.Count; i++)
        {
            if (!unlockableAreas[i].isUnlocked && newValue >= unlockableAreas[i].unlockLevel)
            {
                UnlockArea(i);
                MessManager.Instance.AddWebArea(unlockableAreas[i].messArea);
                if (unlockableAreas[i].messArea > lastUnlockedTavernAreaId)
                {
                    lastUnlockedTavernAreaId = unlockableAreas[i].messArea;
                }
            }
        }
    }

    public void UnlockArea(int areaID)
    {
        unlockableAreas[areaID].isUnlocked = true;

        foreach (Transform areaWall in unlockableAreas[areaID].areaWalls)
        {
            // Each wall sinks 3 units below its current height over 0.5 seconds and is then
            // deactivated; SetLink ties the tween to the wall's GameObject.
            float targetYPosition = areaWall.transform.position.y - 3f;

            areaWall.DOMoveY(targetYPosition, 0.5f).SetLink(areaWall.gameObject).OnComplete(() =>
        {
            areaWall.gameObject.SetActive(false);
        });
        }
    }
}
