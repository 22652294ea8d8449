/*
 * Builds two modal dialogs for the client dashboard. One assigns a ship preset to a map, and the
 * other adds or edits a keyboard shortcut. Both build their choices from
 * _client.PlayerData.Presets and show a ContentDialog attached to this view's XamlRoot. When the
 * user confirms, each writes to its manager (MoveManager or ShortcutManager), calls that manager's
 * Save and then refreshes the dashboard display. The map dialog commits after ShowAsync returns
 * Primary. The shortcut dialog commits inside its PrimaryButtonClick handler.
 */
using TorvoNex.App.Helpers;
using TorvoNex.App.Managers;
using TorvoNex.App.Pages;
using TorvoNex.Core.Extensions;
using TorvoNex.Seafight.Data;
using TorvoNex.Seafight.Stubs;
using TorvoNex.Seafight.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorvoNex.Seafight.Models;
using Microsoft.UI;
using Microsoft.UI.Text;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace TorvoNex.App.Pages;

public sealed partial class ClientDashboardView : Grid
{
    // Harita için ön ayar sorar ve seçimi kaydeder.
    private async void ShowMapPresetDialog(string mapName)
    {
        // Whether the target map is an Atlantis map decides which preset types the combo offers.
        var atlantis = TorvoNex.Seafight.Data.WorldMapDefinitions.IsAtlantis(mapName);
        var current = _client.MoveManager.GetMapPreset(mapName);

        // The leading None entry has a null Preset, so choosing it sends a null id to
        // SetMapPreset.
        var items = new List<PresetComboItem> { new() { Preset = null, DisplayName = LocalizationManager.GetString("Common_None", "Yok") } };
        // Battle presets are always kept, and every other preset is kept when its Atlantis-ness
        // matches the map's. For example, on a non-Atlantis map (atlantis false) an Atlantis
        // preset gives true == false and is dropped, while a preset of any other type gives false
        // == false and stays.
        items.AddRange(PresetComboItem.Sorted(_client.PlayerData.Presets)
            .Where(p => p.presetType == TorvoNex.Seafight.Enums.PresetTypes.Battle || (p.presetType == TorvoNex.Seafight.Enums.PresetTypes.Atlantis) == atlantis)
            .Select(p => new PresetComboItem { Preset = p, DisplayName = PresetComboItem.GetIcon(p.presetType) + "  " + PresetComboItem.NameOf(p) }));
        // Kayıtlı ön ayar listede yoksa yine de sona ekle.
        if (current is { } savedId && items.All(i => i.Preset is null || i.Preset.presetId != savedId))
        {
            // The saved preset may still exist but be filtered out, in which case its real name is
            // shown. If it no longer exists, a stub named "#id" is used instead; savedId 42
            // appears as "#42". Either way the saved choice stays selectable, and saving again
            // keeps it.
            var missing = _client.PlayerData.Presets.FirstOrDefault(p => p.presetId == savedId);
            items.Add(new PresetComboItem { Preset = missing ?? new NamedPresetStub { presetId = savedId, name = $"#{savedId}" }, DisplayName = missing != null ? PresetComboItem.NameOf(missing) : $"#{savedId}" });
        }

        // Preselects None when nothing is saved, otherwise the entry with the saved id, and falls
        // back to items[0] (None) if no entry matches.
        var combo = new ComboBox { Header = LocalizationManager.GetString("Map_PresetDialog_Preset", "Gemi Ön Ayarı"), HorizontalAlignment = HorizontalAlignment.Stretch, ItemsSource = items, SelectedItem = items.FirstOrDefault(i => i.Preset is null ? current is null : i.Preset.presetId == current) ?? items[0] };
        var info = new TextBlock { Text = LocalizationManager.GetString("Map_PresetDialog_Text", "Harita navigasyonu hedef olarak bu haritaya ulaştığında, gemi durunca bu ön ayara geçilir. Rota üzerinde geçilen haritalarda uygulanmaz. Yok seçilirse ön ayar değişmez."), TextWrapping = TextWrapping.Wrap, Opacity = 0.75 };
        var dialog = new ContentDialog { Title = string.Format(LocalizationManager.GetString("Map_PresetDialog_Title", "{0} Ön Ayarı"), mapName), Content = new StackPanel { Spacing = 12, MinWidth = 320, Children = { info, combo } }, PrimaryButtonText = LocalizationManager.GetString("Common_Save", "Kaydet"), CloseButtonText = LocalizationManager.GetString("Common_Cancel", "İptal"), DefaultButton = ContentDialogButton.Primary, XamlRoot = XamlRoot };

        // Cancel or closing the dialog leaves the saved mapping untouched.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
        _client.MoveManager.SetMapPreset(mapName, (combo.SelectedItem as PresetComboItem)?.Preset?.presetId);
        // The mapping is persisted before the map UI is redrawn to show it.
        _client.MoveManager.Save();
        UpdateMapUI();
    }

