/*
 * Builds the dashboard's stats tab entirely in code as a WinUI element tree and returns it as a
 * collapsed Grid. The client's account, authentication, player and movement data are read once,
 * only to fill the starting texts. The elements that change later are stored in fields: name, ID
 * badges, map and position line, attack and repair badges, HP and VP bars, the four attribute
 * stacks and the inventory stack. Some titles are left empty or fixed at build time and get their
 * wording from lambdas added to _localizationUpdates. The inventory refresh button calls
 * UpdateInventoryUI. Brushes come from Application.Current.Resources by theme key.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using WinRT;
using FontIcon = Microsoft.UI.Xaml.Controls.FontIcon;
using TextBox = Microsoft.UI.Xaml.Controls.TextBox;
using RichTextBlock = Microsoft.UI.Xaml.Controls.RichTextBlock;


namespace TorvoNex.App.Pages;

public sealed partial class ClientDashboardView : Grid
{
    #region Stats Tab Ui
    /// <summary>
    /// Creates the whole tab in one pass and returns its root. It needs _client and
    /// _localizationUpdates set beforehand. _client.PlayerData and _client.MoveManager are
    /// dereferenced without null checks, while Account, AuthenticationData and CurrentMap are read
    /// through ?. and may be null. Each call assigns the stats fields to new elements, so only the
    /// last tab built stays connected to them.
    /// </summary>
    private Grid CreateStatsTab()
    {
        // Starts collapsed, so adding the returned grid to a parent shows nothing until its
        // Visibility is set to Visible.
        var tabGrid = new Grid { Visibility = Visibility.Collapsed };
        // The outer scroller lets the whole tab scroll vertically when the cards are taller than
        // the view. The stack inside puts 12 px between the cards.
        var scroller = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollMode = ScrollMode.Enabled };
        var stack = new StackPanel { Spacing = 12 };

        // 1. Profile and Location Header Card
        var headerCard = new Border
        {
            Background = (Brush)Application.Current.Resources["CardBackgroundFillColorDefaultBrush"],
            BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16, 14, 16, 14)
        };

        // The star column takes all width the auto column leaves over. The auto column fits the
        // map and status block, which pushes that block to the right edge.
        var headerGrid = new Grid();
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // Left column: Avatar + Name + Badges
        var leftStack = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 14, VerticalAlignment = VerticalAlignment.Center };

        var avatarBorder = new Border
        {
            Background = (Brush)Application.Current.Resources["LayerOnAcrylicFillColorDefaultBrush"],
            BorderBrush = (Brush)Application.Current.Resources["AccentFillColorDefaultBrush"],
            BorderThickness = new Thickness(1.5),
            CornerRadius = new CornerRadius(10),
            Width = 46,
            Height = 46,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The glyph is a code point in the icon font. The icon is centered inside the fixed 46×46
        // border, and its accent color matches the border stroke.
        var avatarIcon = new FontIcon { Glyph = "\uE7EE", FontSize = 22, Foreground = (Brush)Application.Current.Resources["AccentFillColorDefaultBrush"], HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        avatarBorder.Child = avatarIcon;

        var nameStack = new StackPanel { Spacing = 4, VerticalAlignment = VerticalAlignment.Center };
        // The name falls back in order: account name, then player name, then the literal "TorvoNex
        // Client". For example, with no account and a null PlayerData.Name, the literal is shown.
        _statsAccountNameText = new TextBlock
        {
            Text = _client.Account?.Name ?? _client.PlayerData.Name ?? "TorvoNex Client",
            FontSize = 18,
            FontWeight = FontWeights.Bold
        };
        var badgesStack = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        // When AuthenticationData is null, the interpolated null becomes an empty string, so the
        // badge reads "ID: " with nothing after it. The GID badge below behaves the same way.
        _statsUserIdBadge = new TextBlock
        {
            Text = $"ID: {_client.AuthenticationData?.UserID}",
            FontSize = 11,
            Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
            VerticalAlignment = VerticalAlignment.Center
        };
        _statsGlobalIdBadge = new TextBlock
        {
            Text = $"GID: {_client.AuthenticationData?.GlobalID}",
            FontSize = 11,
            Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
            VerticalAlignment = VerticalAlignment.Center
        };

        // Active preset badge
        var activePresetBorder = new Border
        {
            Background = (Brush)Application.Current.Resources["LayerOnAcrylicFillColorDefaultBrush"],
            BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 1, 6, 1)
        };
        // The preset name is resolved once here from the active preset, with the localized default
        // name passed as the fallback. The badge is kept in a field so it can be rewritten when
        // the preset changes.
        _statsActivePresetBadge = new TextBlock
        {
            Text = "⚓ " + PresetComboItem.NameOf(_client.PlayerData.ActivePreset, Managers.LocalizationManager.GetString("Preset_Default", "Varsayılan")),
            FontSize = 11,
            FontWeight = FontWeights.SemiBold,
            Foreground = (Brush)Application.Current.Resources["AccentFillColorDefaultBrush"]
        };
        activePresetBorder.Child = _statsActivePresetBadge;

        // Badge order is user ID, a bullet separator, global ID, then the boxed preset badge. Only
        // the separator is not kept in a field, because it never changes.
        badgesStack.Children.Add(_statsUserIdBadge);
        badgesStack.Children.Add(new TextBlock { Text = "•", Foreground = (Brush)Application.Current.Resources["TextFillColorTertiaryBrush"], VerticalAlignment = VerticalAlignment.Center });
        badgesStack.Children.Add(_statsGlobalIdBadge);
        badgesStack.Children.Add(activePresetBorder);

        nameStack.Children.Add(_statsAccountNameText);
        nameStack.Children.Add(badgesStack);

        leftStack.Children.Add(avatarBorder);
        leftStack.Children.Add(nameStack);

        // Right column: Map Name & Position + Combat Status Badges
        var rightStack = new StackPanel { Spacing = 6, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
        // The map name tries GetCurrentMapName, then CurrentMap's description, then a numbered
        // label, then a localized "unknown". For example, with no map object and MapId 12, the
        // name becomes "Map #12". With MapId 0, the unknown text is used.
        var currentMapName = _client.MoveManager.GetCurrentMapName()
                          ?? _client.MoveManager.CurrentMap?.description
                          ?? (_client.PlayerData.MapId > 0 ? $"Map #{_client.PlayerData.MapId}" : Managers.LocalizationManager.GetString("Common_Unknown", "Bilinmiyor"));
        // Uses the loaded map's own mapId when there is one, otherwise PlayerData.MapId cast to
        // short.
        var mapIdShort = _client.MoveManager.CurrentMap?.mapId ?? (short)_client.PlayerData.MapId;
        // An ID of 12 gives the suffix " (12)". Zero or below gives no suffix.
        var mapIdSuffix = mapIdShort > 0 ? $" ({mapIdShort})" : "";
        // The result reads like "📍 Harita: Map #12 (12)  |  (X, Y)", with the coordinates as they
        // were at build time. The label comes from the Clients_TabMap string.
        _statsMapPosText = new TextBlock
        {
            Text = $"📍 {Managers.LocalizationManager.GetString("Clients_TabMap", "Harita")}: {currentMapName}{mapIdSuffix}  |  ({_client.PlayerData.X}, {_client.PlayerData.Y})",
            FontSize = 13,
            FontWeight = FontWeights.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Right
        };

        var statusStack = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };

        // Both the Border and its TextBlock are kept in fields, so the badge's background or
        // stroke can be changed along with its text. It starts in the not-attacking state.
        _statsAttackStatusBadge = new Border
        {
            Background = (Brush)Application.Current.Resources["LayerOnAcrylicFillColorDefaultBrush"],
            BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 2, 8, 2)
        };
        _statsAttackStatusText = new TextBlock { Text = "🛡️ " + Managers.LocalizationManager.GetString("Stats_NotAttacking", "Saldırı Yok"), FontSize = 11, FontWeight = FontWeights.SemiBold };
        _statsAttackStatusBadge.Child = _statsAttackStatusText;

        // The repair badge follows the same pattern as the attack badge and starts in the
        // not-repairing state.
        _statsRepairStatusBadge = new Border
        {
            Background = (Brush)Application.Current.Resources["LayerOnAcrylicFillColorDefaultBrush"],
            BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 2, 8, 2)
        };
        _statsRepairStatusText = new TextBlock { Text = "⚓ " + Managers.LocalizationManager.GetString("Stats_NotRepairing", "Tamir Edilmiyor"), FontSize = 11, FontWeight = FontWeights.SemiBold };
        _statsRepairStatusBadge.Child = _statsRepairStatusText;

        // The damage badge's Border is local, because only its text is kept in a field.
        var dmgBadge = new Border
        {
            Background = (Brush)Application.Current.Resources["LayerOnAcrylicFillColorDefaultBrush"],
            BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 2, 8, 2)
        };
        // No Text is set here, so the damage badge shows empty until _statsDealtDamageText is
        // written.
        _statsDealtDamageText = new TextBlock { FontSize = 11, FontWeight = FontWeights.SemiBold };
        dmgBadge.Child = _statsDealtDamageText;

        statusStack.Children.Add(_statsAttackStatusBadge);
        statusStack.Children.Add(_statsRepairStatusBadge);
        statusStack.Children.Add(dmgBadge);

        rightStack.Children.Add(_statsMapPosText);
        rightStack.Children.Add(statusStack);

        // Grid.SetColumn is an attached property and works whether it is set before or after the
        // element joins the grid's Children.
        Grid.SetColumn(leftStack, 0);
        Grid.SetColumn(rightStack, 1);
        headerGrid.Children.Add(leftStack);
        headerGrid.Children.Add(rightStack);
        headerCard.Child = headerGrid;

        stack.Children.Add(headerCard);

        // 2. HP & VP Bars Card
        var barsCard = new Border
        {
            Background = (Brush)Application.Current.Resources["CardBackgroundFillColorDefaultBrush"],
            BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16)
        };
        // Two equal star columns with 16 px spacing put HP on the left and VP on the right at the
        // same width.
        var barsGrid = new Grid { ColumnSpacing = 16 };
        barsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        barsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // HP Bar
        var hpBarBorder = new Border
        {
            Background = (Brush)Application.Current.Resources["CardBackgroundFillColorSecondaryBrush"],
            BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(14, 10, 14, 10)
        };
        var hpContent = new StackPanel { Spacing = 6 };
        var hpHeaderGrid = new Grid();
        hpHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        hpHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var hpHeaderLeft = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        hpHeaderLeft.Children.Add(new TextBlock { Text = "💚", FontSize = 13, VerticalAlignment = VerticalAlignment.Center });
        var hpTitle = new TextBlock { FontSize = 13, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
        // hpTitle gets no text when it is created. Its wording comes only from this registered
        // lambda, so it stays empty until the _localizationUpdates actions run.
        _localizationUpdates.Add(() => hpTitle.Text = Managers.LocalizationManager.GetString("Stats_HitPoints", "Darbe Puanı (HP)"));
        hpHeaderLeft.Children.Add(hpTitle);
        // "100%" and "0 / 0" are starting placeholders. The green here matches the bar's
        // foreground below, so the percent and the bar read as one unit.
        _statsHpPercentText = new TextBlock { Text = "100%", FontSize = 12, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 76, 175, 80)) };
        Grid.SetColumn(hpHeaderLeft, 0);
        Grid.SetColumn(_statsHpPercentText, 1);
        hpHeaderGrid.Children.Add(hpHeaderLeft);
        hpHeaderGrid.Children.Add(_statsHpPercentText);
        // Consolas is tried first, with Segoe UI Variable as the fallback. In a monospaced font,
        // changing numbers keep their width, so the line does not jitter.
        _statsHpValueText = new TextBlock
        {
            Text = "0 / 0",
            FontSize = 16,
            FontWeight = FontWeights.Bold,
            FontFamily = new Microsoft.UI.Xaml.Media.FontFamily("Consolas, Segoe UI Variable")
        };
        // The bar's range is 0–100, so callers must supply a percentage. For example, 750 of 1000
        // HP is a Value of 75.
        _statsHpBar = new ProgressBar { Maximum = 100, Minimum = 0, Height = 8, CornerRadius = new CornerRadius(4), Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 76, 175, 80)) };
        hpContent.Children.Add(hpHeaderGrid);
        hpContent.Children.Add(_statsHpValueText);
        hpContent.Children.Add(_statsHpBar);
        hpBarBorder.Child = hpContent;
        Grid.SetColumn(hpBarBorder, 0);

        // VP Bar
        var vpBarBorder = new Border
        {
            Background = (Brush)Application.Current.Resources["CardBackgroundFillColorSecondaryBrush"],
            BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(14, 10, 14, 10)
        };
        var vpContent = new StackPanel { Spacing = 6 };
        var vpHeaderGrid = new Grid();
        vpHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        vpHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var vpHeaderLeft = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        vpHeaderLeft.Children.Add(new TextBlock { Text = "🔮", FontSize = 13, VerticalAlignment = VerticalAlignment.Center });
        var vpTitle = new TextBlock { FontSize = 13, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
        // The VP title, like hpTitle, is filled only by its lambda in _localizationUpdates.
        _localizationUpdates.Add(() => vpTitle.Text = Managers.LocalizationManager.GetString("Stats_VoodooPoints", "Voodoo Puanı (VP)"));
        vpHeaderLeft.Children.Add(vpTitle);
        // The purple is also used on _statsVpBar, so the VP percent and bar share a color.
        _statsVpPercentText = new TextBlock { Text = "100%", FontSize = 12, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 156, 39, 176)) };
        Grid.SetColumn(vpHeaderLeft, 0);
        Grid.SetColumn(_statsVpPercentText, 1);
        vpHeaderGrid.Children.Add(vpHeaderLeft);
        vpHeaderGrid.Children.Add(_statsVpPercentText);
        _statsVpValueText = new TextBlock
        {
            Text = "0 / 0",
            FontSize = 16,
            FontWeight = FontWeights.Bold,
            FontFamily = new Microsoft.UI.Xaml.Media.FontFamily("Consolas, Segoe UI Variable")
        };
        // The range is 0–100 here too, so VP is shown as a percentage of its maximum.
        _statsVpBar = new ProgressBar { Maximum = 100, Minimum = 0, Height = 8, CornerRadius = new CornerRadius(4), Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 156, 39, 176)) };
        vpContent.Children.Add(vpHeaderGrid);
        vpContent.Children.Add(_statsVpValueText);
        vpContent.Children.Add(_statsVpBar);
        vpBarBorder.Child = vpContent;
        Grid.SetColumn(vpBarBorder, 1);

        barsGrid.Children.Add(hpBarBorder);
        barsGrid.Children.Add(vpBarBorder);
        barsCard.Child = barsGrid;
        stack.Children.Add(barsCard);

        // 3. Attributes & Inventory Grid
        var detailsGrid = new Grid { ColumnSpacing = 12 };
        // Columns of 1.1 and 0.9 stars split the width after spacing 55/45. For example, 1012 px
        // minus 12 px of spacing leaves 1000 px, giving 550 px for attributes and 450 px for
        // inventory.
        detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.1, GridUnitType.Star) });
        detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) });

        // Left: Attributes
        var attrCard = new Border
        {
            Background = (Brush)Application.Current.Resources["CardBackgroundFillColorDefaultBrush"],
            BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16)
        };
        var attrStack = new StackPanel { Spacing = 12 };
        var attrHeader = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        attrHeader.Children.Add(new FontIcon { Glyph = "\uE734", FontSize = 16, Foreground = (Brush)Application.Current.Resources["AccentFillColorDefaultBrush"] });
        var shipAttributesTitle = new TextBlock { FontSize = 15, FontWeight = FontWeights.SemiBold };
        _localizationUpdates.Add(() => shipAttributesTitle.Text = Managers.LocalizationManager.GetString("Stats_ShipAttributes", "Gemi Nitelikleri & Bonuslar"));
        attrHeader.Children.Add(shipAttributesTitle);
        attrStack.Children.Add(attrHeader);

        var amsContainer = new StackPanel { Spacing = 8 };

        // Offense and defense start expanded and loot and permanent start collapsed. Each
        // expander's content stack is a field, so its rows can be filled and replaced without
        // touching the expander.
        var offenseExpander = new Expander
        {
            Header = "⚔️ " + Managers.LocalizationManager.GetString("Stats_OffenseAttributes", "Saldırı & Top Nitelikleri"),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            IsExpanded = true
        };
        _statsAmsOffenseStack = new StackPanel { Spacing = 2, Margin = new Thickness(6) };
        offenseExpander.Content = _statsAmsOffenseStack;

        var defenseExpander = new Expander
        {
            Header = "🛡️ " + Managers.LocalizationManager.GetString("Stats_DefenseAttributes", "Savunma & Dayanıklılık Nitelikleri"),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            IsExpanded = true
        };
        _statsAmsDefenseStack = new StackPanel { Spacing = 2, Margin = new Thickness(6) };
        defenseExpander.Content = _statsAmsDefenseStack;

        var lootExpander = new Expander
        {
            Header = "💰 " + Managers.LocalizationManager.GetString("Stats_LootBonuses", "Ganimet & Kazanç Bonusları"),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            IsExpanded = false
        };
        _statsAmsLootStack = new StackPanel { Spacing = 2, Margin = new Thickness(6) };
        lootExpander.Content = _statsAmsLootStack;

        var permExpander = new Expander
        {
            Header = "⭐ " + Managers.LocalizationManager.GetString("Stats_PermAttributes", "Kalıcı Nitelikler"),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            IsExpanded = false
        };
        _statsPermAmsStack = new StackPanel { Spacing = 2, Margin = new Thickness(6) };
        permExpander.Content = _statsPermAmsStack;

        // Sets all four headers again from the same keys used at construction, so the expanders
        // follow a language change. Any new expander needs a line here as well.
        _localizationUpdates.Add(() => {
            offenseExpander.Header = "⚔️ " + Managers.LocalizationManager.GetString("Stats_OffenseAttributes", "Saldırı & Top Nitelikleri");
            defenseExpander.Header = "🛡️ " + Managers.LocalizationManager.GetString("Stats_DefenseAttributes", "Savunma & Dayanıklılık Nitelikleri");
            lootExpander.Header = "💰 " + Managers.LocalizationManager.GetString("Stats_LootBonuses", "Ganimet & Kazanç Bonusları");
            permExpander.Header = "⭐ " + Managers.LocalizationManager.GetString("Stats_PermAttributes", "Kalıcı Nitelikler");
        });

        amsContainer.Children.Add(offenseExpander);
        amsContainer.Children.Add(defenseExpander);
        amsContainer.Children.Add(lootExpander);
        amsContainer.Children.Add(permExpander);

        attrStack.Children.Add(amsContainer);

        attrCard.Child = attrStack;
        Grid.SetColumn(attrCard, 0);

        // Right: Inventory Items
        var invCard = new Border
        {
            Background = (Brush)Application.Current.Resources["CardBackgroundFillColorDefaultBrush"],
            BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16)
        };
        var invStack = new StackPanel { Spacing = 12 };

        var invHeaderGrid = new Grid { HorizontalAlignment = HorizontalAlignment.Stretch };
        invHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        invHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var invHeaderLeft = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
        invHeaderLeft.Children.Add(new FontIcon { Glyph = "\uE8F1", FontSize = 16, Foreground = (Brush)Application.Current.Resources["AccentFillColorDefaultBrush"] });
        // The inventory header text and the refresh tooltip below are set only at build time. They
        // are not in _localizationUpdates.
        _statsInventoryHeader = new TextBlock { Text = Managers.LocalizationManager.GetString("Stats_Inventory", "Envanter Öğeleri"), FontSize = 15, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
        invHeaderLeft.Children.Add(_statsInventoryHeader);

        var invRefreshBtn = new Button
        {
            Content = new FontIcon { Glyph = "\uE72C", FontSize = 12 },
            Padding = new Thickness(6, 4, 6, 4),
            Margin = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center
        };
        ToolTipService.SetToolTip(invRefreshBtn, Managers.LocalizationManager.GetString("Common_Refresh", "Yenile"));
        // A click reruns UpdateInventoryUI. Click is raised on the UI thread, so that method can
        // touch _inventoryItemsStack directly.
        invRefreshBtn.Click += (s, e) => UpdateInventoryUI();

        Grid.SetColumn(invHeaderLeft, 0);
        Grid.SetColumn(invRefreshBtn, 1);
        invHeaderGrid.Children.Add(invHeaderLeft);
        invHeaderGrid.Children.Add(invRefreshBtn);

        invStack.Children.Add(invHeaderGrid);

        _inventoryItemsStack = new StackPanel { Spacing = 6 };
        // Inside the outer vertical scroller, content gets unlimited height. Without MaxHeight
        // this inner scroller would grow to fit every item and never scroll; with 520, a long
        // inventory scrolls inside the card.
        var invScroller = new ScrollViewer { MaxHeight = 520, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollMode = ScrollMode.Enabled };
        invScroller.Content = _inventoryItemsStack;
        invStack.Children.Add(invScroller);

        invCard.Child = invStack;
        Grid.SetColumn(invCard, 1);

        detailsGrid.Children.Add(attrCard);
        detailsGrid.Children.Add(invCard);
        stack.Children.Add(detailsGrid);

        // The finished card stack goes into the outer scroller, which becomes the tab grid's only
        // child.
        scroller.Content = stack;
        tabGrid.Children.Add(scroller);

        return tabGrid;
    }
    #endregion
}
