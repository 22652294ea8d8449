using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace TorvoNex.App.Pages;

public sealed partial class AccountsPage : Page
{
    /// <summary>
    /// Built with literal backslash separators. SaveAccountList finds the parent folder by
    /// splitting on '\', so this path must keep using backslashes.
    /// </summary>
    public static string AccountConfigPath { get; } = String.Concat(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        @"\",
        @"TorvoNex\",
        @"Configs\",
        @"Accounts.json"
    );

    public List<TorvoNex.Core.Data.AccountInfo> Accounts { get; set; } = [];

    public AccountsPage()
    {
        InitializeComponent();
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        UpdateLocalization();
        // Accounts must be loaded before it is bound.
        LoadAccountList();
        PopulateAccountList();

        // Loaded runs on every visit, so the handler is removed again on Unloaded.
        TorvoNex.App.Managers.LocalizationManager.LanguageChanged += OnLanguageChanged;
    }

    private void Page_Unloaded(object sender, RoutedEventArgs e) =>
        TorvoNex.App.Managers.LocalizationManager.LanguageChanged -= OnLanguageChanged;

    private void OnLanguageChanged(object? s, EventArgs a)
    {
        UpdateLocalization();
        // Template subtitles, tooltips and quick-start labels are set in their Loaded
        // handlers. Rebinding here regenerates the items so those handlers run again with the
        // new language.
        PopulateAccountList();
    }

    private void UpdateLocalization()
    {
        AccountsHeaderTitle.Text = TorvoNex.App.Managers.LocalizationManager.GetString("Accounts_Header", "Kayıtlı Hesaplar");
        AccountsHeaderSubTitle.Text = TorvoNex.App.Managers.LocalizationManager.GetString("Accounts_SubHeader", "Botun bağlanacağı Seafight hesaplarını yönetin ve istemci başlatın.");
        AddAccountBtnText.Text = TorvoNex.App.Managers.LocalizationManager.GetString("Accounts_AddButton", "Yeni Hesap Ekle");
        StartClientBtnText.Text = TorvoNex.App.Managers.LocalizationManager.GetString("Accounts_StartButton", "İstemciyi Başlat");
        EditAccountBtnText.Text = TorvoNex.App.Managers.LocalizationManager.GetString("Common_Edit", "Düzenle");
        DeleteAccountBtnText.Text = TorvoNex.App.Managers.LocalizationManager.GetString("Common_Remove", "Kaldır");
        DoubleClickHintText.Text = TorvoNex.App.Managers.LocalizationManager.GetString("Accounts_DoubleClickHint", "İstemciyi başlatmak için bir hesaba çift tıklayın");
        EmptyAccountsTitle.Text = TorvoNex.App.Managers.LocalizationManager.GetString("Accounts_EmptyTitle", "Henüz Kayıtlı Hesap Bulunmuyor");
        EmptyAccountsDesc.Text = TorvoNex.App.Managers.LocalizationManager.GetString("Accounts_EmptyDesc", "Botu çalıştırmak ve istemci başlatmak için 'Yeni Hesap Ekle' butonuna tıklayarak Seafight hesabınızı kaydedin.");
        EmptyAddAccountBtnText.Text = TorvoNex.App.Managers.LocalizationManager.GetString("Accounts_AddButton", "Yeni Hesap Ekle");
    }

    private void PopulateAccountList()
    {
        // The list is a plain List<T> and raises no change notifications. Reassigning the same
        // instance would not refresh the view, so the source is cleared first to force the items
        // to be regenerated.
        AccountsListView.ItemsSource = null;
        AccountsListView.ItemsSource = Accounts;

        bool hasAccounts = Accounts.Count > 0;
        
        EmptyAccountsOverlay.Visibility = hasAccounts ? Visibility.Collapsed : Visibility.Visible;
        AccountsListView.Visibility = hasAccounts ? Visibility.Visible : Visibility.Collapsed;
        
        // Rebinding drops the selection, so the selection-only buttons are disabled until
        // SelectionChanged enables them again.
        StartClientBtn.IsEnabled = false;
        EditAccountBtn.IsEnabled = false;
        DeleteAccountBtn.IsEnabled = false;
    }