    /// <summary>
    /// A null existingEntry means a new shortcut is added. A non-null one is edited in place by
    /// changing its properties. The returned task completes when the dialog closes.
    /// </summary>
    private async Task ShowAddShortcutDialog(TorvoNex.Seafight.Managers.ShortcutEntry existingEntry = null)
    {
        var shortcutManager = _client.ShortcutManager;
        var saveShortcuts = () => shortcutManager.Save();
        var isEdit = existingEntry != null;
        var panel = new StackPanel { Spacing = 12, Width = 380 };

        // 1. Key
        var keyLabel = new TextBlock { Text = LocalizationManager.GetString("Shortcuts_SelectKey", "Kısayol Tuşu:"), FontWeight = FontWeights.Medium };
        // Items show their DisplayName. The cast passes SupportedKeyOptions as a plain IEnumerable
        // source.
        var keyCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch, ItemsSource = (System.Collections.IEnumerable)SupportedKeyOptions, DisplayMemberPath = "DisplayName" };
        // When editing, the key is matched by VirtualKeyCode. If that code is not among the
        // supported options, the first option is selected.
        if (isEdit) keyCombo.SelectedItem = SupportedKeyOptions.FirstOrDefault(k => k.VirtualKeyCode == existingEntry.VirtualKeyCode) ?? SupportedKeyOptions[0];
        else keyCombo.SelectedIndex = 0;

