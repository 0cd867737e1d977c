/// <summary>
/// Contract for one generic quest type: creates raw quests by ushort id, restores them, and ends
/// them by expiry, completion or failure.
/// </summary>
public interface IGenericQuestController
{
    GenericQuestType GetGenericQuestType();
    bool CanCreate();
    GenericQuestRaw CreateQuest(ushort id);
    QuestData GetQuestData(GenericQuestRaw raw);
    void RestoreQuest(GenericQuestRaw raw);
    bool CanExpire();
    void OnExpired(ushort id);
    void CompleteQuest(ushort id);
    void FailQuest(ushort id);
}
