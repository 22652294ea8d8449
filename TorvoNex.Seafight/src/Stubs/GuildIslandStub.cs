namespace TorvoNex.Seafight.Stubs;

/// <summary>
/// The guild owning the island of a map, and its tag.
/// </summary>
public class GuildIslandStub
{
    public string tag { get; set; } = string.Empty;
    public GuildIdStub? guildId { get; set; }
}
