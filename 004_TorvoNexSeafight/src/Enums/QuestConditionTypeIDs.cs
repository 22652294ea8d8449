namespace TorvoNex.Seafight.Enums;

/// <summary>
/// Type of a quest condition; it selects the parser of the condition's values.
/// ITEMPOSSESION keeps the spelling the code uses.
/// </summary>
public enum QuestConditionTypeIDs
{
    KILLMONSTER,
    KILLSPECIFICMONSTER,
    BOX,
    NPCDAMAGE,
    DELIVERITEM,
    ITEMPOSSESION,
    ITEMEQUIPPED,
    MAP
}
