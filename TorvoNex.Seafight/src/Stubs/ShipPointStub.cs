namespace TorvoNex.Seafight.Stubs;

/// <summary>
/// Hit points and voodoo points, as a ship's state or as the damage of a hit.
/// </summary>
public class ShipPointStub
{
    public long hitpoint { get; set; }
    public long voodoo { get; set; }
}
