namespace TorvoNex.Seafight.Enums;

/// <summary>
/// Diplomacy state of another guild towards the player's guild, under the role names the
/// dashboard's diplomacy import reads.
/// </summary>
public enum DiplomacyStates
{
    Neutral,
    Peaceful,
    Aggressor,
    AggressorStrong,
    WarStateSimple,
    WarStateStrong,
    StateCustom1,
    StateCustom2
}
