/*
 * Defines one quest asset: text, giver, link to the next quest, activation conditions, tasks,
 * expiry and rewards. Quests order by numeric id through CompareTo, which QuestDataHub's sort
 * uses. ToString gives a one-line summary that lists each task's order, event and value.
 */
using System.Text;
using UnityEngine;

[CreateAssetMenu(fileName = "Quest_", menuName = "Data/QuestData", order = 0)]
public class QuestData : ScriptableObject, System.IComparable<QuestData>
{
    public ushort id;
    
    // Название задачи.
    public string title;
    
    // Иконка задачи.
    public Sprite icon;
    
    // Описание задачи.
    [TextArea]
    public string description;
    
    // Кто дал задачу, дальше использовать так же.
    public GameObject owner;

    // Next quest id for chain.
    public QuestData nextQuest;
    
    public bool isRepeatable;
    
    public GameEventCondition[] actConditions;

    public QuestTask[] tasks;
    public ushort expireTime;
    
    public ushort moneyReward;
    public ushort expReward;
    
    public ItemData[] shopItems;
    public RecipeData[] recipes;

    /// <summary>
    /// Same rule as ItemData: ascending id, null sorts first, equal ids compare as 0.
    /// </summary>
    public int CompareTo(QuestData questData)
    {
        if (questData == null)
            return 1;
            
        if (questData.id == id)
            return 0;
        
        if (questData.id > id)
            return -1;
        
        if (questData.id < id)
            return 1;

        return 0;
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append($"QuestData(id={id}, tasks={tasks.Length}:");
        if (tasks != null && tasks.Length > 0)
        {
            foreach (QuestTask task in tasks)
            {
                // Each task is written as [order, event, value] followed by a comma, so the text
                // ends with ",)" after the last task.
                sb.Append($"[{task.order}, {task.condition.gameEvent}, {task.condition.value}],");
            }
        }
        sb.Append(")");
        
        return sb.ToString();
    }
}
