/*
 * Rebuilds the quest page from the client's current quest snapshot and automation list each time
 * it runs. Live quests and automations that have no live quest are merged into one item list,
 * which is then filtered, sorted and shown through cached row holders keyed by quest id. A row's
 * text is rewritten only when its signature string changes, and the list control is rebuilt only
 * when the visible id order changes. After that, the detail pane for the selected id is filled
 * either from the live quest (objectives, status bar, accept and redeem) or from the automation
 * alone (giver map, NPC, preset, last completion). The fields _presetSignature,
 * _conditionSignature and LastSignature keep their values between calls, which is how unchanged
 * parts are left alone.
 */
using TorvoNex.Seafight.Data;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Managers;
using TorvoNex.Seafight.Messages;
using TorvoNex.Seafight.Stubs;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorvoNex.App.Views;

public sealed partial class ClientQuestsView : Grid
{
    /// <summary>
    /// Takes no arguments and recomputes everything from _client on each call. Only the signature
    /// fields and the row holder cache carry state from one call to the next.
    /// </summary>
    void Refresh()
    {
        // Joins each preset as id:name, giving for example "3:Main,7:Boss". Any added, removed,
        // renamed or reordered preset changes the string and triggers FillPresets; otherwise the
        // preset list is not touched.
        string presetSignature = string.Join(",", _client.PlayerData.Presets.Select(p => $"{p.presetId}:{p.name}"));
        if (presetSignature != _presetSignature)
        {
            _presetSignature = presetSignature;
            FillPresets();
        }

        // The snapshot and the automation list are read once, so every count, row and detail below
        // uses the same view. The automations are copied to a List because IndexOf and FindIndex
        // are used on them later.
        var snapshot = _client.QuestManager.GetSnapshot();
        var automations = _client.QuestManager.Automations.ToList();
        // These three counters come from the full snapshot, not the filtered items, so the filter
        // and search don't change them. The ready counter includes both Completed and
        // ReadyToComplete.
        _availableCount.Text = snapshot.Count(q => q.State == QuestStates.Available).ToString();
        _activeCount.Text = snapshot.Count(q => q.State == QuestStates.Active).ToString();
        _readyCount.Text = snapshot.Count(q => q.State is QuestStates.Completed or QuestStates.ReadyToComplete).ToString();
        var allItems = new List<QuestListItem>();
        foreach (var q in snapshot)
        {
            // If several automations share a quest id, the first one in list order is attached to
            // the quest.
            var auto = automations.FirstOrDefault(a => a.QuestId == q.Id);
            // The formatted "Quest #id" text is passed to Translate as the fallback for the
            // Headline key.
            var name = Translate(q.Id, "Headline", Lf("Quests_QuestName", "Görev #{0}", q.Id));
            allItems.Add(new QuestListItem(q.Id, name, q, auto));
        }
        // Automations whose quest is not in the snapshot become rows with a null Quest. DistinctBy
        // keeps only the first automation per quest id, so such a quest is added once. A stored
        // QuestName is preferred over the numbered fallback name.
        foreach (var auto in automations.DistinctBy(a => a.QuestId))
        {
            if (snapshot.Any(q => q.Id == auto.QuestId)) continue;
            var name = Translate(auto.QuestId, "Headline", string.IsNullOrEmpty(auto.QuestName) ? Lf("Quests_QuestName", "Görev #{0}", auto.QuestId) : auto.QuestName);
            allItems.Add(new QuestListItem(auto.QuestId, name, null, auto));
        }

        // Each filter keeps what its label says: 1 acceptable, 2 in progress, 3 ready to redeem,
        // 4 automated; 0 keeps all. The trimmed search matches id or name under every filter.
        // Automated rows come first in automation-list order, then by state
        // (ready, active, available, other), then by id. For example, an unautomated Active quest
        // 5 sorts after an unautomated Ready quest 9.
        var items = allItems
            .Where(q => _filter.SelectedIndex switch { 1 => q.Quest?.State == QuestStates.Available, 2 => q.Quest?.State == QuestStates.Active, 3 => q.Quest?.State is QuestStates.Completed or QuestStates.ReadyToComplete, 4 => q.Automation is not null, _ => true })
            .Where(q => QuestId(q).Contains(_search.Text.Trim(), StringComparison.OrdinalIgnoreCase) || q.Name.Contains(_search.Text.Trim(), StringComparison.OrdinalIgnoreCase))
            .OrderBy(item => item.Automation is null ? 1 : 0)
            .ThenBy(item => item.Automation is null ? 0 : automations.IndexOf(item.Automation))
            .ThenBy(item => item.Quest?.State switch { QuestStates.Completed or QuestStates.ReadyToComplete => 0, QuestStates.Active => 1, QuestStates.Available => 2, _ => 3 })
            .ThenBy(item => item.Id)
            .ToArray();

        // The selected id is captured before the list may be cleared below, since clearing can
        // change the selection. This captured value drives reselection, the order buttons and the
        // detail pane.
        var selectedId = SelectedId;
        // _updating stays true for every control write below and is reset in the finally block,
        // including on the early return and if a step throws.
        _updating = true;
        try
        {
            // Each switch is assigned only when it differs from the manager's value, so switches
            // that already match are not written again. The automation-off bar is open whenever
            // automation is disabled.
            if (_automationSwitch.IsOn != _client.QuestManager.AutomationEnabled)
                _automationSwitch.IsOn = _client.QuestManager.AutomationEnabled;
            _automationOff.IsOpen = !_client.QuestManager.AutomationEnabled;
            if (_protectAgainstDeath.IsOn != _client.QuestManager.ProtectAgainstDeath)
                _protectAgainstDeath.IsOn = _client.QuestManager.ProtectAgainstDeath;
            if (_preferNearest.IsOn != _client.QuestManager.PreferNearestQuest)
                _preferNearest.IsOn = _client.QuestManager.PreferNearestQuest;

            // Holders for ids that are no longer visible are dropped. A quest that is filtered out
            // and later returns gets a new holder, which is filled again through the signature
            // check below.
            var visibleIds = items.Select(v => v.Id).ToHashSet();
            foreach (var holderId in _rowHolders.Keys.Where(k => !visibleIds.Contains(k)).ToArray())
                _rowHolders.Remove(holderId);

            foreach (var item in items)
            {
                if (!_rowHolders.TryGetValue(item.Id, out var row))
                {
                    // The callbacks capture the quest id rather than the item, so each one acts on
                    // whichever quest has that id when it fires.
                    var itemId = item.Id;
                    row = new QuestRowHolder(
                        itemId,
                        on => ToggleAutomation(itemId, on),
                        on => ToggleAutoComplete(itemId, on),
                        () => RemoveAutomation(itemId),
                        () => AddAutomation(itemId),
                        () => QuitQuestRow(itemId),
                        () => SelectQuest(itemId));
                    _rowHolders[item.Id] = row;
                }

                // The auto-complete toggle is shown and enabled only for Active, Completed or
                // ReadyToComplete quests that have no automation. For example, an Available quest
                // or any automated quest hides it.
                var canAutomate = item.Quest?.State is QuestStates.Active or QuestStates.Completed or QuestStates.ReadyToComplete && item.Automation is null;
                row.AutoCompleteToggle.Visibility = canAutomate ? Visibility.Visible : Visibility.Collapsed;
                row.AutoCompleteToggle.IsEnabled = canAutomate;
                // The toggle value, button visibility, enabled states and accessible names are
                // written on every pass, outside the signature check. This lets them follow
                // pending, connection and dialog changes right away.
                row.AutoCompleteToggle.IsOn = item.Quest?.AutoComplete ?? false;
                AutomationProperties.SetName(row.AutoCompleteToggle, Lf("Quests_Row_AutoComplete_Name", "{0}: Görevi otomatik tamamla", item.Name));
                // Add appears only for a live quest with a known state and no automation. Quit
                // appears only for Active quests and is enabled only when the client is
                // initialized, the quest is not pending and no quit dialog is open.
                row.AddButton.Visibility = item.Quest is not null && item.Quest.State != QuestStates.Unknown && item.Automation is null ? Visibility.Visible : Visibility.Collapsed;
                AutomationProperties.SetName(row.AddButton, Lf("Quests_Row_Add_Name", "{0}: Otomasyona ekle", item.Name));
                row.QuitButton.Visibility = item.Quest?.State == QuestStates.Active ? Visibility.Visible : Visibility.Collapsed;
                row.QuitButton.IsEnabled = _client.IsInitialized && item.Quest is not null && !item.Quest.Pending && !_quitDialogOpen;
                AutomationProperties.SetName(row.QuitButton, Lf("Quests_Row_Quit_Name", "{0}: Görevi bırak", item.Name));

                var automation = item.Automation;
                // This text is used only in the row's accessible name. It is the quest state name
                // when a live quest exists, and otherwise the localized automation status.
                var stateText = item.Quest is not null ? StateName(item.Quest.State) : automation is not null ? L(automation.Status) : L("Quests_Automation", "Otomasyon");
                // Only changes to the fields in this string redraw the row's title, badges, target
                // line and subtitle. For example, a quest going from Active to Completed yields a
                // new string and the row is repainted.
                var signature = $"{item.Name}|{item.Quest?.State}|{automation?.IsEnabled}|{automation?.State}|{automation?.StatusDescription}|{automation?.GiverMapMode}|{automation?.TargetMapId}|{automation?.TargetNpcName}|{automation?.IsDaily}";
                if (row.LastSignature != signature)
                {
                    row.LastSignature = signature;
                    row.TitleText.Text = item.Name;
                    if (automation is not null)
                    {
                        row.AutomationBadge.Visibility = Visibility.Visible;
                        var blocked = Blocked(automation, item.Quest);
                        // When Blocked returns null, the badge reads Auto or Auto · Daily in
                        // accent colours. Otherwise it shows the blocked reason's Short text, and
                        // that reason's brush keys replace the accent defaults.
                        row.AutomationBadgeText.Text = blocked is null ? (automation.IsDaily ? L("Quests_Badge_AutoDaily", "Oto · Günlük") : L("Quests_Badge_Auto", "Oto")) : Lf("Quests_Badge_AutoBlocked", "Oto · {0}", blocked.Value.Short);
                        row.AutomationBadgeText.Foreground = Brush(blocked?.TextKey ?? "AccentTextFillColorPrimaryBrush");
                        row.AutomationBadge.Background = Brush(blocked?.BackgroundKey ?? "AccentFillColorTertiaryBrush");
                        // Giver map: DivineHaven shows its own label, and Manual with a positive
                        // TargetMapId shows that map's label. Every other case, including Manual
                        // with TargetMapId 0, shows the automatic minimap label.
                        row.TargetText.Text = $"📍 {(automation.GiverMapMode == QuestGiverMapMode.DivineHaven ? L("Quests_Giver_DivineHavenShort", "Divine Haven (ROK)") : automation.GiverMapMode == QuestGiverMapMode.Manual && automation.TargetMapId > 0 ? MapPicker.MapLabel(automation.TargetMapId) : L("Quests_Giver_Auto", "Otomatik (Minimap)"))}  ·  👤 {automation.TargetNpcName}";
                        row.TargetText.Visibility = Visibility.Visible;
                        // With no live quest, the subtitle shows "#id" and the state badge shows
                        // the automation status in the accent colour.
                        row.SubtitleText.Text = item.Quest is not null ? L(automation.Status) : $"#{automation.QuestId}";
                        row.StateBadgeText.Text = item.Quest is not null ? StateName(item.Quest.State) : L(automation.Status);
                        row.StateBadgeText.Foreground = Brush(item.Quest is not null ? StateBrush(item.Quest.State) : "AccentTextFillColorPrimaryBrush");
                        row.SetActionsVisible(true);
                        if (row.AutomationToggle.IsOn != automation.IsEnabled) row.AutomationToggle.IsOn = automation.IsEnabled;
                    }
                    else if (item.Quest is not null)
                    {
                        // Rows for quests without automation hide the badge, the target line and
                        // the automation actions.
                        row.AutomationBadge.Visibility = Visibility.Collapsed; row.TargetText.Visibility = Visibility.Collapsed; row.SetActionsVisible(false);
                        row.StateBadgeText.Text = StateName(item.Quest.State); row.StateBadgeText.Foreground = Brush(StateBrush(item.Quest.State));
                        row.SubtitleText.Text = $"#{item.Quest.Id}";
                    }
                    // The accessible name combines name, state text and id, and it is refreshed
                    // only when the signature changes.
                    AutomationProperties.SetName(row.RowItem, Lf("Quests_Row_Name", "{0}, {1}, görev {2}", item.Name, stateText, item.Id));
                }
            }

            // Compares the int Tag of each current ListViewItem with the new id order; this relies
            // on every RowItem's Tag holding its quest id. Visible ids [4, 9] against list [9, 4]
            // cause a rebuild, while the same order leaves items and selection as they are.
            var rowOrderMatches = _list.Items.Cast<ListViewItem>().Select(r => (int)r.Tag!).SequenceEqual(items.Select(q => q.Id));
            if (!rowOrderMatches)
            {
                _list.Items.Clear();
                foreach (var item in items)
                    _list.Items.Add(_rowHolders[item.Id].RowItem);
                // After a rebuild, the selection is restored only if the previously selected id is
                // still among the visible items.
                if (selectedId is int id && items.Any(q => q.Id == id))
                    _list.SelectedItem = _rowHolders[id].RowItem;
            }
            // Shows visible items over all merged items, for example "3 / 12". The empty-state
            // texts tell "no quests at all" apart from "all filtered out", and they assume
            // children 1 and 2 of _emptyList are TextBlocks.
            _count.Text = Lf("Quests_Count", "{0} / {1} görev", items.Length, allItems.Count);
            _emptyList.Visibility = items.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            ((TextBlock)_emptyList.Children[1]).Text = allItems.Count == 0 ? L("Quests_Empty_NoQuests", "Henüz görev yok") : L("Quests_Empty_NotFound", "Görev bulunamadı");
            ((TextBlock)_emptyList.Children[2]).Text = allItems.Count == 0 ? L("Quests_Empty_NoQuests_Text", "Oyuna bağlandıktan sonra Yenile ile görevlerini getir.") : L("Quests_Empty_NotFound_Text", "Aramayı veya durum filtresini değiştir.");

            // FindIndex returns -1 when nothing is selected or the selection has no automation,
            // which disables both move buttons. For example, with three automations and the
            // selection at index 2, Up is enabled and Down is disabled. The order bar appears only
            // when there are at least two automations.
            var selectedAutomationIndex = automations.FindIndex(a => a.QuestId == selectedId);
            _orderBar.Visibility = automations.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
            _moveUp.IsEnabled = selectedAutomationIndex > 0;
            _moveDown.IsEnabled = selectedAutomationIndex >= 0 && selectedAutomationIndex < automations.Count - 1;

            // The selection is looked up in allItems rather than in the filtered items, so a
            // selected quest that the filter hides still fills the detail pane.
            var selected = allItems.FirstOrDefault(q => q.Id == selectedId);
            _detail.Visibility = selected is null ? Visibility.Collapsed : Visibility.Visible;
            _emptyDetail.Visibility = selected is null ? Visibility.Visible : Visibility.Collapsed;
            // Without a selection, the method returns here after showing the empty detail, and
            // _updating is still reset by the finally block.
            if (selected is null) return;
            var selectedQuest = selected.Quest;
            var selectedAuto = selected.Automation;
            _removeAutomation.Visibility = selectedAuto is not null ? Visibility.Visible : Visibility.Collapsed;

            if (selectedQuest is not null)
            {
                _name.Text = Translate(selectedQuest.Id, "Headline", Lf("Quests_QuestName", "Görev #{0}", selectedQuest.Id));
                _questNumber.Text = Lf("Quests_QuestNumber", "GÖREV #{0}", selectedQuest.Id);
                _badgeText.Text = StateName(selectedQuest.State);
                _badgeText.Foreground = Brush(StateBrush(selectedQuest.State));
                _badge.Background = Brush("ControlFillColorSecondaryBrush");
                _description.Text = Translate(selectedQuest.Id, "Text", L("Quests_DescriptionPending", "Görev açıklaması henüz yüklenmedi."));

                // For example, 2 completed out of 5 conditions gives "2 / 5". Maximum is at least
                // 1 so an empty condition list never sets it to 0, and the bar is hidden in that
                // case anyway.
                var completed = selectedQuest.Conditions.Count(c => c.state == QuestConditionStates.Completed);
                _progressText.Text = selectedQuest.Conditions.Count == 0 ? L("Quests_ObjectivesPending", "Hedef bilgisi henüz paylaşılmadı.") : Lf("Quests_ObjectivesProgress", "{0} / {1} hedef tamamlandı", completed, selectedQuest.Conditions.Count);
                _progress.Maximum = Math.Max(1, selectedQuest.Conditions.Count);
                _progress.Value = completed;
                _progress.Visibility = selectedQuest.Conditions.Count == 0 ? Visibility.Collapsed : Visibility.Visible;

                // The signature starts with the quest id, so moving to another quest with
                // identical condition data still rebuilds the cards. Within one quest, the cards
                // are rebuilt only when a condition's id, type, state or values change.
                var conditionSignature = $"{selectedQuest.Id}:" + string.Join("|", selectedQuest.Conditions.Select(c => $"{c.id}:{c.type}:{c.state}:{string.Join("/", c.values)}"));
                if (_conditionSignature != conditionSignature)
                {
                    _conditionSignature = conditionSignature;
                    _conditions.Children.Clear();
                    foreach (var condition in selectedQuest.Conditions)
                    {
                        // Returns "-" for any index past the end of the values. The raw delivery
                        // line uses it, so a three-value condition shows "-" for positions 3 and
                        // 4.
                        string Value(int index) => index < condition.values.Length ? condition.values[index] : "-";

                        var done = condition.state == QuestConditionStates.Completed;
                        var conditionRow = new Grid { ColumnSpacing = 12 };
                        conditionRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        conditionRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        // Completed conditions get the success glyph and brush; every other state
                        // gets the secondary ones.
                        conditionRow.Children.Add(new FontIcon { Glyph = done ? "\uE73E" : "\uEA3A", FontSize = 16, Foreground = Brush(done ? "SystemFillColorSuccessBrush" : "TextFillColorSecondaryBrush") });
                        var text = new StackPanel { Spacing = 4 };
                        text.Children.Add(Label(ConditionName(condition.type), 14, true));
                        // The state line reads done, not yet doable (for NotDoable) or waiting.
                        var stateLabel = Label(done ? L("Quests_Condition_Done", "Tamamlandı") : condition.state == QuestConditionStates.NotDoable ? L("Quests_Condition_NotDoable", "Koşul henüz sağlanmıyor") : L("Quests_Condition_Waiting", "Bekleniyor"), 12, false);
                        stateLabel.Opacity = 0.65;
                        text.Children.Add(stateLabel);

                        // All three parsers run for each condition, and the order of the checks
                        // below decides which view is shown. Item values come first, then map
                        // values, then position-type conditions, then generic values, and finally
                        // the raw fallbacks.
                        var values = QuestConditionValues.Parse(condition);
                        var itemValues = QuestItemConditionValues.Parse(condition);
                        var mapValues = QuestMapConditionValues.Parse(condition);
                        if (itemValues is not null)
                        {
                            var amounts = Label(Lf("Quests_Condition_Amounts", "Şu an: {0:N0} · Gereken: {1:N0}", itemValues.Current, itemValues.Required), 12, false);
                            amounts.Opacity = 0.65;
                            text.Children.Add(amounts);
                            var itemName = _client.TranslationManager.GetQuestItemTranslation(itemValues.ItemType, itemValues.ItemId);
                            text.Children.Add(Label(condition.type switch
                            {
                                QuestConditionTypeIDs.DeliverItems => Lf("Quests_Condition_DeliverItem", "Teslim edilecek eşya: {0}", itemName),
                                QuestConditionTypeIDs.EquipItem => Lf("Quests_Condition_EquipItem", "Kuşanılacak Eşya: {0}", itemName),
                                _ => itemName
                            }, 12, false));
                            // The delivery NPC line is added only when the parsed item values
                            // carry an NPC id.
                            if (itemValues.NpcId is int npcId)
                                text.Children.Add(Label(Lf("Quests_Condition_DeliverNpc", "Teslim edilecek NPC: {0} (#{1})", _client.TranslationManager.GetNpcTranslation(npcId), npcId), 12, false));
                        }
                        else if (mapValues is not null)
                        {
                            // The name comes from the static world map cell when one exists, and
                            // otherwise from the numbered "Map #id" text.
                            var mapName = WorldMapDefinitions.GetStaticMapCell(mapValues.MapId)?.mapName ?? Lf("Quests_MapName", "Harita #{0}", mapValues.MapId);
                            text.Children.Add(Label(Lf("Quests_Condition_TargetMap", "Hedef Harita: {0} (#{1})", mapName, mapValues.MapId), 12, false));
                        }
                        else if (condition.type is QuestConditionTypeIDs.ReachPosition or QuestConditionTypeIDs.FindLocation or QuestConditionTypeIDs.VisitMarker)
                        {
                            // A marker for this specific condition is preferred; otherwise the
                            // quest-wide marker (null condition id) is used. If neither exists,
                            // the raw values are shown dimmed instead.
                            QuestUpdateMarkerMessage? marker = _client.QuestManager.GetMarker(selectedQuest.Id, condition.id) ?? _client.QuestManager.GetMarker(selectedQuest.Id, null);
                            if (marker is not null)
                            {
                                // The map name falls back from the resolved name, to the raw
                                // mapId, to "?".
                                var mapName = QuestManager.ResolveMapName(marker.mapId) ?? marker.mapId ?? "?";
                                text.Children.Add(Label(Lf("Quests_Condition_TargetCoordinate", "Hedef Koordinat: ({0}, {1}) · Harita: {2}", marker.position?.x, marker.position?.y, mapName), 12, false));
                            }
                            else if (condition.values.Length != 0)
                            {
                                var raw = Label(string.Join(" · ", condition.values), 12, false);
                                raw.Opacity = 0.6;
                                text.Children.Add(raw);
                            }
                        }
                        else if (values is not null)
                        {
                            var amounts = Label(Lf("Quests_Condition_Amounts", "Şu an: {0:N0} · Gereken: {1:N0}", values.Current, values.Required), 12, false);
                            amounts.Opacity = 0.65;
                            text.Children.Add(amounts);
                            // Each target id is resolved through TargetName for this condition
                            // type, and the results are shown one per line.
                            var targets = values.TargetIds.Select(targetId => TargetName(condition.type, targetId));
                            text.Children.Add(Label(string.Join("\n", targets), 12, false));
                        }
                        else if (condition.type == QuestConditionTypeIDs.DeliverItems && condition.values.Length != 0)
                        {
                            // A DeliverItems condition whose values did not parse as item values
                            // shows its first five positional values with labels.
                            var raw = Label(Lf("Quests_Condition_DeliveryRaw", "NPC: {0} · Eşya: {1} · Şu an: {2} · Gereken: {3} · Kategori: {4}", Value(0), Value(1), Value(2), Value(3), Value(4)), 12, false);
                            raw.Opacity = 0.6;
                            text.Children.Add(raw);
                        }
                        else if (condition.values.Length != 0)
                        {
                            var raw = Label(string.Join(" · ", condition.values), 12, false);
                            raw.Opacity = 0.6;
                            text.Children.Add(raw);
                        }
                        Grid.SetColumn(text, 1);
                        conditionRow.Children.Add(text);
                        // The tooltip carries the condition id and type, and each condition is
                        // added to _conditions as its own card.
                        ToolTipService.SetToolTip(conditionRow, Lf("Quests_Condition_Tooltip", "Koşul #{0} · {1}", condition.id, condition.type));
                        _conditions.Children.Add(Card(conditionRow, 12));
                    }
                }

                // The status bar opens when the quest is pending, timed out, set to auto-complete
                // while the bot or the automation is off, or when the client is not initialized.
                // Its message follows this priority: not connected, pending, timed out, bot
                // paused, automation off. For example, an auto-complete quest with the bot active
                // and automation off shows the automation-off message at Informational severity.
                ShowFailConditions(selectedQuest);
                _status.IsOpen = selected.Quest.Pending || selected.Quest.TimedOut || selected.Quest.AutoComplete && (!_client.IsBotActive || !_client.QuestManager.AutomationEnabled) || !_client.IsInitialized;
                _status.Severity = selected.Quest.TimedOut || !_client.IsInitialized ? InfoBarSeverity.Warning : InfoBarSeverity.Informational;
                _status.Message = !_client.IsInitialized ? L("Quests_Notice_Connect", "İşlem yapmak için oyuna bağlanın.") : selected.Quest.Pending ? L("Quests_Notice_Pending", "Sunucu yanıtı bekleniyor…") : selected.Quest.TimedOut ? L("Quests_Notice_TimedOut", "Yanıt alınamadı. Görevleri yenileyip tekrar deneyin. Görev verene yakın olmanız gerekebilir.") : !_client.IsBotActive ? L("Quests_Notice_BotPaused", "Bot duraklatıldı. Otomatik teslim için ana botu etkinleştirin.") : L("Quests_Notice_AutomationOff", "Görev otomasyonu kapalı. Otomatik teslim için üstteki anahtarı açın.");
                // Accept is shown for Available quests, and Redeem for Completed or
                // ReadyToComplete ones. After a timeout, Redeem's label changes to a retry text.
                // Both are disabled while the quest is pending or the client is not initialized.
                _accept.Visibility = selected.Quest.State == QuestStates.Available ? Visibility.Visible : Visibility.Collapsed;
                _redeem.Visibility = selected.Quest.State is QuestStates.Completed or QuestStates.ReadyToComplete ? Visibility.Visible : Visibility.Collapsed;
                _redeem.Content = selected.Quest.TimedOut ? L("Quests_RedeemRetry", "Teslimi yeniden dene") : L("Quests_Redeem", "Görevi teslim et");
                _accept.IsEnabled = _client.IsInitialized && !selected.Quest.Pending;
                _redeem.IsEnabled = _client.IsInitialized && !selected.Quest.Pending;
            }
            else if (selectedAuto is not null)
            {
                // This branch is reached only for automation-only rows, where the detail comes
                // from the automation record.
                _name.Text = selected.Name;
                _questNumber.Text = Lf("Quests_QuestNumber", "GÖREV #{0}", selectedAuto.QuestId);
                var blocked = Blocked(selectedAuto, null);
                _badgeText.Text = blocked is null ? (selectedAuto.IsDaily ? L("Quests_AutomationDaily", "Otomasyon (Günlük)") : L("Quests_Automation", "Otomasyon")) : Lf("Quests_AutomationBlocked", "Otomasyon · {0}", blocked.Value.Short);
                _badgeText.Foreground = Brush(blocked?.TextKey ?? "AccentTextFillColorPrimaryBrush");
                _badge.Background = Brush(blocked?.BackgroundKey ?? "ControlFillColorSecondaryBrush");
                _description.Text = Translate(selectedAuto.QuestId, "Text", L("Quests_AutomatedDescription", "Bu görev otomasyona alınmıştır."));
                _progress.Visibility = Visibility.Collapsed;
                _progressText.Text = Lf("Quests_AutomationStep", "Otomasyon Adımı: {0}", L(selectedAuto.Status));
                // The "auto:" prefix keeps this signature from ever matching a quest-condition
                // signature, which begins with a number. The string lists every automation field
                // the panel shows, so the card is rebuilt only when one of them changes.
                var conditionSignature = $"auto:{selectedAuto.Id}:{selectedAuto.State}:{selectedAuto.StatusDescription}:{selectedAuto.TargetMapId}:{selectedAuto.ExecutionMapId}:{selectedAuto.PresetId}:{selectedAuto.GiverMapMode}:{selectedAuto.TargetNpcId}:{selectedAuto.TargetNpcName}:{selectedAuto.LastCompletedTime}";
                if (_conditionSignature != conditionSignature)
                {
                    _conditionSignature = conditionSignature;
                    _conditions.Children.Clear();
                    var panel = new StackPanel { Spacing = 6 };
                    var giverMapLabel = selectedAuto.GiverMapMode == QuestGiverMapMode.DivineHaven ? L("Quests_Giver_DivineHaven", "Divine Haven (ROK Görev Merkezi)") : selectedAuto.GiverMapMode == QuestGiverMapMode.Manual && selectedAuto.TargetMapId > 0 ? MapPicker.MapLabel(selectedAuto.TargetMapId) : L("Quests_Giver_AutoFind", "Otomatik Bul (Minimap)");
                    panel.Children.Add(Label(Lf("Quests_Detail_GiverMap", "📍 Görev Veren Haritası: {0}", giverMapLabel), 13, true));
                    panel.Children.Add(Label(Lf("Quests_Detail_GiverNpc", "👤 Görev Veren NPC: {0} (#{1})", selectedAuto.TargetNpcName, selectedAuto.TargetNpcId), 12, false));
                    // The execution map line shows a map label when ExecutionMapId has a value,
                    // and the no-travel text otherwise. A preset line is added only when PresetId
                    // is set, and an id not found in the player's presets is shown as "Preset
                    // #id".
                    var executionLabel = selectedAuto.ExecutionMapId is short execId ? MapPicker.MapLabel(execId) : L("Quests_NoTravel", "Yok (intikal edilmez)");
                    panel.Children.Add(Label(Lf("Quests_Detail_ExecutionMap", "⚔️ İntikal Haritası: {0}", executionLabel), 12, false));
                    if (selectedAuto.PresetId is long presetId)
                    {
                        var preset = _client.PlayerData.Presets.FirstOrDefault(p => p.presetId == presetId);
                        var presetName = preset is null ? Lf("Quests_Detail_PresetFallback", "Ön ayar #{0}", presetId) : Pages.PresetComboItem.NameOf(preset, null);
                        panel.Children.Add(Label(Lf("Quests_Detail_Preset", "🚢 Gemi Ön Ayarı: {0}", presetName), 12, false));
                    }
                    // The last completion time is converted to local time and formatted with the
                    // "g" short date-time pattern; a null value shows the not-completed-yet text.
                    var completed = selectedAuto.LastCompletedTime?.ToLocalTime().ToString("g") ?? L("Quests_Detail_NotCompletedYet", "Henüz tamamlanmadı");
                    panel.Children.Add(Label(Lf("Quests_Detail_LastCompleted", "⏱️ Son Tamamlanma: {0}", completed), 12, false));
                    _conditions.Children.Add(Card(panel, 12));
                }
                ShowFailConditions(null);
                // Automation-only rows have no server-side quest to act on, so the status bar,
                // Accept and Redeem are all hidden.
                _status.IsOpen = false; _accept.Visibility = Visibility.Collapsed; _redeem.Visibility = Visibility.Collapsed;
            }
        }
        finally { _updating = false; }
    }
}
