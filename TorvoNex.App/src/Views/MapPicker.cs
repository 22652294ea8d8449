/*
 * A map chooser control: a button shows the current choice and opens a flyout whose content is
 * rebuilt each time it opens. The flyout holds optional key/label option buttons, an optional
 * hint, a tab bar switching between surface and Atlantis tile grids, and a legend when notes
 * exist. Option buttons and tiles go through SelectOption or SelectMap. These keep SelectedMapId
 * and SelectedOption mutually exclusive, update the summary and raise SelectionChanged, and the
 * click handlers then hide the flyout. IsSelectable, Hint, CurrentMapName, DivineHavenOption and
 * the notes are read only while building, so changes show at the next opening.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TorvoNex.App.Managers;
using TorvoNex.Seafight.Data;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using Windows.UI.Text;

namespace TorvoNex.App.Views;

/// <summary>
/// Visual world-map picker: button summary + flyout with tile grid.
/// </summary>
public sealed class MapPicker : StackPanel
{
    /// <summary>
    /// Set only by SelectMap, which also clears SelectedOption; SelectOption sets this back to
    /// null.
    /// </summary>
    public short? SelectedMapId { get; private set; }
    public string? SelectedOption { get; private set; }

    public event EventHandler? SelectionChanged;

    /// <summary>
    /// Decides whether a tile with a resolved map id is enabled; by default every such tile is.
    /// Divine Haven tiles ignore it when DivineHavenOption is set.
    /// </summary>
    public Func<WorldMapEntry, bool> IsSelectable { get; set; } = _ => true;
    /// <summary>
    /// Option key that Divine Haven tiles select. When null, those tiles act like ordinary tiles
    /// and need a resolved map id to be clickable.
    /// </summary>
    public string? DivineHavenOption { get; set; }
    /// <summary>
    /// Invoked on every flyout opening; a null result adds no hint text.
    /// </summary>
    public Func<string?>? Hint { get; set; }
    /// <summary>
    /// Matched case-insensitively against tile names to put a boat marker on the current map.
    /// </summary>
    public string? CurrentMapName { get; set; }

    private readonly Button _button;
    private readonly TextBlock _summary;
    private readonly Flyout _flyout;
    private readonly (string Key, string Label)[] _options;
    /// <summary>
    /// Map id to note text, used for tile borders, tooltips and the legend; starts empty so no
    /// legend appears until SetNotes is called.
    /// </summary>
    private IReadOnlyDictionary<short, string> _notes = new Dictionary<short, string>();

    /// <param name="options">Choices shown as buttons above the tiles (key, label), e.g. "automatic".</param>
    public MapPicker(params (string Key, string Label)[] options)
    {
        _options = options;
        _summary = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center };
        _flyout = new Flyout();
        // Content is built on Opening rather than here, so highlights, hint and notes reflect the
        // state at the moment the flyout opens.
        _flyout.Opening += OnFlyoutOpening;
        _button = new Button
        {
            Content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { new FontIcon { Glyph = "\uE707", FontSize = 14 }, _summary } },
            Flyout = _flyout,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left
        };
        Children.Add(_button);
    }

    /// <summary>
    /// Only stores the dictionary; tiles pick it up at the next flyout opening.
    /// </summary>
    public void SetNotes(IReadOnlyDictionary<short, string> notes) => _notes = notes;

    public void SelectOption(string key)
    {
        SelectedOption = key;
        SelectedMapId = null;
        // For an unknown key FirstOrDefault yields a default tuple whose Label is null, so the
        // summary becomes empty while the key is still recorded.
        _summary.Text = _options.FirstOrDefault(o => o.Key == key).Label ?? "";
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public void SelectMap(short mapId)
    {
        SelectedMapId = mapId;
        SelectedOption = null;
        _summary.Text = MapLabel(mapId);
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    private UIElement BuildContent()
    {
        var root = new StackPanel { Spacing = 10 };

        if (_options.Length > 0)
        {
            var optionRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            foreach (var option in _options)
            {
                var button = new Button { Content = option.Label };
                if (SelectedOption == option.Key)
                    button.Style = (Style)Application.Current.Resources["AccentButtonStyle"];
                button.Click += (_, _) =>
                {
                    SelectOption(option.Key);
                    _flyout.Hide();
                };
                optionRow.Children.Add(button);
            }
            root.Children.Add(optionRow);
        }

        var hint = Hint?.Invoke();
        if (hint != null)
            root.Children.Add(new TextBlock { Text = hint, FontSize = 12, Opacity = 0.7, TextWrapping = TextWrapping.Wrap });

        // Width and height per tile in pixels; Atlantis tiles are drawn larger than surface tiles.
        var surface = BuildGrid(WorldMapDefinitions.Maps, 56, 40);
        var atlantis = BuildGrid(WorldMapDefinitions.AtlantisMaps, 72, 48);

        var surfaceItem = new SelectorBarItem { Text = LocalizationManager.GetString("Quests_Map_Surface", "Yüzey") };
        var atlantisItem = new SelectorBarItem { Text = LocalizationManager.GetString("Quests_Map_Atlantis", "Atlantis") };
        var bar = new SelectorBar();
        bar.Items.Add(surfaceItem);
        bar.Items.Add(atlantisItem);

        void Apply(bool showAtlantis)
        {
            surface.Visibility = showAtlantis ? Visibility.Collapsed : Visibility.Visible;
            atlantis.Visibility = showAtlantis ? Visibility.Visible : Visibility.Collapsed;
        }

        // The Atlantis tab opens first only when the selected map id belongs to an Atlantis entry;
        // a chosen option or a surface map opens the surface tab.
        bool firstAtlantis = SelectedMapId is short m
            && WorldMapDefinitions.AtlantisMaps.Any(x => MapId(x) == m);
        bar.SelectedItem = firstAtlantis ? atlantisItem : surfaceItem;
        Apply(firstAtlantis);
        // Apply was called directly for the initial tab; this handler covers later tab switches by
        // toggling which grid is visible.
        bar.SelectionChanged += (_, _) => Apply(bar.SelectedItem == atlantisItem);

        root.Children.Add(bar);
        root.Children.Add(surface);
        root.Children.Add(atlantis);

        if (_notes.Count > 0)
            root.Children.Add(new TextBlock
            {
                Text = LocalizationManager.GetString("Quests_Map_Legend", "Vurgulu kenarlı haritalar görev veren NPC'nin bulunduğu haritalardır."),
                FontSize = 12,
                Opacity = 0.7
            });

        return new ScrollViewer
        {
            Content = root,
            HorizontalScrollMode = ScrollMode.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
    }

    private Grid BuildGrid(IReadOnlyList<WorldMapEntry> maps, double width, double height)
    {
        var grid = new Grid { RowSpacing = 3, ColumnSpacing = 3, HorizontalAlignment = HorizontalAlignment.Left };
        // Row and column counts are the largest index plus one, e.g. entries in rows 0 to 4 give
        // five rows; Max throws if the list is empty.
        for (int r = 0; r <= maps.Max(m => m.Row); r++)
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(height) });
        for (int c = 0; c <= maps.Max(m => m.Column); c++)
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width) });

        foreach (var map in maps)
            grid.Children.Add(BuildTile(map));

        return grid;
    }

    private Button BuildTile(WorldMapEntry map)
    {
        short? mapId = MapId(map);
        bool isDivineHaven = map.IsDivineHaven;
        // With DivineHavenOption set, a Divine Haven tile is selected when that option is chosen;
        // otherwise any tile is selected by matching map id.
        bool isSelected = isDivineHaven && DivineHavenOption != null
            ? SelectedOption == DivineHavenOption
            : mapId.HasValue && mapId.Value == SelectedMapId;
        // Divine Haven tiles always get the fixed localized note; other tiles get a note only if
        // their resolved id is in the notes.
        string? note = isDivineHaven
            ? LocalizationManager.GetString(
                "Quests_Map_DivineHavenNote",
                "Deniz yolu yok · 173 numaralı aksiyon eşyasıyla güvenli liman ya da ROK haritasından gidilir")
            : (mapId.HasValue && _notes.TryGetValue(mapId.Value, out var n) ? n : null);

        var grid = new Grid();
        grid.Children.Add(new TextBlock
        {
            Text = map.Name,
            FontSize = 11,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            FontStyle = isDivineHaven ? Windows.UI.Text.FontStyle.Italic : Windows.UI.Text.FontStyle.Normal,
            Opacity = isDivineHaven && !isSelected ? 0.7 : 1,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        });

        if (!string.IsNullOrEmpty(map.Badge))
            grid.Children.Add(new TextBlock
            {
                Text = map.Badge,
                FontSize = 8,
                Opacity = 0.7,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top
            });

        // Marks the tile whose name equals CurrentMapName.
        if (string.Equals(map.Name, CurrentMapName, StringComparison.OrdinalIgnoreCase))
            grid.Children.Add(new TextBlock
            {
                Text = "⛵",
                FontSize = 9,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom
            });

        // Since && binds tighter than ||, a tile is enabled when it is a Divine Haven with an
        // option key, or when its id resolves and IsSelectable accepts it. Tiles whose name has no
        // static cell stay disabled.
        var button = new Button
        {
            Content = grid,
            Padding = new Thickness(2),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
            IsEnabled = isDivineHaven && DivineHavenOption != null || mapId.HasValue && IsSelectable(map)
        };
        // Only one look applies, in this order: selected accent, safe-haven tint, then note
        // border. A noted safe haven shows the tint, not the border, but its tooltip still carries
        // the note.
        if (isSelected)
            button.Style = (Style)Application.Current.Resources["AccentButtonStyle"];
        else if (map.IsSafeHaven)
            button.Background = new SolidColorBrush(Color.FromArgb(46, 2, 132, 199));
        else if (note != null)
        {
            button.BorderBrush = (Brush)Application.Current.Resources["AccentFillColorDefaultBrush"];
            button.BorderThickness = new Thickness(2);
        }
        Grid.SetRow(button, map.Row);
        Grid.SetColumn(button, map.Column);

        // The same text serves as tooltip and accessible name, e.g. "Name · note" or just the
        // name.
        var tooltip = note != null ? $"{map.Name} · {note}" : map.Name;
        ToolTipService.SetToolTip(button, tooltip);
        AutomationProperties.SetName(button, tooltip);

        if (isDivineHaven && DivineHavenOption is string option)
            button.Click += (_, _) =>
            {
                SelectOption(option);
                _flyout.Hide();
            };
        else if (mapId.HasValue)
        {
            // Copied to a plain short so the click handler captures a non-nullable id.
            short id = mapId.Value;
            button.Click += (_, _) =>
            {
                SelectMap(id);
                _flyout.Hide();
            };
        }

        return button;
    }

    public static string MapLabel(short mapId)
    {
        // Uses the static cell's name when the id is known, otherwise a localized "#id" style
        // label formatted with the current culture.
        return WorldMapDefinitions.GetStaticMapCell(mapId)?.mapName
               ?? string.Format(CultureInfo.CurrentCulture,
                   LocalizationManager.GetString("Quests_MapName", "Harita #{0}"), mapId);
    }

    private static short? MapId(WorldMapEntry map)
    {
        // Resolved from the entry's name, so a tile whose name has no static cell gets null.
        return WorldMapDefinitions.GetStaticMapCell(map.Name)?.mapId;
    }

    private void OnFlyoutOpening(object? sender, object e)
    {
        // The whole tree is recreated on each opening, replacing the previous content.
        _flyout.Content = BuildContent();
    }
}
