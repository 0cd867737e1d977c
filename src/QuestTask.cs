/*
 * Serializable records stored inside QuestData. A task pairs display fields with a
 * GameEventCondition that names an event, an object type and a value. A task can also restrict
 * matching to listed interactive object types and an id.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class QuestTask
{
    public byte order;
    public string name;
    public Sprite icon;
    /// <summary>
    /// Hidden from the inspector but still serialized, because the field is public.
    /// </summary>
    [HideInInspector]
    public string description;
    
    public GameEventCondition condition;

    public bool hideValue;

    public bool showConditionValueOnly;
    
    public override string ToString()
    {
        return $"QuestTask(order={order}, event={condition.gameEvent}, value={condition.value})";
    }
    
    /// <summary>
    /// Interaction type for identify object (customer etc). For example you must serve customer, not the chair.
    /// </summary>
    public List<InteractiveObject.Type> interactiveType;

    public uint interactiveId;

    public float distToHide;

    [TextArea]
    public string comment;
}

[System.Serializable]
public class GameEventCondition
{
    public GameEvent gameEvent;
    public uint objectType;
    public int value;
    public override string ToString()
    {
        return $"GameEventCondition(event={gameEvent}, obj={objectType}, value={value}, isCounter={isCounter})";
    }

    /// <summary>
    /// Starts as true for every newly created condition.
    /// </summary>
    public bool isCounter = true;
}
