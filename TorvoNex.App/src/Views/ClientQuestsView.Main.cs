/*
 * Builds the quests view's layout and keeps it in step with the client's QuestManager by polling.
 * BuildContent assembles the header, the counts and the body. It wires each control so a user
 * change writes to QuestManager and then calls Refresh, and it runs a one-second timer between
 * Loaded and Unloaded. Handlers skip while _updating is set, so values that Refresh writes into
 * controls are not sent back as user changes. Localize stores every text-setting action so a
 * language change can replay them, and cleared signatures make rows and details rebuild. The
 * accept and automation dialogs keep flags so only one dialog opens at a time.
 */
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TorvoNex.App.Managers;
using TorvoNex.Seafight.Clients;
using TorvoNex.Seafight.Data;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Managers;

namespace TorvoNex.App.Views;

/// <summary>
/// Main part of the quests view: the controls, the header with the three automation switches, the
/// counts, the wiring of every control to QuestManager, the row type and the text helpers. The view
/// re-reads QuestManager once a second while it is loaded (QuestManager raises no change event).
/// </summary>
public sealed partial class ClientQuestsView : Grid
{
    private const double ListMinHeight = 260;
    private const double DetailMinHeight = 380;
    /// <summary>
    /// These keys are picker options, not map ids. AddAutomation turns the two giver keys into
    /// giver modes, and the execution picker's key means the entry travels to no map.
    /// </summary>
    private const string GiverAutoFind = "AutoFind", GiverDivineHaven = "DivineHaven", NoExecutionMap = "None";

