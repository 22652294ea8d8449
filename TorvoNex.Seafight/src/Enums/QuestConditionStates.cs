namespace TorvoNex.Seafight.Enums;

/// <summary>
/// State of one quest condition; Waiting is the default until the server reports progress.
/// </summary>
public enum QuestConditionStates
{
    Waiting,
    Completed,
    NotDoable
}
