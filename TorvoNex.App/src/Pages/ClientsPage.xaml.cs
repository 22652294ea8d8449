/*
 * Shows one tab per running bot client, keyed by account name, and keeps those tabs in step with
 * the shared ClientManager. The manager's add, initialize and remove events are each queued onto
 * the page's dispatcher before they touch the TabView. A tab first holds a placeholder with a
 * progress ring, and a ClientDashboardView once the client has authentication data. Closing a tab
 * detaches its dashboard and then removes the client. The selected tab's account name is passed to
 * ShortcutManager while this page is displayed.
 */
using TorvoNex.App.Dialogs;
using TorvoNex.App.Managers;
using TorvoNex.Core.Data;
using TorvoNex.Core.Services;
using TorvoNex.Seafight.Clients;
using TorvoNex.Seafight.Managers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace TorvoNex.App.Pages;

public sealed partial class ClientsPage : Page
{
  /// <summary>
  /// Null when nothing is selected or the selected tab's Tag is not an AccountInfo.
  /// </summary>
  public string ActiveAccountName => (this.ClientTabView?.SelectedItem as TabViewItem)?.Tag is AccountInfo tag ? tag.Name : null;

  public ClientsPage()
  {
    this.InitializeComponent();
    this.ClientTabView.TabCloseRequested += new Windows.Foundation.TypedEventHandler<TabView, TabViewTabCloseRequestedEventArgs>(this.ClientTabView_TabCloseRequested);
    this.ClientTabView.SelectionChanged += (s, e) => this.UpdateActiveAccount();
    this.Loaded += (s, e) => this.UpdateActiveAccount();
    // These subscriptions are added in the constructor. Existing clients are then turned into
    // tabs, so clients added before this page was built still get a tab.
    App.ClientManager.ClientAdded += new ClientManager.ClientStateChange(this.ClientManager_ClientAdded);
    App.ClientManager.ClientInitialized += new ClientManager.ClientInitialize(this.ClientManager_ClientInitialized);
    App.ClientManager.ClientRemoved += new ClientManager.ClientStateChange(this.ClientManager_ClientRemoved);
    if (App.ClientManager?.Clients != null)
    {
      foreach (var c in App.ClientManager.Clients)
      {
        if (c.Account != null)
          this.AddOrUpdateClientTab(c.Account, c);
      }
    }
    this.UpdateEmptyClientsVisibility();
    this.UpdateLocalization();
    LocalizationManager.LanguageChanged += (s, e) => this.UpdateLocalization();
  }

  public void UpdateActiveAccount()
  {
    // The active account is pushed only while this page is the frame's current content. Selection
    // changes made while another page is shown leave ShortcutManager untouched.
    if (App.m_mainWindow?.ContentFrame?.Content == this)
    {
      ShortcutManager.ActiveAppAccountName = this.ActiveAccountName;
    }
  }

  private void ClientManager_ClientAdded(object sender, ClientManager.ClientStateChangedEventArgs args)
  {
    // The work is queued onto the page's dispatcher, so the TabView is changed on its own thread
    // whatever thread raised the event.
    this.DispatcherQueue.TryEnqueue(() =>
    {
      // The lookup may find no client. AddOrUpdateClientTab then shows the placeholder view.
      Client client = App.ClientManager?.Clients?.FirstOrDefault(c => c.Account?.Name == args.Account.Name);
      this.AddOrUpdateClientTab(args.Account, client);
      this.UpdateActiveAccount();
    });
  }

  private void AddOrUpdateClientTab(AccountInfo account, Client client = null)
  {
    // Tabs are matched by account name. A tab that already exists is left alone, with its content
    // and the selection unchanged. Swapping in the dashboard is left to
    // ClientManager_ClientInitialized.
    TabViewItem existingTab = this.ClientTabView.TabItems.FirstOrDefault(x => (x as TabViewItem)?.Tag is AccountInfo a && a.Name == account.Name) as TabViewItem;
    if (existingTab != null)
    {
      return;
    }
    var tab = new TabViewItem
    {
      Header = account.Name,
      Content = (client != null && client.AuthenticationData != null) ? this.CreateClientDashboardView(client) : this.CreateUninitializedClientView(account),
      Tag = account
    };
    this.ClientTabView.TabItems.Add(tab);
    // Each new tab becomes the selected tab, which raises SelectionChanged and so calls
    // UpdateActiveAccount.
    this.ClientTabView.SelectedItem = tab;
    this.UpdateEmptyClientsVisibility();
  }

