using TorvoNex.Seafight.Enums;

namespace TorvoNex.Seafight.Stubs;

/// <summary>
/// A ship preset of the player: its id, name and kind.
/// </summary>
public class NamedPresetStub
{
    public long presetId { get; set; }
    public string name { get; set; } = string.Empty;
    public PresetTypes presetType { get; set; }
}
