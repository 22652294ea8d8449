using TorvoNex.Seafight.Enums;

namespace TorvoNex.Seafight.Stubs;

/// <summary>
/// The relation the player's guild holds with another guild.
/// </summary>
public class GuildRelationStub
{
    public GuildIdStub? guildId { get; set; }
    public GuildColours colour { get; set; }
    public DiplomacyStates state { get; set; }
}
