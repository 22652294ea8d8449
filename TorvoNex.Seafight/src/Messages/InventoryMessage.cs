using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Messages;
using TorvoNex.Core.Network;

namespace TorvoNex.Seafight.Messages;

/// <summary>
/// Item amounts of the player's inventory. The category is the server's category string (an
/// InventoryItemTypes name); an amount of 0 means the item is gone.
/// </summary>
public class InventoryMessage : BaseMessage, IMessage
{
    public static string MESSAGE_NAME => "Inventory";

    public List<(string category, int itemId, long amount)> items { get; set; } = [];

    public override void Read(ByteBufferReader input)
        => items = input.ReadList(r => (r.ReadString(), r.ReadInt(), r.ReadLong()));

    public override void Write(ByteBufferWriter output)
        => output.WriteList(items, (w, i) => { w.WriteString(i.category); w.WriteInt(i.itemId); w.WriteLong(i.amount); });
}
