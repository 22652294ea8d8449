/*
 * Builds the statistics and inventory panels of the client dashboard from the live client state.
 * UpdateStatsUI is the main refresh path: it fills the header badges, map and position line,
 * attack and repair badges and the damage summary, then calls UpdateShipPointBars and
 * RenderAmsAttributes. UpdateInventoryUI rebuilds the inventory list on its own and keeps each
 * category's expanded state across rebuilds in _inventoryExpandedStates. CreateAttributePill is
 * the shared row builder for attributes and inventory items. Every element reference is
 * null-checked before use, so a refresh works whether or not that control exists.
 */
using System;
using System.Linq;
using System.Text;
using TorvoNex.App.Managers;
using TorvoNex.Seafight.Clients;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Models;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace TorvoNex.App.Pages
{
    public sealed partial class ClientDashboardView : Grid
    {
        /// <summary>
        /// Builds one name/value row inside a rounded card. A null valueBrush gives the value the
        /// primary text brush.
        /// </summary>
        private Border CreateAttributePill(string name, string formattedValue, Brush? valueBrush = null)
        {
            var border = new Border
            {
                Background = (Brush)Application.Current.Resources["LayerOnAcrylicFillColorDefaultBrush"],
                BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(10, 6, 10, 6),
                Margin = new Thickness(0, 0, 0, 4)
            };

            // The name column takes the remaining width and the value column sizes to its text. A
            // long name is cut with an ellipsis while the value stays fully visible.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var nameText = new TextBlock
            {
                Text = name,
                FontSize = 12,
                Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            };

            var valueText = new TextBlock
            {
                Text = formattedValue,
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Foreground = valueBrush ?? (Brush)Application.Current.Resources["TextFillColorPrimaryBrush"],
                Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };

            Grid.SetColumn(nameText, 0);
            Grid.SetColumn(valueText, 1);

            grid.Children.Add(nameText);
            grid.Children.Add(valueText);
            border.Child = grid;
            return border;
        }

        /// <summary>
        /// Returns without touching any control until PlayerData exists. The rest of the method
        /// dereferences PlayerData without further checks.
        /// </summary>
        private void UpdateStatsUI()
        {
            if (_client.PlayerData == null) return;

            // The account name wins over the player name, and the fixed label is used only when
            // both are null.
            var accountName = _client.Account?.Name ?? _client.PlayerData?.Name ?? "TorvoNex Client";
            if (_statsAccountNameText != null) _statsAccountNameText.Text = accountName;
            // With no AuthenticationData the interpolated null shows as an empty value, for
            // example "ID: ".
            if (_statsUserIdBadge != null) _statsUserIdBadge.Text = $"ID: {_client.AuthenticationData?.UserID}";
            if (_statsGlobalIdBadge != null) _statsGlobalIdBadge.Text = $"GID: {_client.AuthenticationData?.GlobalID}";

            if (_statsMapPosText != null)
            {
                // The map name is picked in this order: GetCurrentMapName, then the current map's
                // description, then "Map #id" when mapId is positive, else the localized unknown
                // text. With no CurrentMap the lifted comparison null > 0 is false, so the unknown
                // text is chosen.
                var mapName = _client.MoveManager.GetCurrentMapName()
                              ?? _client.MoveManager.CurrentMap?.description
                              ?? (_client.MoveManager.CurrentMap?.mapId > 0 ? $"Map #{_client.MoveManager.CurrentMap.mapId}" : LocalizationManager.GetString("Common_Unknown", "Bilinmiyor"));
                // Without a current map the id comes from PlayerData.MapId, cast to short to match
                // the nullable mapId type. Ids of zero or less get no suffix, so mapId 12 adds "
                // (12)" and 0 adds nothing.
                var mapIdValue = _client.MoveManager.CurrentMap?.mapId ?? (short)_client.PlayerData.MapId;
                var mapIdSuffix = mapIdValue > 0 ? $" ({mapIdValue})" : "";
                _statsMapPosText.Text = $"📍 {LocalizationManager.GetString("Clients_TabMap", "Harita")}: {mapName}{mapIdSuffix}  |  ({_client.PlayerData.X}, {_client.PlayerData.Y})";
            }

            if (_statsActivePresetBadge != null)
            {
                // When ActivePreset is missing, the badge shows the localized default preset name
                // passed here.
                var presetName = PresetComboItem.NameOf(_client.PlayerData.ActivePreset, LocalizationManager.GetString("Preset_Default", "Varsayılan"));
                _statsActivePresetBadge.Text = "⚓ " + presetName;
            }

            // A missing AttackManager counts as not attacking, so the badge falls back to its
            // neutral look.
            var isAttacking = _client.AttackManager?.IsAttacking ?? false;
            if (_statsAttackStatusText != null)
            {
                _statsAttackStatusText.Text = isAttacking
                    ? "⚔️ " + LocalizationManager.GetString("Stats_Attacking", "Saldırıyor")
                    : "🛡️ " + LocalizationManager.GetString("Stats_NotAttacking", "Saldırı Yok");
            }
            if (_statsAttackStatusBadge != null)
            {
                // The state only selects which resource key is looked up. Attacking uses the
                // attention fill and stroke, idle uses the same layer and card brushes as the
                // pills.
                _statsAttackStatusBadge.Background = (Brush)Application.Current.Resources[isAttacking ? "SystemFillColorAttentionBackgroundBrush" : "LayerOnAcrylicFillColorDefaultBrush"];
                _statsAttackStatusBadge.BorderBrush = (Brush)Application.Current.Resources[isAttacking ? "SystemFillColorAttentionBrush" : "CardStrokeColorDefaultBrush"];
            }

            var isRepairing = _client.PlayerData.IsRepairing;
            if (_statsRepairStatusText != null)
            {
                _statsRepairStatusText.Text = isRepairing
                    ? "🔧 " + LocalizationManager.GetString("Stats_Repairing", "Tamir Ediliyor")
                    : "⚓ " + LocalizationManager.GetString("Stats_NotRepairing", "Tamir Edilmiyor");
            }
            if (_statsRepairStatusBadge != null)
            {
                // Same pattern as the attack badge, with the success brushes shown while
                // repairing.
                _statsRepairStatusBadge.Background = (Brush)Application.Current.Resources[isRepairing ? "SystemFillColorSuccessBackgroundBrush" : "LayerOnAcrylicFillColorDefaultBrush"];
                _statsRepairStatusBadge.BorderBrush = (Brush)Application.Current.Resources[isRepairing ? "SystemFillColorSuccessBrush" : "CardStrokeColorDefaultBrush"];
            }

            // The damage line is skipped entirely without an AttackManager, so the text keeps
            // whatever it showed last.
            if (_statsDealtDamageText != null && _client.AttackManager != null)
            {
                // DealtDamage yields three values. The average and the hit count go into the
                // visible text with N0 formatting, and the total appears only in the tooltip.
                var (totalHits, totalDamage, avgDamage) = _client.AttackManager.DealtDamage;
                _statsDealtDamageText.Text = "💥 " + string.Format(LocalizationManager.GetString("Stats_AverageDamage", "Ort. Hasar: {0:N0} ({1:N0} vuruş)"), avgDamage, totalHits);
                ToolTipService.SetToolTip(_statsDealtDamageText, string.Format(LocalizationManager.GetString("Stats_AverageDamage_Tooltip", "Aktif önayar ile verilen isabet başına ortalama hasar (can ve Voodoo birlikte). Toplam: {0:N0}. Önayar değişince sıfırlanır; her 1000 vuruşta ortalama tek vuruş olarak saklanıp sayım oradan sürer."), totalDamage));
            }

            // Bars and attributes are refreshed on every stats update. UpdateShipPointBars can
            // also be called by itself.
            UpdateShipPointBars();
            // Clears and recreates every attribute pill on each stats refresh.
            RenderAmsAttributes();
        }

        /// <summary>
        /// Sets both bars, their "current / max" texts and their percentages from the hitpoint and
        /// voodoo fields of the current and max ship points.
        /// </summary>
        private void UpdateShipPointBars()
        {
            if (_client.PlayerData == null) return;

            var maxHp = _client.PlayerData.MaxShipPoints.hitpoint;
            var curHp = _client.PlayerData.CurrentShipPoints.hitpoint;
            var maxVp = _client.PlayerData.MaxShipPoints.voodoo;
            var curVp = _client.PlayerData.CurrentShipPoints.voodoo;

            if (_statsHpBar != null)
            {
                // A non-positive max would give the bar no range, so 100 is used as the bar
                // maximum. The value text still shows the real max, for example "500 / 0", and the
                // percentage reads 0.0%.
                _statsHpBar.Maximum = maxHp > 0 ? maxHp : 100;
                // The bar value is clamped into 0..Maximum, so a current value above max fills the
                // bar rather than overflowing.
                _statsHpBar.Value = Math.Clamp(curHp, 0, _statsHpBar.Maximum);
            }
            if (_statsHpValueText != null) _statsHpValueText.Text = $"{curHp:N0} / {maxHp:N0}";
            if (_statsHpPercentText != null)
            {
                // For example, 7,500 of 10,000 gives 75.0 and the text "75.0%". Multiplying by
                // 100.0 first keeps the division in floating point.
                var hpPercent = maxHp > 0 ? (curHp * 100.0 / maxHp) : 0.0;
                _statsHpPercentText.Text = $"{hpPercent:F1}%";
            }

            if (_statsVpBar != null)
            {
                _statsVpBar.Maximum = maxVp > 0 ? maxVp : 100;
                _statsVpBar.Value = Math.Clamp(curVp, 0, _statsVpBar.Maximum);
            }
            if (_statsVpValueText != null) _statsVpValueText.Text = $"{curVp:N0} / {maxVp:N0}";
            if (_statsVpPercentText != null)
            {
                var vpPercent = maxVp > 0 ? (curVp * 100.0 / maxVp) : 0.0;
                _statsVpPercentText.Text = $"{vpPercent:F1}%";
            }

            // The badge is rewritten only when a preset is active. With no preset, this method
            // leaves the default name set by UpdateStatsUI in place.
            if (_statsActivePresetBadge != null && _client.PlayerData.ActivePreset != null)
            {
                _statsActivePresetBadge.Text = "⚓ " + PresetComboItem.NameOf(_client.PlayerData.ActivePreset, null);
            }
        }

        /// <summary>
        /// Sorts each attribute into the offense, defense or loot stack, and each permanent
        /// attribute into the permanent stack, as coloured pills.
        /// </summary>
        private void RenderAmsAttributes()
        {
            // All four stacks must exist, because each is cleared before rebuilding.
            if (_statsAmsOffenseStack == null || _statsAmsDefenseStack == null || _statsAmsLootStack == null || _statsPermAmsStack == null) return;

            _statsAmsOffenseStack.Children.Clear();
            _statsAmsDefenseStack.Children.Clear();
            _statsAmsLootStack.Children.Clear();
            _statsPermAmsStack.Children.Clear();

            // Works on an array snapshot of AmsValues rather than the live collection while
            // sorting and looping.
            var amsCopy = _client.PlayerData.AmsValues.ToArray();
            if (amsCopy.Length == 0)
            {
                var lblWaiting = new TextBlock
                {
                    Text = LocalizationManager.GetString("Stats_WaitingAttributes", "Nitelik Verileri Bekleniyor..."),
                    FontSize = 13,
                    Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"]
                };
                // The waiting label goes only into the offense stack. The defense and loot stacks
                // stay empty until values arrive.
                _statsAmsOffenseStack.Children.Add(lblWaiting);
            }
            else
            {
                // Entries are ordered by their translated names, so the pill order follows the
                // display language and not the keys.
                foreach (var attr in amsCopy.OrderBy(x => _client.TranslationManager.GetAmsAttributeTranslation(x.Key)))
                {
                    var translateKey = _client.TranslationManager.GetAmsAttributeTranslation(attr.Key);
                    var formattedVal = attr.Key.FormatValue(attr.Value);

                    // Offense is tested first, then defense. Any attribute matching neither,
                    // including ones the two checks do not know, goes to the loot stack.
                    if (IsOffenseAttribute(attr.Key))
                    {
                        _statsAmsOffenseStack.Children.Add(CreateAttributePill(translateKey, formattedVal, new SolidColorBrush(Color.FromArgb(255, 239, 83, 80)))); // Red 400
                    }
                    else if (IsDefenseAttribute(attr.Key))
                    {
                        _statsAmsDefenseStack.Children.Add(CreateAttributePill(translateKey, formattedVal, new SolidColorBrush(Color.FromArgb(255, 66, 165, 245)))); // Blue 400
                    }
                    else
                    {
                        _statsAmsLootStack.Children.Add(CreateAttributePill(translateKey, formattedVal, new SolidColorBrush(Color.FromArgb(255, 255, 179, 0)))); // Amber 600
                    }
                }
            }

            // Permanent values are snapshotted and sorted like the others, but all go into one
            // stack with a single colour.
            var permCopy = _client.PlayerData.AmsPermanentValues.ToArray();
            if (permCopy.Length == 0)
            {
                var lblWaitingPerm = new TextBlock
                {
                    Text = LocalizationManager.GetString("Stats_WaitingPermAttributes", "Kalıcı Nitelik Verileri Bekleniyor..."),
                    FontSize = 13,
                    Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"]
                };
                _statsPermAmsStack.Children.Add(lblWaitingPerm);
            }
            else
            {
                foreach (var attr in permCopy.OrderBy(x => _client.TranslationManager.GetAmsAttributeTranslation(x.Key)))
                {
                    var translateKey = _client.TranslationManager.GetAmsAttributeTranslation(attr.Key);
                    var formattedVal = attr.Key.FormatValue(attr.Value);
                    _statsPermAmsStack.Children.Add(CreateAttributePill(translateKey, formattedVal, new SolidColorBrush(Color.FromArgb(255, 171, 71, 188)))); // Purple 400
                }
            }
        }


        /// <summary>
        /// Rebuilds the inventory as one expander per category, listing items with a positive
        /// amount. Each expander's open or closed state is carried over from the previous rebuild.
        /// </summary>
        private void UpdateInventoryUI()
        {
            try
            {
                // Mevcut expander durumlarını kaydet
                foreach (var child in _inventoryItemsStack.Children)
                {
                    if (child is Expander expander)
                    {
                        // The category is read from Tag, where each expander stores it when
                        // created.
                        if (expander.Tag is InventoryItemTypes type)
                        {
                            _inventoryExpandedStates[type] = expander.IsExpanded;
                            // The removed expander's Collapsed handler checks Tag, so a detached
                            // expander can no longer overwrite the saved state.
                            expander.Tag = null; // Referans tutmayı kes
                        }
                    }
                }

                _inventoryItemsStack.Children.Clear();

                // A null or empty inventory shows the waiting text. Saved expander states are kept
                // for the next rebuild.
                if (_client.Inventory == null || _client.Inventory.IsEmpty)
                {
                    _inventoryItemsStack.Children.Add(new TextBlock
                    {
                        Text = LocalizationManager.GetString("Stats_WaitingInventory", "Envanter Verisi Bekleniyor..."),
                        FontSize = 13,
                        Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"]
                    });
                    return;
                }

                bool hasAnyItem = false;
                // Categories are shown in order of their translated group names, with WebTube and
                // SpinningWheel left out.
                foreach (var itemsGroup in _client.Inventory.Where(kv => kv.Key != InventoryItemTypes.WebTube && kv.Key != InventoryItemTypes.SpinningWheel).OrderBy(kv => _client.TranslationManager.GetCategoryGroupTranslation(kv.Key)))
                {
                    var type = itemsGroup.Key;
                    if (type == InventoryItemTypes.WebTube || type == InventoryItemTypes.SpinningWheel) continue;

                    var itemsDict = itemsGroup.Value;
                    if (itemsDict == null || itemsDict.IsEmpty) continue;

                    // Items with zero or negative amounts are dropped and the rest are ordered by
                    // key. A category whose items are all zero is skipped without a header.
                    var itemsList = itemsDict.Where(x => x.Value > 0).OrderBy(x => x.Key).ToList();
                    if (itemsList.Count == 0) continue;

                    hasAnyItem = true;
                    var categoryName = _client.TranslationManager.GetCategoryGroupTranslation(type);
                    var catIcon = GetCategoryIcon(type);

                    // Categories with no saved state start collapsed, and so do those saved as
                    // collapsed.
                    bool isExpanded = _inventoryExpandedStates.TryGetValue(type, out bool wasExpanded) && wasExpanded;

                    // The count in the header is the number of distinct listed items, not the sum
                    // of their amounts. Two items with amounts 5 and 40 give a count of 2.
                    var expander = new Expander
                    {
                        Header = $"{catIcon} {categoryName} ({LocalizationManager.Format("Stats_ItemTypes", itemsList.Count)})",
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        HorizontalContentAlignment = HorizontalAlignment.Stretch,
                        IsExpanded = isExpanded,
                        Tag = type,
                        Margin = new Thickness(0, 0, 0, 4)
                    };

                    // Expand/Collapse event'leri ile state'i güncel tut
                    expander.Expanding += (s, e) =>
                    {
                        // Reads the category from Tag instead of capturing type, so the write
                        // stops once Tag has been cleared at the next rebuild.
                        if (expander.Tag is InventoryItemTypes t)
                            _inventoryExpandedStates[t] = true;
                    };
                    expander.Collapsed += (s, e) =>
                    {
                        // The Parent check ignores collapse events from an expander that is no
                        // longer in the visual tree.
                        if (expander.Tag is InventoryItemTypes t && expander.Parent != null)
                            _inventoryExpandedStates[t] = false;
                    };

                    var stackContent = new StackPanel { Spacing = 3, Margin = new Thickness(4) };
                    foreach (var itemAmountKv in itemsList)
                    {
                        var itemId = itemAmountKv.Key;
                        var amount = itemAmountKv.Value;
                        var itemName = _client.TranslationManager.GetItemTranslation(type, itemId);

                        // Every item amount is shown with thousands separators in the accent
                        // colour.
                        stackContent.Children.Add(CreateAttributePill(itemName, $"{amount:N0}", (Brush)Application.Current.Resources["AccentFillColorDefaultBrush"]));
                    }

                    expander.Content = stackContent;
                    _inventoryItemsStack.Children.Add(expander);
                }

                // This covers inventories that are not empty but have nothing listable, for
                // example only excluded categories or only zero amounts.
                if (!hasAnyItem)
                {
                    _inventoryItemsStack.Children.Add(new TextBlock
                    {
                        Text = LocalizationManager.GetString("Stats_EmptyInventory", "Envanter Boş."),
                        FontSize = 13,
                        Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"]
                    });
                }
            }
            catch { }
        }

    }
}
