namespace TorvoNex.Seafight.Enums;

/// <summary>
/// Attack animation played for a hit. No member is named by the code yet.
/// </summary>
public enum AttackAnimationTypes
{
}
