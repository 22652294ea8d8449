using System.Globalization;
using TorvoNex.Seafight.Stubs;
using TorvoNex.Seafight.Enums;

namespace TorvoNex.Seafight.Data;

/// <summary>
/// Decoded shape of a quest map condition's <c>values</c> array.
/// </summary>
public sealed record QuestMapConditionValues(int MapId)
{
    /// <summary>
    /// Parse a quest map condition (values[0] numeric or values[2] as map_id). Returns null when
    /// <see cref="QuestConditionStub.type"/> is not <see cref="QuestConditionTypeIDs.MAP"/> or values are missing/invalid.
    /// </summary>
    public static QuestMapConditionValues? Parse(QuestConditionStub condition)
    {
        if (condition.type != QuestConditionTypeIDs.MAP) return null;

        string[]? values = condition.values;
        if (values == null || values.Length == 0) return null;

        // A positive values[0] wins; a zero, negative or non-numeric values[0] falls through to
        // values[2].
        if (int.TryParse(values[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int legacyId) && legacyId > 0)
            return new QuestMapConditionValues(legacyId);

        // values[2] is read only when at least three entries exist; a non-positive id there yields
        // null.
        if (values.Length >= 3 &&
            int.TryParse(values[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int mapId) &&
            mapId > 0)
        {
            return new QuestMapConditionValues(mapId);
        }

        return null;
    }
};
