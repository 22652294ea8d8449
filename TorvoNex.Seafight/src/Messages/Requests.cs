using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Messages;
using TorvoNex.Core.Network;

namespace TorvoNex.Seafight.Messages;

/// <summary>
/// A request about one quest, sent for the game client to pass on to the server.
/// </summary>
public abstract class QuestRequestMessage : BaseMessage
{
    public int questId { get; set; }

    public override void Read(ByteBufferReader input) => questId = input.ReadInt();

    public override void Write(ByteBufferWriter output) => output.WriteInt(questId);
}

public class QuestAcceptRequest : QuestRequestMessage, IMessage
{
    public static string MESSAGE_NAME => "QuestAccept";
}

public class QuestRedeemRequest : QuestRequestMessage, IMessage
{
    public static string MESSAGE_NAME => "QuestRedeem";
}

public class QuestQuitRequest : QuestRequestMessage, IMessage
{
    public static string MESSAGE_NAME => "QuestQuit";
}

/// <summary>
/// Sail the ship to a position on the current map.
/// </summary>
public class MoveRequest : BaseMessage, IMessage
{
    public static string MESSAGE_NAME => "Move";

    public short x { get; set; }
    public short y { get; set; }

    public override void Read(ByteBufferReader input)
    {
        x = input.ReadShort();
        y = input.ReadShort();
    }

    public override void Write(ByteBufferWriter output)
    {
        output.WriteShort(x);
        output.WriteShort(y);
    }
}

/// <summary>
/// Jump from the edge the ship is at to the neighbouring map behind it.
/// </summary>
public class JumpRequest : BaseMessage, IMessage
{
    public static string MESSAGE_NAME => "Jump";

    public override void Read(ByteBufferReader input) { }

    public override void Write(ByteBufferWriter output) { }
}

/// <summary>
/// Switch the ship to one of the player's presets.
/// </summary>
public class ChangePresetRequest : BaseMessage, IMessage
{
    public static string MESSAGE_NAME => "ChangePreset";

    public long presetId { get; set; }

    public override void Read(ByteBufferReader input) => presetId = input.ReadLong();

    public override void Write(ByteBufferWriter output) => output.WriteLong(presetId);
}
