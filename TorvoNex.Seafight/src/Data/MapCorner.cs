namespace TorvoNex.Seafight.Data;
/// <summary>
/// Represents the possible corners of a map.
/// </summary>
public class MapCorner
{
    /// <summary>
    /// Gets or sets the map id when going upwards.
    /// </summary>
    /// <remarks>
    /// The map going upwards actually is the one in the left.<para/>
    /// For example, map 1371 has the upper map 1375, which in the game, is in the left of 1371.
    /// </remarks>
    public int? UpperMapID { get; set; }

    /// <summary>
    /// Gets or sets the map id when going downwards.
    /// </summary>
    /// <remarks>
    /// The map going downwards actually is the one in the right.<para/>
    /// For example, map 1371 has the down map 1367, which in the game, is in the right of 1371.
    /// </remarks>
    public int? DownMapID { get; set; }

    /// <summary>
    /// Gets or sets the map id when going left.
    /// </summary>
    /// <remarks>
    /// The map going left actually is the one in the downwards.<para/>
    /// For example, map 1371 has the left map 1365, which in the game, is in the bottom of 1371.
    /// </remarks>
    public int? LeftMapID { get; set; }

    /// <summary>
    /// Gets or sets the map id when going right.
    /// </summary>
    /// <remarks>
    /// The map going right actually is the one in the upwards.<para/>
    /// For example, map 1371 has the right map 1361, which in the game, is in the top of 1371.
    /// </remarks>
    public int? RightMapID { get; set; }
}
