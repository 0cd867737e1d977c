/// <summary>
/// Lists customer lifecycle stages, from idle through ordering and eating to leaving.
/// </summary>
public enum CustomerState
{
    Idle,
    WalkingToFeedPlace,
    WaitingForOrder,
    WaitingForOrderTake,
    Eating,
    DrunkSitting,
    WalkingToExit,
    RunAway,
    Exit
}
