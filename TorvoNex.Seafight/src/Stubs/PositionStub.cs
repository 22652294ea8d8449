namespace TorvoNex.Seafight.Stubs;

/// <summary>
/// A point on a map or on the world grid.
/// </summary>
public class PositionStub
{
    public PositionStub(short x, short y)
    {
        this.x = x;
        this.y = y;
    }

    public short x { get; set; }
    public short y { get; set; }
}
