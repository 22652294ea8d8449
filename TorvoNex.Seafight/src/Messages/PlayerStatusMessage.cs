using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Messages;
using TorvoNex.Core.Network;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Messages;

/// <summary>
/// A change of the player's ship: position, current ship points, repair and sunk state and the
/// active preset.
/// </summary>
public class PlayerStatusMessage : BaseMessage, IMessage
{
    public static string MESSAGE_NAME => "PlayerStatus";

    public PositionStub position { get; set; } = new(0, 0);
    public ShipPointStub pointCurrent { get; set; } = new();
    public bool isRepairing { get; set; }
    public bool isSunk { get; set; }
    /// <summary>0 when no preset is active.</summary>
    public long activePresetId { get; set; }

    public override void Read(ByteBufferReader input)
    {
        position = input.ReadPosition();
        pointCurrent = input.ReadPoints();
        isRepairing = input.ReadBool();
        isSunk = input.ReadBool();
        activePresetId = input.ReadLong();
    }

    public override void Write(ByteBufferWriter output)
    {
        output.WritePosition(position);
        output.WritePoints(pointCurrent);
        output.WriteBool(isRepairing);
        output.WriteBool(isSunk);
        output.WriteLong(activePresetId);
    }
}
