namespace TorvoNex.Seafight.Stubs;

/// <summary>
/// A server text id and the %N parameters to fill into its translation.
/// </summary>
public class ResourceIdStub
{
    public string resourceId { get; set; } = string.Empty;
    public string[] values { get; set; } = [];
}
