/*
 * Tests QuestAutomationEntry's JSON form and its change notifications. Settings must round-trip,
 * while runtime state (resolved maps, last completion time, status and derived flags) stays out of
 * the JSON. Legacy map names in old JSON are read back as ids. PropertyChanged must fire only on a
 * real change, along with the derived flags IsAutoFindTargetMap and IsDivineHavenTargetMap.
 */
using System.Text.Json;
using TorvoNex.Seafight.Data;
using Xunit;

namespace TorvoNex.Seafight.Tests;

public class QuestAutomationEntryTests
{
    /// <summary>
    /// Returns the live list the handler appends to, so later events keep adding to it. Callers
    /// clear it between checks.
    /// </summary>
    private static List<string?> Changes(QuestAutomationEntry entry)
    {
        var names = new List<string?>();
        entry.PropertyChanged += (_, e) => names.Add(e.PropertyName);
        return names;
    }

    [Fact]
    public void Json_RoundTripsSettingsAndSkipsRuntimeState()
    {
        var entry = new QuestAutomationEntry
        {
            QuestId = 12, QuestName = "Patrol", TargetMapId = 506, ExecutionMapId = 508,
            GiverMapMode = QuestGiverMapMode.Manual, TargetNpcId = 3, TargetNpcName = "Ahmet",
            PresetId = 99, IsDaily = false, IsEnabled = false, LastCompletedTime = DateTime.UtcNow,
        };

        string json = JsonSerializer.Serialize(entry);
        var copy = JsonSerializer.Deserialize<QuestAutomationEntry>(json)!;

        // Id is compared too, so the entry's identity survives serialization.
        Assert.Equal(
            (entry.Id, entry.QuestId, entry.QuestName, entry.TargetMapId, entry.ExecutionMapId, entry.GiverMapMode, entry.TargetNpcId, entry.TargetNpcName, entry.PresetId, entry.IsDaily, entry.IsEnabled),
            (copy.Id, copy.QuestId, copy.QuestName, copy.TargetMapId, copy.ExecutionMapId, copy.GiverMapMode, copy.TargetNpcId, copy.TargetNpcName, copy.PresetId, copy.IsDaily, copy.IsEnabled));
        // LastCompletedTime was set but comes back null, because it is never written.
        Assert.Null(copy.LastCompletedTime);
        // The surrounding quotes make the check match a whole property name, not a prefix such as
        // TargetMapId.
        foreach (string runtime in new[] { "\"TargetMap\"", "\"ExecutionMap\"", "LastCompletedTime", "Status", "\"State\"", "IsDivineHavenTargetMap" })
            Assert.DoesNotContain(runtime, json);
    }

    [Fact]
    public void Json_MapsLegacyMapNamesToIds()
    {
        // Legacy names are matched like MapPathfinder lookups, trimmed and case-insensitive,
        // giving 506 and 508.
        var entry = JsonSerializer.Deserialize<QuestAutomationEntry>(
            """{"Id":"a","TargetMap":"Castle's Ascent","ExecutionMap":" kingdom of frosthold "}""")!;
        Assert.Equal((506, (short?)508), (entry.TargetMapId, entry.ExecutionMapId));

        // An unknown name leaves the id as it was.
        var unknown = JsonSerializer.Deserialize<QuestAutomationEntry>("""{"TargetMapId":61,"TargetMap":"Nowhere"}""")!;
        Assert.Equal(61, unknown.TargetMapId);
    }

    [Fact]
    public void PropertyChanged_OnlyOnChange_IncludingDerivedFlags()
    {
        var entry = new QuestAutomationEntry();
        List<string?> changes = Changes(entry);

        // Assigning values equal to the defaults raises nothing. That shows the defaults are
        // QuestId 0, IsEnabled true and GiverMapMode AutoFind.
        entry.QuestId = 0;
        entry.IsEnabled = true;
        entry.GiverMapMode = QuestGiverMapMode.AutoFind;
        Assert.Empty(changes);

        entry.GiverMapMode = QuestGiverMapMode.Manual;
        // A mode change raises the mode first, then both derived flags in this order.
        Assert.Equal(["GiverMapMode", "IsAutoFindTargetMap", "IsDivineHavenTargetMap"], changes);

        changes.Clear();
        entry.TargetMapId = 501; // Kingdom of Naviette, in Aanuun's Ward
        // In Manual mode, a map change raises IsDivineHavenTargetMap. IsAutoFindTargetMap is not
        // raised, since the mode is unchanged.
        Assert.Equal(["TargetMapId", "IsDivineHavenTargetMap"], changes);
        Assert.True(entry.IsDivineHavenTargetMap);

        changes.Clear();
        // Status is a LocalizedText. When the new text equals the current StatusDescription, only
        // Status is raised. A different text adds StatusDescription after Status.
        entry.Status = new LocalizedText("k", entry.StatusDescription);
        Assert.Equal(["Status"], changes);
        entry.Status = new LocalizedText("k", "Running");
        Assert.Equal(["Status", "Status", "StatusDescription"], changes);
        Assert.Equal("Running", entry.StatusDescription);
    }

    [Theory]
    [InlineData(QuestGiverMapMode.AutoFind, 501, false)]
    [InlineData(QuestGiverMapMode.DivineHaven, 506, true)]
    [InlineData(QuestGiverMapMode.Manual, 506, false)]
    [InlineData(QuestGiverMapMode.Manual, 501, true)]
    public void IsDivineHavenTargetMap_LooksAtTheMapOnlyInManualMode(QuestGiverMapMode mode, short mapId, bool expected)
    {
        var entry = new QuestAutomationEntry { GiverMapMode = mode, TargetMapId = mapId };
        Assert.Equal(expected, entry.IsDivineHavenTargetMap);
        Assert.Equal(mode == QuestGiverMapMode.AutoFind, entry.IsAutoFindTargetMap);
    }
}
