using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Messages;
using TorvoNex.Core.Network;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Messages;

/// <summary>
/// An entity left the map: sunk, transformed or out of sight, as the animation tells.
/// </summary>
public class RemoveEntityMessage : BaseMessage, IMessage
{
    public static string MESSAGE_NAME => "RemoveEntity";

    public EntityIdStub entityId { get; set; } = new();
    public RemoveAnimationTypes animation { get; set; }
    /// <summary>The entity whose hit sank it; 0 when none.</summary>
    public EntityIdStub sinkerId { get; set; } = new();

    public override void Read(ByteBufferReader input)
    {
        entityId = input.ReadEntityId();
        animation = (RemoveAnimationTypes)input.ReadByte();
        sinkerId = input.ReadEntityId();
    }

    public override void Write(ByteBufferWriter output)
    {
        output.WriteEntityId(entityId);
        output.WriteByte((byte)animation);
        output.WriteEntityId(sinkerId);
    }
}