    /// <summary>
    /// Loads the list of Accounts from the configuration file at <see cref="AccountConfigPath"/>.
    /// If the file does not exist or deserialization fails, <see cref="Accounts"/> is initialized to an empty list;
    /// a file that fails is first copied to Accounts.json.bak, so saving the empty list over it loses no account.
    /// </summary>
    /// <remarks>
    /// This method ensures <see cref="Accounts"/> is non-null on completion.
    /// </remarks>
    private void LoadAccountList()
    {
        // A missing file leaves Accounts as it is, which is empty on first load.
        if (!File.Exists(AccountConfigPath)) return;
        try
        {
            // A JSON "null" document yields an empty list. A read or parse failure is logged, the
            // file is kept as Accounts.json.bak, and the list starts empty.
            Accounts = JsonSerializer.Deserialize<TorvoNex.Core.Data.AccountInfo[]>(
                Core.Services.ConfigFile.ReadAllText(AccountConfigPath, Encoding.UTF8))?.ToList() ?? [];
        }
        catch (Exception ex)
        {
            TorvoNex.Core.Services.AppConsole.Error(ex, $"[AccountsPage] Accounts file could not be read: {ex.Message}", nameof(AccountsPage));
            try { File.Copy(AccountConfigPath, AccountConfigPath + ".bak", true); } catch { }
            Accounts = [];
        }
    }

    /// <summary>
    /// Persists the current Accounts collection to the account configuration file.
    /// </summary>
    /// <remarks>
    /// Ensures the parent directory of <see cref="AccountConfigPath"/> exists, then writes the serialized
    /// <see cref="Accounts"/> to the file using UTF-8 encoding.
    /// </remarks>
    private void SaveAccountList()
    {
        String[] pathParts = AccountConfigPath.Split('\\');
        // Drops the last segment. For example, "C:\A\Roaming\TorvoNex\Configs\Accounts.json" gives
        // "C:\A\Roaming\TorvoNex\Configs".
        String directoryPath = String.Join('\\', pathParts.Take(pathParts.Length - 1));
        // CreateDirectory does nothing if the folder already exists. The file is written only when
        // the folder is present afterwards.
        if (Directory.CreateDirectory(directoryPath).Exists)
        {
            Core.Services.ConfigFile.WriteAllText(
                AccountConfigPath,
                JsonSerializer.Serialize(Accounts),
                Encoding.UTF8
            );
        }
    }

    /// <summary>
    /// Start a Seafight client for the given account. If a client for the same account
    /// is already active, navigate to the Clients tab instead of spawning a duplicate.
    /// </summary>
    private void StartClient(TorvoNex.Core.Data.AccountInfo account)
    {
        if (account is null) return;

        // An active client is matched by exact, case-sensitive Name equality with the account.
        var existing = App.ClientManager?.Clients?.FirstOrDefault(c => c.Account?.Name == account.Name);
        
        if (existing is not null)
        {
            TorvoNex.Core.Services.AppConsole.Log($"[AccountsPage] Client for '{account.Name}' is already active. Navigating to Clients tab.", "INFO");
            App.m_mainWindow?.ContentFrame.Navigate(typeof(ClientsPage));
            return;
        }

        TorvoNex.Core.Services.AppConsole.Log($"[AccountsPage] Starting client for '{account.Name}'...", "INFO");
        // A false result from AddClient is treated as reaching the client limit, and the notice is
        // shown instead of navigating.
        if (App.ClientManager?.AddClient(account) == true)
        {
            App.m_mainWindow?.ContentFrame.Navigate(typeof(BrowserPage));
        }
        else
        {
            // Not awaited, so this method returns while the notice is still open.
            _ = TorvoNex.App.Dialogs.FreeTierDialog.ShowClientLimitAsync(XamlRoot);
        }
    }

