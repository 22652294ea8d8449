namespace TorvoNex.Seafight.Enums.Items;

/// <summary>
/// Gunpowder action item in use. Only NONE is named by the code yet.
/// </summary>
public enum GunpowderActionItems
{
    NONE
}
