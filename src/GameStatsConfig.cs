using System;
using UnityEngine;

[CreateAssetMenu(fileName = "GameStatsConfig", menuName = "Data/GameStatsConfig", order = 0)]
public class GameStatsConfig : ScriptableObject
{
    // levelExp: [0, 10, 20, 35, 55, 80, 130] - level 0, need 0 exp, level 1, need 10 exp, etc
    public uint[] levelExp;

    // at the beginning player have [[0]], when hit 10 (first index) exp player should have [[0],[1]], on 20: [[0,4],[1]]
    public ItemDataArray[] levelItems;

    /// <summary>
    /// One entry of levelItems: the items given at a single level step.
    /// </summary>
    [Serializable]
    public class ItemDataArray
    {
        public ItemData[] itemData;
    }
}
