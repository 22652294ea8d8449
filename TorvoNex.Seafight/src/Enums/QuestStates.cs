namespace TorvoNex.Seafight.Enums;

/// <summary>
/// State of a server quest. Available can be accepted, Active quit, Completed and ReadyToComplete
/// redeemed.
/// </summary>
public enum QuestStates
{
    Unknown,
    Available,
    Active,
    Completed,
    ReadyToComplete
}
