/*
 * Builds the world map tab and turns tile clicks and tile menu choices into calls on the client's
 * MoveManager. CreateMapTab lays out the status texts and the route bar. It adds one plane per map
 * list through CreateMapPlane and an empty raid panel. CreateMapTile builds each tile and stores
 * its parts in dictionaries keyed by map name, so later updates can restyle tiles without
 * rebuilding them. Taps and menu items call PlanRouteTo or SetMapAllowed and then UpdateMapUI.
 * ApplyTileStyle and UpdateRaidMapUI repaint from the current state and can run any number of
 * times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using TorvoNex.App.Services;
using TorvoNex.Seafight.Data;
using TorvoNex.Seafight.Enums;
using Windows.UI;

namespace TorvoNex.App.Pages;

/// <summary>
/// The world map tab: a tile per map of the surface and Atlantis planes (where DrawRouteLines
/// expects them), the route bar and the raid maps. A tile click plans a route there; its context
/// menu allows or denies the map for the bot and sets the preset for arriving there.
/// </summary>
public sealed partial class ClientDashboardView
{
    /// <summary>
    /// Returns the tab collapsed. It sets the map fields it uses (_mapCurrentLocationText,
    /// _mapStatusText, _mapRouteInfoText, _mapStartNavBtn, _mapRouteBar, both route canvases and
    /// _raidMapPanel), so methods that read them must run after it. UpdateRaidMapUI checks its
    /// panel for null for this reason.
    /// </summary>
    private Grid CreateMapTab()
    {
        var tab = new Grid { Visibility = Visibility.Collapsed };
        var stack = new StackPanel { Spacing = 12 };
        // Scrolling in both directions keeps the wide plane canvases reachable when the tab is
        // narrower than they are.
        tab.Children.Add(new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollMode = ScrollMode.Enabled,
            Content = stack
        });

        var texts = new StackPanel { Spacing = 4 };
        _mapCurrentLocationText = new TextBlock { FontSize = 15, FontWeight = FontWeights.SemiBold };
        _mapStatusText = new TextBlock { FontSize = 12, Foreground = ResourceBrush("TextFillColorSecondaryBrush") };
        texts.Children.Add(_mapCurrentLocationText);
        texts.Children.Add(_mapStatusText);
        texts.Children.Add(Localized("Map_Hint", "Bir haritaya tıklayınca oraya rota planlanır. Sağ tık: botun kullanabileceği haritalara ekle/çıkar ve o haritaya varışta geçilecek ön ayar. Rota yalnız seçili ve girilebilir haritalardan geçer.", 12, secondary: true));
        stack.Children.Add(Card(texts));

        // Shown by DrawRouteLines while a route exists; Start only while it is not followed.
        var routeGrid = new Grid { ColumnSpacing = 8 };
        // The star column gives the wrapping route text all the remaining width, and the two
        // button columns take only their content's width.
        routeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        routeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        routeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        _mapRouteInfoText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap };
        _mapStartNavBtn = LocalizedButton("Map_StartNavigation", "Navigasyonu Başlat", (s, e) =>
        {
            // StartNavigation returns false when there is nothing to follow. The warning then goes
            // to the log and the overlay. UpdateMapUI runs in both cases, so the bar and the Start
            // button show the new state.
            if (!_client.MoveManager.StartNavigation())
                LogOverlayService.WarningMessage(L("Map_NoRoute", "Başlatılacak bir rota yok."), "system", "Map");
            UpdateMapUI();
        });
        // If the resources have no AccentButtonStyle, or the value is not a Style, the button gets
        // a null style and keeps its default look.
        _mapStartNavBtn.Style = Application.Current.Resources.TryGetValue("AccentButtonStyle", out object accent) ? accent as Style : null;
        Button stop = LocalizedButton("Map_StopNavigation", "Durdur", (s, e) =>
        {
            // Stopping refreshes at once, so the Start button and the route bar change without
            // waiting for another update.
            _client.MoveManager.StopNavigation();
            UpdateMapUI();
        });
        SetColumn(_mapStartNavBtn, 1);
        SetColumn(stop, 2);
        routeGrid.Children.Add(_mapRouteInfoText);
        routeGrid.Children.Add(_mapStartNavBtn);
        routeGrid.Children.Add(stop);
        _mapRouteBar = Card(routeGrid);
        _mapRouteBar.Visibility = Visibility.Collapsed;
        stack.Children.Add(_mapRouteBar);

        stack.Children.Add(Localized("Layer_Surface", "Yüzey", 15, bold: true));
        // Each plane leaves the same 4-pixel gap between tiles: surface cells are 72×60 with 68×56
        // tiles, and Atlantis cells are 88×68 with 84×64 tiles. The out canvases are the overlays
        // that route lines are drawn on.
        stack.Children.Add(CreateMapPlane(WorldMapDefinitions.Maps, 72, 60, 68, 56, out _surfaceRouteCanvas));
        stack.Children.Add(Localized("Layer_Atlantis", "Atlantis", 15, bold: true));
        stack.Children.Add(CreateMapPlane(WorldMapDefinitions.AtlantisMaps, 88, 68, 84, 64, out _atlantisRouteCanvas));
        stack.Children.Add(Localized("Map_RaidMaps", "Raid Haritaları", 15, bold: true));
        // This stays empty here. UpdateRaidMapUI clears and refills it on every call.
        _raidMapPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        stack.Children.Add(_raidMapPanel);
        return tab;
    }

    /// <summary>
    /// The tiles of one plane at Column·colWidth, Row·rowHeight, with the route canvas laid over
    /// them at the same size (it takes no clicks).
    /// </summary>
    private Grid CreateMapPlane(List<WorldMapEntry> maps, double colWidth, double rowHeight, double tileWidth, double tileHeight, out Canvas? routeCanvas)
    {
        // The canvas reaches one cell past the largest column and row. For example, a largest
        // Column of 7 with colWidth 72 gives (7 + 1) · 72 = 576. Max throws on an empty list, so
        // each plane needs at least one map.
        double width = (maps.Max(m => m.Column) + 1) * colWidth, height = (maps.Max(m => m.Row) + 1) * rowHeight;
        var tiles = new Canvas { Width = width, Height = height };
        foreach (WorldMapEntry entry in maps)
        {
            Border tile = CreateMapTile(entry, tileWidth, tileHeight);
            // Tiles are placed by cell, not by tile size, so the difference between cell and tile
            // size is the gap to the next tile.
            Canvas.SetLeft(tile, entry.Column * colWidth);
            Canvas.SetTop(tile, entry.Row * rowHeight);
            tiles.Children.Add(tile);
        }
        // Because it shares the tiles' grid cell and size, the overlay starts at the same origin,
        // so lines drawn in cell coordinates land over the matching tiles.
        routeCanvas = new Canvas { Width = width, Height = height, IsHitTestVisible = false };
        // Left alignment keeps the plane at its canvas width instead of centring it in the stack.
        var plane = new Grid { HorizontalAlignment = HorizontalAlignment.Left };
        plane.Children.Add(tiles);
        plane.Children.Add(routeCanvas);
        return plane;
    }

    /// <summary>
    /// Stacks the name, the collapsed ship and preset icons, an optional haven badge, the guild
    /// frame and the route badge in one Grid. It then records each part under the map name so later
    /// updates can reach it.
    /// </summary>
    private Border CreateMapTile(WorldMapEntry entry, double width, double height)
    {
        string name = entry.Name;
        var nameText = new TextBlock
        {
            Text = name, FontSize = 9, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, MaxLines = 3,
            TextTrimming = TextTrimming.CharacterEllipsis, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(3, 8, 3, 8)
        };
        var ship = new TextBlock { Text = "🚢", FontSize = 10, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(2, 0, 0, 0), Visibility = Visibility.Collapsed };
        var presetIcon = new TextBlock { FontSize = 10, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 2, 0), Visibility = Visibility.Collapsed };
        var badgeText = new TextBlock { FontSize = 9, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Colors.White), HorizontalAlignment = HorizontalAlignment.Center };
        var routeBadge = new Border { CornerRadius = new CornerRadius(7), MinWidth = 14, Height = 14, Padding = new Thickness(3, 0, 3, 0), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 1, 1, 0), Visibility = Visibility.Collapsed, Child = badgeText };
        var guildText = new TextBlock { FontSize = 8, FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 1, 0, 0) };
        var guildBorder = new Border { BorderThickness = new Thickness(2), CornerRadius = new CornerRadius(6), Visibility = Visibility.Collapsed, IsHitTestVisible = false, Child = guildText };

        var content = new Grid();
        content.Children.Add(nameText);
        content.Children.Add(ship);
        content.Children.Add(presetIcon);
        // Divine Haven is checked first, so a map flagged as both gets only the DH badge.
        string? code = entry.IsDivineHaven ? "DH" : entry.IsSafeHaven ? "SH" : null;
        if (code is not null)
        {
            content.Children.Add(new Border
            {
                Background = GetBadgeBackground(code), CornerRadius = new CornerRadius(3), Padding = new Thickness(2, 0, 2, 0),
                HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(2, 0, 0, 2),
                Child = new TextBlock { Text = code, FontSize = 7, Foreground = new SolidColorBrush(Colors.White) }
            });
        }
        // Children added later draw on top, so the guild frame and the route badge sit over the
        // name and badges. The guild frame lets taps pass through to the tile.
        content.Children.Add(guildBorder);
        content.Children.Add(routeBadge);

        var tile = new Border { Width = width, Height = height, CornerRadius = new CornerRadius(6), BorderThickness = new Thickness(1), Child = content };
        // The handlers capture the name string, so route planning and the menu work by map name
        // and not by the entry object.
        tile.Tapped += (s, e) => PlanRouteTo(name);
        tile.ContextFlyout = CreateMapTileMenu(name);

        // Indexer assignment replaces entries, so if two maps share a name the later tile takes
        // over all eight dictionaries and updates reach only that tile.
        _mapTileBorders[name] = tile;
        _mapTileNameTexts[name] = nameText;
        _mapTileRouteBadges[name] = routeBadge;
        _mapTileRouteBadgeTexts[name] = badgeText;
        _mapTileShipIcons[name] = ship;
        _mapTilePresetIcons[name] = presetIcon;
        _mapTileGuildBorders[name] = guildBorder;
        _mapTileGuildTexts[name] = guildText;
        return tile;
    }

    /// <summary>
    /// The menu's texts and check state are set in Opening rather than here, so each time it opens
    /// it shows the current language and MoveManager's current allow list.
    /// </summary>
    private MenuFlyout CreateMapTileMenu(string mapName)
    {
        var allowed = new ToggleMenuFlyoutItem();
        allowed.Click += (s, e) =>
        {
            // The toggle item has already flipped IsChecked when Click runs, so the value passed
            // is the state the user just chose.
            _client.MoveManager.SetMapAllowed(mapName, allowed.IsChecked);
            UpdateMapUI();
        };
        var route = new MenuFlyoutItem();
        route.Click += (s, e) => PlanRouteTo(mapName);
        var preset = new MenuFlyoutItem();
        preset.Click += (s, e) => ShowMapPresetDialog(mapName);

        var menu = new MenuFlyout { Items = { allowed, route, preset } };
        menu.Opening += (s, e) =>
        {
            allowed.IsChecked = _client.MoveManager.IsMapAllowed(mapName);
            allowed.Text = L("Map_Menu_Allowed", "Bot bu haritayı kullanabilir");
            route.Text = L("Map_Menu_Route", "Buraya rota planla");
            preset.Text = L("Map_Menu_Preset", "Varışta ön ayar...");
        };
        return menu;
    }

    /// <summary>Plans a route from the current map to mapName (MoveManager.PlanPath) and shows it.</summary>
    private void PlanRouteTo(string mapName)
    {
        // Without a known current map there is no start point, so the method warns and returns
        // without planning or refreshing.
        if (_client.MoveManager.CurrentMap is null)
        {
            LogOverlayService.WarningMessage(L("Map_CurrentUnknown", "Mevcut harita henüz bilinmiyor; rota planlanamadı."), "system", "Map");
            return;
        }
        MapPathResult path = _client.MoveManager.PlanPath(mapName);
        // UpdateMapUI runs whether or not a path was found. On failure the user gets the warning
        // and the map shows whatever state PlanPath left.
        if (!path.Success)
            LogOverlayService.WarningMessage(string.Format(L("Map_RouteNotFound", "{0} haritasına rota bulunamadı. Rota yalnız seçili ve girilebilir haritalardan geçer."), mapName), "system", "Map");
        UpdateMapUI();
    }

    /// <summary>The level of the static map cell; 0 when the map has none.</summary>
    private static int GetMapRequiredLevel(string mapName) => WorldMapDefinitions.GetStaticMapCell(mapName)?.minLevel ?? 0;

    /// <summary>
    /// The player's own guild gets its own colour whatever its relation. Other guilds are coloured
    /// by relation, and any relation not listed falls to the default colour. Each call creates a
    /// new brush.
    /// </summary>
    private static Brush GetGuildRelationBrush(GuildColours colour, bool isOwn) => new SolidColorBrush(isOwn
        ? Color.FromArgb(255, 234, 179, 8)
        : colour switch
        {
            GuildColours.Friendly => Color.FromArgb(255, 34, 197, 94),
            GuildColours.Enemy => Color.FromArgb(255, 239, 68, 68),
            GuildColours.NAP => Color.FromArgb(255, 59, 130, 246),
            GuildColours.Custom => Color.FromArgb(255, 168, 85, 247),
            _ => Color.FromArgb(255, 148, 163, 184)
        });

    /// <summary>
    /// Allowed maps are filled (Atlantis teal, surface blue), others slate; maps the player cannot
    /// enter are dimmed. The border marks the current map, the goal, the route and quest maps.
    /// </summary>
    private void ApplyTileStyle(Border border, TextBlock? nameText, WorldMapEntry entry, bool allowed, bool current, bool accessible, bool onPath, bool goal, bool questMap)
    {
        // An allowed fill uses alpha 200 and a disallowed one alpha 140, so more of the background
        // shows through disallowed tiles.
        Color fill = allowed ? (entry.IsAtlantis ? Color.FromArgb(200, 13, 148, 136) : Color.FromArgb(200, 30, 64, 175)) : Color.FromArgb(140, 51, 65, 85);
        border.Background = new SolidColorBrush(fill);
        // The half opacity applies on top of the fill's alpha, so a tile that is both disallowed
        // and inaccessible looks fainter still.
        border.Opacity = accessible ? 1 : 0.5;
        // Only one edge colour is used, chosen in the order current, goal, on path, quest map. For
        // example, a current map that also lies on the route shows only the current-map colour.
        Color? edge = current ? Color.FromArgb(255, 245, 158, 11)
                    : goal ? Color.FromArgb(255, 34, 197, 94)
                    : onPath ? Color.FromArgb(255, 6, 182, 212)
                    : questMap ? Color.FromArgb(255, 168, 85, 247)
                    : null;
        border.BorderBrush = edge is { } c ? new SolidColorBrush(c) : ResourceBrush("CardStrokeColorDefaultBrush");
        // A marked edge is drawn 2.5 thick and an unmarked one 1 thick, the same thickness the
        // tile is built with.
        border.BorderThickness = new Thickness(edge is null ? 1 : 2.5);
        // The border and opacity are styled even when no name text is passed.
        if (nameText is not null)
        {
            nameText.Foreground = allowed ? new SolidColorBrush(Colors.White) : ResourceBrush("TextFillColorSecondaryBrush");
            nameText.FontWeight = current ? FontWeights.Bold : FontWeights.Normal;
        }
    }

    /// <summary>
    /// One card per raid map: its level band, the player's tickets (summed over the inventory's
    /// categories, as the access check counts them) and whether the player may enter now.
    /// </summary>
    private void UpdateRaidMapUI()
    {
        // Returns quietly if the tab has not been built yet.
        if (_raidMapPanel is null) return;
        // Every call rebuilds all the cards from scratch instead of updating the existing ones.
        _raidMapPanel.Children.Clear();
        // An unknown player level counts as 0 for the level check.
        int level = _client.PlayerData.UserInitInfo?.level ?? 0;
        foreach (RaidMapEntry raid in WorldMapDefinitions.RaidMaps)
        {
            // Adds the ticket item's amount from every inventory category, and a category without
            // the item adds 0. For example, 2 in one category and 3 in another give 5.
            long tickets = _client.Inventory.Values.Sum(items => items.TryGetValue((int)raid.Item, out long amount) ? amount : 0);
            // A raid is open only when the level check passes and at least one ticket is held.
            // Either failure dims the card and shows the locked tooltip.
            bool open = raid.IsLevelAllowed(level) && tickets > 0;
            // With no current map this comparison is false, so no card gets the ship mark.
            bool here = _client.MoveManager.CurrentMap?.mapId == raid.MapId;
            var panel = new StackPanel { Spacing = 2, Width = 150 };
            panel.Children.Add(new TextBlock { Text = (here ? "🚢 " : "") + raid.Name, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis });
            panel.Children.Add(new TextBlock { Text = $"Lvl {raid.MinLevel}–{raid.MaxLevel}", FontSize = 12 });
            panel.Children.Add(new TextBlock { Text = $"🎟️ {raid.Item} x{tickets:N0}", FontSize = 12 });
            Border card = Card(panel);
            card.Opacity = open ? 1 : 0.55;
            ToolTipService.SetToolTip(card, open ? L("Map_Raid_Open", "Girilebilir") : L("Map_Raid_Locked", "Kilitli: seviye aralığı dışında veya bilet yok"));
            _raidMapPanel.Children.Add(card);
        }
    }
}
