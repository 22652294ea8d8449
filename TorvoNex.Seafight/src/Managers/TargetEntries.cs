using TorvoNex.Seafight.Enums;

namespace TorvoNex.Seafight.Managers;

/// <summary>
/// A monster to hunt on one sea layer, with the harpoon (null = default) and the preset (null = no
/// switch) to use.
/// </summary>
public class MonsterTargetEntry
{
    public int MonsterId { get; set; }
    public MapLayers Layer { get; set; }
    public string? MonsterName { get; set; }
    public int Priority { get; set; }
    public short? HarpoonId { get; set; }
    public long? PresetId { get; set; }
    public bool IsActive { get; set; }
}

/// <summary>
/// An NPC to attack, with one torpedo id per open torpedo slot; 0 or null keeps the fitted
/// torpedo.
/// </summary>
public class NpcTargetEntry
{
    public short NpcId { get; set; }
    public short[]? TorpedoIds { get; set; }
}

/// <summary>
/// What a shortcut does. The order is the order the shortcut dialog lists them in.
/// </summary>
public enum ShortcutActionType
{
    ApplyPreset
}

/// <summary>
/// A keyboard shortcut: the key, the action and, for ApplyPreset, the preset.
/// </summary>
public class ShortcutEntry
{
    public int VirtualKeyCode { get; set; }
    public string KeyDisplay { get; set; } = string.Empty;
    public ShortcutActionType ActionType { get; set; }
    public long? PresetId { get; set; }
    public string? PresetName { get; set; }
    public bool IsEnabled { get; set; }
    public string Name { get; set; } = string.Empty;
}
