/*
 * Carries two tables: the player's guild relations, and for each map id the island owner and a
 * guild-bonus flag. The format has no field tags, so Read and Write must handle the fields in the
 * same order.
 */
using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Messages;
using TorvoNex.Core.Network;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Messages;

/// <summary>
/// The guild relations of the player's guild and the guild owning each map's island; replaces
/// both tables.
/// </summary>
public class GuildDataMessage : BaseMessage, IMessage
{
    public static string MESSAGE_NAME => "GuildData";

    public List<GuildRelationStub> relations { get; set; } = [];
    public List<(short mapId, GuildIslandStub island, bool hasGuildBonus)> islands { get; set; } = [];

    public override void Read(ByteBufferReader input)
    {
        // Each relation is a guild id, then a colour byte, then a diplomacy state byte. A guild id
        // of 0 reads back as null.
        relations = input.ReadList(r => new GuildRelationStub { guildId = r.ReadGuildId(), colour = (GuildColours)r.ReadByte(), state = (DiplomacyStates)r.ReadByte() });
        // Tuple elements are read left to right, so the map id short comes before the tag, the
        // guild id and the bonus flag.
        islands = input.ReadList(r => (r.ReadShort(), new GuildIslandStub { tag = r.ReadString(), guildId = r.ReadGuildId() }, r.ReadBool()));
    }

    public override void Write(ByteBufferWriter output)
    {
        output.WriteList(relations, (w, g) => { w.WriteGuildId(g.guildId); w.WriteByte((byte)g.colour); w.WriteByte((byte)g.state); });
        // An island with no guild is written as 0, which ReadGuildId turns back into null.
        output.WriteList(islands, (w, i) => { w.WriteShort(i.mapId); w.WriteString(i.island.tag); w.WriteGuildId(i.island.guildId); w.WriteBool(i.hasGuildBonus); });
    }
}