    #region Event Handlers

    /// <summary>
    /// Handles selection changes in the AccountsListView so that account-specific action buttons are enabled only when an account is selected.
    /// </summary>
    /// <param name="sender">The event source (the AccountsListView).</param>
    /// <param name="e">Event data describing the selection change.</param>
    private void AccountsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        bool hasSelection = AccountsListView.SelectedItem is not null;
        StartClientBtn.IsEnabled = hasSelection;
        EditAccountBtn.IsEnabled = hasSelection;
        DeleteAccountBtn.IsEnabled = hasSelection;
    }

    /// <summary>
    /// Double-tap on a ListView item → start the client for that account.
    /// </summary>
    private void AccountsListView_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        if (AccountsListView.SelectedItem is TorvoNex.Core.Data.AccountInfo account)
        {
            StartClient(account);
            // Handled only when a selected account was acted on. Otherwise the event keeps
            // routing.
            e.Handled = true;
        }
    }

    /// <summary>
    /// Double-tap on a card DataTemplate (Grid has DoubleTapped subscribed) → start the client.
    /// </summary>
    private void AccountItem_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        if (sender is FrameworkElement fe && fe.DataContext is TorvoNex.Core.Data.AccountInfo account)
        {
            StartClient(account);
            // Marking the event handled stops it from reaching AccountsListView_DoubleTapped, so
            // one double-tap starts the client only once.
            e.Handled = true;
        }
    }

    /// <summary>
    /// Enter key on ListView → start client; F2 → open edit dialog.
    /// </summary>
    private void AccountsListView_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Enter and F2 act only when an account is selected. Other keys are left unhandled for the
        // ListView's own navigation.
        if (e.Key == Windows.System.VirtualKey.Enter && AccountsListView.SelectedItem is TorvoNex.Core.Data.AccountInfo accountEnter)
        {
            StartClient(accountEnter);
            e.Handled = true;
        }
        else if (e.Key == Windows.System.VirtualKey.F2 && AccountsListView.SelectedItem is TorvoNex.Core.Data.AccountInfo accountEdit)
        {
            _ = ShowAccountDialogAsync(accountEdit);
            e.Handled = true;
        }
    }

    /// <summary>
    /// Starts a client for the selected account.
    /// </summary>
    private void StartClientBtn_Click(object sender, RoutedEventArgs e)
    {
        if (AccountsListView.SelectedItem is TorvoNex.Core.Data.AccountInfo account)
            StartClient(account);
    }

    /// <summary>
    /// Quick-start button on a card → start that account's client directly.
    /// </summary>
    private void QuickStartBtn_Click(object sender, RoutedEventArgs e)
    {
        // Inside the item template, DataContext is the AccountInfo the card is bound to.
        if (sender is FrameworkElement fe && fe.DataContext is TorvoNex.Core.Data.AccountInfo account)
            StartClient(account);
    }

    /// <summary>
    /// Displays a dialog to create a new account or edit an existing account.
    /// </summary>
    /// <remarks>
    /// The dialog contains username and password inputs, validates that the username is not empty,
    /// enforces that a non-empty password is provided for new accounts, and prevents saving if another
    /// account with the same username already exists. On save, the account is added or updated in
    /// <see cref="Accounts"/> (edits replace the existing entry), the account list is persisted and the
    /// ListView refreshed, and an edited entry is selected.
    /// </remarks>
    /// <param name="existing">The account to edit. Pass null to create a new account.</param>
    #endregion

    #region Button Click Handlers
    private async void AddAccountBtn_Click(object sender, RoutedEventArgs e)
    {
        await ShowAccountDialogAsync(null);
    }

    private async void EditAccountBtn_Click(object sender, RoutedEventArgs e)
    {
        if (AccountsListView.SelectedItem is TorvoNex.Core.Data.AccountInfo account)
            await ShowAccountDialogAsync(account);
    }

    private async void EditItemBtn_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement fe && fe.DataContext is TorvoNex.Core.Data.AccountInfo account)
            await ShowAccountDialogAsync(account);
    }

    /// <summary>
    /// Template elements cannot bind to the localization manager, so their text and tooltips are
    /// set here when each item loads.
    /// </summary>
    private void EditItemBtn_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn)
            ToolTipService.SetToolTip(btn, TorvoNex.App.Managers.LocalizationManager.GetString("Common_Edit", "Düzenle"));
    }

    private void QuickStartBtn_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn)
            ToolTipService.SetToolTip(btn, TorvoNex.App.Managers.LocalizationManager.GetString("Accounts_StartButton", "İstemciyi Başlat"));
    }

    private void QuickStartText_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is TextBlock tb)
            tb.Text = TorvoNex.App.Managers.LocalizationManager.GetString("Accounts_QuickStart", "Başlat");
    }

    private void ItemSubtitle_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is TextBlock tb)
            tb.Text = TorvoNex.App.Managers.LocalizationManager.GetString("Accounts_ItemSubtitle", "Seafight Bot Hesabı");
    }

    #region Dialog and Deletion Methods
    private async Task ShowAccountDialogAsync(TorvoNex.Core.Data.AccountInfo? existing)
    {
        bool isEdit = existing is not null;

        // Editing is refused while a client is running under this account's name. The message is
        // shown and the method returns before the edit dialog is built.
        if (isEdit && App.ClientManager?.Clients?.Any(c => c.Account?.Name == existing!.Name) == true)
        {
            var errorDialog = new ContentDialog
            {
                Title = TorvoNex.App.Managers.LocalizationManager.GetString("Accounts_EditDialogTitle", "Hesabı Düzenle"),
                Content = TorvoNex.App.Managers.LocalizationManager.Format("Accounts_EditActiveClientErr", existing!.Name),
                CloseButtonText = TorvoNex.App.Managers.LocalizationManager.GetString("Common_Close", "Kapat"),
                XamlRoot = XamlRoot
            };
            await errorDialog.ShowAsync();
            return;
        }

        var usernameBox = new TextBox
        {
            Header = TorvoNex.App.Managers.LocalizationManager.GetString("Dialog_UsernameHeader", "Kullanıcı Adı"),
            PlaceholderText = TorvoNex.App.Managers.LocalizationManager.GetString("Dialog_UsernamePlaceholder", "Kullanıcı adınızı girin..."),
            Text = existing?.Name ?? string.Empty,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };

        var passwordBox = new PasswordBox
        {
            Header = TorvoNex.App.Managers.LocalizationManager.GetString("Dialog_PasswordHeader", "Şifre"),
            PlaceholderText = isEdit ? TorvoNex.App.Managers.LocalizationManager.GetString("Dialog_PasswordKeepPlaceholder", "Mevcut şifreyi korumak için boş bırakın") : TorvoNex.App.Managers.LocalizationManager.GetString("Dialog_PasswordPlaceholder", "Şifrenizi girin..."),
            PasswordRevealMode = PasswordRevealMode.Hidden,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };

        var errorText = new TextBlock
        {
            Foreground = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["SystemFillColorCriticalBrush"],
            Visibility = Visibility.Collapsed,
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        };

        var panel = new StackPanel { Spacing = 12, Width = 320 };
        panel.Children.Add(usernameBox);
        panel.Children.Add(passwordBox);
        panel.Children.Add(errorText);

        var dialog = new ContentDialog
        {
            Title = isEdit ? TorvoNex.App.Managers.LocalizationManager.GetString("Accounts_EditDialogTitle", "Hesabı Düzenle") : TorvoNex.App.Managers.LocalizationManager.GetString("Accounts_DialogTitle", "Yeni Seafight Hesabı Ekle"),
            Content = panel,
            PrimaryButtonText = isEdit ? TorvoNex.App.Managers.LocalizationManager.GetString("Common_Save", "Kaydet") : TorvoNex.App.Managers.LocalizationManager.GetString("Common_Add", "Ekle"),
            CloseButtonText = TorvoNex.App.Managers.LocalizationManager.GetString("Common_Cancel", "İptal"),
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot
        };

        dialog.PrimaryButtonClick += (s, args) =>
        {
            // The username is trimmed but the password is used exactly as typed.
            string username = usernameBox.Text.Trim();
            string password = passwordBox.Password;

            if (String.IsNullOrEmpty(username))
            {
                // Setting Cancel keeps the dialog open so the user can correct the input shown in
                // errorText.
                args.Cancel = true;
                errorText.Text = TorvoNex.App.Managers.LocalizationManager.GetString("Dialog_EnterUsernameErr", "Lütfen kullanıcı adını girin.");
                errorText.Visibility = Visibility.Visible;
                return;
            }

            // When editing, an empty password means keep the stored one (see the new AccountInfo
            // below).
            if (String.IsNullOrEmpty(password) && !isEdit) // Password only enforced for creation
            {
                args.Cancel = true;
                errorText.Text = TorvoNex.App.Managers.LocalizationManager.GetString("Dialog_EnterPasswordErr", "Lütfen şifrenizi girin.");
                errorText.Visibility = Visibility.Visible;
                return;
            }

            // Skips the entry being edited, so an edit may keep its own name. The comparison
            // ignores case, so "Foo" and "foo" conflict.
            if (Accounts.Any(x => x != existing && x.Name.Equals(username, StringComparison.OrdinalIgnoreCase)))
            {
                args.Cancel = true;
                errorText.Text = TorvoNex.App.Managers.LocalizationManager.Format("Dialog_AccountAlreadyExistsErr", username);
                errorText.Visibility = Visibility.Visible;
                return;
            }

            // A new instance replaces the old one rather than changing it. The fallback to
            // existing.Password is reached only when editing, because an empty password on
            // creation was rejected above.
            var account = new TorvoNex.Core.Data.AccountInfo { Name = username, Password = String.IsNullOrEmpty(password) ? existing!.Password : password };

            if (isEdit)
            {
                int idx = Accounts.IndexOf(existing!);
                // If the edited entry is no longer in the list, nothing is saved and the dialog
                // still closes, because Cancel was not set.
                if (idx < 0) return;
                Accounts[idx] = account;
                // The old name is passed together with the new entry, since the name may have
                // changed.
                TorvoNex.App.Managers.AutomationManager.Instance.UpdateAccount(existing!.Name, account);
                TorvoNex.Core.Services.AppConsole.Log($"[AccountsPage] Account '{existing.Name}' updated as '{account.Name}'.", "INFO");
            }
            else
                Accounts.Add(account);

            // Order matters: save, then rebind (which clears the selection), then reselect the
            // edited entry. A newly added account is left unselected.
            SaveAccountList();
            PopulateAccountList();
            if (isEdit) AccountsListView.SelectedItem = account;
        };


        await dialog.ShowAsync();
    }

    /// <summary>
    /// Deletes the account selected in the ListView.
    /// </summary>
    /// <param name="sender">The event source (typically the Delete button).</param>
    /// <param name="e">Event data for the button click.</param>
    private void DeleteAccountBtn_Click(object sender, RoutedEventArgs e)
    {
        if (AccountsListView.SelectedItem is TorvoNex.Core.Data.AccountInfo account)
        {
            // Removes the same instance the ListView holds, then persists and rebinds, which also
            // disables the action buttons.
            Accounts.Remove(account);
            SaveAccountList();
            PopulateAccountList();
        }
    }
    #endregion
    #endregion
}
