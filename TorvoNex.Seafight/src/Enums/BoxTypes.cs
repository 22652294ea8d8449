namespace TorvoNex.Seafight.Enums;

/// <summary>
/// Bonus box type; its numeric value is the server's box type id used in translation keys.
/// No member is named by the code yet.
/// </summary>
public enum BoxTypes
{
}
