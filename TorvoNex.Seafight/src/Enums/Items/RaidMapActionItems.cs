namespace TorvoNex.Seafight.Enums.Items;

/// <summary>
/// Raid tickets. A value is the ticket's action-item id: WorldMapDefinitions turns it into the
/// required item of the raid's map cell, so it must be above zero and fit a short, or the map
/// would stop demanding the ticket. The server's ids are not in the source tree; these values
/// are positional placeholders until they are known.
/// </summary>
public enum RaidMapActionItems
{
    LIGHT = 1,
    BEHEMOTH,
    COMMONWEALTH,
    HAI_YAN,
    KALYTRON
}
