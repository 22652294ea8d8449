/*
 * Tests the three parsers that read a quest condition's string values. QuestConditionValues reads
 * current, required and target ids. QuestItemConditionValues reads counts, item id, inventory
 * category and an optional extra number. QuestMapConditionValues reads a map id. Good arrays must
 * parse, and each listed malformed array must give null rather than throw.
 */
using TorvoNex.Seafight.Data;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Stubs;
using Xunit;

namespace TorvoNex.Seafight.Tests;

public class QuestConditionTests
{
    /// <summary>
    /// Because values is a nullable params array, C(type, null) passes a null array instead of an
    /// array holding null.
    /// </summary>
    private static QuestConditionStub C(QuestConditionTypeIDs type, params string[]? values) => new() { type = type, values = values };

    [Fact]
    public void ParsesGoodValueArrays()
    {
        // "3" and "10" are current and required, and the rest are target tokens. A bracketed list
        // may use commas or semicolons, and repeats are dropped. So [12, 7;12] and 9 give 12, 7, 9
        // in first-seen order.
        var kill = QuestConditionValues.Parse(C(QuestConditionTypeIDs.KILLMONSTER, "3", "10", "[12, 7;12]", "9"))!;
        Assert.Equal((3L, 10L), (kill.Current, kill.Required));
        Assert.Equal([12, 7, 9], kill.TargetIds);

        // Tokens are current, required, category name and item id. The lower-case name "balls"
        // maps to BALLS, and with no extra number the last field is null.
        var owned = QuestItemConditionValues.Parse(C(QuestConditionTypeIDs.ITEMPOSSESION, "1", "5", "balls", "301"));
        Assert.Equal(new QuestItemConditionValues(1, 5, 301, InventoryItemTypes.BALLS, null), owned);

        // The bracketed pair splits: its second number, 301, is the item id and its first, 5,
        // fills the last field. The category defaults to Default.
        var delivery = QuestItemConditionValues.Parse(C(QuestConditionTypeIDs.DELIVERITEM, "[5,301]", "0", "3"));
        Assert.Equal(new QuestItemConditionValues(0, 3, 301, InventoryItemTypes.Default, 5), delivery);
        // In the five-token form, 301 is the item id, 1 and 2 are the counts and "questitems" the
        // category. The leading "0" is not part of the result.
        var typed = QuestItemConditionValues.Parse(C(QuestConditionTypeIDs.DELIVERITEM, "0", "301", "1", "2", "questitems"));
        Assert.Equal(new QuestItemConditionValues(1, 2, 301, InventoryItemTypes.QUESTITEMS, null), typed);

        Assert.Equal(42, QuestMapConditionValues.Parse(C(QuestConditionTypeIDs.MAP, "42"))!.MapId);
        // With three values, the third is the map id. The unparsable middle "x" does not stop the
        // parse.
        Assert.Equal(77, QuestMapConditionValues.Parse(C(QuestConditionTypeIDs.MAP, "0", "x", "77"))!.MapId);
    }

    /// <summary>
    /// Every row here must make QuestConditionValues.Parse return null. MAP is refused even with
    /// three values, because that type carries no targets.
    /// </summary>
    public static TheoryData<QuestConditionStub> BadTargetConditions => new()
    {
        C(QuestConditionTypeIDs.MAP, "1", "2", "3"),              // type carries no targets
        C(QuestConditionTypeIDs.BOX, "1", "2"),                   // no target list
        C(QuestConditionTypeIDs.BOX, null),
        C(QuestConditionTypeIDs.NPCDAMAGE, "-1", "2", "3"),       // negative count
        C(QuestConditionTypeIDs.KILLSPECIFICMONSTER, "1", "2", "3", " "), // blank target
        C(QuestConditionTypeIDs.KILLMONSTER, "1", "2", "[3, x]"), // bad id
        C(QuestConditionTypeIDs.KILLMONSTER, "1", "2", "0"),      // id must be positive
        C(QuestConditionTypeIDs.KILLMONSTER, "1", "2", "[]"),     // empty target set
    };

    [Theory, MemberData(nameof(BadTargetConditions))]
    public void TargetValues_RejectMalformed(QuestConditionStub condition) => Assert.Null(QuestConditionValues.Parse(condition));

    /// <summary>
    /// Every row here must make QuestItemConditionValues.Parse return null. The category must be a
    /// known name, and a bare number is refused as a category.
    /// </summary>
    public static TheoryData<QuestConditionStub> BadItemConditions => new()
    {
        C(QuestConditionTypeIDs.ITEMEQUIPPED, "1", "5", "balls"),        // three values
        C(QuestConditionTypeIDs.ITEMEQUIPPED, "1", "5", "nothing", "3"), // unknown category
        C(QuestConditionTypeIDs.ITEMEQUIPPED, "1", "5", "999", "3"),     // number that names no category
        C(QuestConditionTypeIDs.ITEMPOSSESION, "1", "5", "balls", "0"),  // item id must be positive
        C(QuestConditionTypeIDs.KILLMONSTER, "1", "5", "balls", "3"),    // not an item condition
        C(QuestConditionTypeIDs.DELIVERITEM, "5", "301", "0"),           // fewer than four tokens
        C(QuestConditionTypeIDs.DELIVERITEM, "5", "0", "0", "1"),        // item id must be positive
    };

    [Theory, MemberData(nameof(BadItemConditions))]
    public void ItemValues_RejectMalformed(QuestConditionStub condition) => Assert.Null(QuestItemConditionValues.Parse(condition));

    /// <summary>
    /// A single value is rejected for a non-map type. For MAP, an empty array, a non-number, a
    /// two-value array and a negative third value all give null.
    /// </summary>
    [Theory]
    [InlineData(QuestConditionTypeIDs.KILLMONSTER, new[] { "42" })]
    [InlineData(QuestConditionTypeIDs.MAP, new string[0])]
    [InlineData(QuestConditionTypeIDs.MAP, new[] { "abc" })]
    [InlineData(QuestConditionTypeIDs.MAP, new[] { "0", "1" })]
    [InlineData(QuestConditionTypeIDs.MAP, new[] { "0", "1", "-5" })]
    public void MapValues_RejectMalformed(QuestConditionTypeIDs type, string[] values)
        => Assert.Null(QuestMapConditionValues.Parse(C(type, values)));
}
