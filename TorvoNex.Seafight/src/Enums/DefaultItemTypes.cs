namespace TorvoNex.Seafight.Enums;

/// <summary>
/// Category part of a <see cref="Stubs.DefaultItemKey"/>. NONE is zero, so the default key
/// (NONE, 0) means "no item".
/// </summary>
public enum DefaultItemTypes
{
    NONE = 0
}
