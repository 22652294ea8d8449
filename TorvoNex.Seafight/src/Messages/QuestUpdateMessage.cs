using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Messages;
using TorvoNex.Core.Network;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Messages;

/// <summary>
/// The new state of one quest; also the server's reply to an accept, redeem or quit request.
/// </summary>
public class QuestUpdateMessage : BaseMessage, IMessage
{
    public static string MESSAGE_NAME => "QuestUpdate";

    public QuestStub quest { get; set; } = new();

    public override void Read(ByteBufferReader input) => quest = input.ReadQuest();

    public override void Write(ByteBufferWriter output) => output.WriteQuest(quest);
}
