/*
 * Serializable holder whose banList of ulong ids starts as an empty list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[Serializable]
public class SteamData
{
    public List<ulong> banList;

    public SteamData()
    {
        banList = new List<ulong>();
    }
}
