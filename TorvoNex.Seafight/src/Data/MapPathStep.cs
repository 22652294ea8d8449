namespace TorvoNex.Seafight.Data;

/// <summary>
/// One jump of a route: from a map to its neighbour, through the edge at TargetEdgeCoordinates.
/// </summary>
public class MapPathStep
{
    public WorldMapEntry FromMap { get; set; } = null!;
    public WorldMapEntry ToMap { get; set; } = null!;
    public MapJumpDirection Direction { get; set; }
    public (short X, short Y) TargetEdgeCoordinates { get; set; }
}
