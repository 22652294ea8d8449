/*
 * Builds the world-map page of the client dashboard from the client's state. UpdateMapUI reads the
 * move manager (current map, allowed maps, active path, per-map presets and cell data), player
 * level and inventory, guild island tags and quest labels. It restyles each tile registered in the
 * tile dictionaries, which are keyed by map name, and sets the tile's tooltip. It then calls
 * DrawRouteLines to redraw the route overlay on the surface or Atlantis canvas.
 * OpenMapPresetDialog lets the user pick or clear a preset for one map through the move manager,
 * then calls UpdateMapUI again so the tiles show the change.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using TorvoNex.App.Managers;
using TorvoNex.Seafight.Data;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Stubs;
using TorvoNex.Seafight.Messages.Custom;
using Windows.UI;

namespace TorvoNex.App.Pages
{
    public sealed partial class ClientDashboardView : Grid
    {
        /// <summary>
        /// Redraws the active route as a wide translucent polyline, a dashed polyline and one dot
        /// per step, placed on a fixed tile grid. It also shows or hides the route bar, its text
        /// and the start-navigation button to match the path and navigation state.
        /// </summary>
        private void DrawRouteLines()
        {
            // Both canvases are cleared before any early return, so a route left on one layer
            // disappears when the path moves to the other layer or ends.
            if (_surfaceRouteCanvas != null) _surfaceRouteCanvas.Children.Clear();
            if (_atlantisRouteCanvas != null) _atlantisRouteCanvas.Children.Clear();

            var path = _client.MoveManager.ActivePath;
            // A path with fewer than two entries has no segment to draw, so only the bar is
            // hidden; the canvases are already empty.
            if (path == null || !path.Success || path.PathEntries.Count < 2)
            {
                if (_mapRouteBar != null) _mapRouteBar.Visibility = Visibility.Collapsed;
                return;
            }

            if (_mapRouteBar != null) _mapRouteBar.Visibility = Visibility.Visible;

            if (_mapRouteInfoText != null)
            {
                // The prefix tells an active navigation apart from a route that is only planned.
                var prefix = _client.MoveManager.IsNavigatingPath ? "🚀 " : "🧭 ";
                _mapRouteInfoText.Text = $"{prefix}{path.FormattedRoute} ({path.TotalJumps} {LocalizationManager.GetString("Map_Hops", "Atlama")})";
            }

            if (_mapStartNavBtn != null)
            {
                // The start button is offered only while the route is not already being navigated.
                _mapStartNavBtn.Visibility = _client.MoveManager.IsNavigatingPath ? Visibility.Collapsed : Visibility.Visible;
            }

            // The layer is taken from the first entry only, and every point of the route is then
            // placed with that layer's grid sizes.
            bool isAtlantis = path.PathEntries[0].IsAtlantis;
            var routeCanvas = isAtlantis ? _atlantisRouteCanvas : _surfaceRouteCanvas;
            // The route bar has already been updated at this point, so a missing canvas skips only
            // the drawing.
            if (routeCanvas == null) return;

            // Coordinates calculation
            double colWidth = isAtlantis ? 88 : 72;
            // Row and column pitch are each 4 pixels larger than the tile size, so points land on
            // tile centres and not on the spacing between tiles.
            double rowHeight = isAtlantis ? 68 : 60;
            double tileWidth = isAtlantis ? 84 : 68;
            double tileHeight = isAtlantis ? 64 : 56;

            // Each polyline gets its own collection, filled with the same points.
            var points = new PointCollection();
            var animPoints = new PointCollection();
            var coords = new List<(double X, double Y, int StepIdx)>();

            for (int i = 0; i < path.PathEntries.Count; i++)
            {
                var entry = path.PathEntries[i];
                // Calculate center of the tile
                double x = entry.Column * colWidth + (tileWidth / 2.0);
                // Example on the surface: column 2, row 1 gives x = 2*72 + 68/2 = 178 and y = 1*60
                // + 56/2 = 88.
                double y = entry.Row * rowHeight + (tileHeight / 2.0);

                points.Add(new Windows.Foundation.Point(x, y));
                animPoints.Add(new Windows.Foundation.Point(x, y));
                // The step index is kept with each point so the dot pass can tell start, goal and
                // intermediate steps apart.
                coords.Add((x, y, i));
            }

            // 1. Background subtle glow/shadow line
            var backgroundLine = new Polyline
            {
                Points = points,
                Stroke = new SolidColorBrush(Windows.UI.Color.FromArgb(100, 6, 182, 212)), // Cyan-500 w/ 40% opacity
                StrokeThickness = 8,
                StrokeLineJoin = PenLineJoin.Round,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round
            };
            // Children added earlier render beneath later ones, so this wide line sits under the
            // dashed line and the dots.
            routeCanvas.Children.Add(backgroundLine);

            // 2. The dashed pattern line
            var dashArray = new DoubleCollection();
            // Dash values are multiples of the stroke thickness, so with thickness 3 this draws
            // 12-pixel dashes and 6-pixel gaps.
            dashArray.Add(4.0); // dash
            dashArray.Add(2.0); // gap

            var animatedLine = new Polyline
            {
                Points = animPoints,
                Stroke = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 34, 211, 238)), // Cyan-400
                StrokeThickness = 3,
                StrokeLineJoin = PenLineJoin.Round,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                StrokeDashArray = dashArray
            };
            
            routeCanvas.Children.Add(animatedLine);

            // Also plot the step node highlight points
            foreach (var coord in coords)
            {
                double x = coord.X;
                double y = coord.Y;
                int stepIdx = coord.StepIdx;

                // The path has at least two entries here, so start and goal are always different
                // dots.
                bool isGoal = stepIdx == path.PathEntries.Count - 1;
                bool isStart = stepIdx == 0;

                var nodeDot = new Ellipse
                {
                    Width = isStart || isGoal ? 12 : 8,
                    Height = isStart || isGoal ? 12 : 8,
                    Fill = isGoal ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 34, 197, 94)) : // Green
                           isStart ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 245, 158, 11)) : // Amber
                           new SolidColorBrush(Windows.UI.Color.FromArgb(255, 6, 182, 212)) // Cyan
                };

                // Canvas.SetLeft and SetTop place the top-left corner, so half the size is
                // subtracted to centre the dot: a 12-pixel goal dot at x = 178 gets left 172.
                Microsoft.UI.Xaml.Controls.Canvas.SetLeft(nodeDot, x - (nodeDot.Width / 2.0));
                Microsoft.UI.Xaml.Controls.Canvas.SetTop(nodeDot, y - (nodeDot.Height / 2.0));
                routeCanvas.Children.Add(nodeDot);
            }
        }

        /// <summary>
        /// Returns a new brush on every call. Codes are matched exactly; any other value, null
        /// included, falls through to the slate default, and "A" and "DH" share the same colour.
        /// </summary>
        private SolidColorBrush GetBadgeBackground(string badge)
        {
            return badge switch
            {
                "C" => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 30, 144, 255)), // DodgerBlue
                "F" => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 65, 105, 225)), // RoyalBlue
                "A" => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 217, 119, 6)),  // Amber-600
                "LF" => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 14, 116, 144)), // CyanDeep
                "SH" => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 2, 132, 199)),  // Blue-600
                "DH" => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 217, 119, 6)),  // Amber-600
                "ATL" => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 13, 148, 136)), // Teal-600
                _ => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 100, 116, 139))   // Slate-500
            };
        }

        private void UpdateMapUI()
        {
            // Without a client or move manager there is nothing to read, and the route overlay is
            // left untouched as well.
            if (_client == null || _client.MoveManager == null) return;

            // The raid map is refreshed first and separately from the world-map tiles below.
            UpdateRaidMapUI();

            // The quest labels are read once and reused for every tile in the loop.
            var questMapLabels = _client.QuestManager.GetQuestMapLabels();

            // Resolve current location name and level robustly
            string? runtimeMapName = _client.MoveManager.GetCurrentMapName();
            // The runtime name has priority; the trimmed description of the current map is used
            // only when the runtime name is null.
            string? currentMapName = runtimeMapName ?? _client.MoveManager.CurrentMap?.description?.Trim();
            
            // Zero stands for an unknown id; every later check requires a value above zero.
            short currentMapId = _client.MoveManager.CurrentMap?.mapId ?? 0;
            int currentLevel = _client.PlayerData?.UserInitInfo?.level ?? 0;

            // A name resolved from a known id replaces currentMapName, while runtimeMapName keeps
            // its own value and still comes first for the location text.
            if (currentMapId > 0)
            {
                var resolvedName = _client.MoveManager.GetMapName(currentMapId);
                if (resolvedName != null && !string.IsNullOrEmpty(resolvedName))
                {
                    currentMapName = resolvedName;
                }
            }

            if (_mapStatusText != null)
            {
                // Shows how many maps the bot may use out of all defined world maps.
                _mapStatusText.Text = string.Format(LocalizationManager.GetString("Map_SelectedCount", "Seçili Haritalar: {0} / {1}"), _client.MoveManager.AllowedMaps.Count, WorldMapDefinitions.AllMaps.Count());
            }
            
            if (_mapCurrentLocationText != null)
            {
                // Fallback chain for the location text: runtime name, then resolved name, then the
                // id, then the localized unknown text. For example, no names and id 12 give "Map
                // #12".
                var displayLoc = !string.IsNullOrEmpty(runtimeMapName) 
                    ? runtimeMapName 
                    : (!string.IsNullOrEmpty(currentMapName) ? currentMapName : (currentMapId > 0 ? $"Map #{currentMapId}" : LocalizationManager.GetString("Common_Unknown", "Bilinmiyor")));
                
                // The level suffix is added only when a level above zero is known.
                var levelStr = currentLevel > 0 ? $" | Lvl: {currentLevel}" : "";
                _mapCurrentLocationText.Text = string.Format(LocalizationManager.GetString("Map_CurrentLocation", "Mevcut Konum: {0}"), displayLoc) + levelStr;
            }

            // Evaluate active path to highlight nodes and lines
            var activePath = _client.MoveManager.ActivePath;
            // A one-entry path counts here, though DrawRouteLines draws nothing for it; that
            // single entry is both start and goal and gets the goal badge.
            bool hasPath = activePath != null && activePath.Success && activePath.PathEntries.Count > 0;

            foreach (var mapEntry in WorldMapDefinitions.AllMaps)
            {
                // Maps without a registered border get no styling, badge or tooltip.
                if (_mapTileBorders.TryGetValue(mapEntry.Name, out var border))
                {
                    // nameText stays null when no name text is registered, and it is passed on to
                    // ApplyTileStyle unchanged.
                    _mapTileNameTexts.TryGetValue(mapEntry.Name, out var nameText);

                    bool isAllowed = _client.MoveManager.IsMapAllowed(mapEntry.Name);
                    int? resolvedId = _client.MoveManager.GetMapId(mapEntry.Name);
                    string? resolvedRuntimeName = resolvedId.HasValue ? _client.MoveManager.GetMapName(resolvedId.Value) : null;
                    
                    bool isCurrent = false;
                    // The current tile is matched in order: by numeric id, then by runtime name,
                    // then by the resolved current name. All name comparisons ignore case.
                    if (currentMapId > 0 && resolvedId.HasValue && resolvedId.Value == currentMapId)
                    {
                        isCurrent = true;
                    }
                    else if (!string.IsNullOrEmpty(runtimeMapName) && string.Equals(runtimeMapName, mapEntry.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        isCurrent = true;
                    }
                    else if (!string.IsNullOrEmpty(currentMapName) &&
                             (string.Equals(currentMapName, mapEntry.Name, StringComparison.OrdinalIgnoreCase) ||
                              (resolvedRuntimeName != null && string.Equals(currentMapName, resolvedRuntimeName, StringComparison.OrdinalIgnoreCase)) ||
                              (mapEntry.IsSafeHaven && (currentMapName.Contains("Safe", StringComparison.OrdinalIgnoreCase) || currentMapName.Contains("Liman", StringComparison.OrdinalIgnoreCase)) && currentMapName.Contains(mapEntry.Name, StringComparison.OrdinalIgnoreCase))))
                    {
                        // The last alternative covers safe-haven tiles whose current name contains
                        // "Safe" or "Liman" together with the tile's own name.
                        isCurrent = true;
                    }

                    // Evaluate if this map is on the current path or a step/goal
                    bool isOnPath = false;
                    bool isGoal = false;
                    bool isStart = false;
                    int stepIndex = -1;

                    if (hasPath)
                    {
                        // FindIndex returns the first match, so a map that appears twice on a
                        // route is badged for its first step.
                        stepIndex = activePath!.PathEntries.FindIndex(e => string.Equals(e.Name, mapEntry.Name, StringComparison.OrdinalIgnoreCase));
                        if (stepIndex >= 0)
                        {
                            isOnPath = true;
                            isStart = (stepIndex == 0);
                            isGoal = (stepIndex == activePath.PathEntries.Count - 1);
                        }
                    }

                    // Make path badges visible and update text
                    if (_mapTileRouteBadges.TryGetValue(mapEntry.Name, out var badge) && _mapTileRouteBadgeTexts.TryGetValue(mapEntry.Name, out var badgeText))
                    {
                        if (isOnPath)
                        {
                            badge.Visibility = Visibility.Visible;
                            // The goal check comes before the start check, so an entry that is
                            // both shows the goal badge.
                            if (isGoal)
                            {
                                badgeText.Text = "🎯";
                                badge.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 34, 197, 94)); // Green
                            }
                            else if (isStart)
                            {
                                badgeText.Text = "⚓";
                                badge.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 245, 158, 11)); // Amber
                            }
                            else
                            {
                                // Intermediate steps show their index; the third entry of a route
                                // shows "2".
                                badgeText.Text = $"{stepIndex}";
                                badge.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 6, 182, 212)); // Cyan
                            }
                        }
                        else
                        {
                            // Tiles off the route hide their badge, which clears badges left from
                            // an earlier route.
                            badge.Visibility = Visibility.Collapsed;
                        }
                    }

                    // The minimum level comes from the move manager, using id 0 when the name did
                    // not resolve. GetMapRequiredLevel is used only when that lookup returns null.
                    int reqLevel = _client.MoveManager.GetMapMinLevel(mapEntry.Name, (short)(resolvedId ?? 0)) ?? GetMapRequiredLevel(mapEntry.Name);
                    // Accessibility depends on the player's level and inventory, not on whether
                    // the map is allowed.
                    bool isAccessible = WorldMapDefinitions.IsMapAccessible(mapEntry.Name, currentLevel, _client.Inventory);

                    if (_mapTileShipIcons.TryGetValue(mapEntry.Name, out var shipText))
                    {
                        // Only a tile judged current shows the ship icon; all other tiles have it
                        // hidden again on each refresh.
                        shipText.Visibility = isCurrent ? Visibility.Visible : Visibility.Collapsed;
                    }

                    // Resolve preset
                    string presetInfo = "";
                    long? mapPresetId = _client.MoveManager.GetMapPreset(mapEntry.Name);
                    // The preset is looked up by id in the player's list and stays null when the
                    // stored id is not there.
                    var preset = mapPresetId.HasValue ? _client.PlayerData.Presets.FirstOrDefault(p => p.presetId == mapPresetId.Value) : null;

                    if (_mapTilePresetIcons.TryGetValue(mapEntry.Name, out var presetIcon))
                    {
                        // With no matching preset, the icon falls back to the Atlantis or Surface
                        // preset type of the tile's layer.
                        presetIcon.Text = PresetComboItem.GetIcon(preset?.presetType ?? (mapEntry.IsAtlantis ? PresetTypes.Atlantis : PresetTypes.Surface));
                        // The icon is visible whenever an id is stored, even if that preset was
                        // not found in the player's list.
                        presetIcon.Visibility = mapPresetId.HasValue ? Visibility.Visible : Visibility.Collapsed;
                    }

                    if (mapPresetId.HasValue)
                    {
                        // An unknown preset is shown by its raw id, for example "#42".
                        var presetName = preset != null ? PresetComboItem.NameOf(preset) : $"#{mapPresetId.Value}";
                        presetInfo = string.Format(LocalizationManager.GetString("Map_PresetInfo", "\n🎛️ Ön Ayar: {0}"), presetName);
                    }

                    // Resolve Guild Island Owner
                    string guildInfo = "";

                    // Island tags are keyed by the short map id, so a map whose id did not resolve
                    // never shows a guild owner.
                    if (resolvedId.HasValue && _client.GuildIslandTags.TryGetValue((short)resolvedId.Value, out var islandTuple))
                    {
                        var islandData = islandTuple.data;
                        var hasGuildBonus = islandTuple.hasGuildBonus;
                        if (islandData != null && !string.IsNullOrWhiteSpace(islandData.tag))
                        {
                            var tag = islandData.tag.Trim();
                            // The island counts as the player's own when the player's guild id
                            // equals the island's guild id.
                            var isOwn = _client.PlayerData?.UserInitInfo?.guildId != null && _client.PlayerData.UserInitInfo.guildId.IsEqual(islandData.guildId);
                            var relation = _client.GuildRelations.FirstOrDefault(x => x.guildId != null && x.guildId.IsEqual(islandData.guildId));
                            // An explicit relation colour wins; otherwise a guild bonus marks the
                            // owner as friendly and anything else as neutral.
                            var relationColor = relation?.colour ?? (hasGuildBonus ? GuildColours.Friendly : GuildColours.Neutral);

                            var guildBrush = GetGuildRelationBrush(relationColor, isOwn);

                            if (_mapTileGuildTexts.TryGetValue(mapEntry.Name, out var guildText))
                            {
                                guildText.Text = tag;
                                guildText.Foreground = guildBrush;
                            }

                            if (_mapTileGuildBorders.TryGetValue(mapEntry.Name, out var guildBorder))
                            {
                                guildBorder.BorderBrush = guildBrush;
                                guildBorder.Visibility = Visibility.Visible;
                            }

                            // Own ownership takes precedence over every relation colour; colours
                            // not listed fall back to the neutral label.
                            var relationName = isOwn ? LocalizationManager.GetString("Map_Guild_Own", "Kendi Filonuz") :
                                              relationColor == GuildColours.Friendly ? LocalizationManager.GetString("Map_Guild_Peace", "Dost / Müttefik") :
                                              relationColor == GuildColours.Enemy ? LocalizationManager.GetString("Map_Guild_War", "Düşman") :
                                              relationColor == GuildColours.NAP ? LocalizationManager.GetString("Map_Guild_NAP", "Saldırmazlık") :
                                              relationColor == GuildColours.Custom ? LocalizationManager.GetString("Map_Guild_Custom", "Özel 2") : LocalizationManager.GetString("Map_Guild_Neutral", "Nötr");
                            guildInfo = string.Format(LocalizationManager.GetString("Map_IslandOwner", "\n🏰 Ada Sahibi: [{0}] - {1}"), tag, relationName);
                        }
                        else
                        {
                            if (_mapTileGuildBorders.TryGetValue(mapEntry.Name, out var guildBorder))
                            {
                                guildBorder.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    else
                    {
                        if (_mapTileGuildBorders.TryGetValue(mapEntry.Name, out var guildBorder))
                        {
                            guildBorder.Visibility = Visibility.Collapsed;
                        }
                    }

                    // Resolve if map is part of a quest requirement
                    bool isQuestMap = questMapLabels.TryGetValue(mapEntry.Name, out var questRolesList);

                    // Border and name styling are delegated here after every state flag has been
                    // worked out.
                    ApplyTileStyle(border, nameText, mapEntry, isAllowed, isCurrent, isAccessible, isOnPath, isGoal, isQuestMap);

                    // Resolve required item from shared map cell data responses
                    var cellData = _client.MoveManager.GetMapCellData(mapEntry.Name, resolvedId != null ? (short)resolvedId : (short)0);
                    
                    // The id and the runtime name appear in the tooltip only when they add
                    // information; the runtime name is shown only if it differs from the defined
                    // name.
                    string mapIdStr = resolvedId != null ? $" (ID: {resolvedId})" : "";
                    string runtimeNameStr = (resolvedRuntimeName != null && !string.Equals(resolvedRuntimeName, mapEntry.Name, StringComparison.OrdinalIgnoreCase)) 
                        ? $" [{resolvedRuntimeName}]" 
                        : "";
                    string zoneInfo = cellData != null ? $" [{cellData.zone}]" : "";

                    string itemInfo = (cellData != null && cellData.requiredItemAmount > 0)
                        ? string.Format(LocalizationManager.GetString("Map_RequiredItem", "\n🔑 Gerekli Eşya: {0} #{1} x{2}"), cellData.requiredItem.Type, cellData.requiredItem.Id, cellData.requiredItemAmount)
                        : "";

                    // An item requirement counts only when the amount is positive and either the
                    // type is not NONE or the id is positive.
                    bool hasRealItemReq = cellData != null && cellData.requiredItemAmount > 0 && (cellData.requiredItem.Type != DefaultItemTypes.NONE || cellData.requiredItem.Id > 0);

                    string lockInfo = "";
                    // Lock reasons are tried in order: a known level that is too low, then a
                    // missing item, then any positive required level. An inaccessible map that
                    // meets none of these gets no lock line.
                    if (!isAccessible)
                    {
                        if (currentLevel > 0 && reqLevel > 0 && reqLevel > currentLevel)
                        {
                            lockInfo = string.Format(LocalizationManager.GetString("Map_LevelLocked", "\n🔒 Kilitli - Seviye {0} Gerekli (Mevcut Seviye: {1})"), reqLevel, currentLevel);
                        }
                        else if (hasRealItemReq)
                        {
                            lockInfo = string.Format(LocalizationManager.GetString("Map_ItemLocked", "\n🔒 Kilitli - Yetersiz Eşya ({0} #{1} x{2})"), cellData!.requiredItem.Type, cellData.requiredItem.Id, cellData.requiredItemAmount);
                        }
                        else if (reqLevel > 0)
                        {
                            lockInfo = string.Format(LocalizationManager.GetString("Map_LevelLocked", "\n🔒 Kilitli - Seviye {0} Gerekli (Mevcut Seviye: {1})"), reqLevel, currentLevel);
                        }
                    }

                    string statusStr = isAllowed ? LocalizationManager.GetString("Map_Status_Allowed", "Etkin - Bot Kullanabilir") : LocalizationManager.GetString("Map_Status_Disabled", "Devre Dışı");
                    string locLabel = isCurrent ? LocalizationManager.GetString("Map_Status_CurrentLocation", "\n⚓ Mevcut Konumunuz") : "";
                    string statusLabel = LocalizationManager.GetString("Map_StatusLabel", "Durum");

                    string questInfo = isQuestMap
                        ? string.Format(
                            LocalizationManager.GetString("Map_QuestMapInfo", "\n{0} — görev sırasında genel harita seçimi uygulanmaz."),
                            string.Join(" · ", questRolesList!.Select(r => LocalizationManager.GetString(r.Key, r.Fallback))))
                        : "";

                    // The tooltip joins, in order: names, id, zone, region, owner, item, lock,
                    // preset, status, current-location line and quest note.
                    ToolTipService.SetToolTip(border,
                        $"{mapEntry.Name}{runtimeNameStr}{mapIdStr}{zoneInfo} ({mapEntry.Region}){guildInfo}{itemInfo}{lockInfo}{presetInfo}\n{statusLabel}: {statusStr}{locLabel}{questInfo}");
                }
            }

            // The route overlay is redrawn after all tiles are updated, on every refresh.
            DrawRouteLines();
        }

        /// <summary>
        /// Builds a dialog holding a combo box whose first entry means no automatic switch,
        /// followed by one entry per player preset. It stores or clears the map's preset depending
        /// on the button pressed.
        /// </summary>
        private async void OpenMapPresetDialog(string mapName)
        {
            // Without player data there are no presets to offer, so no dialog is shown.
            if (_client?.PlayerData == null) return;

            var currentPresetId = _client.MoveManager.GetMapPreset(mapName);
            var presets = _client.PlayerData.Presets;

            var panel = new StackPanel { Spacing = 15, MinWidth = 350, MaxWidth = 450 };

            var infoText = new TextBlock
            {
                Text = string.Format(LocalizationManager.GetString("Map_Dialog_PresetInfo", "Geçmeden önce otomatik olarak yüklenecek ön ayarı seçin:\nHedef Harita: {0}"), mapName),
                TextWrapping = TextWrapping.Wrap,
                FontSize = 13,
                Foreground = GetThemeBrush("SankeyMuted", new SolidColorBrush(Windows.UI.Color.FromArgb(255, 138, 151, 173)))
            };
            panel.Children.Add(infoText);

            var combo = new ComboBox { MinWidth = 300, HorizontalAlignment = HorizontalAlignment.Left };

            // Entry: no auto-switch (match default client behaviour)
            combo.Items.Add(new PresetComboItem { Label = "⬇️ " + LocalizationManager.GetString("Map_NoSwitch", "Etkilenme / Değiştirme (Giriş Ön Ayarı)"), Value = null });

            foreach (var p in presets)
            {
                combo.Items.Add(new PresetComboItem { Label = $"{PresetComboItem.GetIcon(p.presetType)} {p.name}", Value = p.presetId });
            }

            // The first entry, with a null value, is the default. It stays selected when the
            // stored id matches no listed preset, so saving without a change then clears the
            // stored preset.
            combo.SelectedIndex = 0;
            if (currentPresetId.HasValue)
            {
                for (int i = 0; i < combo.Items.Count; i++)
                {
                    // Both sides are nullable longs; the loop stops at the first entry whose value
                    // equals the stored id.
                    if (combo.Items[i] is PresetComboItem item && item.Value == currentPresetId)
                    {
                        combo.SelectedIndex = i;
                        break;
                    }
                }
            }

            panel.Children.Add(combo);

            // For raid-exit maps auto-detection is disabled, show an explanatory note
            if (mapName == "Black Pearl" || mapName == "Pearl Sea")
            {
                // This note appears only for these two exact map names.
                var blockedNote = new TextBlock
                {
                    Text = LocalizationManager.GetString("Map_Preset_BlockedInRaid", "Not: Bu haritada kaldığınız sürece preset otomatik değiştirilmez. Raid sonrasında ön ayarınız otomatik olarak yeniden yüklenir."),
                    TextWrapping = TextWrapping.Wrap,
                    FontSize = 12,
                    Foreground = (Brush)GetThemeBrush("SankeyAccentAmber", new SolidColorBrush(Colors.Orange)),
                    FontStyle = Windows.UI.Text.FontStyle.Italic
                };
                panel.Children.Add(blockedNote);
            }

            // Setting XamlRoot is required for a ContentDialog in WinUI 3 to know which window
            // hosts it.
            var dialog = new ContentDialog
            {
                Title = LocalizationManager.GetString("Map_Dialog_Title", "🗺️ Harita Ön Ayar Ayarları"),
                Content = panel,
                PrimaryButtonText = LocalizationManager.GetString("Common_Save", "Kaydet"),
                SecondaryButtonText = LocalizationManager.GetString("Map_Dialog_ClearPetset", "Ön Ayarı Kaldır"),
                CloseButtonText = LocalizationManager.GetString("Common_Cancel", "İptal"),
                DefaultButton = ContentDialogButton.Primary,
                XamlRoot = this.XamlRoot,
                Style = GetContentDialogStyle()
            };

            // Control goes back to the caller while the dialog is open; everything below runs
            // after it closes.
            var result = await dialog.ShowAsync();

            // Saving the no-switch entry clears the preset just like the secondary button. Closing
            // or cancelling changes nothing and skips the refresh.
            if (result == ContentDialogResult.Primary)
            {
                var selectedItem = combo.SelectedItem as PresetComboItem;
                if (selectedItem?.Value != null)
                {
                    _client.MoveManager.SetMapPreset(mapName, selectedItem.Value);
                }
                else
                {
                    _client.MoveManager.ClearMapPreset(mapName);
                }
                // The refresh updates the tile's preset icon and tooltip to show the new
                // assignment.
                UpdateMapUI();
            }
            else if (result == ContentDialogResult.Secondary)
            {
                _client.MoveManager.ClearMapPreset(mapName);
                UpdateMapUI();
            }
        }
    }
}
