namespace TorvoNex.Seafight.Stubs;

/// <summary>
/// Identifies one entity on the map; its id keys the fight history.
/// </summary>
public class EntityIdStub
{
    public long entityId { get; set; }
}
