/*
 * Builds a searchable catalogue of NPCs and monsters from NpcCatalog. The constructor fills the
 * type bar, region combo and sort combo from static tag arrays, selects the first of each,
 * localizes the page and only then enables filtering. Every filter or search change runs
 * ApplyFilters, which filters the entries, merges those sharing a type and display name, sorts the
 * merged items and binds them to ResultsList. Display names come from the first connected client
 * that has loaded translations, or else from saved translations. The public static helpers format
 * hitpoints, value ranges, map names and spawn conditions as display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorvoNex.App.Managers;
using TorvoNex.Seafight.Data;
using TorvoNex.Seafight.Managers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace TorvoNex.App.Pages;

/// <summary>NPC &amp; canavar sözlüğü: tüm NPC/canavarları, canlarını, çıkma koşullarını ve haritalarını gösterir.</summary>
public sealed partial class DictionaryPage : Page
{
    /// <summary>
    /// Tag meaning "no type filter". ApplyFilters compares against it, and TypeName maps it to the
    /// "all" label.
    /// </summary>
    private const string AllTypes = "all";

    /// <summary>
    /// Apart from AllTypes, these tags are compared directly with Entry.Type, so they must match
    /// the catalog's type strings exactly. Visible text comes from TypeName.
    /// </summary>
    private static readonly string[] Types = [AllTypes, "NPC", "Atlantis NPC", "Ragnarok NPC", "Canavar"];
    /// <summary>
    /// The empty tag means "all regions". ApplyFilters skips the region filter when the tag's
    /// length is zero, and RegionName gives it its own label.
    /// </summary>
    private static readonly string[] Regions = [string.Empty, "Classic", "Commonwealth", "Fenghuang", "AlMahareen", "LostFleet", "Atlantis", "Ragnarok"];
    /// <summary>
    /// Keys read by the sort switch in ApplyFilters. Any key the switch does not know falls back to
    /// the name sort.
    /// </summary>
    private static readonly string[] Sorts = ["name", "hp_desc", "hp_asc", "id"];
    /// <summary>
    /// Loaded at most once, on the first GameNames call that finds no client with translations. The
    /// result is then reused by every instance of this page.
    /// </summary>
    private static readonly Lazy<TranslationManager> SavedTranslations = new(TranslationManager.LoadSaved);

    /// <summary>
    /// Setting the default selections in the constructor can raise the selection handlers.
    /// ApplyFilters returns early until this flag is true, so it does not run against
    /// half-initialised controls.
    /// </summary>
    private bool _ready;

    public DictionaryPage()
    {
        InitializeComponent();

        foreach (var type in Types)
            TypeBar.Items.Add(new SelectorBarItem { Tag = type });
        foreach (var region in Regions)
            RegionCombo.Items.Add(new ComboBoxItem { Tag = region });
        foreach (var sort in Sorts)
            SortCombo.Items.Add(new ComboBoxItem { Tag = sort });

        // The first entry of each array gives the defaults: all types, all regions, sort by name.
        TypeBar.SelectedItem = TypeBar.Items[0];
        RegionCombo.SelectedIndex = 0;
        SortCombo.SelectedIndex = 0;
        // Runs before _ready is set, so the selector items have text before the first list is
        // built.
        UpdateLocalization();

        _ready = true;
        ApplyFilters();
    }

    /// <summary>
    /// LanguageChanged is a static event, so the handler is removed on Unloaded. Otherwise the
    /// event would keep this page alive and keep updating it.
    /// </summary>
    private void Page_Loaded(object sender, RoutedEventArgs e) =>
        LocalizationManager.LanguageChanged += OnLanguageChanged;

    private void Page_Unloaded(object sender, RoutedEventArgs e) =>
        LocalizationManager.LanguageChanged -= OnLanguageChanged;

    /// <summary>
    /// Updates are queued on the page's DispatcherQueue, so control changes run on the UI thread
    /// whichever thread raises the event. Filters are re-applied because translated names affect
    /// search, grouping and sorting.
    /// </summary>
    private void OnLanguageChanged(object sender, EventArgs e) =>
        DispatcherQueue.TryEnqueue(() =>
        {
            UpdateLocalization();
            ApplyFilters();
        });

    private void UpdateLocalization()
    {
        HeaderTitle.Text = LocalizationManager.GetString("Dictionary_Title", "S\u00f6zl\u00fck");
        HeaderSubtitle.Text = LocalizationManager.GetString(
            "Dictionary_Subtitle",
            "Oyundaki NPC ve canavarlar: canlar\u0131, \u00e7\u0131kma ko\u015fullar\u0131 ve bulunduklar\u0131 haritalar.");
        SearchBox.PlaceholderText = LocalizationManager.GetString("Dictionary_SearchPlaceholder", "Ad veya ID ile ara...");
        AdmiralsOnlyCheck.Content = LocalizationManager.GetString("Dictionary_AdmiralsOnly", "Sadece Amiraller");
        BoardableOnlyCheck.Content = LocalizationManager.GetString("Dictionary_BoardableOnly", "Sadece Ele Ge\u00e7irilebilenler");
        SpawnConditionOnlyCheck.Content = LocalizationManager.GetString("Dictionary_SpawnConditionOnly", "Sadece Ko\u015fulla \u00c7\u0131kanlar");

        // Each item's text is derived from its Tag, so relabelling does not depend on the order of
        // the arrays.
        foreach (var item in TypeBar.Items)
            item.Text = TypeName((string)item.Tag);
        foreach (ComboBoxItem item in RegionCombo.Items)
            item.Content = RegionName((string)item.Tag);
        foreach (ComboBoxItem item in SortCombo.Items)
            item.Content = SortName((string)item.Tag);

        ColIdHeader.Text = LocalizationManager.GetString("Dictionary_ColId", "ID");
        ColNameHeader.Text = LocalizationManager.GetString("Dictionary_ColName", "Ad");
        ColTypeHeader.Text = LocalizationManager.GetString("Dictionary_ColType", "T\u00fcr");
        ColRegionHeader.Text = LocalizationManager.GetString("Dictionary_ColRegion", "B\u00f6lge");
        ColHpHeader.Text = LocalizationManager.GetString("Dictionary_ColHp", "Can");
        ColVoodooHeader.Text = LocalizationManager.GetString("Dictionary_ColVoodoo", "Voodoo");
        ColBoardingHeader.Text = LocalizationManager.GetString("Dictionary_ColBoarding", "Ele Ge\u00e7irme");
        ToolTipService.SetToolTip(ColBoardingHeader,
            LocalizationManager.GetString("Dictionary_ColBoarding_Tooltip",
                "Ele ge\u00e7irme de\u011feri; bo\u015f olan NPC ele ge\u00e7irilemez."));
        ColSpawnHeader.Text = LocalizationManager.GetString("Dictionary_ColSpawn", "\u00c7\u0131kma Ko\u015fulu");
        ColMapsHeader.Text = LocalizationManager.GetString("Dictionary_ColMaps", "Haritalar");
    }

    private void TypeBar_SelectionChanged(SelectorBar sender, SelectorBarSelectionChangedEventArgs args) => ApplyFilters();

    private void SearchBox_TextChanged(object sender, TextChangedEventArgs e) => ApplyFilters();

    private void Filter_Changed(object sender, RoutedEventArgs e) => ApplyFilters();

    /// <summary>
    /// Reads every filter control, narrows NpcCatalog.Entries, groups and sorts the result, then
    /// updates the list, the empty-state text and the "shown / total" counter.
    /// </summary>
    private void ApplyFilters()
    {
        if (!_ready)
            return;

        var all = NpcCatalog.Entries;
        // With an empty catalog, the page reports the catalog file path and shows no count instead
        // of showing a normal "no results" state.
        if (all.Count == 0)
        {
            ResultsList.ItemsSource = null;
            EmptyText.Text = string.Format(
                LocalizationManager.GetString("Dictionary_Missing", "S\u00f6zl\u00fck dosyas\u0131 okunamad\u0131: {0}"),
                NpcCatalog.FilePath);
            EmptyText.Visibility = Visibility.Visible;
            CountText.Text = string.Empty;
            return;
        }

        // These null fallbacks give the same values as the constructor defaults.
        var type = TypeBar.SelectedItem?.Tag as string ?? AllTypes;
        var region = (RegionCombo.SelectedItem as ComboBoxItem)?.Tag as string ?? string.Empty;
        var sort = (SortCombo.SelectedItem as ComboBoxItem)?.Tag as string ?? "name";
        var search = SearchBox.Text?.Trim() ?? string.Empty;
        // The name resolver is chosen once per call, so searching, grouping and sorting all use
        // the same translation source.
        var nameOf = GameNames();

        // The Where clauses are deferred and only execute when ToList runs.
        IEnumerable<NpcCatalog.Entry> filtered = all;
        if (type != AllTypes)
            filtered = filtered.Where(e => e.Type == type);
        if (region.Length > 0)
            filtered = filtered.Where(e => e.Regions.Contains(region));
        if (AdmiralsOnlyCheck.IsChecked == true)
            filtered = filtered.Where(e => e.IsAdmiral);
        if (BoardableOnlyCheck.IsChecked == true)
            filtered = filtered.Where(e => e.IsBoardable);
        if (SpawnConditionOnlyCheck.IsChecked == true)
            filtered = filtered.Where(e => e.SpawnConditions.Count > 0);
        // An entry matches if its ID equals the search text exactly, or if its translated or
        // catalog name contains the text (case-insensitive, current culture). For example, "12"
        // matches ID 12 by ID but matches ID 123 only through a name.
        if (search.Length > 0)
            filtered = filtered.Where(e =>
                e.Id.ToString() == search
                || nameOf(e).Contains(search, StringComparison.CurrentCultureIgnoreCase)
                || e.Name.Contains(search, StringComparison.CurrentCultureIgnoreCase));

        // Grouping happens before sorting, so every sort orders merged items. The "id" sort orders
        // each item by the smallest ID among its entries.
        IEnumerable<DictionaryItem> grouped = Group(filtered, nameOf);
        grouped = sort switch
        {
            "hp_desc" => grouped.OrderByDescending(i => i.MaxHp).ThenBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase),
            "hp_asc" => grouped.OrderBy(i => i.MinHp).ThenBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase),
            "id" => grouped.OrderBy(i => i.Entries.Min(e => e.Id)),
            _ => grouped.OrderBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase).ThenBy(i => i.Entries.Min(e => e.Id))
        };
        var items = grouped.ToList();

        ResultsList.ItemsSource = items;
        EmptyText.Text = LocalizationManager.GetString("Dictionary_NoResults", "Filtrelere uyan kay\u0131t yok.");
        EmptyText.Visibility = items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        // The total is the number of groups over the unfiltered catalog, not the raw entry count,
        // so both numbers count the same kind of row. This regrouping runs on every call.
        CountText.Text = string.Format(
            LocalizationManager.GetString("Dictionary_Count", "{0} / {1} kay\u0131t"),
            items.Count, Group(all, nameOf).Count());
    }

    /// <summary>
    /// Chooses the first client translation table that is not null and not empty, then the saved
    /// table. If both are null, it uses the catalog name. A LocaKey with no translation falls back
    /// to the entry's Name.
    /// </summary>
    private static Func<NpcCatalog.Entry, string> GameNames()
    {
        TranslationManager? translations = null;
        var clients = App.ClientManager?.Clients;
        if (clients is not null)
        {
            // Locks the clients collection while it is enumerated.
            lock (clients)
                translations = clients.Select(c => c.TranslationManager)
                                      .FirstOrDefault(t => t is not null && !t.Translations.IsEmpty);
        }

        translations ??= SavedTranslations.Value;
        return translations is null
            ? e => e.Name
            : e => translations.GetString(e.LocaKey, e.Name);
    }

    /// <summary>
    /// The group key is the type plus the trimmed, upper-invariant display name. For example,
    /// "Kraken " and "kraken" of the same type merge into one row, while the same name under two
    /// types stays as two rows. Entries inside each group are ordered by ID.
    /// </summary>
    private static IEnumerable<DictionaryItem> Group(
        IEnumerable<NpcCatalog.Entry> entries,
        Func<NpcCatalog.Entry, string> nameOf) =>
        entries
            .GroupBy(
                e => (e.Type, Name: nameOf(e).Trim().ToUpperInvariant()),
                e => e)
            .Select(group => new DictionaryItem([.. group.OrderBy(e => e.Id)], nameOf));

    /// <summary>
    /// An unrecognised type tag is shown unchanged.
    /// </summary>
    public static string TypeName(string type) => type switch
    {
        "NPC" => LocalizationManager.GetString("Dictionary_TypeNpc", "Yery\u00fcz\u00fc NPC"),
        "Atlantis NPC" => LocalizationManager.GetString("Dictionary_TypeAtlantis", "Atlantis NPC"),
        "Ragnarok NPC" => LocalizationManager.GetString("Dictionary_TypeRagnarok", "Ragnarok NPC"),
        "Canavar" => LocalizationManager.GetString("Dictionary_TypeMonster", "Canavar"),
        AllTypes => LocalizationManager.GetString("Common_All", "T\u00fcm\u00fc"),
        _ => type
    };

    /// <summary>
    /// Regions other than the empty tag and Atlantis use a "Map_Region_" key with the raw tag as
    /// fallback. Atlantis uses a separate key.
    /// </summary>
    public static string RegionName(string region) => region switch
    {
        "" => LocalizationManager.GetString("Dictionary_AllRegions", "T\u00fcm B\u00f6lgeler"),
        "Atlantis" => LocalizationManager.GetString("Quests_Map_Atlantis", "Atlantis"),
        _ => LocalizationManager.GetString("Map_Region_" + region, region)
    };

    /// <summary>
    /// Without variants, this yields the entry's own Hp with its MapIds, or nothing when Hp is
    /// null. With variants, only variants that have Hp are yielded and entry.Hp is ignored.
    /// </summary>
    public static IEnumerable<(IReadOnlyList<int> MapIds, long Hp)> Hitpoints(NpcCatalog.Entry entry)
    {
        if (entry.Variants is not { Count: > 0 })
        {
            return entry.Hp is { } hp
                ? [(entry.MapIds, hp)]
                : [];
        }

        return entry.Variants
            .Where(v => v.Hp.HasValue)
            .Select(v => ((IReadOnlyList<int>)v.MapIds, v.Hp!.Value));
    }

    /// <summary>
    /// With no hitpoints at all, the result is a dash. A single distinct value gives plain text
    /// with no tooltip. For example, values 5000 and 8000 give "5,000 – 8,000" (culture-dependent
    /// separators) plus a tooltip listing maps and HP per variant, with duplicate lines removed.
    /// </summary>
    public static (string Text, string? Tooltip) HitpointsText(IEnumerable<NpcCatalog.Entry> entries)
    {
        var all = entries.SelectMany(Hitpoints).ToList();
        if (all.Count == 0)
            return ("—", null);

        var min = all.Min(v => v.Hp);
        var max = all.Max(v => v.Hp);
        if (min == max)
            return (min.ToString("N0"), null);

        // Birden fazla can varyantı bulunan bu NPC'ler için hangi haritada hangi canda olduğu tooltip'te gösterilir
        var tooltipLines = all
            .Select(v => $"{(v.MapIds.Count > 0 ? string.Join(", ", v.MapIds.Select(MapName)) : "—")}: {v.Hp:N0}")
            .Distinct();
        var header = LocalizationManager.GetString("Dictionary_HpPerMap", "Haritaya göre can:");
        return ($"{min:N0} – {max:N0}", string.Join(Environment.NewLine, tooltipLines.Prepend(header)));
    }

    /// <summary>
    /// Null values are dropped before the minimum and maximum are taken. An input that is empty or
    /// all null gives a dash.
    /// </summary>
    public static string RangeText(IEnumerable<long?> values)
    {
        var all = values.Where(v => v.HasValue).Select(v => v!.Value).Distinct().ToList();
        if (all.Count == 0)
            return "—";

        var min = all.Min();
        var max = all.Max();
        return min == max ? min.ToString("N0") : $"{min:N0} – {max:N0}";
    }

    /// <summary>
    /// An unknown map, or a map cell with an empty name, is shown as "#" followed by the ID.
    /// </summary>
    public static string MapName(int mapId) =>
        WorldMapDefinitions.GetStaticMapCell(mapId)?.mapName is { Length: > 0 } name
            ? name
            : $"#{mapId}";

    private static string NpcName(int npcId, Func<NpcCatalog.Entry, string> nameOf) =>
        NpcCatalog.Find(npcId, true) is { } entry ? nameOf(entry) : $"NPC #{npcId}";

    /// <summary>
    /// Several IDs that resolve to the same name appear only once, joined with " / ".
    /// </summary>
    private static string NpcNames(IEnumerable<int> npcIds, Func<NpcCatalog.Entry, string> nameOf) =>
        string.Join(" / ", npcIds.Select(id => NpcName(id, nameOf)).Distinct());

    /// <summary>
    /// A missing Amount counts as 1 for kill conditions and 0 for admiral points. For "spawn", 120
    /// minutes gives "every 2 hours" and 90 gives "every 90 minutes". A "spawn" condition without
    /// Number, and any unknown condition, shows the raw condition string.
    /// </summary>
    public static string SpawnConditionText(NpcCatalog.SpawnCondition condition, Func<NpcCatalog.Entry, string> nameOf) =>
        condition.Condition switch
        {
            "npc_kill" or "npc_kill_any" =>
                string.Format(
                    LocalizationManager.GetString("Dictionary_Spawn_NpcKill", "{0} {1} bat\u0131r\u0131l\u0131nca \u00e7\u0131kar"),
                    condition.Amount ?? 1, NpcNames(condition.NpcIds, nameOf)),
            "admiral_points" =>
                string.Format(
                    LocalizationManager.GetString("Dictionary_Spawn_AdmiralPoints", "{0} amiral \u00f6fke puan\u0131: {1}"),
                    condition.Amount ?? 0,
                    string.Join(", ", condition.AdmiralPoints.Select(p => $"{NpcName(p.NpcId, nameOf)} ({p.Points})"))),
            "npc_damage_any" or "npc_damage" =>
                string.Format(
                    LocalizationManager.GetString("Dictionary_Spawn_NpcDamage", "{0} vurulunca \u00e7\u0131kar"),
                    NpcNames(condition.NpcIds, nameOf)),
            "spawn" when condition.Number is { } minutes =>
                minutes >= 60 && minutes % 60 == 0
                    ? string.Format(LocalizationManager.GetString("Dictionary_Spawn_EveryHours", "{0} saatte bir \u00e7\u0131kar"), minutes / 60)
                    : string.Format(LocalizationManager.GetString("Dictionary_Spawn_EveryMinutes", "{0} dakikada bir \u00e7\u0131kar"), minutes),
            "item_use" =>
                string.Format(
                    LocalizationManager.GetString("Dictionary_Spawn_ItemUse", "Aksiyon e\u015fyas\u0131 #{0} kullan\u0131l\u0131nca \u00e7a\u011fr\u0131l\u0131r"),
                    condition.Number),
            "map_event" =>
                string.Format(
                    LocalizationManager.GetString("Dictionary_Spawn_MapEvent", "Harita etkinli\u011fi: {0}"),
                    condition.Text == "sandstorm"
                        ? LocalizationManager.GetString("Dictionary_MapEvent_Sandstorm", "Kum f\u0131rt\u0131nas\u0131")
                        : condition.Text),
            "random" => LocalizationManager.GetString("Dictionary_Spawn_Random", "Rastgele zamanlarda \u00e7\u0131kar"),
            _ => condition.Condition
        };

    /// <summary>
    /// The fallback gives the name label, matching the default branch of the sort switch in
    /// ApplyFilters.
    /// </summary>
    private static string SortName(string sort) => sort switch
    {
        "hp_desc" => LocalizationManager.GetString("Dictionary_SortHpDesc", "Can (\u00c7oktan Aza)"),
        "hp_asc" => LocalizationManager.GetString("Dictionary_SortHpAsc", "Can (Azdan \u00c7o\u011fa)"),
        "id" => LocalizationManager.GetString("Dictionary_SortId", "ID'ye G\u00f6re"),
        _ => LocalizationManager.GetString("Dictionary_SortName", "Ada G\u00f6re")
    };
}
