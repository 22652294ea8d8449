using TorvoNex.Seafight.Enums;

namespace TorvoNex.Seafight.Stubs;

/// <summary>
/// One condition of a quest: its type and the raw values the server sent for it.
/// </summary>
public class QuestConditionStub
{
    public int id { get; set; }
    public QuestConditionStates state { get; set; }
    public QuestConditionTypeIDs type { get; set; }
    public string[]? values { get; set; }
}
