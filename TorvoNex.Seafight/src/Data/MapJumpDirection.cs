namespace TorvoNex.Seafight.Data;

/// <summary>
/// Edge of the map a ship sails to in order to jump to the next map. None is used for equal cells.
/// </summary>
public enum MapJumpDirection
{
    None = 0,
    North,
    East,
    South,
    West
}
