namespace TorvoNex.Seafight.Data;

/// <summary>
/// Runtime state of a quest automation entry. No member is named by the code yet.
/// </summary>
public enum QuestAutomationState
{
}
