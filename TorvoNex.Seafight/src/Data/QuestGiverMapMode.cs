namespace TorvoNex.Seafight.Data;

/// <summary>
/// How the map of a quest giver is chosen: found automatically, the Divine Haven, or the entry's
/// TargetMapId (Manual). AutoFind is zero, the mode of a new entry.
/// </summary>
public enum QuestGiverMapMode
{
    AutoFind,
    DivineHaven,
    Manual
}
