namespace TorvoNex.Seafight.Enums;

/// <summary>
/// Kind of a ship preset: Battle presets fit every map, Atlantis presets only Atlantis maps.
/// </summary>
public enum PresetTypes
{
    Surface,
    Atlantis,
    Battle
}
