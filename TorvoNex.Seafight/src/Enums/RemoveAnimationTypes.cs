namespace TorvoNex.Seafight.Enums;

/// <summary>
/// How an entity left the screen. EXPLODE counts as a sinking, TRANSFORM as a transformation;
/// any other value means the entity left sight.
/// </summary>
public enum RemoveAnimationTypes
{
    EXPLODE,
    TRANSFORM
}
