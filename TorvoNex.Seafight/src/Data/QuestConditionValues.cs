/*
 * Turns a raw quest condition into numbers for kill, specific-kill, box and NPC-damage types. The
 * first two strings are current and required progress, and every later string is a list of target
 * IDs. Any malformed part makes Parse return null rather than a partial result.
 */
using System.Globalization;

using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Data;

public sealed record QuestConditionValues(
    long Current,
    long Required,
    IReadOnlyList<int> TargetIds)
{
    public static QuestConditionValues? Parse(QuestConditionStub condition)
    {
        // Other condition types carry no target list and yield null.
        var supportsTargetList = condition.type is QuestConditionTypeIDs.KILLMONSTER
            or QuestConditionTypeIDs.KILLSPECIFICMONSTER
            or QuestConditionTypeIDs.BOX
            or QuestConditionTypeIDs.NPCDAMAGE;

        if (!supportsTargetList)
            return null;

        var values = condition.values;
        if (values == null
            || values.Length < 3
            || !long.TryParse(values[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var current)
            || !long.TryParse(values[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var required)
            || current < 0L
            || required < 0L)
        {
            return null;
        }

        var targetIds = new List<int>();
        // Each trailing string may hold several IDs. For example, {"3","10","[101, 102]","102"}
        // gives Current 3, Required 10 and TargetIds [101, 102], with the repeated 102 dropped and
        // first-seen order kept.
        foreach (var targetText in values.Skip(2))
        {
            if (string.IsNullOrWhiteSpace(targetText))
                return null;

            var tokens = targetText.Split(new[] { ',', ';', ' ', '\t', '[', ']' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var token in tokens)
            {
                // A false target is worse than an unavailable lock. Reject invalid entries as a whole.
                if (!int.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out var targetId)
                    || targetId <= 0)
                {
                    return null;
                }

                if (!targetIds.Contains(targetId))
                    targetIds.Add(targetId);
            }
        }

        // Strings made only of separators, such as "[]", add no IDs, so if nothing else does
        // either the result is null.
        return targetIds.Count > 0
            ? new QuestConditionValues(current, required, targetIds.ToArray())
            : null;
    }
}
