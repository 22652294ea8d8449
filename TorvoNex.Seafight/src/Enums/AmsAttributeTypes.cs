namespace TorvoNex.Seafight.Enums;

/// <summary>
/// AMS attributes of a player. No member is named by the code yet.
/// </summary>
public enum AmsAttributeTypes
{
}
