namespace TorvoNex.Seafight.Enums;

/// <summary>
/// Inventory categories. The names are the server's category strings: quest item conditions parse
/// them with Enum.TryParse (ignoring case), and translation keys are built from them.
/// Default is the fallback category of a delivery condition.
/// </summary>
public enum InventoryItemTypes
{
    Default,
    ACTIONITEMS,
    NONPERISHABLE,
    BALLS,
    HARPOONS,
    TORPEDOES,
    QUESTITEMS,
    BONUSMAPS,
    BADGES,
    BOOSTER,
    TROPHY,
    SKILLPOINTS,
    PROPELLERS,
    POINTS,
    GEMS,
    CRAFTCOMPONENTS,
    CRAFTRECIPES,
    CREW,
    PIRATES,
    CANNONS,
    CURRENCY,
    PETS,
    SAILS,
    BUFFS,
    PLAYERTITLES,
    SHIPDESIGNS,
    EXTENSIONS,
    GEMCRAFTINGMATERIALS,
    PRESET,
    SHOP_PACKAGES,
    TOKENS,
    STATEPUZZLEPARTS,
    LAUNCHERS,
    CORES,
    PREMIUM,
    SUBSCRIPTION,
    WebTube,
    SpinningWheel
}
