namespace TorvoNex.Seafight.Enums;

/// <summary>
/// Captain mission perks. Each name builds the key captain-mission.perk.{name}; Invalid is
/// skipped.
/// </summary>
public enum CaptainPerkTypes
{
    Invalid
}