  private void ClientManager_ClientRemoved(object sender, ClientManager.ClientStateChangedEventArgs args)
  {
    this.DispatcherQueue.TryEnqueue(() =>
    {
      TabViewItem tab = this.ClientTabView.TabItems.FirstOrDefault(x => (x as TabViewItem)?.Tag is AccountInfo a && a.Name == args.Account.Name) as TabViewItem;
      if (tab != null)
      {
        if (tab.Content is ClientDashboardView dashboard)
        {
          // The dashboard is detached before the tab is dropped, the same as when a tab is closed
          // by the user.
          dashboard.UnsubscribeClientEvents();
        }
        this.ClientTabView.TabItems.Remove(tab);
        this.UpdateEmptyClientsVisibility();
      }
    });
  }

  private void UpdateLocalization()
  {
    EmptyClientsTitle.Text = LocalizationManager.GetString("Clients_EmptyTitle", "Henüz Açık İstemci Bulunmuyor");
    EmptyClientsDesc.Text = LocalizationManager.GetString("Clients_EmptyText", "Bot istemcisi başlatmak için alttaki 'Hesap Seç ve Başlat' butonuna tıklayarak kayıtlı hesaplarınızdan birini seçebilir veya yeni hesap eklemek için 'Hesapları Yönet' butonunu kullanabilirsiniz.");
    SelectAccountBtnText.Text = LocalizationManager.GetString("Clients_SelectAndStart", "Hesap Seç ve Başlat");
    ManageAccountsBtnText.Text = LocalizationManager.GetString("Clients_ManageAccounts", "Hesapları Yönet");
    
    // Dashboards hold their own localized text, so each open one is refreshed as well.
    foreach (var item in this.ClientTabView.TabItems)
    {
       if (item is TabViewItem tab && tab.Content is ClientDashboardView dashboard)
       {
          dashboard.UpdateLocalization();
       }
    }
  }

  private void ClientManager_ClientInitialized(object sender, ClientManager.ClientInitializedEventArgs args)
  {
    this.DispatcherQueue.TryEnqueue(() =>
    {
      // Unlike the other lookups, this one matches the tab whose Tag is the very AccountInfo
      // object carried by the event, not one with the same name. A tab built from another
      // AccountInfo instance is not updated.
      TabViewItem tab = this.ClientTabView.TabItems.FirstOrDefault(x => (x as TabViewItem)?.Tag == args.Account) as TabViewItem;
      if (tab != null)
      {
        Client client = App.ClientManager.Clients.FirstOrDefault(c => c.Account?.Name == args.Account.Name);
        if (client != null)
        {
          // A dashboard already in the tab is detached first, as when its tab is removed.
          if (tab.Content is ClientDashboardView old)
            old.UnsubscribeClientEvents();
          // The placeholder, or the earlier dashboard, is replaced by a new dashboard for the
          // client found by name.
          tab.Content = this.CreateClientDashboardView(client);
        }
      }
    });
  }

  /// <summary>
  /// Builds the centered card shown while a client is starting. The title inserts the account name
  /// into the localized format string's {0}.
  /// </summary>
  private FrameworkElement CreateUninitializedClientView(AccountInfo accountInfo)
  {
    var grid = new Grid 
    { 
      HorizontalAlignment = HorizontalAlignment.Center, 
      VerticalAlignment = VerticalAlignment.Center, 
      Margin = new Thickness(24) 
    };

    var border = new Border
    {
      Background = (Brush)Application.Current.Resources["CardBackgroundFillColorDefaultBrush"],
      BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
      BorderThickness = new Thickness(1),
      CornerRadius = new CornerRadius(12),
      Padding = new Thickness(32),
      MaxWidth = 540,
      HorizontalAlignment = HorizontalAlignment.Center
    };

    var innerStack = new StackPanel { Spacing = 16, HorizontalAlignment = HorizontalAlignment.Center };
    
    var progressRing = new ProgressRing { IsActive = true, Width = 48, Height = 48, HorizontalAlignment = HorizontalAlignment.Center };
    
    var titleBlock = new TextBlock 
    { 
      Text = string.Format(LocalizationManager.GetString("Clients_InitializingTitle", "{0} — İstemci Başlatılıyor..."), accountInfo.Name),
      FontSize = 18, 
      FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
      HorizontalAlignment = HorizontalAlignment.Center,
      TextAlignment = TextAlignment.Center
    };

    var descBlock = new TextBlock
    {
      Text = LocalizationManager.GetString("Clients_InitializingDesc", "İstemci bağlantısı ve verileri hazırlanıyor. Lütfen başlatmanın tamamlanmasını bekleyin."),
      FontSize = 14,
      Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
      HorizontalAlignment = HorizontalAlignment.Center,
      TextAlignment = TextAlignment.Center,
      TextWrapping = TextWrapping.Wrap
    };

    innerStack.Children.Add(progressRing);
    innerStack.Children.Add(titleBlock);
    innerStack.Children.Add(descBlock);
    
    border.Child = innerStack;
    grid.Children.Add(border);

    return grid;
  }

