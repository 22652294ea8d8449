using TorvoNex.Seafight.Enums.Items;

namespace TorvoNex.Seafight.Data;
/// <summary>
/// Represents a map entry used when navigating raid areas.
/// </summary>
public class RaidMapEntry
{
    /// <summary>
    /// Gets the map identifier.
    /// </summary>
    public short MapId { get; init; }

    /// <summary>
    /// Gets the visible map's name.
    /// </summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// Gets the item identifier required to use the teleport in the map, if required.
    /// </summary>
    public RaidMapActionItems Item { get; init; }

    /// <summary>
    /// Gets the minimum level for which the map is accessible.
    /// </summary>
    public int MinLevel { get; init; }

    /// <summary>
    /// Gets the maximum level for which the map is accessible.
    /// </summary>
    public int MaxLevel { get; init; }

    /// <summary>
    /// Checks if a level is allowed to visit this map.
    /// </summary>
    public bool IsLevelAllowed(int level)
      => level >= MinLevel && level <= MaxLevel;
}
