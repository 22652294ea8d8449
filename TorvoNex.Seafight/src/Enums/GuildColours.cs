namespace TorvoNex.Seafight.Enums;

/// <summary>
/// Relation of another guild to the player's guild.
/// </summary>
public enum GuildColours
{
    Neutral,
    Friendly,
    Enemy,
    NAP,
    Custom
}
