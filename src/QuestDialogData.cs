using UnityEngine;
using UnityEngine.Localization.Components;

[System.Serializable]
public class DialogLine
{
    public enum Speaker 
    {
        None, 
        NPC, 
        Player
    }
    
    public Speaker speaker;
    [TextArea(1, 5)]
    public string text;

    /// <summary>
    /// Voice id equals index of array
    /// </summary>
    public ushort soundId;
    /// <summary>
    /// Alternative voice id, used alongside soundId.
    /// </summary>
    public ushort femaleSoundId;
    /// <summary>
    /// Defaults to 1 for new lines.
    /// </summary>
    public float time = 1;
}

[CreateAssetMenu(fileName = "QuestDialogData_", menuName = "Data/QuestDialogData", order = 0)]
public class QuestDialogData : ScriptableObject
{
    /// <summary>
    /// Maps each item to a byte count, so at most 255 per item.
    /// </summary>
    [System.Serializable]
    public class ItemDataAmount : UDictionary<ItemData, byte> { }
    
    /// <summary>
    /// quest npc's: index 0 talk before quest, index 1 talk along quest (need your action: complete task etc), 2 talk after quest, and repeat after quest if it is not last.
    /// </summary>
    public DialogLine hello; //сообщение перед началом квеста (выйдет в окошке головного диалога)
    public DialogLine[] firstDialog; //диалоги по квесту (выйдут после ПКМ по нпс если флаг нападения не активен)
    public DialogLine[] repeatDialog; //диалоги после квеста (выйдут после ПКМ по нпс если флаг нападения не активен)
    
    /// <summary>
    /// Start quest with quest data id.
    /// </summary>
    public QuestData startQuest;
    
    [Header("To start next dialog:")]
    /// <summary>
    /// Does not check for completion of conditions like takeItems (if complete only by taken items).
    /// </summary>
    public QuestData necessaryCompleteQuest;

    public QuestData necessaryActiveQuest;

    [UDictionary.Split(80, 20)]
    public ItemDataAmount takeItems;
    [UDictionary.Split(80, 20)]
    public ItemDataAmount giveItems;
    
    [UDictionary.Split(80, 20)]
    public ItemDataAmount giveToAllItems;

    /// <summary>
    /// When complete quest (only first time).
    /// </summary>
    public ushort giveMoney;

    /// <summary>
    /// When complete quest (only first time).
    /// </summary>
    public RecipeData[] giveRecipes;
}
