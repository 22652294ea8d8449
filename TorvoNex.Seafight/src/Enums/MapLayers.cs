namespace TorvoNex.Seafight.Enums;

/// <summary>
/// Plane a map lies on. Surface is the fallback of WorldMapDefinitions.GetLayer. The dashboard's
/// target layers (top, middle = torpedo layer, bottom) are these planes.
/// </summary>
public enum MapLayers
{
    Surface,
    Atlantis,
    Ragnarok
}
