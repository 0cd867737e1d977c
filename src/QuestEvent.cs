/// <summary>
/// Named objects of GameEvent.QuestEvent.
/// </summary>
public enum QuestEvent : uint
{
    CandlelightLeverHasTurned = 102,
}
