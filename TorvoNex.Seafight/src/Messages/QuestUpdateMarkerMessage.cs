using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Messages;
using TorvoNex.Core.Network;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Messages;

/// <summary>
/// Where a quest, or one of its conditions, points to: a map and a position on it.
/// </summary>
public class QuestUpdateMarkerMessage : BaseMessage, IMessage
{
    public static string MESSAGE_NAME => "QuestUpdateMarker";

    public int questId { get; set; }
    /// <summary>Null for the quest-wide marker.</summary>
    public int? conditionId { get; set; }
    public string? mapId { get; set; }
    public PositionStub? position { get; set; }

    public override void Read(ByteBufferReader input)
    {
        questId = input.ReadInt();
        conditionId = input.ReadBool() ? input.ReadInt() : null;
        mapId = input.ReadOptional(r => r.ReadString());
        position = input.ReadOptional(r => r.ReadPosition());
    }

    public override void Write(ByteBufferWriter output)
    {
        output.WriteInt(questId);
        output.WriteBool(conditionId.HasValue);
        if (conditionId.HasValue)
            output.WriteInt(conditionId.Value);
        output.WriteOptional(mapId, (w, m) => w.WriteString(m));
        output.WriteOptional(position, (w, p) => w.WritePosition(p));
    }
}
