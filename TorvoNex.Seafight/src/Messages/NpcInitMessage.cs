/*
 * Describes one NPC on the current map: its entity id, its NPC type id, optional current ship
 * points, a route and an optional position. Each optional field is preceded by a presence flag,
 * and the route is a counted list of positions.
 */
using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Messages;
using TorvoNex.Core.Network;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Messages;

/// <summary>
/// An NPC appearing on, or updated on, the current map.
/// </summary>
public class NpcInitMessage : BaseMessage, IMessage
{
    public static string MESSAGE_NAME => "NpcInit";

    public EntityIdStub entityId { get; set; } = new();
    public short npcId { get; set; }
    /// <summary>Current hit and voodoo points; null when not sent.</summary>
    public ShipPointStub? pointCurrent { get; set; }
    public List<PositionStub> route { get; set; } = [];
    public PositionStub? position { get; set; }

    public override void Read(ByteBufferReader input)
    {
        entityId = input.ReadEntityId();
        npcId = input.ReadShort();
        pointCurrent = input.ReadOptional(r => r.ReadPoints());
        // An empty route is sent as a count of 0 and reads back as an empty list, never as null.
        route = input.ReadList(r => r.ReadPosition());
        // Reads as null when the presence flag is false.
        position = input.ReadOptional(r => r.ReadPosition());
    }

    public override void Write(ByteBufferWriter output)
    {
        output.WriteEntityId(entityId);
        output.WriteShort(npcId);
        output.WriteOptional(pointCurrent, (w, p) => w.WritePoints(p));
        output.WriteList(route, (w, p) => w.WritePosition(p));
        output.WriteOptional(position, (w, p) => w.WritePosition(p));
    }
}
