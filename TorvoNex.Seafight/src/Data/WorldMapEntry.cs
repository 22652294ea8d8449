using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Data;
/// <summary>
/// Represents a placed island on the hub and its tile coordinates.
/// </summary>
public class WorldMapEntry
{
    /// <summary>
    /// Short label of the entry.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Row index in the grid.
    /// </summary>
    public int Row { get; set; }

    /// <summary>
    /// Column index in the grid.
    /// </summary>
    public int Column { get; set; }

    /// <summary>
    /// Region label (e.g. "Caribbean Sea").
    /// </summary>
    public string Region { get; set; } = string.Empty;

    /// <summary>
    /// Badge image slug.
    /// </summary>
    public string Badge { get; set; } = string.Empty;

    /// <summary>
    /// Whether this cell is a Safe Haven.
    /// </summary>
    public bool IsSafeHaven { get; set; }

    /// <summary>
    /// Whether this cell is a Ragnarok outpost.
    /// </summary>
    public bool IsRagnarok { get; set; }

    /// <summary>
    /// Whether this cell is a Divine Haven: any cell of the Aanuun's Ward region, or the Deep Haven
    /// arrival. Exact, case-sensitive region match, so safe havens placed in Aanuun's Ward, such as
    /// Port Failure, also count.
    /// </summary>
    public bool IsDivineHaven => Region is "Aanuun's Ward" || Name == DeepHavenArrival;

    /// <summary>
    /// Name of the Deep Haven arrival map.
    /// </summary>
    public static readonly string DeepHavenArrival = "DH-1";

    /// <summary>
    /// Whether this cell is the Atlantis portal.
    /// </summary>
    public bool IsAtlantis { get; set; }

    /// <summary>
    /// The grid position of the island image's anchor cell.
    /// </summary>
    public PositionStub? IslandPosition { get; set; }

    /// <summary>
    /// The scale of this cell's island; <c>1</c> by default.
    /// </summary>
    public double IslandScale { get; set; } = 1.0;
}
