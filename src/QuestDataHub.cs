/*
 * Registry of quest assets, with an inspector button that drops duplicate references and sorts the
 * array by id through QuestData.CompareTo.
 */
using System;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "QuestDataHub", menuName = "DataHub/QuestDataHub", order = 0)]
public class QuestDataHub : ScriptableObject
{
    public QuestData[] questData;
    
    [InspectorButton("SortById")]
    public bool sortById;

    private void SortById()
    {
        Debug.Log("QuestDataHub.SortById");
        var list = questData.Distinct().ToList();
        list.Sort();
        questData = list.ToArray();
    }
}
