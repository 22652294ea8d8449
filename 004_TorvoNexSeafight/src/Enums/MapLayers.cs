namespace TorvoNex.Seafight.Enums;

/// <summary>
/// Plane a map lies on. Surface is the fallback of WorldMapDefinitions.GetLayer.
/// </summary>
public enum MapLayers
{
    Surface,
    Atlantis,
    Ragnarok
}
