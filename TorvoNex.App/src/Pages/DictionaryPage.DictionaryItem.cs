/*
 * Turns a non-empty group of catalog entries into ready-made display strings and values, using
 * static formatting helpers on DictionaryPage. Name, type and NPC flag come from the first entry,
 * while IDs, regions, spawn conditions and maps are merged across all entries with duplicates
 * removed.
 */
using System.Collections.Generic;
using System.Linq;
using TorvoNex.App.Managers;
using TorvoNex.Seafight.Data;
using Microsoft.UI.Xaml;

namespace TorvoNex.App.Pages;

public sealed class DictionaryItem
{
    /// <summary>
    /// Placeholder shown when no entry has any regions, spawn conditions or maps.
    /// </summary>
    private const string None = "—";

    public IReadOnlyList<NpcCatalog.Entry> Entries { get; }

    public bool IsAdmiral { get; }
    public string IdText { get; }
    public string Name { get; }
    public Visibility AdmiralVisibility => IsAdmiral ? Visibility.Visible : Visibility.Collapsed;
    public string AdmiralText { get; }
    public string AddToClientText { get; }

    /// <summary>
    /// Reads only the first entry, which the constructor also needs, so an empty list throws there.
    /// </summary>
    public bool IsNpc => Entries[0].IsNpc;
    public string TypeText { get; }
    public string RegionText { get; }
    public string HpText { get; }
    /// <summary>
    /// Falls back to -1 when no entry has hitpoints, so such items have the lowest maximum.
    /// </summary>
    public long MaxHp =>
        Entries.SelectMany(e => DictionaryPage.Hitpoints(e)).Select(v => v.Hp).DefaultIfEmpty(-1).Max();
    /// <summary>
    /// Falls back to long.MaxValue when no entry has hitpoints, so such items have the highest
    /// minimum.
    /// </summary>
    public long MinHp =>
        Entries.SelectMany(e => DictionaryPage.Hitpoints(e)).Select(v => v.Hp).DefaultIfEmpty(long.MaxValue).Min();
    public string HpTooltip { get; }
    public string VoodooText { get; }
    public string BoardingText { get; }
    public string SpawnText { get; }
    public string MapsText { get; }

    public DictionaryItem(IReadOnlyList<NpcCatalog.Entry> entries, System.Func<NpcCatalog.Entry, string> nameOf)
    {
        Entries = entries;
        var first = entries[0];
        // Entry IDs 7, 3, 7 give "3, 7".
        IdText = string.Join(", ", entries.Select(e => e.Id).Distinct().OrderBy(id => id));
        Name = nameOf(first);
        TypeText = DictionaryPage.TypeName(first.Type);
        var regions = entries.SelectMany(e => e.Regions).Distinct().ToList();
        RegionText = regions.Count > 0 ? string.Join(", ", regions.Select(DictionaryPage.RegionName)) : None;
        (HpText, var hpTip) = DictionaryPage.HitpointsText(entries);
        HpTooltip = hpTip!;
        VoodooText = DictionaryPage.RangeText(entries.Select(e => e.VoodooHp));
        BoardingText = DictionaryPage.RangeText(entries.Select(e => e.BoardingValue));
        // Entries without conditions are skipped, and each remaining entry's conditions are joined
        // with "; ". Identical strings are merged, so two entries with the same conditions produce
        // one group; groups are separated by " | ".
        var conds = entries.Where(e => e.SpawnConditions.Count > 0)
            .Select(e => string.Join("; ", e.SpawnConditions.Select(c => DictionaryPage.SpawnConditionText(c, nameOf))))
            .Distinct().ToList();
        SpawnText = conds.Count > 0 ? string.Join(" | ", conds) : None;
        var maps = entries.SelectMany(e => e.MapIds).Distinct().ToList();
        MapsText = maps.Count > 0 ? string.Join(", ", maps.Select(DictionaryPage.MapName)) : None;
        IsAdmiral = entries.Any(e => e.IsAdmiral);
        AdmiralText = LocalizationManager.GetString("Dictionary_Admiral", "Amiral");
        AddToClientText = LocalizationManager.GetString("Dictionary_AddToClient", "İstemciye Ekle");
    }
}
