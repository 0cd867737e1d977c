/*
 * Gives out indices into a fixed name list and prefers names that are not currently held. A name
 * moves from freeNames to busyNames when it is given out and moves back when it is released. Once
 * all names are taken, a random index is returned without any bookkeeping, so that name ends up
 * shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IngameDebugConsole;
using UnityEngine;

public class ObjectNameManager 
{
    private List<string> mainNamesList = new List<string>();
    
    private List<string> busyNames = new List<string>();
    private List<string> freeNames = new List<string>();

    public ObjectNameManager(List<string> namesList)
    {
        mainNamesList.Clear();
        freeNames.Clear();
        
        mainNamesList.AddRange(namesList);
        freeNames.AddRange(namesList);
    }

    public void ReleaseNameIdentifier(int nameIdentifierId)
    {
        var nameById = GetNameIdentifierById(nameIdentifierId);
        freeNames.Add(nameById);
        busyNames.Remove(nameById);
    }

    public int GetNameIdentifierId()
    {
        if (freeNames.Count == 0)
        {
            return UnityEngine.Random.Range(0, mainNamesList.Count);
        }
        
        int randomUniqueNameId = UnityEngine.Random.Range(0, freeNames.Count);
        var uniqueName = freeNames[randomUniqueNameId];
        busyNames.Add(uniqueName);
        freeNames.Remove(uniqueName);

        // Returns the position in the full list; if names repeat, this is the first occurrence.
        return mainNamesList.FindIndex(x => x.Equals(uniqueName));
    }

    public string GetNameIdentifierById(int id)
    {
        return mainNamesList[id];
    }
}