  private FrameworkElement CreateClientDashboardView(Client client)
  {
    return new ClientDashboardView(client, this.Resources);
  }

  private async void ClientTabView_AddTabButtonClick(TabView sender, object args)
  {
    var dialog = new SelectAccountDialog
    {
      XamlRoot = this.Content.XamlRoot
    };
    await dialog.ShowAsync();
    if (dialog.SelectedAccount != null)
    {
      // The account list is read again from the config file on each use. A null result from
      // deserialization becomes an empty list, so a name that isn't found simply does nothing.
      AccountInfo[] accountInfos = JsonSerializer.Deserialize<AccountInfo[]>(ConfigFile.ReadAllText(AccountsPage.AccountConfigPath, Encoding.UTF8));
      List<AccountInfo> accounts = accountInfos?.ToList() ?? new List<AccountInfo>();
      AccountInfo account = accounts.FirstOrDefault(x => x.Name == dialog.SelectedAccount);
      if (account != null)
      {
        Client existingClient = App.ClientManager?.Clients?.FirstOrDefault(c => c.Account?.Name == account.Name);
        // When a client already runs for this account, its tab, if there is one, is selected, and
        // no second client is started.
        if (existingClient != null)
        {
          var existingTab = this.ClientTabView.TabItems.FirstOrDefault(x => (x as TabViewItem)?.Tag is AccountInfo a && a.Name == account.Name) as TabViewItem;
          if (existingTab != null)
          {
            this.ClientTabView.SelectedItem = existingTab;
          }
          return;
        }
        // A false result from AddClient shows the client-limit dialog and stops. On success no tab
        // is added here; tabs come from the ClientAdded handler or the constructor.
        if (!App.ClientManager.AddClient(account))
        {
          await FreeTierDialog.ShowClientLimitAsync(this.Content.XamlRoot);
          return;
        }
        // After a successful start the app moves to the browser page.
        App.m_mainWindow?.ContentFrame.Navigate(typeof (BrowserPage));
      }
    }
  }

  private void ClientTabView_TabCloseRequested(TabView sender, TabViewTabCloseRequestedEventArgs args)
  {
    // Tabs whose Tag isn't an AccountInfo are not closed.
    if (!(args.Tab.Tag is AccountInfo tag))
      return;
    
    if (args.Tab.Content is ClientDashboardView dashboard)
    {
      dashboard.UnsubscribeClientEvents();
    }
    
    sender.TabItems.Remove(args.Tab);
    this.UpdateEmptyClientsVisibility();
    // RemoveClient is called only after the tab is gone. If the manager then raises ClientRemoved,
    // the queued handler finds no tab with that name and does nothing.
    App.ClientManager.RemoveClient(tag);
  }

  private void UpdateEmptyClientsVisibility()
  {
    bool hasClients = this.ClientTabView.TabItems.Count > 0;
    // The TabView's add button appears only once a tab exists. With no tabs, the overlay's buttons
    // take its place.
    this.ClientTabView.IsAddTabButtonVisible = hasClients;
    this.EmptyClientsOverlay.Visibility = hasClients ? Visibility.Collapsed : Visibility.Visible;
  }

  private void SelectAccountBtn_Click(object sender, RoutedEventArgs e)
  {
    // Calls the add-tab handler directly. That handler never reads its args, so null is passed.
    this.ClientTabView_AddTabButtonClick(this.ClientTabView, null);
  }

  private void ManageAccountsBtn_Click(object sender, RoutedEventArgs e)
  {
    App.m_mainWindow?.ContentFrame.Navigate(typeof(AccountsPage));
  }
}
