/*
 * Parses item quest conditions into progress counts, an item ID and type, plus an NPC ID for
 * deliveries. Possession and equipped conditions use a fixed four-slot layout, while DELIVERITEM
 * flattens all its strings into one token list. Both paths return null on any missing, unparseable
 * or negative field.
 */
using System.Globalization;

using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Data;

public sealed record QuestItemConditionValues(
    long Current,
    long Required,
    int ItemId,
    InventoryItemTypes ItemType,
    int? NpcId)
{
    private static readonly char[] TargetSeparators = [',', ';', ' ', '\t', '[', ']'];

    public static QuestItemConditionValues? Parse(QuestConditionStub condition)
    {
        // Delivery is handled first because its layout differs and it is not one of the two types
        // tested below.
        if (condition.type == QuestConditionTypeIDs.DELIVERITEM)
            return ParseDeliverItem(condition.values);

        var values = condition.values;
        if (condition.type is not QuestConditionTypeIDs.ITEMPOSSESION and not QuestConditionTypeIDs.ITEMEQUIPPED
            || values == null
            || values.Length != 4)
        {
            return null;
        }

        // The slot order is current, required, item type name, item ID. Enum.IsDefined rejects
        // numeric strings such as "999" that Enum.TryParse accepts even without a matching member.
        if (!int.TryParse(values[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out var itemId)
            || itemId <= 0
            || !long.TryParse(values[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var current)
            || current < 0L
            || !long.TryParse(values[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var required)
            || required < 0L
            || !Enum.TryParse(values[2], true, out InventoryItemTypes itemType)
            || !Enum.IsDefined(itemType))
        {
            return null;
        }

        return new QuestItemConditionValues(current, required, itemId, itemType, null);
    }

    private static QuestItemConditionValues? ParseDeliverItem(string[]? values)
    {
        // Splitting every string lets the fields arrive in any grouping. For example,
        // {"[55,900]","1","5"} yields NPC 55, item 900, current 1 and required 5. A null array or
        // null strings simply add no tokens.
        var tokens = (values ?? [])
            .SelectMany(value => (value ?? string.Empty).Split(TargetSeparators, StringSplitOptions.RemoveEmptyEntries))
            .ToArray();

        if (tokens.Length < 4
            || !int.TryParse(tokens[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var npcId)
            || !int.TryParse(tokens[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var itemId)
            || itemId <= 0
            || !long.TryParse(tokens[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var current)
            || current < 0L
            || !long.TryParse(tokens[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out var required)
            || required < 0L)
        {
            return null;
        }

        // A fifth token naming a defined type is optional. If it is absent or invalid, the type
        // falls back to Default.
        var itemType = tokens.Length > 4 && Enum.TryParse(tokens[4], true, out InventoryItemTypes parsedType) && Enum.IsDefined(parsedType)
            ? parsedType
            : InventoryItemTypes.Default;

        // A zero or negative NPC ID still parses but is stored as null.
        return new QuestItemConditionValues(current, required, itemId, itemType, npcId > 0 ? npcId : null);
    }
}
