using TorvoNex.Seafight.Enums;

namespace TorvoNex.Seafight.Stubs;

/// <summary>
/// One server quest: its state, its conditions and the conditions that fail it.
/// </summary>
public class QuestStub
{
    public int id { get; set; }
    public QuestStates state { get; set; }
    public List<QuestConditionStub> conditions { get; set; } = [];
    public List<QuestConditionStub> failConditions { get; set; } = [];
}
