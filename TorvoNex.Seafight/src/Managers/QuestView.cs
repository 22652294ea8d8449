using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Managers;

/// <summary>
/// One server quest as QuestManager shows it: the server's state and conditions, the player's
/// auto-complete choice, and whether a request about it awaits a reply (Pending) or got none
/// (TimedOut).
/// </summary>
public class QuestView
{
    public int Id { get; set; }
    public QuestStates State { get; set; }
    public bool AutoComplete { get; set; }
    public bool Pending { get; set; }
    public bool TimedOut { get; set; }
    public IReadOnlyList<QuestConditionStub> Conditions { get; set; } = [];
    public IReadOnlyList<QuestConditionStub>? FailConditions { get; set; }
}
