namespace TorvoNex.Seafight.Enums.Items;

/// <summary>
/// Range action item in use. Only NONE is named by the code yet.
/// </summary>
public enum RangeActionItems
{
    NONE
}
