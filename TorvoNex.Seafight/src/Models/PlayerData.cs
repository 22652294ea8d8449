using System.Collections.Concurrent;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Models;

/// <summary>
/// The player's ship as the game client last reported it. Written by the Client from the server's
/// messages; lists are replaced, not changed, so readers can enumerate them on any thread.
/// </summary>
public class PlayerData
{
    /// <summary>The ship's entity id, which tells the player's own hits apart.</summary>
    public long EntityId { get; set; }
    public string? Name { get; set; }
    public UserInitInfoStub? UserInitInfo { get; set; }
    public int MapId { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public bool IsRepairing { get; set; }
    public bool IsSunk { get; set; }
    public ShipPointStub MaxShipPoints { get; set; } = new();
    public ShipPointStub CurrentShipPoints { get; set; } = new();
    /// <summary>Current hit points as a percentage of the maximum; 0 while the maximum is unknown.</summary>
    public double HpPercentage => MaxShipPoints.hitpoint > 0 ? CurrentShipPoints.hitpoint * 100.0 / MaxShipPoints.hitpoint : 0;
    public ConcurrentDictionary<AmsAttributeTypes, double> AmsValues { get; } = new();
    public ConcurrentDictionary<AmsAttributeTypes, double> AmsPermanentValues { get; } = new();
    public List<NamedPresetStub> Presets { get; set; } = [];
    public NamedPresetStub? ActivePreset { get; set; }
}
