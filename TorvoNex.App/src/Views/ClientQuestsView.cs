/*
 * Builds and maintains the quest screen: a list card with search, filter and ordering controls,
 * next to a detail card that shows the selected quest's sections, actions and fail conditions.
 * BuildBody assembles both cards into _body and passes each text-setting step to Localize as a
 * lambda. UpdateLayoutMode chooses a side-by-side or stacked arrangement from the width. FitHeight
 * then derives minimum heights from the controls' measured sizes. Run wraps quest actions and
 * reports their outcome in the _feedback bar before calling Refresh, while Translate and
 * ShowFailConditions turn server quest data into display text and condition cards.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Timers;
using TorvoNex.Seafight;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Data;
using TorvoNex.Seafight.Managers;
using TorvoNex.Seafight.Stubs;
using TorvoNex.App;

namespace TorvoNex.App.Views;

public sealed partial class ClientQuestsView : Grid
{
    /// <summary>
    /// Builds the list card and the detail card and places them in _body, which goes into row 2 of
    /// _root; the grid shape created here is what UpdateLayoutMode and FitHeight later index into.
    /// </summary>
    private void BuildBody()
    {
        // Wide mode splits the width 2:3. At 1000 px, for example, the list gets about 400 and the
        // detail 600. The second row starts at zero height and only UpdateLayoutMode gives it
        // space in narrow mode.
        _body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
        _body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
        _body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        _body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });

        Grid listLayout = new() { RowSpacing = 12 };
        listLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        listLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // The list row takes the remaining height but never less than ListMinHeight, the same
        // constant FitHeight adds when computing the minimum body height.
        listLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star), MinHeight = ListMinHeight });
        listLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        StackPanel controls = new() { Spacing = 10 };
        // Kept in a field so FitHeight can read its measured DesiredSize.
        _listControls = controls;
        controls.Children.Add(_automationOff);
        controls.Children.Add(_search);
        Localize(() =>
        {
            // The index is read before Clear because clearing the items drops the selection. A
            // value of -1 (nothing selected) is raised to 0, so the first entry is chosen. Items
            // are re-added in a fixed order, so the restored index still points at the same
            // filter.
            int filterIndex = Math.Max(0, _filter.SelectedIndex);
            _filter.Items.Clear();
            _filter.Items.Add(L("Quests_Filter_All", "Tüm görevler"));
            _filter.Items.Add(L("Quests_State_Acceptable", "Alınabilir"));
            _filter.Items.Add(L("Quests_State_Accepted", "Devam ediyor"));
            _filter.Items.Add(L("Quests_State_Redeemable", "Teslime hazır"));
            _filter.Items.Add(L("Quests_Automation", "Otomasyon"));
            _filter.SelectedIndex = filterIndex;
        });
        controls.Children.Add(_filter);
        listLayout.Children.Add(controls);

        _count.Opacity = .6;
        Grid.SetRow(_count, 1);
        listLayout.Children.Add(_count);

        Grid listReading = new();
        // The list and its empty-state element share one grid cell and overlay each other.
        listReading.Children.Add(_list);
        listReading.Children.Add(_emptyList);
        Grid.SetRow(listReading, 2);
        listLayout.Children.Add(listReading);

        // Labels start empty and get their text only inside the Localize callback below.
        TextBlock moveUpLabel = Label("", 12), moveDownLabel = Label("", 12);
        _moveUp.Content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6,
            Children = { new FontIcon { Glyph = "\uE70E", FontSize = 12 }, moveUpLabel } };
        _moveDown.Content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6,
            Children = { new FontIcon { Glyph = "\uE70D", FontSize = 12 }, moveDownLabel } };
        // Two equal star columns give both ordering buttons the same width.
        _orderBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        _orderBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Grid.SetColumn(_moveDown, 1);
        _orderBar.Children.Add(_moveUp);
        _orderBar.Children.Add(_moveDown);
        Localize(() =>
        {
            moveUpLabel.Text = L("Quests_MoveUp", "Yukarı taşı");
            moveDownLabel.Text = L("Quests_MoveDown", "Aşağı taşı");
            ToolTipService.SetToolTip(_moveUp, L("Quests_MoveUp_Tooltip", "Seçili otomasyonu yukarı taşı (önce çalışır)"));
            ToolTipService.SetToolTip(_moveDown, L("Quests_MoveDown_Tooltip", "Seçili otomasyonu aşağı taşı (sonra çalışır)"));
            // These run after the label texts are assigned, so the accessible names match the
            // freshly localized labels.
            AutomationProperties.SetName(_moveUp, moveUpLabel.Text);
            AutomationProperties.SetName(_moveDown, moveDownLabel.Text);
        });
        Grid.SetRow(_orderBar, 3);
        listLayout.Children.Add(_orderBar);

        _listCard = Card(listLayout, 16);
        _body.Children.Add(_listCard);

        _badge.Child = _badgeText;
        StackPanel header = new() { Spacing = 10 };
        header.Children.Add(_badge);
        header.Children.Add(_name);
        _questNumber.Opacity = .5;
        header.Children.Add(_questNumber);
        _detail.Children.Add(header);

        TextBlock aboutLabel = Label("", 14, true), objectivesLabel = Label("", 14, true);
        _detail.Children.Add(new StackPanel { Spacing = 8, Children = { aboutLabel, _description } });
        // The objectives section groups the progress text, the progress bar and the condition list
        // under one heading.
        _detail.Children.Add(new StackPanel { Spacing = 10, Children = { objectivesLabel, _progressText, _progress, _conditions } });
        TextBlock failLabel = Label("", 14, true);
        // ShowFailConditions controls this section's visibility and fills _failConditions.
        _failSection.Children.Add(failLabel);
        _failSection.Children.Add(_failConditions);
        Localize(() => failLabel.Text = L("Quests_Section_FailConditions", "Başarısızlık koşulları"));
        _detail.Children.Add(_failSection);
        _detail.Children.Add(_status);
        _detail.Children.Add(new StackPanel { Spacing = 8, Children = { _accept, _redeem, _removeAutomation } });

        TextBlock helpText = Label("", 12);
        Expander help = new() { HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch, Content = helpText };
        Localize(() =>
        {
            aboutLabel.Text = L("Quests_Section_About", "Görev hakkında");
            objectivesLabel.Text = L("Quests_Section_Objectives", "Hedefler");
            help.Header = L("Quests_Help_Header", "Görev otomasyonu nasıl çalışır?");
            helpText.Text = L("Quests_Help_Text", "Ana bot ve görev otomasyonu açıkken otomasyon listesindeki görevler adım adım yürütülür: gemi görev verenin haritasına gider, görevi alır, hedefleri tamamlar ve teslim için geri döner. Atlantis ve SH-RØK dahil haritalar arası rota otomatik seçilir. Otomatik tamamlama açık görevlerin hedefleri mevcut haritada işlenir ve görev hazır olduğunda teslim edilir. NPC batırma veya hasar verme, canavar avlama, kutu toplama ve bir konuma ya da haritaya gitme hedefleri otomatik yapılır; diğer koşullar (eşya, teslimat vb.) yalnızca takip edilir. Hedef için kayıtlı savaş ayarları varsa kullanılır; yoksa seçili mühimmat veya zıpkın kullanılır. Otomasyonun gemi ön ayarı ya da bu sekmedeki NPC ve zıpkın ön ayarları seçiliyse uygulanır. Başarısızlık koşullarındaki NPC ve canavarlara asla saldırılmaz.");
        });
        _detail.Children.Add(help);
        // Horizontal scrolling is disabled, so the detail content is constrained to the card width
        // and scrolls only vertically.
        _detailHost.Children.Add(new ScrollViewer { Content = _detail, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        _detailHost.Children.Add(_emptyDetail);
        Grid detailLayout = new() { RowSpacing = 12 };
        detailLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        detailLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        // The feedback bar sits in the Auto row above the detail host, so it stays visible while
        // the detail scrolls.
        detailLayout.Children.Add(_feedback);
        Grid.SetRow(_detailHost, 1);
        detailLayout.Children.Add(_detailHost);
        _detailCard = Card(detailLayout, 20);
        Grid.SetColumn(_detailCard, 1);
        _body.Children.Add(_detailCard);
        Grid.SetRow(_body, 2);
        _root.Children.Add(_body);
    }

    /// <summary>
    /// Below 820 px the detail card moves under the list in column 0. Column 1 collapses to zero
    /// and row 1 gets 1.4*. At a width of 700, for example, the list and detail share the height
    /// roughly 1 : 1.4. At 820 or more the side-by-side 2:3 layout returns and row 1 goes back to
    /// zero.
    /// </summary>
    private void UpdateLayoutMode(double width)
    {
        bool narrow = width < 820;
        _body.ColumnDefinitions[0].Width = new GridLength(narrow ? 1 : 2, GridUnitType.Star);
        _body.ColumnDefinitions[1].Width = narrow ? new GridLength(0) : new GridLength(3, GridUnitType.Star);
        _body.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
        _body.RowDefinitions[1].Height = narrow ? new GridLength(1.4, GridUnitType.Star) : new GridLength(0);
        Grid.SetColumn(_detailCard, narrow ? 0 : 1);
        Grid.SetRow(_detailCard, narrow ? 1 : 0);
        // Stored before FitHeight because FitHeight branches on _narrow.
        _narrow = narrow;
        FitHeight();
    }

    /// <summary>
    /// Sets minimum heights so the list keeps ListMinHeight and the detail keeps DetailMinHeight in
    /// either layout, and stretches _root to at least the scroll viewport.
    /// </summary>
    private void FitHeight()
    {
        // It exits early while the view is hidden or before the header, summary and list controls
        // exist, because the DesiredSize values read below would not be usable.
        if (Visibility != Visibility.Visible || _header is null || _summary is null || _listControls is null) return;
        // The list card's minimum height is its controls, count and order bar plus ListMinHeight
        // and two fixed allowances.
        double listBase = 34 + _listControls.DesiredSize.Height + _count.DesiredSize.Height + _orderBar.DesiredSize.Height + 36 + ListMinHeight;
        // Side by side, the single body row must fit whichever card is taller. When stacked, the
        // detail gets its own row of DetailMinHeight through stripH instead.
        double rows = _narrow ? listBase : Math.Max(listBase, DetailMinHeight);
        double stripH = _narrow ? DetailMinHeight : 0;
        // Adds header and summary heights, two gaps of _root's row spacing, the body rows and one
        // body row gap.
        double natural = _header.DesiredSize.Height + _summary.DesiredSize.Height + _root.RowSpacing * 2 + rows + _body.RowSpacing + stripH;
        void Set(double current, double value, Action<double> apply)
        {
            // A current value of NaN (an unset Height) always gets written. Otherwise a write is
            // skipped when the change is half a pixel or less, so small measurement differences do
            // not set the property again.
            if (double.IsNaN(current) || Math.Abs(current - value) > .5) apply(value);
        }
        Set(_body.RowDefinitions[0].MinHeight, rows, v => _body.RowDefinitions[0].MinHeight = v);
        Set(_body.RowDefinitions[1].MinHeight, stripH, v => _body.RowDefinitions[1].MinHeight = v);
        Set(_root.MinHeight, natural, v => _root.MinHeight = v);
        if (_scroll.ActualHeight > 0)
            Set(_root.Height, _scroll.ActualHeight, v => _root.Height = v); // content never below the viewport
    }

    /// <summary>
    /// Shows the action's result in the feedback bar. True means the request was sent, false gives
    /// a warning asking the user to check and retry, and an exception shows an error with its
    /// message.
    /// </summary>
    private void Run(Func<bool> action)
    {
        try
        {
            bool sent = action();
            _feedback.Severity = sent ? InfoBarSeverity.Informational : InfoBarSeverity.Warning;
            _feedback.Message = sent
                ? L("Quests_Feedback_Sent", "İstek gönderildi. Sunucu yanıtı bekleniyor.")
                : L("Quests_Feedback_CheckAndRetry", "Bağlantıyı ve görev durumunu kontrol edip yeniden deneyin.");
        }
        catch (Exception ex)
        {
            _feedback.Severity = InfoBarSeverity.Error;
            _feedback.Message = Lf("Quests_Feedback_Failed", "İşlem başarısız: {0}", ex.Message);
        }
        // The bar opens and Refresh runs in every case, including after an exception.
        _feedback.IsOpen = true;
        Refresh();
    }

    /// <summary>
    /// Looks up a quest text by id and suffix and turns its HTML into plain text. For id 12 and
    /// suffix "title", for example, the key is "seafight.quests.Quest12.title".
    /// </summary>
    private string Translate(int id, string suffix, string fallback)
    {
        string key = $"seafight.quests.Quest{id}.{suffix}";
        string value = _client!.TranslationManager.ResolveValue(key);
        // A blank result, or the key coming back unchanged, counts as missing, and the caller's
        // fallback is returned.
        if (string.IsNullOrWhiteSpace(value) || value == key) return fallback;
        // Line-break tags in any case, with or without a slash or spaces, become newlines before
        // the general tag strip below would remove them.
        value = Regex.Replace(value, "<br\\s*/?>", "\n", RegexOptions.IgnoreCase);
        // Entities are decoded after tags are stripped, so an encoded "&lt;b&gt;" survives as
        // literal text. For example, "A<br/>B &amp; <i>C</i>" becomes "A", newline, "B & C".
        return WebUtility.HtmlDecode(Regex.Replace(value, "<[^>]+>", ""));
    }

    /// <summary>
    /// Rebuilds the fail-condition cards for the given quest. A null quest is treated as having no
    /// conditions, so the section collapses.
    /// </summary>
    private void ShowFailConditions(QuestView? quest)
    {
        IReadOnlyList<QuestConditionStub> fails = quest?.FailConditions ?? Array.Empty<QuestConditionStub>();
        // Visibility is set before the signature check, so it is updated even when the cards are
        // not rebuilt.
        _failSection.Visibility = fails.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        // The signature covers the quest id, the protection toggle and each condition's type,
        // state and values. For quest 7 with the toggle on and one condition of type T, state S
        // and values 3 and 5, it is "7:True:T:S:3/5". The toggle is included because the
        // CharacterDied note depends on it.
        string signature = $"{quest?.Id}:{_protectAgainstDeath.IsOn}:" + string.Join("|", fails.Select(c => $"{c.type}:{c.state}:{string.Join("/", c.values)}"));
        // Unchanged data keeps the existing cards, avoiding a rebuild of the UI elements on every
        // call.
        if (_failSignature == signature) return;
        _failSignature = signature;
        _failConditions.Children.Clear();
        // Each condition maps to a title and an optional note. NPC kill and damage conditions and
        // KillMonsters carry the "ignored" note, KillMonster has no note, CharacterDied's note
        // follows the protection toggle, and any other type gets a generic title naming the
        // condition.
        foreach (QuestConditionStub condition in fails)
        {
            (string text, string? note) = condition.type switch
            {
                QuestConditionTypeIDs.CheckMaliciousActionNPC => (L("Quests_Fail_KillNpc", "Bu NPC'leri batırma"), (string?)L("Quests_Fail_Ignored", "Bot bu hedefleri görmezden gelir.")),
                QuestConditionTypeIDs.CheckMaliciousActionDamageNPC => (L("Quests_Fail_NpcDamage", "Bu NPC'lere hasar verme"), (string?)L("Quests_Fail_Ignored", "Bot bu hedefleri görmezden gelir.")),
                QuestConditionTypeIDs.KillMonsters or QuestConditionTypeIDs.KillMonster =>
                    (L("Quests_Fail_KillMonster", "Bu canavarları avlama"), condition.type == QuestConditionTypeIDs.KillMonsters ? L("Quests_Fail_Ignored", "Bot bu hedefleri görmezden gelir.") : null),
                QuestConditionTypeIDs.CharacterDied =>
                    (L("Quests_Fail_PlayerDied", "Gemin batmamalı"),
                     _protectAgainstDeath.IsOn ? L("Quests_Fail_Protected", "PvP haritalarında koruma öğesi açık tutulur.") :
                     L("Quests_Fail_ProtectionOff", "Koruma öğesi için üstteki “Ölmeme şartı için koruma bas” anahtarını açın.")),
                _ => (Lf("Quests_Fail_Other", "Başarısızlık koşulu: {0}", ConditionName(condition.type)), (string?)null)
            };

            Grid row = new() { ColumnSpacing = 12 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.Children.Add(new FontIcon { Glyph = "\uE7BA", FontSize = 16, Foreground = Brush("SystemFillColorCriticalBrush") });
            StackPanel content = new() { Spacing = 4 };
            content.Children.Add(Label(text, 14, true));
            // When parsing yields null, the card shows only the title and note, with no target
            // list.
            QuestConditionValues values = QuestConditionValues.Parse(condition);
            if (values != null)
            {
                // Monster condition ids are resolved as monster names and all other ids as NPC
                // names, one "name (#id)" line per target.
                IEnumerable<string> targets = values.TargetIds.Select(id => condition.type is QuestConditionTypeIDs.KillMonsters or QuestConditionTypeIDs.KillMonster ? $"{_client!.TranslationManager.GetMonsterTranslation(id)} (#{id})" : $"{_client!.TranslationManager.GetNpcTranslation(id)} (#{id})");
                content.Children.Add(Label(string.Join("\n", targets), 12));
            }
            if (note != null) { TextBlock noteBlock = Label(note, 12); noteBlock.Opacity = .65; content.Children.Add(noteBlock); }
            Grid.SetColumn(content, 1);
            row.Children.Add(content);
            // The tooltip shows the condition's id and raw type, which the visible text does not
            // show.
            ToolTipService.SetToolTip(row, Lf("Quests_Condition_Tooltip", "Koşul #{0} · {1}", condition.id, condition.type));
            // Cards are appended in the same order as the quest's FailConditions list.
            _failConditions.Children.Add(Card(row, 12));
        }
    }
}
