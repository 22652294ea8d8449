/*
 * Builds the target-page pieces of the client dashboard: the monster target rows with their
 * harpoon and preset choices, a map-layer selector bar, and the torpedo-slot views and editor for
 * NPC targets. Monster rows are rebuilt from scratch into _monsterTargetDisplayList on each
 * refresh, taking their options from the client's inventory and player presets, and row edits are
 * saved through MonsterManager. Torpedo choices are short arrays indexed by slot, where 0 means
 * keep the torpedo already fitted. The summary, tooltip and dialog helpers read these arrays, and
 * the dialog writes them back, saves through TargetManager and refreshes the page.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorvoNex.App.Managers;
using TorvoNex.Core;
using TorvoNex.Seafight.Clients;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Managers;
using TorvoNex.Seafight.Stubs;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace TorvoNex.App.Pages;

public sealed partial class ClientDashboardView : Grid
{
    /// <summary>
    /// Rebuilds every row each time. Each row gets its own copy of the shared harpoon and preset
    /// lists, so an extra entry added for one row's unknown selection does not show up in other
    /// rows.
    /// </summary>
    private void RefreshMonsterDisplayList()
    {
        _monsterTargetDisplayList.Clear();

        var isEnabled = _client.MonsterManager.IsActive;
        if (_monsterStatusText is not null)
        {
            // The active count only includes MonsterLayerTargets entries whose IsActive is set,
            // not every listed target.
            _monsterStatusText.Text = isEnabled
                ? string.Format(LocalizationManager.GetString("Monster_StatusActive", "Canavar Avcısı Durumu: Aktif ({0} hedef)"), MonsterLayerTargets.Count(t => t.IsActive))
                : LocalizationManager.GetString("Monster_StatusDisabled", "Canavar Avcısı Durumu: Devre Dışı");
        }

        // Passed to each row as OnItemChanged. It saves first and then recomputes the status text,
        // so the active count reflects the edit that was just made.
        void saveMonster()
        {
            _client.MonsterManager.Save();
            if (_monsterStatusText is not null)
            {
                _monsterStatusText.Text = _client.MonsterManager.IsActive
                    ? string.Format(LocalizationManager.GetString("Monster_StatusActive", "Canavar Avcısı Durumu: Aktif ({0} hedef)"), MonsterLayerTargets.Count(t => t.IsActive))
                    : LocalizationManager.GetString("Monster_StatusDisabled", "Canavar Avcısı Durumu: Devre Dışı");
            }
        }

        var harpoons = new List<ActionComboItem>();
        // If the inventory has no harpoon category, the list stays empty and the fallback below
        // applies.
        if (_client.Inventory.TryGetValue(InventoryItemTypes.HARPOONS, out ConcurrentDictionary<int, long>? harpoonInventory))
        {
            foreach (var kvp in harpoonInventory)
            {
                int harpoonId = kvp.Key;
                long amount = kvp.Value;
                string transName = _client.TranslationManager.GetHarpoonTranslation(harpoonId);
                // The amount uses N0 formatting, so 1500 shows as "1,500" or a culture-specific
                // equivalent.
                harpoons.Add(new ActionComboItem { ItemId = harpoonId, DisplayName = $"{transName} (x{amount:N0})" });
            }
        }
        // With no harpoons in inventory, a single default entry with id 1 is offered so the list
        // is never left with only the "none" choice.
        if (harpoons.Count == 0)
        {
            harpoons.Add(new ActionComboItem { ItemId = 1, DisplayName = LocalizationManager.GetString("Monster_DefaultHarpoon", "Varsayılan Zıpkın (#1)") });
        }
        // Inserted after the fallback so the no-harpoon item is always at the top of the list.
        harpoons.Insert(0, NoHarpoonItem());

        // The null "none" preset must stay at index 0, because targets without a preset select it
        // by index further down.
        var presets = new List<PresetComboItem>
        {
            new PresetComboItem { Preset = null, DisplayName = LocalizationManager.GetString("Common_None", "Yok") }
        };

        if (_client.PlayerData?.Presets is not null)
        {
            // Only presets that pass PresetFitsLayer for the current monster layer are offered, in
            // the order PresetComboItem.Sorted gives.
            foreach (var preset in PresetComboItem
                         .Sorted(_client.PlayerData.Presets.Where(x => PresetFitsLayer(x, _monsterLayer))))
            {
                presets.Add(new PresetComboItem { Preset = preset, DisplayName = PresetComboItem.NameOf(preset) });
            }
        }

        foreach (MonsterTargetEntry target in MonsterLayerTargets)
        {
            // Blank or whitespace names fall back to the id, for example "Monster #42".
            string displayName = !string.IsNullOrWhiteSpace(target.MonsterName) ? target.MonsterName : $"Monster #{target.MonsterId}";
            var item = new MonsterTargetDisplayItem
            {
                Entry = target,
                DisplayName = displayName,
                Priority = target.Priority,
                AvailableHarpoonsList = harpoons.ToList(),
                AvailablePresetsList = presets.ToList(),
                OnItemChanged = saveMonster,
            };

            // A null HarpoonId is looked up as item id 0.
            var selectedHarpoon = item.AvailableHarpoonsList.FirstOrDefault(h => h.ItemId == (target.HarpoonId ?? (short)0));
            // The saved harpoon may no longer be in stock, for example id 7 after the last one was
            // used. An entry without an amount is added to this row only, so the saved choice
            // stays selected.
            if (selectedHarpoon is null && target.HarpoonId.HasValue)
            {
                string transName = _client.TranslationManager.GetHarpoonTranslation(target.HarpoonId.Value);
                selectedHarpoon = new ActionComboItem { ItemId = target.HarpoonId.Value, DisplayName = transName };
                item.AvailableHarpoonsList.Add(selectedHarpoon);
            }
            item.SelectedHarpoon = selectedHarpoon;

            PresetComboItem? selectedPreset = null;
            if (target.PresetId is not null)
            {
                // The match is made on presetId, because the list holds fresh wrapper objects.
                selectedPreset = item.AvailablePresetsList.FirstOrDefault(p => p.Preset is not null && p.Preset.presetId == target.PresetId.Value);
                if (selectedPreset is null)
                {
                    // The saved preset may be missing because it does not fit this layer or no
                    // longer exists. The full preset list is tried first; otherwise a stub named
                    // "Preset #id" keeps the id selectable.
                    NamedPresetStub? pre = _client.PlayerData?.Presets?.FirstOrDefault(p => p.presetId == target.PresetId.Value);
                    selectedPreset = new PresetComboItem { Preset = pre ?? new NamedPresetStub { presetId = target.PresetId.Value, name = $"Preset #{target.PresetId.Value}" }, DisplayName = pre?.name ?? $"Preset #{target.PresetId.Value}" };
                    item.AvailablePresetsList.Add(selectedPreset);
                }
            }
            else
            {
                // Index 0 is the null "none" preset added above.
                selectedPreset = item.AvailablePresetsList[0];
            }
            item.SelectedPreset = selectedPreset;

            _monsterTargetDisplayList.Add(item);
        }
    }
    /// <summary>
    /// Each item's Tag holds its MapLayers value and is also appended to _targetLayerItems, so
    /// every call adds three more entries to that field.
    /// </summary>
    private SelectorBar CreateTargetLayerBar()
    {
        var bar = new SelectorBar
        {
            HorizontalAlignment = HorizontalAlignment.Left
        };
        foreach (MapLayers layer in (MapLayers[]) [MapLayers.Surface, MapLayers.Atlantis, MapLayers.Ragnarok])
        {
            var item = new SelectorBarItem { Text = TargetLayerName(layer), Tag = layer };
            _targetLayerItems.Add(item);
            bar.Items.Add(item);
        }
        // The Surface layer starts selected.
        bar.SelectedItem = bar.Items[0];
        return bar;
    }

    /// <summary>
    /// The Atlantis layer lists torpedoes in this column; other layers list ammo.
    /// </summary>
    private string NpcAmmoColumnHeader() =>
        _npcLayer == MapLayers.Atlantis ? LocalizationManager.GetString("Npc_ColTorpedoes", "Torpidolar") : LocalizationManager.GetString("Npc_ColAmmo", "Gülle Tipi");

    /// <summary>
    /// Looks up the translated name of a torpedo id from the torpedo item category.
    /// </summary>
    private string TorpedoName(int torpedoId) => _client.TranslationManager.GetItemTranslation(InventoryItemTypes.TORPEDOES, torpedoId);

    /// <summary>
    /// Saldırı loadout'unun açık torpido yuvalarını gösterir.
    /// Her satır bir yuva; "Yok" seçiliyse o yuvada takılı olan torpido kullanılır.
    /// </summary>
    private StackPanel CreateTorpedoSlotsPanel(IReadOnlyList<short> torpedoIds, out List<ComboBox> slotCombos)
    {
        // The number of slot rows follows the currently open slot count from AttackManager, not
        // the length of the saved array.
        int openSlots = _client.AttackManager.TorpedoSlotCount;
        var panel = new StackPanel { Spacing = 6 };

        panel.Children.Add(new TextBlock
        {
            Text = LocalizationManager.GetString("Npc_Torpedoes", "Torpidolar:"),
            FontWeight = FontWeights.Medium
        });
        panel.Children.Add(new TextBlock
        {
            Text = string.Format(LocalizationManager.GetString("Npc_TorpedoSlotsInfo", "Açık torpido yuvası: {0}/{1}. \"Yok\" seçilen yuvada takılı olan torpido kullanılır."), openSlots, 6),
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12,
            Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
        });

        // Only torpedoes with a positive stock are listed, ordered by id. The same list is copied
        // into each slot's options.
        var torpedoOptions = new List<ActionComboItem>();
        if (_client.Inventory.TryGetValue(InventoryItemTypes.TORPEDOES, out ConcurrentDictionary<int, long>? torpedoInventory))
        {
            torpedoOptions.AddRange(torpedoInventory
                .Where(kvp => kvp.Value > 0)
                .OrderBy(kvp => kvp.Key)
                .Select(kvp => new ActionComboItem { ItemId = kvp.Key, DisplayName = $"{TorpedoName(kvp.Key)} (x{kvp.Value:N0})" }));
        }

        var grid = new Grid { ColumnSpacing = 12, RowSpacing = 6 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // One combo per open slot, in slot order, so callers can read the selection for slot n at
        // index n.
        slotCombos = [];
        for (var slot = 0; slot < openSlots; slot++)
        {
            // Item id 0 is the "none" choice, meaning the fitted torpedo is kept.
            var options = new List<ActionComboItem> { new ActionComboItem { ItemId = 0, DisplayName = LocalizationManager.GetString("Common_None", "Yok") } };
            options.AddRange(torpedoOptions);

            // Slots beyond the saved array start at none. For example, with 2 saved ids and 4 open
            // slots, slots 3 and 4 show none.
            short current = slot < torpedoIds.Count ? torpedoIds[slot] : (short)0;
            var selected = options.FirstOrDefault(o => o.ItemId == current);
            // A saved torpedo that is out of stock is added with "(x0)" so the choice is not lost
            // silently.
            if (selected is null)
            {
                selected = new ActionComboItem { ItemId = current, DisplayName = TorpedoName(current) + " (x0)" };
                options.Add(selected);
            }

            var label = new TextBlock
            {
                Text = string.Format(LocalizationManager.GetString("Npc_TorpedoSlot", "Yuva {0}"), slot + 1),
                VerticalAlignment = VerticalAlignment.Center
            };

            var combo = new ComboBox
            {
                ItemsSource = options,
                DisplayMemberPath = "DisplayName",
                SelectedItem = selected,
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };

            // Each slot gets its own auto-height row. The label stays in column 0 and the combo
            // goes in the star-width column 1.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(label, slot);
            Grid.SetRow(combo, slot);
            Grid.SetColumn(combo, 1);

            grid.Children.Add(label);
            grid.Children.Add(combo);
            slotCombos.Add(combo);
        }

        panel.Children.Add(grid);
        return panel;
    }

    /// <summary>
    /// With no positive id, a generic "fitted torpedoes" text is shown. Otherwise only the set
    /// slots are listed, numbered by their original position: [0, 12, 0, 5] gives "2: &lt;name
    /// 12&gt;, 4: &lt;name 5&gt;".
    /// </summary>
    private string TorpedoSlotsSummary(IReadOnlyList<short> torpedoIds)
    {
        if (!torpedoIds.Any(id => id > 0))
        {
            return LocalizationManager.GetString("Npc_TorpedoesExisting", "Takılı torpidolar");
        }

        return string.Join(", ", torpedoIds
            .Select((id, slot) => new { Id = id, Slot = slot })
            .Where(x => x.Id > 0)
            .Select(x => $"{x.Slot + 1}: {TorpedoName(x.Id)}"));
    }

    private string TorpedoSlotsTooltip(IReadOnlyList<short> torpedoIds)
    {
        // Covers the larger of the open slot count and the saved array length, so ids saved for
        // slots that are now closed still appear. For example, 3 open slots and 4 saved ids give 4
        // lines.
        int slotCount = Math.Max(_client.AttackManager.TorpedoSlotCount, torpedoIds.Count);
        string keep = LocalizationManager.GetString("Npc_TorpedoKeep", "Yok (takılı torpido kullanılır)");
        string slotFormat = LocalizationManager.GetString("Npc_TorpedoSlot", "Yuva {0}");
        return string.Join("\n", Enumerable.Range(0, slotCount)
            .Select(i => string.Format(slotFormat, i + 1) + ": " + (i < torpedoIds.Count && torpedoIds[i] > 0 ? TorpedoName(torpedoIds[i]) : keep)));
    }

    private async Task EditNpcTorpedoesAsync(NpcTargetEntry entry)
    {
        // Works on a copy, so the entry is left untouched if the dialog is cancelled.
        var current = (short[])(entry.TorpedoIds ?? Array.Empty<short>()).Clone();
        ContentDialog dialog = FeatureDialogFactory.Create(DialogOwner,
            LocalizationManager.GetString("Npc_SetTorpedoes", "Torpidoları Ayarla"),
            CreateTorpedoSlotsPanel(current, out List<ComboBox> combos),
            LocalizationManager.GetString("Common_SaveAll", "Kaydet"),
            LocalizationManager.GetString("Common_Cancel", "İptal"));

        ContentDialogResult result = await dialog.ShowAsync();
        // Only the primary (save) button applies changes; any other result leaves the entry as it
        // was.
        if (result != ContentDialogResult.Primary)
        {
            return;
        }

        // One id per currently open slot that the dialog built a box for; the slot count can
        // change while the dialog is open.
        var ids = new short[Math.Min(_client.AttackManager.TorpedoSlotCount, combos.Count)];
        for (var slot = 0; slot < ids.Length; slot++)
        {
            // A combo with no ActionComboItem selected counts as 0, meaning keep the fitted
            // torpedo.
            ids[slot] = (short)((combos[slot].SelectedItem as ActionComboItem)?.ItemId ?? 0);
        }

        // An all-zero array is stored as null, which the summary shows as the generic
        // fitted-torpedoes text. The target list is then saved and the page rebuilt so the new
        // summary appears.
        entry.TorpedoIds = ids.All(id => id <= 0) ? null : ids;
        _client.TargetManager.Save();
        RefreshTargetManagerPage();
    }
}
