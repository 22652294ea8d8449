using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Messages.Custom;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Data;

public class WorldMapEntry
{
    public int Row { get; set; }
    public int Column { get; set; }
    public string Name { get; set; } = "";
    public string Region { get; set; } = "";

    public bool IsSafeHaven { get; set; }
    public bool IsAtlantis { get; set; }
    public bool IsRagnarok { get; set; }
    /// <summary>
    /// Exact, case-sensitive region match, so safe havens placed in Aanuun's Ward, such as Port
    /// Failure, also count.
    /// </summary>
    public bool IsDivineHaven => Region is "Aanuun's Ward" || Name == DeepHavenArrival;

    public static readonly string DeepHavenArrival = "DH-1";
    
    public string Badge { get; set; } = "";

    public PositionStub? IslandPosition { get; set; }
    public double IslandScale { get; set; } = 1.0;
}
