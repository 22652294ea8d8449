/*
 * Tells which map the ship entered: a short map id followed by a description string. Write emits
 * them in the same order, so an encoded message reads back unchanged.
 */
using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Messages;
using TorvoNex.Core.Network;

namespace TorvoNex.Seafight.Messages;

/// <summary>
/// The map the player's ship has entered.
/// </summary>
public class MapInitMessage : BaseMessage, IMessage
{
    public static string MESSAGE_NAME => "MapInit";

    public short mapId { get; set; }
    public string description { get; set; } = string.Empty;

    public override void Read(ByteBufferReader input)
    {
        mapId = input.ReadShort();
        description = input.ReadString();
    }

    public override void Write(ByteBufferWriter output)
    {
        output.WriteShort(mapId);
        output.WriteString(description);
    }
}
