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
    MAP,
    CheckMaliciousActionNPC,
    CheckMaliciousActionDamageNPC,
    CharacterDied,
    ReachPosition,
    FindLocation,
    VisitMarker,
    // The quests view's names for the condition types above.
    KillMonster = KILLMONSTER,
    KillMonsters = KILLSPECIFICMONSTER,
    DeliverItems = DELIVERITEM,
    EquipItem = ITEMEQUIPPED
}
