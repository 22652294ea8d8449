namespace TorvoNex.Seafight.Stubs;

/// <summary>
/// The player's level and guild, as sent when the player enters the game.
/// </summary>
public class UserInitInfoStub
{
    public int level { get; set; }
    /// <summary>Null when the player has no guild.</summary>
    public GuildIdStub? guildId { get; set; }
}