        // 2. Action
        var actionLabel = new TextBlock { Text = LocalizationManager.GetString("Shortcuts_SelectAction", "Tetiklenecek Eylem:"), FontWeight = FontWeights.Medium };
        // One option per ShortcutActionType value, in the enum's declared order.
        var actionOptions = Enum.GetValues<TorvoNex.Seafight.Managers.ShortcutActionType>().Select(act => new ShortcutActionOption { ActionType = act, DisplayName = GetShortcutActionDisplayName(act) }).ToList();
        var actionCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch, ItemsSource = (System.Collections.IEnumerable)actionOptions, DisplayMemberPath = "DisplayName" };
        if (isEdit) actionCombo.SelectedItem = actionOptions.FirstOrDefault(a => a.ActionType == existingEntry.ActionType) ?? actionOptions[0];
        else actionCombo.SelectedIndex = 0;

        // 3. Preset (conditional)
        var presetPanel = new StackPanel { Spacing = 4 };
        var presetLabel = new TextBlock { Text = LocalizationManager.GetString("Shortcuts_SelectPreset", "Önayar Seçimi:"), FontWeight = FontWeights.Medium };
        var presetCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch, PlaceholderText = LocalizationManager.GetString("Shortcuts_PresetPlaceholder", "Önayar seçin...") };

        // Unlike the map dialog, every preset is offered here, with no filtering by type.
        var presetOptions = _client.PlayerData.Presets.Select(p => new PresetComboItem
        {
            Preset = p,
            DisplayName = PresetComboItem.GetIcon(p.presetType) + " " + PresetComboItem.NameOf(p)
        }).ToList();

        presetCombo.ItemsSource = presetOptions;
        // If the stored preset id is gone, the first preset is selected. If there are no presets
        // at all, nothing is selected.
        if (isEdit && existingEntry.PresetId.HasValue)
             presetCombo.SelectedItem = presetOptions.FirstOrDefault(p => p.Preset.presetId == existingEntry.PresetId.Value) ?? (presetOptions.Count > 0 ? presetOptions[0] : null);
        else if (presetOptions.Count > 0)
             presetCombo.SelectedIndex = 0;
        
        presetPanel.Children.Add(presetLabel);
        presetPanel.Children.Add(presetCombo);

        // Ön ayar uygula seçiliyse ön ayar paneli görünsün, değilse gizlensin.
        var onActionSelected = (ShortcutActionType? act) =>
        {
            presetPanel.Visibility = act == TorvoNex.Seafight.Managers.ShortcutActionType.ApplyPreset
                ? Visibility.Visible : Visibility.Collapsed;
        };
        // Runs once to set the initial visibility, because SelectionChanged only fires on later
        // changes.
        onActionSelected((actionCombo.SelectedItem as ShortcutActionOption)?.ActionType);
        actionCombo.SelectionChanged += (s, e) =>
            onActionSelected((actionCombo.SelectedItem as ShortcutActionOption)?.ActionType);

        // Enable toggle
        var enableToggle = new ToggleSwitch
        {
            Header = LocalizationManager.GetString("Shortcuts_EntryEnable", "Bu Kısayolu Etkinleştir"),
            IsOn = isEdit ? existingEntry.IsEnabled : true,
            OnContent = LocalizationManager.GetString("Common_On", "Açık"),
            OffContent = LocalizationManager.GetString("Common_Off", "Kapalı")
        };

        panel.Children.Add(keyLabel);
        panel.Children.Add(keyCombo);
        panel.Children.Add(actionLabel);
        panel.Children.Add(actionCombo);
        panel.Children.Add(presetPanel);
        panel.Children.Add(enableToggle);

        var dialog = new ContentDialog
        {
            Title = isEdit
                ? LocalizationManager.GetString("Shortcuts_EditTitle", "Kısayolu Düzenle")
                : LocalizationManager.GetString("Shortcuts_AddTitle", "Yeni Kısayol Ekle"),
            Content = panel,
            PrimaryButtonText = isEdit ? LocalizationManager.GetString("Common_Save", "Kaydet") : LocalizationManager.GetString("Common_Add", "Ekle"),
            CloseButtonText = LocalizationManager.GetString("Common_Cancel", "İptal"),
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot
        };

        // This handler runs before the dialog closes, and setting dArgs.Cancel keeps it open. A
        // missing key or action therefore blocks saving instead of storing an incomplete entry.
        dialog.PrimaryButtonClick += (dSender, dArgs) =>
        {
            var selectedKey = keyCombo.SelectedItem as KeyOption;
            var selectedAction = actionCombo.SelectedItem as ShortcutActionOption;
            if (selectedKey == null || selectedAction == null) { dArgs.Cancel = true; return; }

            // Both values stay null unless the action is ApplyPreset. As a result, editing an
            // entry to another action clears its old preset, and ApplyPreset with no preset chosen
            // also stores null.
            long? presetId = null;
            string presetName = null;
            if (selectedAction.ActionType == TorvoNex.Seafight.Managers.ShortcutActionType.ApplyPreset)
            {
                var selectedPreset = presetCombo.SelectedItem as PresetComboItem;
                if (selectedPreset != null) { presetId = selectedPreset.Preset.presetId; presetName = PresetComboItem.NameOf(selectedPreset.Preset); }
            }

            if (isEdit)
            {
                // The existing object is updated directly, so no list insertion is needed for
                // edits.
                existingEntry.VirtualKeyCode = selectedKey.VirtualKeyCode;
                existingEntry.KeyDisplay = selectedKey.DisplayName;
                existingEntry.ActionType = selectedAction.ActionType;
                existingEntry.PresetId = presetId;
                existingEntry.PresetName = presetName;
                existingEntry.IsEnabled = enableToggle.IsOn;
                // The entry's name is always replaced with the chosen action's display name.
                existingEntry.Name = selectedAction.DisplayName;
            }
            else
            {
                var newEntry = new TorvoNex.Seafight.Managers.ShortcutEntry
                {
                    VirtualKeyCode = selectedKey.VirtualKeyCode, KeyDisplay = selectedKey.DisplayName,
                    ActionType = selectedAction.ActionType, PresetId = presetId, PresetName = presetName,
                    IsEnabled = enableToggle.IsOn, Name = selectedAction.DisplayName
                };
                // New entries are appended at the end of the manager's list.
                shortcutManager.Shortcuts.Add(newEntry);
            }
            // Persist first, then rebuild the visible shortcut list from the updated data.
            saveShortcuts();
            RefreshShortcutDisplayList();
        };

        // The result is not inspected, because all committing already happened in the
        // PrimaryButtonClick handler.
        await dialog.ShowAsync();
    }
}
