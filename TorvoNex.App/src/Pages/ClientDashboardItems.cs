using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Managers;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.App.Pages;

/// <summary>
/// A preset choice in the dashboard's combo boxes. The Dialogs part fills Preset/DisplayName, the map
/// UI's dialog Label/Value; ToString gives whichever text is set, since some combos have no
/// DisplayMemberPath.
/// </summary>
[Bindable]
public class PresetComboItem
{
    public NamedPresetStub? Preset { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public long? Value { get; set; }

    /// <summary>The preset's name, "#id" when it has none, or fallback when there is no preset.</summary>
    public static string NameOf(NamedPresetStub? p, string? fallback = null)
        => p is null ? fallback ?? string.Empty : string.IsNullOrWhiteSpace(p.name) ? $"#{p.presetId}" : p.name;

    /// <summary>Surface, Atlantis, then Battle presets, each by name.</summary>
    public static IEnumerable<NamedPresetStub> Sorted(IEnumerable<NamedPresetStub> presets)
        => presets.OrderBy(p => p.presetType).ThenBy(p => NameOf(p), StringComparer.CurrentCultureIgnoreCase);

    public static string GetIcon(PresetTypes type) => type switch
    {
        PresetTypes.Atlantis => "🌊",
        PresetTypes.Battle => "⚔️",
        _ => "⛵"
    };

    public override string ToString() => string.IsNullOrEmpty(DisplayName) ? Label : DisplayName;
}

/// <summary>An item (harpoon, torpedo) offered in a combo box.</summary>
[Bindable]
public class ActionComboItem
{
    public int ItemId { get; set; }
    public string DisplayName { get; set; } = string.Empty;

    public override string ToString() => DisplayName;
}

/// <summary>
/// One row of the monster target list. A harpoon or preset chosen in the row is written to Entry
/// and OnItemChanged runs (which saves); the first value of each, set when the row is built, only
/// shows the stored choice.
/// </summary>
[Bindable]
public class MonsterTargetDisplayItem
{
    private ActionComboItem? _selectedHarpoon;
    private PresetComboItem? _selectedPreset;
    private bool _harpoonShown, _presetShown;

    public MonsterTargetEntry Entry { get; init; } = null!;
    public string DisplayName { get; set; } = string.Empty;
    public int Priority { get; set; }
    public List<ActionComboItem> AvailableHarpoonsList { get; set; } = [];
    public List<PresetComboItem> AvailablePresetsList { get; set; } = [];
    public Action? OnItemChanged { get; set; }

    /// <summary>ItemId 0 (the no-harpoon choice) stores null: the default harpoon.</summary>
    public ActionComboItem? SelectedHarpoon
    {
        get => _selectedHarpoon;
        set
        {
            if (ReferenceEquals(_selectedHarpoon, value) && _harpoonShown) return;
            _selectedHarpoon = value;
            if (!_harpoonShown) { _harpoonShown = true; return; }
            Entry.HarpoonId = value is null || value.ItemId == 0 ? null : (short)value.ItemId;
            OnItemChanged?.Invoke();
        }
    }

    /// <summary>The None entry (no Preset) stores null: no preset switch.</summary>
    public PresetComboItem? SelectedPreset
    {
        get => _selectedPreset;
        set
        {
            if (ReferenceEquals(_selectedPreset, value) && _presetShown) return;
            _selectedPreset = value;
            if (!_presetShown) { _presetShown = true; return; }
            Entry.PresetId = value?.Preset?.presetId;
            OnItemChanged?.Invoke();
        }
    }
}

/// <summary>A key a shortcut can be bound to, by Windows virtual-key code.</summary>
[Bindable]
public class KeyOption
{
    public int VirtualKeyCode { get; set; }
    public string DisplayName { get; set; } = string.Empty;

    public override string ToString() => DisplayName;
}

[Bindable]
public class ShortcutActionOption
{
    public ShortcutActionType ActionType { get; set; }
    public string DisplayName { get; set; } = string.Empty;

    public override string ToString() => DisplayName;
}

/// <summary>Dialogs of the dashboard's features, shown over the owner's window in its theme.</summary>
public static class FeatureDialogFactory
{
    public static ContentDialog Create(FrameworkElement owner, string title, UIElement content, string primary, string close)
    {
        var dialog = new ContentDialog
        {
            Title = title,
            Content = content,
            PrimaryButtonText = primary,
            CloseButtonText = close,
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = owner.XamlRoot,
            RequestedTheme = owner.ActualTheme
        };
        if (Application.Current.Resources.TryGetValue("DefaultContentDialogStyle", out object style) && style is Style s)
            dialog.Style = s;
        return dialog;
    }
}
