namespace TorvoNex.Seafight.Data;

/// <summary>
/// Outcome of MapPathfinder.FindPath: the maps of the route in order and one step per jump.
/// </summary>
public class MapPathResult
{
    public string StartMap { get; set; } = string.Empty;
    public string TargetMap { get; set; } = string.Empty;
    public bool Success { get; set; }
    public List<WorldMapEntry> PathEntries { get; set; } = [];
    public List<MapPathStep> Steps { get; set; } = [];
    /// <summary>The route's map names joined, e.g. "A → B → C".</summary>
    public string FormattedRoute => string.Join(" → ", PathEntries.Select(e => e.Name));
    public int TotalJumps => Steps.Count;
}
