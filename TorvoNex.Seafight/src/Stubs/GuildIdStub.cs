namespace TorvoNex.Seafight.Stubs;

/// <summary>
/// Identifies a guild.
/// </summary>
public class GuildIdStub
{
    public long guildId { get; set; }

    public bool IsEqual(GuildIdStub? other) => other is not null && other.guildId == guildId;
}
