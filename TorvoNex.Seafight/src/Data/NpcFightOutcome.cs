namespace TorvoNex.Seafight.Data;

/// <summary>
/// How a fight against an NPC ended. Ongoing is zero, so a new record reads as open.
/// </summary>
public enum NpcFightOutcome
{
    Ongoing = 0,
    Sunk,
    Transformed,
    OutOfSight,
    Abandoned
}