    private readonly Client _client;
    private readonly Grid _root = new() { RowSpacing = 16, Padding = new Thickness(4) };
    private readonly Grid _body = new() { ColumnSpacing = 16, RowSpacing = 16 };
    private readonly ScrollViewer _scroll = new() { HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    private readonly Grid _orderBar = new() { ColumnSpacing = 8 };
    private readonly Grid _detailHost = new();
    private FrameworkElement? _header, _summary;
    private StackPanel? _listControls;
    private Border _listCard = new(), _detailCard = new();
    private bool _narrow;

    private readonly InfoBar _automationOff = new() { Severity = InfoBarSeverity.Warning, IsClosable = false };
    private readonly InfoBar _status = new() { IsClosable = false };
    /// <summary>
    /// This is the only closable bar. The accept and automation dialogs report their success or
    /// failure through it.
    /// </summary>
    private readonly InfoBar _feedback = new() { IsClosable = true };
    private readonly TextBox _search = new();
    private readonly ComboBox _filter = new() { HorizontalAlignment = HorizontalAlignment.Stretch };
    private readonly ListView _list = new() { SelectionMode = ListViewSelectionMode.Single };
    private readonly TextBlock _count = new(), _badgeText = new() { FontSize = 12, FontWeight = FontWeights.SemiBold },
        _name = new() { FontSize = 22, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap },
        _questNumber = new() { FontSize = 12 }, _description = new() { FontSize = 14, TextWrapping = TextWrapping.Wrap },
        _progressText = new() { FontSize = 13 }, _availableCount = Count(), _activeCount = Count(), _readyCount = Count();
    private readonly StackPanel _emptyList = new() { Spacing = 6, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
    private readonly StackPanel _emptyDetail = new() { Spacing = 8, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
    private readonly Button _moveUp = new() { HorizontalAlignment = HorizontalAlignment.Stretch },
        _moveDown = new() { HorizontalAlignment = HorizontalAlignment.Stretch },
        _accept = new() { HorizontalAlignment = HorizontalAlignment.Stretch },
        _redeem = new() { HorizontalAlignment = HorizontalAlignment.Stretch },
        _removeAutomation = new() { HorizontalAlignment = HorizontalAlignment.Stretch };
    private readonly Border _badge = new() { CornerRadius = new CornerRadius(4), Padding = new Thickness(8, 2, 8, 2), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly ProgressBar _progress = new() { Minimum = 0 };
    private readonly StackPanel _detail = new() { Spacing = 18, Padding = new Thickness(0, 0, 12, 0) },
        _conditions = new() { Spacing = 8 }, _failSection = new() { Spacing = 8 }, _failConditions = new() { Spacing = 8 };
    private readonly ToggleSwitch _automationSwitch = new(), _protectAgainstDeath = new(), _preferNearest = new();

    /// <summary>
    /// Holds the row controls per quest id, so refreshes reuse the same toggles and list items.
    /// SelectQuest and the language handler look rows up here.
    /// </summary>
    private readonly Dictionary<int, QuestRowHolder> _rowHolders = new();
    /// <summary>
    /// Every action passed to Localize, replayed on Loaded and on each language change.
    /// </summary>
    private readonly List<Action> _localizers = new();
    /// <summary>
    /// Cache keys for the preset list, the conditions and the fail conditions. Setting one to null
    /// makes the next Refresh rebuild that part.
    /// </summary>
    private string? _presetSignature, _conditionSignature, _failSignature;
    /// <summary>The automation editor's preset choice while the editor is open; FillPresets keeps it current.</summary>
    private ComboBox? _presetChoice;
    private DispatcherQueueTimer? _refreshTimer;

    /// <summary>
    /// Null when nothing is selected or the selected item is not a ListViewItem whose Tag is an
    /// int. QuestRowHolder stores the quest id in that Tag.
    /// </summary>
    private int? SelectedId => (_list.SelectedItem as ListViewItem)?.Tag as int?;

    private UIElement BuildContent()
    {
        // The header and counts rows size to their content, and the third row, the body, takes the
        // remaining height.
        _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        _root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        _header = BuildHeader();
        _root.Children.Add(_header);
        _summary = BuildSummary();
        Grid.SetRow(_summary, 1);
        _root.Children.Add(_summary);

        // The indexer needs AccentButtonStyle to exist in the application resources. Unlike Brush,
        // it has no fallback.
        _accept.Style = (Style)Application.Current.Resources["AccentButtonStyle"];
        _redeem.Style = (Style)Application.Current.Resources["AccentButtonStyle"];
        _emptyList.Children.Add(new FontIcon { Glyph = "\uE8FD", FontSize = 28, Opacity = .5 });
        _emptyList.Children.Add(Label("", 14, true));
        _emptyList.Children.Add(Label("", 12));
        ((TextBlock)_emptyList.Children[2]).Opacity = .65;
        TextBlock emptyDetailText = Label("", 13);
        emptyDetailText.Opacity = .65;
        _emptyDetail.Children.Add(new FontIcon { Glyph = "\uE8A5", FontSize = 28, Opacity = .5 });
        _emptyDetail.Children.Add(emptyDetailText);
        // Runs once now and is stored, so these texts follow later language changes.
        Localize(() =>
        {
            _automationOff.Title = L("Quests_AutomationOff_Title", "Görev otomasyonu kapalı");
            _automationOff.Message = L("Quests_AutomationOff_Text", "Listeye eklenen görevler yalnızca üstteki anahtar açıkken yürütülür.");
            _search.PlaceholderText = L("Quests_Search", "Görev adı veya numarası ara");
            _accept.Content = L("Quests_Accept", "Görevi al");
            _removeAutomation.Content = L("Quests_RemoveAutomation", "Otomasyondan kaldır");
            emptyDetailText.Text = L("Quests_Empty_Detail", "Ayrıntıları görmek için bir görev seçin.");
        });
        BuildBody();
        _scroll.Content = _root;

        // Width changes switch the layout mode, and every layout pass refits the height.
        SizeChanged += (_, e) => UpdateLayoutMode(e.NewSize.Width);
        _root.LayoutUpdated += (_, _) => FitHeight();
        // Search refreshes on every keystroke. The filter and list handlers skip while _updating
        // is set, because Refresh repopulates those controls itself and would otherwise re-enter.
        _search.TextChanged += (_, _) => Refresh();
        _filter.SelectionChanged += (_, _) => { if (!_updating) Refresh(); };
        _list.SelectionChanged += (_, _) => { if (!_updating) Refresh(); };
        _moveUp.Click += (_, _) => MoveSelectedAutomation(-1);
        _moveDown.Click += (_, _) => MoveSelectedAutomation(1);
        _accept.Click += (_, _) => ConfirmAccept();
        // Redeem and remove act only on the selected id. With no selection the click does nothing.
        _redeem.Click += (_, _) => { if (SelectedId is int id) Run(() => _client.QuestManager.RedeemQuest(id)); };
        _removeAutomation.Click += (_, _) => { if (SelectedId is int id) ConfirmRemoveAutomation(id); };
        // Each switch writes its QuestManager setting only on a user toggle. When Refresh sets
        // IsOn under _updating, Toggled still fires but nothing is written back.
        _automationSwitch.Toggled += (_, _) => { if (!_updating) { _client.QuestManager.AutomationEnabled = _automationSwitch.IsOn; Refresh(); } };
        _protectAgainstDeath.Toggled += (_, _) => { if (!_updating) { _client.QuestManager.ProtectAgainstDeath = _protectAgainstDeath.IsOn; Refresh(); } };
        _preferNearest.Toggled += (_, _) => { if (!_updating) { _client.QuestManager.PreferNearestQuest = _preferNearest.IsOn; Refresh(); } };

        // A DispatcherQueue timer ticks on the UI thread, so Refresh can touch controls directly.
        _refreshTimer = DispatcherQueue.CreateTimer();
        _refreshTimer.Interval = TimeSpan.FromSeconds(1);
        _refreshTimer.Tick += (_, _) => Refresh();
        // LanguageChanged is a static event. Subscribing on Loaded and unsubscribing on Unloaded
        // means the event holds the view only while it is in the tree. Texts are replayed on
        // Loaded in case the language changed while the view was unloaded.
        Loaded += (_, _) =>
        {
            LocalizationManager.LanguageChanged += OnLanguageChanged;
            foreach (Action localize in _localizers) localize();
            Refresh();
            _refreshTimer.Start();
        };
        Unloaded += (_, _) =>
        {
            LocalizationManager.LanguageChanged -= OnLanguageChanged;
            _refreshTimer.Stop();
        };
        // Fills the view once before Loaded, so it has content when it first appears.
        Refresh();
        return _scroll;
    }

    private FrameworkElement BuildHeader()
    {
        Grid header = new() { ColumnSpacing = 16 };
        // The title column stretches, and the three switches sit in an auto-width column on the
        // right.
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        TextBlock title = Label("", 24, true), subtitle = Label("", 13);
        subtitle.Opacity = .65;
        header.Children.Add(new StackPanel { Spacing = 4, Children = { title, subtitle } });
        StackPanel switches = new() { Orientation = Orientation.Horizontal, Spacing = 16, VerticalAlignment = VerticalAlignment.Center };
        switches.Children.Add(_automationSwitch);
        switches.Children.Add(_protectAgainstDeath);
        switches.Children.Add(_preferNearest);
        Grid.SetColumn(switches, 1);
        header.Children.Add(switches);
        Localize(() =>
        {
            title.Text = L("Quests_Title", "Görevler");
            subtitle.Text = L("Quests_Subtitle", "Görevlerini takip et, al, teslim et ve otomasyona ekle.");
            _automationSwitch.Header = L("Quests_Switch_Automation", "Görev otomasyonu");
            _protectAgainstDeath.Header = L("Quests_Switch_ProtectDeath", "Ölmeme şartı için koruma bas");
            _preferNearest.Header = L("Quests_Switch_PreferNearest", "En yakın görevi önce yap");
            // All three switches share the same on and off labels.
            foreach (ToggleSwitch toggle in new[] { _automationSwitch, _protectAgainstDeath, _preferNearest })
            {
                toggle.OnContent = L("Common_On", "Açık");
                toggle.OffContent = L("Common_Off", "Kapalı");
            }
        });
        return header;
    }

    private FrameworkElement BuildSummary()
    {
        // One equal-width card per state. Its label key and brush key match StateName and
        // StateBrush, so each count's colour and wording match the state badges in the list.
        Grid summary = new() { ColumnSpacing = 12 };
        (TextBlock count, string key, string fallback, string brush)[] cards =
        {
            (_availableCount, "Quests_State_Acceptable", "Alınabilir", "AccentTextFillColorPrimaryBrush"),
            (_activeCount, "Quests_State_Accepted", "Devam ediyor", "SystemFillColorCautionBrush"),
            (_readyCount, "Quests_State_Redeemable", "Teslime hazır", "SystemFillColorSuccessBrush"),
        };
        for (int i = 0; i < cards.Length; i++)
        {
            // Deconstructing into per-iteration locals gives each Localize closure its own key and
            // fallback.
            var (count, key, fallback, brush) = cards[i];
            summary.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            TextBlock label = Label("", 12);
            label.Opacity = .7;
            count.Foreground = Brush(brush);
            Localize(() => label.Text = L(key, fallback));
            Border card = Card(new StackPanel { Spacing = 2, Children = { label, count } }, 14);
            Grid.SetColumn(card, i);
            summary.Children.Add(card);
        }
        return summary;
    }

    /// <summary>
    /// The work is queued on the view's DispatcherQueue, so it runs on the UI thread whichever
    /// thread raised the event.
    /// </summary>
    private void OnLanguageChanged(object? sender, EventArgs e) => DispatcherQueue.TryEnqueue(() =>
    {
        foreach (Action localize in _localizers) localize();
        // Row and detail texts are cached by signatures that do not hold the language.
        foreach (QuestRowHolder row in _rowHolders.Values) row.LastSignature = null;
        // Nulling the three signatures forces the preset list, conditions and fail conditions to
        // rebuild with the new language.
        _conditionSignature = _failSignature = _presetSignature = null;
        Refresh();
    });

    /// <summary>
    /// Stores apply for later replays and runs it once now, so the text is set before any language
    /// change.
    /// </summary>
    private void Localize(Action apply)
    {
        _localizers.Add(apply);
        apply();
    }

    private static string L(string key, string fallback) => LocalizationManager.GetString(key, fallback);

    private static string L(LocalizedText text) => LocalizationManager.GetString(text.Key, text.Fallback);

    /// <summary>
    /// Formats with the current culture, so numbers in args follow the user's locale.
    /// </summary>
    private static string Lf(string key, string fallback, params object[] args)
        => string.Format(CultureInfo.CurrentCulture, L(key, fallback), args);

    private static TextBlock Count() => new() { FontSize = 26, FontWeight = FontWeights.SemiBold, Text = "0" };

    private static TextBlock Label(string text, double size, bool bold = false) => new()
    {
        Text = text,
        FontSize = size,
        FontWeight = bold ? FontWeights.SemiBold : FontWeights.Normal,
        TextWrapping = TextWrapping.Wrap
    };

    private static Border Card(UIElement content, double padding) => new()
    {
        Child = content,
        Padding = new Thickness(padding),
        CornerRadius = new CornerRadius(8),
        BorderThickness = new Thickness(1),
        Background = Brush("CardBackgroundFillColorDefaultBrush"),
        BorderBrush = Brush("CardStrokeColorDefaultBrush")
    };

    /// <summary>
    /// A missing key, or a value that is not a Brush, gives a gray brush instead of throwing.
    /// </summary>
    private static Brush Brush(string resourceKey)
        => Application.Current.Resources.TryGetValue(resourceKey, out object value) && value is Brush brush
            ? brush
            : new SolidColorBrush(Colors.Gray);

    /// <summary>
    /// Completed and ReadyToComplete share the redeemable label. Any other state shows Unknown.
    /// </summary>
    private static string StateName(QuestStates state) => state switch
    {
        QuestStates.Available => L("Quests_State_Acceptable", "Alınabilir"),
        QuestStates.Active => L("Quests_State_Accepted", "Devam ediyor"),
        QuestStates.Completed or QuestStates.ReadyToComplete => L("Quests_State_Redeemable", "Teslime hazır"),
        _ => L("Quests_State_Unknown", "Bilinmiyor")
    };

    private static string StateBrush(QuestStates state) => state switch
    {
        QuestStates.Available => "AccentTextFillColorPrimaryBrush",
        QuestStates.Active => "SystemFillColorCautionBrush",
        QuestStates.Completed or QuestStates.ReadyToComplete => "SystemFillColorSuccessBrush",
        _ => "TextFillColorSecondaryBrush"
    };

    /// <summary>
    /// Condition types not listed fall to a generic label with the enum value formatted in.
    /// </summary>
    private static string ConditionName(QuestConditionTypeIDs type) => type switch
    {
        QuestConditionTypeIDs.KILLMONSTER => L("Quests_Condition_KillMonster", "Canavar avla"),
        QuestConditionTypeIDs.KILLSPECIFICMONSTER => L("Quests_Condition_KillSpecificMonster", "Belirli canavarları avla"),
        QuestConditionTypeIDs.BOX => L("Quests_Condition_Box", "Kutu topla"),
        QuestConditionTypeIDs.NPCDAMAGE => L("Quests_Condition_NpcDamage", "NPC'lere hasar ver"),
        QuestConditionTypeIDs.DELIVERITEM => L("Quests_Condition_DeliverItemTitle", "Eşya teslim et"),
        QuestConditionTypeIDs.ITEMPOSSESION => L("Quests_Condition_ItemPossession", "Eşyaya sahip ol"),
        QuestConditionTypeIDs.ITEMEQUIPPED => L("Quests_Condition_ItemEquipped", "Eşya kuşan"),
        QuestConditionTypeIDs.MAP => L("Quests_Condition_Map", "Haritaya git"),
        _ => Lf("Quests_Condition_Other", "Koşul: {0}", type)
    };

    /// <summary>A condition's target by name and id: monsters and boxes by their own names, the rest as NPCs.</summary>
    private string TargetName(QuestConditionTypeIDs type, int id) => type switch
    {
        QuestConditionTypeIDs.KILLMONSTER or QuestConditionTypeIDs.KILLSPECIFICMONSTER => $"{_client.TranslationManager.GetMonsterTranslation(id)} (#{id})",
        QuestConditionTypeIDs.BOX => $"{_client.TranslationManager.GetBoxTypeTranslation(id)} (#{id})",
        _ => $"{_client.TranslationManager.GetNpcTranslation(id)} (#{id})"
    };

    /// <summary>
    /// Uses invariant culture so the id text does not change with the user's locale.
    /// </summary>
    private static string QuestId(QuestListItem item) => item.Id.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Why an automation cannot run: switched off, no giver map chosen, or no giver NPC (the NPC
    /// is needed to accept the quest and to redeem it).
    /// </summary>
    private static (string Short, string TextKey, string BackgroundKey)? Blocked(QuestAutomationEntry automation, QuestView? quest)
    {
        // The checks run in order and the first match wins. For example, a disabled entry that
        // also has no NPC reports only Disabled. The second and third values are brush resource
        // keys for the badge text and background.
        if (!automation.IsEnabled)
            return (L("Quests_Blocked_Disabled", "Kapalı"), "TextFillColorSecondaryBrush", "ControlFillColorSecondaryBrush");
        // Only Manual mode needs a map id, so AutoFind and DivineHaven entries pass with a
        // TargetMapId of 0.
        if (automation.GiverMapMode == QuestGiverMapMode.Manual && automation.TargetMapId <= 0)
            return (L("Quests_Blocked_NoMap", "Harita yok"), "SystemFillColorCautionBrush", "SystemFillColorCautionBackgroundBrush");
        if (automation.TargetNpcId <= 0)
            return (L("Quests_Blocked_NoNpc", "NPC yok"), "SystemFillColorCautionBrush", "SystemFillColorCautionBackgroundBrush");
        return null;
    }

    /// <summary>Fills the automation editor's ship preset choice from the player's presets, keeping the chosen one.</summary>
    private void FillPresets()
    {
        // Does nothing unless the editor is open, because _presetChoice is non-null only while
        // AddAutomation's dialog exists.
        if (_presetChoice is null) return;
        // Reads the chosen preset id before the items are cleared. The first item has no Tag, so
        // choosing no preset reads as null.
        long? chosen = (_presetChoice.SelectedItem as ComboBoxItem)?.Tag as long?;
        _presetChoice.Items.Clear();
        _presetChoice.Items.Add(new ComboBoxItem { Content = L("Quests_Editor_NoPreset", "Ön ayarı değiştirme") });
        foreach (var preset in _client.PlayerData.Presets)
            _presetChoice.Items.Add(new ComboBoxItem { Content = Pages.PresetComboItem.NameOf(preset, null), Tag = preset.presetId });
        // Restores the earlier choice by id. When chosen is null, the first item's null Tag
        // matches it. When that preset no longer exists, the fallback is the first item.
        _presetChoice.SelectedItem = _presetChoice.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag as long? == chosen) ?? _presetChoice.Items[0];
    }

    /// <summary>
    /// Ignored during Refresh's own updates. A quest with no automation entry is left unchanged. A
    /// real change is saved at once through QuestManager.Save and then shown.
    /// </summary>
    private void ToggleAutomation(int questId, bool on)
    {
        if (_updating) return;
        QuestAutomationEntry? entry = _client.QuestManager.Automations.FirstOrDefault(a => a.QuestId == questId);
        if (entry is null) return;
        entry.IsEnabled = on;
        _client.QuestManager.Save();
        Refresh();
    }

    /// <summary>
    /// Same _updating guard as ToggleAutomation. QuestManager stores the flag per quest id.
    /// </summary>
    private void ToggleAutoComplete(int questId, bool on)
    {
        if (_updating) return;
        _client.QuestManager.SetAutoComplete(questId, on);
        Refresh();
    }

    /// <summary>
    /// The row's remove and quit actions go through the confirmation dialogs and never act
    /// directly.
    /// </summary>
    private void RemoveAutomation(int questId) => ConfirmRemoveAutomation(questId);

    private void QuitQuestRow(int questId) => ConfirmQuit(questId);

    /// <summary>
    /// Sets the selection only when it differs from the current one, which avoids a redundant
    /// SelectionChanged and Refresh.
    /// </summary>
    private void SelectQuest(int questId)
    {
        if (_rowHolders.TryGetValue(questId, out QuestRowHolder? row) && !ReferenceEquals(_list.SelectedItem, row.RowItem))
            _list.SelectedItem = row.RowItem;
    }

    /// <summary>
    /// An async void method, so any exception is caught here and shown in _feedback. The finally
    /// block clears the flag and refreshes whatever the outcome.
    /// </summary>
    private async void ConfirmAccept()
    {
        // Returns when nothing is selected, when any of the three dialogs is already open, or
        // before the view has a XamlRoot, which a ContentDialog needs in order to show.
        if (SelectedId is not int id || _acceptDialogOpen || _quitDialogOpen || _removeDialogOpen || XamlRoot == null)
            return;

        // The flag is set before the await, so a second click while the dialog is showing returns
        // at the guard above.
        _acceptDialogOpen = true;
        try
        {
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = L("Quests_Accept_Title", "Görevi al?"),
                Content = Lf("Quests_Accept_Content", "{0} (#{1}) görevi alınsın mı?", Translate(id, "Headline", Lf("Quests_QuestName", "Görev #{0}", id)), id),
                PrimaryButtonText = L("Quests_Accept", "Görevi al"),
                CloseButtonText = L("Quests_Cancel", "Vazgeç"),
                DefaultButton = ContentDialogButton.Primary
            };
            // Only the primary button accepts. Closing the dialog or pressing Escape leaves the
            // quest untouched.
            if (await dialog.ShowAsync() == ContentDialogResult.Primary)
                Run(() => _client.QuestManager.AcceptQuest(id));
        }
        catch (Exception ex)
        {
            _feedback.Severity = InfoBarSeverity.Error;
            _feedback.Message = Lf("Quests_Feedback_Failed", "İşlem başarısız: {0}", ex.Message);
            _feedback.IsOpen = true;
        }
        finally
        {
            _acceptDialogOpen = false;
            Refresh();
        }
    }

    /// <summary>
    /// The automation editor: giver map (automatic, Divine Haven or a map from the picker), giver
    /// NPC, execution map, ship preset and daily repeat; the new entry goes to QuestManager.
    /// </summary>
    private async void AddAutomation(int questId)
    {
        // _presetChoice also serves as the editor-open flag: it is non-null while this dialog is
        // showing and is reset in finally. A second editor or another dialog therefore cannot open
        // alongside it.
        if (_presetChoice != null || _acceptDialogOpen || _quitDialogOpen || _removeDialogOpen || XamlRoot == null)
            return;

        string name = Translate(questId, "Headline", Lf("Quests_QuestName", "Görev #{0}", questId));
        // The map notes are read once and shared by both pickers, so both show the same quest
        // roles.
        IReadOnlyDictionary<short, string> notes = MapNotes();
        string? currentMap = _client.MoveManager.GetCurrentMapName();
        // The giver picker offers two fixed options besides maps. DivineHavenOption tells it which
        // of the two stands for Divine Haven.
        var giver = new MapPicker((GiverAutoFind, L("Quests_Giver_AutoFind", "Otomatik Bul (Minimap)")), (GiverDivineHaven, L("Quests_Giver_DivineHaven", "Divine Haven (ROK Görev Merkezi)")))
        {
            DivineHavenOption = GiverDivineHaven,
            CurrentMapName = currentMap,
            Hint = () => L("Quests_Editor_GiverHint", "Görev verenin haritasını seçin. Bilinmiyorsa Otomatik Bul görev vereni minimapte arar.")
        };
        giver.SetNotes(notes);
        giver.SelectOption(GiverAutoFind);
        // The execution picker has a single fixed option, preselected, meaning no travel.
        var execution = new MapPicker((NoExecutionMap, L("Quests_NoTravel", "Yok (intikal edilmez)"))) { CurrentMapName = currentMap };
        execution.SetNotes(notes);
        execution.SelectOption(NoExecutionMap);
        var npc = new NumberBox { Header = L("Quests_Editor_Npc", "Görev veren NPC numarası"), Minimum = 0, Maximum = short.MaxValue, Value = 0, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact };
        TextBlock npcName = Label("", 12);
        // An empty NumberBox holds NaN, which counts as 0. The cast truncates, so 12.7 becomes 12.
        // Maximum keeps the value within short range.
        short NpcId() => double.IsNaN(npc.Value) ? (short)0 : (short)npc.Value;
        // The name label follows the number and is cleared for 0.
        npc.ValueChanged += (_, _) => npcName.Text = NpcId() > 0 ? _client.TranslationManager.GetNpcTranslation(NpcId()) : "";
        var daily = new CheckBox { Content = L("Quests_Editor_Daily", "Günlük görev (her gün yeniden yapılır)"), IsChecked = true };
        _presetChoice = new ComboBox { Header = L("Quests_Editor_Preset", "Gemi ön ayarı"), HorizontalAlignment = HorizontalAlignment.Stretch };
        // FillPresets returns early when _presetChoice is null, so the field must be assigned
        // first.
        FillPresets();

        var content = new StackPanel { Spacing = 12, MinWidth = 360 };
        content.Children.Add(Label(L("Quests_Editor_GiverMap", "Görev veren haritası"), 13, true));
        content.Children.Add(giver);
        content.Children.Add(npc);
        content.Children.Add(npcName);
        content.Children.Add(Label(L("Quests_Editor_ExecutionMap", "İntikal haritası"), 13, true));
        content.Children.Add(execution);
        content.Children.Add(_presetChoice);
        content.Children.Add(daily);
        try
        {
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = Lf("Quests_Editor_Title", "{0} otomasyona ekle", name),
                Content = new ScrollViewer { Content = content, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
                PrimaryButtonText = L("Quests_Editor_Add", "Ekle"),
                CloseButtonText = L("Quests_Cancel", "Vazgeç"),
                DefaultButton = ContentDialogButton.Primary
            };
            // Cancelling returns here, but the finally block still clears _presetChoice and
            // refreshes.
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;

            var entry = new QuestAutomationEntry
            {
                QuestId = (short)questId,
                QuestName = name,
                GiverMapMode = giver.SelectedMapId is not null ? QuestGiverMapMode.Manual
                    : giver.SelectedOption == GiverDivineHaven ? QuestGiverMapMode.DivineHaven : QuestGiverMapMode.AutoFind,
                TargetMapId = giver.SelectedMapId ?? 0,
                TargetNpcId = NpcId(),
                TargetNpcName = npcName.Text,
                ExecutionMapId = execution.SelectedMapId,
                PresetId = (_presetChoice.SelectedItem as ComboBoxItem)?.Tag as long?,
                IsDaily = daily.IsChecked == true
            };
            _client.QuestManager.AddAutomation(entry);
            _feedback.Severity = InfoBarSeverity.Success;
            _feedback.Message = Lf("Quests_Feedback_Added", "{0} otomasyona eklendi.", name);
            _feedback.IsOpen = true;
        }
        catch (Exception ex)
        {
            _feedback.Severity = InfoBarSeverity.Error;
            _feedback.Message = Lf("Quests_Feedback_Failed", "İşlem başarısız: {0}", ex.Message);
            _feedback.IsOpen = true;
        }
        finally
        {
            _presetChoice = null;
            Refresh();
        }
    }

    /// <summary>The roles maps play in the running quests (giver, execution, target), by map id, for the pickers.</summary>
    private IReadOnlyDictionary<short, string> MapNotes()
    {
        // Maps that GetStaticMapCell cannot resolve are skipped. A map's labels are translated and
        // joined with " · ". If two names resolve to the same mapId, the later one overwrites the
        // earlier.
        var notes = new Dictionary<short, string>();
        foreach (var (map, labels) in _client.QuestManager.GetQuestMapLabels())
            if (WorldMapDefinitions.GetStaticMapCell(map) is { } cell)
                notes[cell.mapId] = string.Join(" · ", labels.Select(l => L(l.Key, l.Fallback)));
        return notes;
    }

    /// <summary>
    /// Quest and Automation are both nullable, so a list item may carry either one alone.
    /// </summary>
    private sealed record QuestListItem(int Id, string Name, QuestView? Quest, QuestAutomationEntry? Automation);

    /// <summary>
    /// One list row, kept per quest id so its controls survive refreshes: title, subtitle, target
    /// line, state and automation badges, and the row actions (automation on/off, auto-complete,
    /// add to automation, quit, remove from automation).
    /// </summary>
    private sealed class QuestRowHolder
    {
        public ListViewItem RowItem { get; }
        public ToggleSwitch AutomationToggle { get; } = new() { MinWidth = 0, OnContent = "", OffContent = "" };
        public ToggleSwitch AutoCompleteToggle { get; } = new() { MinWidth = 0, OnContent = "", OffContent = "" };
        public Button AddButton { get; } = new() { Content = new FontIcon { Glyph = "\uE710", FontSize = 14 } };
        public Button QuitButton { get; } = new() { Content = new FontIcon { Glyph = "\uE711", FontSize = 14 } };
        public Border AutomationBadge { get; } = new() { CornerRadius = new CornerRadius(4), Padding = new Thickness(6, 1, 6, 1) };
        public TextBlock AutomationBadgeText { get; } = new() { FontSize = 11, FontWeight = FontWeights.SemiBold };
        public TextBlock TitleText { get; } = new() { FontSize = 14, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis };
        public TextBlock SubtitleText { get; } = new() { FontSize = 12, Opacity = .65 };
        public TextBlock TargetText { get; } = new() { FontSize = 12, Opacity = .65, TextTrimming = TextTrimming.CharacterEllipsis };
        public TextBlock StateBadgeText { get; } = new() { FontSize = 11, FontWeight = FontWeights.SemiBold };
        /// <summary>
        /// Holds the signature of the texts last written to this row. Null makes the next refresh
        /// rewrite them, which OnLanguageChanged relies on.
        /// </summary>
        public string? LastSignature { get; set; }
        /// <summary>
        /// Unlike the other actions, this button is private because only SetActionsVisible changes
        /// it.
        /// </summary>
        private readonly Button _removeButton = new() { Content = new FontIcon { Glyph = "\uE74D", FontSize = 14 } };

        /// <summary>
        /// The holder only builds the controls and forwards their events. The view's callbacks do
        /// the work and read the view's _updating flag.
        /// </summary>
        public QuestRowHolder(int id, Action<bool> onAutomation, Action<bool> onAutoComplete, Action onRemove, Action onAdd, Action onQuit, Action onSelect)
        {
            AutomationBadge.Child = AutomationBadgeText;
            Grid row = new() { ColumnSpacing = 10, Padding = new Thickness(0, 6, 0, 6) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            StackPanel texts = new() { Spacing = 2 };
            texts.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { StateBadgeText, AutomationBadge } });
            texts.Children.Add(TitleText);
            texts.Children.Add(SubtitleText);
            texts.Children.Add(TargetText);
            row.Children.Add(texts);
            StackPanel actions = new() { Orientation = Orientation.Horizontal, Spacing = 4, VerticalAlignment = VerticalAlignment.Center };
            // Sets the left-to-right order of the row actions: auto-complete, automation, add,
            // quit, remove.
            foreach (UIElement action in new UIElement[] { AutoCompleteToggle, AutomationToggle, AddButton, QuitButton, _removeButton })
                actions.Children.Add(action);
            Grid.SetColumn(actions, 1);
            row.Children.Add(actions);
            // The Tag holds the quest id that SelectedId reads back.
            RowItem = new ListViewItem { Tag = id, Content = row, HorizontalContentAlignment = HorizontalAlignment.Stretch };

            // Tooltips are read once, when the holder is built. Clearing LastSignature does not
            // reset them.
            ToolTipService.SetToolTip(AutomationToggle, LocalizationManager.GetString("Quests_Row_Automation", "Otomasyonu aç/kapat"));
            ToolTipService.SetToolTip(AutoCompleteToggle, LocalizationManager.GetString("Quests_Row_AutoComplete", "Görevi otomatik tamamla"));
            ToolTipService.SetToolTip(AddButton, LocalizationManager.GetString("Quests_Row_Add", "Otomasyona ekle"));
            ToolTipService.SetToolTip(QuitButton, LocalizationManager.GetString("Quests_Row_Quit", "Görevi bırak"));
            ToolTipService.SetToolTip(_removeButton, LocalizationManager.GetString("Quests_RemoveAutomation", "Otomasyondan kaldır"));
            // Toggled also fires when code sets IsOn, which is why the view's handlers return
            // while _updating is set.
            AutomationToggle.Toggled += (_, _) => onAutomation(AutomationToggle.IsOn);
            AutoCompleteToggle.Toggled += (_, _) => onAutoComplete(AutoCompleteToggle.IsOn);
            AddButton.Click += (_, _) => onAdd();
            QuitButton.Click += (_, _) => onQuit();
            _removeButton.Click += (_, _) => onRemove();
            RowItem.Tapped += (_, _) => onSelect();
            // The automation toggle and remove button stay hidden until the view calls
            // SetActionsVisible(true).
            SetActionsVisible(false);
        }

        /// <summary>Shows the automation's own actions (on/off, remove) on rows that have one.</summary>
        public void SetActionsVisible(bool visible)
        {
            AutomationToggle.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            _removeButton.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
