namespace TorvoNex.Seafight.Enums;

/// <summary>
/// Holds the zone enum; a static class so WorldMapDefinitions can import it with using static.
/// </summary>
public static class MapZonesTypes
{
    /// <summary>
    /// Informational zone of a static map cell. The map rules (IsSafeHaven, IsAtlantis,
    /// IsDivineHaven) do not consult it.
    /// </summary>
    public enum MapZones
    {
        Dungeon1,
        Dungeon2,
        Dungeon3,
        Atlantis,
        DivineHaven,
        SafeHaven,
        PvP,
        Raid,
        Sirendell
    }
}
