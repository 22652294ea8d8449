namespace TorvoNex.Seafight.Enums;

/// <summary>
/// Status effect a hit inflicted. No member is named by the code yet.
/// </summary>
public enum HitEffects
{
}
