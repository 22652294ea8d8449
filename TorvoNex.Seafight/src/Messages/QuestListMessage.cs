using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Messages;
using TorvoNex.Core.Network;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Messages;

/// <summary>
/// Every quest the player can see; replaces the known list.
/// </summary>
public class QuestListMessage : BaseMessage, IMessage
{
    public static string MESSAGE_NAME => "QuestList";

    public List<QuestStub> quests { get; set; } = [];

    public override void Read(ByteBufferReader input) => quests = input.ReadList(r => r.ReadQuest());

    public override void Write(ByteBufferWriter output) => output.WriteList(quests, (w, q) => w.WriteQuest(q));
}
