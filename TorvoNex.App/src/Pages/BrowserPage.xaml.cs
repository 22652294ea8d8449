using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.Json;


using System.Collections.Concurrent;
using TorvoNex.App.Managers;
using TorvoNex.Core.Data;
using TorvoNex.Core.Extensions;
using TorvoNex.Core.Services;
using TorvoNex.Seafight.Clients;


namespace TorvoNex.App.Pages
{
    public sealed partial class BrowserPage : Page
    {
        /// <summary>
        /// Environments are cached per account name, ignoring case, for the whole process and
        /// shared by every page instance. Each one has its own user data folder, so one account's
        /// cookies and storage never reach another account's tab.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Microsoft.Web.WebView2.Core.CoreWebView2Environment> _accountEnvironments = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Null when no tab is selected or the selected tab's Tag is not an AccountInfo.
        /// </summary>
        public string ActiveAccountName => (ClientBrowserTabView?.SelectedItem as TabViewItem)?.Tag is AccountInfo accountInfo ? accountInfo.Name : null;
        public BrowserPage()
        {
            InitializeComponent();

            // Both triggers are needed because UpdateActiveAccount writes nothing unless this page
            // is the frame's current content.
            ClientBrowserTabView.SelectionChanged += (s, e) => UpdateActiveAccount();
            this.Loaded += (s, e) => UpdateActiveAccount();

            // Bind to the ClientManager events
            App.ClientManager.ClientAdded += ClientManager_ClientAdded;
            App.ClientManager.ClientRemoved += ClientManager_ClientRemoved;
            App.ClientManager.ClientInitialized += ClientManager_ClientInitialized;

            // Add already existing clients
            App.ClientManager.Clients.ForEach(client =>
            {
                AppConsole.Log($"[BrowserPage] Adding browser tab for existing client '{client.Account.Name}'", "INFO");
                AddClientBrowser(client.Account);
            });

            // Tabs from existing clients are added only after their async initialization, so the
            // hint shows until the first tab arrives.
            UpdateEmptyStateVisibility();
            UpdateLocalization();
            LocalizationManager.LanguageChanged += (s, e) => UpdateLocalization();
        }

        public void UpdateActiveAccount()
        {
            // While another page is shown, changing tabs here does not change the shortcut
            // account.
            if (App.m_mainWindow?.ContentFrame?.Content == this)
            {
                TorvoNex.Seafight.Managers.ShortcutManager.ActiveAppAccountName = ActiveAccountName;
            }
        }

        private void UpdateLocalization()
        {
            EmptyBrowserTitle.Text = LocalizationManager.GetString("Browser_EmptyTitle", "Henüz Aktif İstemci Oturumu Bulunmuyor");
            EmptyBrowserDesc.Text = LocalizationManager.GetString("Browser_EmptyText", "Seafight hesabınızla giriş yapmak için 'İstemciler' sekmesine gidip sol üstteki '+' butona ya da 'Hesap Seç ve Başlat' butonuna tıklayarak hesabınızı seçebilirsiniz.");
            GoToClientsBtnText.Text = LocalizationManager.GetString("Browser_GoToClients", "İstemciler Sekmesine Git");
        }

        private void UpdateEmptyStateVisibility()
        {
            bool hasTabs = ClientBrowserTabView.TabItems.Count > 0;
            EmptyStateOverlay.Visibility = hasTabs ? Visibility.Collapsed : Visibility.Visible;
            ClientBrowserTabView.Visibility = hasTabs ? Visibility.Visible : Visibility.Collapsed;
        }


        private void GoToClientsBtn_Click(object sender, RoutedEventArgs e)
        {
            App.m_mainWindow?.ContentFrame.Navigate(typeof(ClientsPage));
        }

        /// <summary>
        /// Adds a new account to the browser and also creates a browser tab for it
        /// </summary>
        private async void AddClientBrowser(AccountInfo accountInfo)
        {
            // This method is async void, so the caller continues before the tab exists. The tab is
            // added only after initialization has been tried, and it is added even if
            // initialization threw.
            AppConsole.Log($"[BrowserPage] Creating WebView2 browser tab for account '{accountInfo.Name}'", "INFO");

            // Create the web browser for this client
            WebView2 webView = new();
            webView.VerticalAlignment = VerticalAlignment.Stretch;
            webView.HorizontalAlignment = HorizontalAlignment.Stretch;

            // Bind the browser events
            webView.NavigationCompleted += WebView_NavigationCompleted;
            // Both handlers are attached before EnsureCoreWebView2Async so CoreWebView2Initialized
            // cannot be missed. Both read the account from the Tag set next.
            webView.CoreWebView2Initialized += WebView_CoreWebView2Initialized;
            webView.Tag = accountInfo;

            try
            {
                Microsoft.Web.WebView2.Core.CoreWebView2Environment environment = await GetOrCreateEnvironmentAsync(accountInfo.Name);
                // Null means the per-account environment could not be created. The fallback is the
                // default environment, which all such tabs share.
                if (environment != null)
                {
                    await webView.EnsureCoreWebView2Async(environment);
                }
                else
                {
                    await webView.EnsureCoreWebView2Async();
                }
            }
            catch (Exception ex)
            {
                AppConsole.Error(ex, $"[BrowserPage] Failed to initialize WebView2 for '{accountInfo.Name}': {ex.Message}", "ERR ");
            }

            // Create the tab to host this client browser
            TabViewItem tab = new()
            {
                Header = accountInfo.Name,
                Content = new Frame
                {
                    Content = webView
                },
                IsClosable = false,
                Tag = accountInfo
            };


            // The tab cannot be closed by the user. It is removed only through ClientRemoved.
            ClientBrowserTabView.TabItems.Add(tab);

            // Add client to the tab and select it
            ClientBrowserTabView.SelectedItem = tab;
            UpdateEmptyStateVisibility();
        }

        private void ClientManager_ClientInitialized(object sender, ClientManager.ClientInitializedEventArgs args)
        {
            // With CleanseBrowser off, the tab keeps its live browser after the client starts.
            if (TorvoNex.App.Managers.SettingsManager.Current.CleanseBrowser)
            {
                // Post to UI thread via DispatcherQueue for cleansing and updating tab header
                this.DispatcherQueue.TryEnqueue(() =>
                {
                    CleanseClientBrowser(args.Account);
                });
            }
        }

        private void CleanseClientBrowser(AccountInfo accountInfo)
        {
            // Find the tab
            var tab = ClientBrowserTabView.TabItems.FirstOrDefault(x => (x as TabViewItem)?.Tag is AccountInfo acc && acc.Name == accountInfo.Name) as TabViewItem;
            if (tab == null)
            {
                AppConsole.Warn($"[BrowserPage] Could not find tab to cleanse for account '{accountInfo.Name}'.", "WARN");
                return;
            }

            // Retrieve and close the WebView2
            if (tab.Content is Frame frame && frame.Content is WebView2 webView)
            {
                // Tabs from AddClientBrowser wrap the WebView2 in a Frame. The second branch
                // handles a WebView2 set directly as content.
                CleanseWebView(webView, accountInfo.Name);
            }
            else if (tab.Content is WebView2 webViewDirect)
            {
                CleanseWebView(webViewDirect, accountInfo.Name);
            }


            // Replace with a nice informational message
            tab.Content = new TextBlock
            {
                Text = string.Format(LocalizationManager.GetString("Browser_ClientInitialized", "'{0}' istemcisi başlatıldı ve tarayıcı temizlendi. Kontroller İstemciler sekmesinde."), accountInfo.Name),
                Margin = new Thickness(16),
                FontSize = 14,
                Foreground = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["TextFillColorSecondaryBrush"]
            };
            AppConsole.Ok($"[BrowserPage] Cleansed WebView2 for '{accountInfo.Name}' after client init.", "BROWSER");
        }

        /// <summary>
        /// This method is async void and returns at its first await, so callers replace or remove
        /// the tab before cleanup finishes. Exceptions are logged, not thrown.
        /// </summary>
        private async void CleanseWebView(WebView2 webView, string accountName = null)
        {
            try
            {
                // Unbind events to prevent navigation callbacks running
                webView.NavigationCompleted -= WebView_NavigationCompleted;
                // Handlers are detached first so a navigation that completes during cleanup does
                // not fill the form again or start a second client.
                webView.CoreWebView2Initialized -= WebView_CoreWebView2Initialized;

                // CoreWebView2 is null when initialization failed, and then only Close is needed.
                if (webView.CoreWebView2 != null)
                {
                    try
                    {
                        // Clear browsing data/cookies to prevent client from logging in again
                        webView.CoreWebView2.CookieManager?.DeleteAllCookies();
                        // Clearing is awaited before Stop and Close. A failure here is ignored and
                        // the control is still closed.
                        await webView.CoreWebView2.Profile.ClearBrowsingDataAsync(
                            Microsoft.Web.WebView2.Core.CoreWebView2BrowsingDataKinds.DiskCache |
                            Microsoft.Web.WebView2.Core.CoreWebView2BrowsingDataKinds.Cookies |
                            Microsoft.Web.WebView2.Core.CoreWebView2BrowsingDataKinds.AllDomStorage |
                            Microsoft.Web.WebView2.Core.CoreWebView2BrowsingDataKinds.CacheStorage
                        );
                    }
                    catch { } // Ignore profile cleanup failure

                    webView.CoreWebView2.Stop();
                }

                webView.Close();
            }
            catch (Exception ex)
            {
                AppConsole.Error(ex, $"[BrowserPage] CleanseWebView exception" + (accountName != null ? $" for '{accountName}'" : "") + ": " + ex.Message, "ERR ");
            }
        }


        /// <summary>
        /// Handles three URL stages. On the login page the form is filled. On the external home
        /// page the browser is sent to the internal start. On the internal start or home page the
        /// session details are read and the client is started.
        /// </summary>
        private async void WebView_NavigationCompleted(WebView2 sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs args)
        {
            // Get the account info
            AccountInfo accountInfo = sender.Tag as AccountInfo;
            if (accountInfo == null) return;

            // Empty when Source is null, so none of the URL branches match.
            string url = sender.Source?.AbsoluteUri ?? string.Empty;
            if (args.IsSuccess)
            {
                // Login Page
                if (url.StartsWith("https://www.seafight.com/"))
                {
                    AppConsole.Log($"[BrowserPage] Landing on login page for '{accountInfo.Name}'. Injecting credentials (AutoLogin: {TorvoNex.App.Managers.SettingsManager.Current.AutoLoginEnabled})...", "INFO");
                    try
                    {
                        // JsonSerializer.Serialize turns each value into a quoted, escaped
                        // JavaScript string literal, so quotes or backslashes in a name or
                        // password cannot break the script.
                        await sender.CoreWebView2.ExecuteScriptAsync($"document.getElementById('bgcdw_login_form_username').value={JsonSerializer.Serialize(accountInfo.Name)}");
                        await sender.CoreWebView2.ExecuteScriptAsync($"document.getElementById('bgcdw_login_form_password').value={JsonSerializer.Serialize(accountInfo.Password)}");

                        if (TorvoNex.App.Managers.SettingsManager.Current.AutoLoginEnabled)
                        {
                            // Without AutoLoginEnabled the fields stay filled and the user submits
                            // the form.
                            await sender.CoreWebView2.ExecuteScriptAsync("document.getElementsByName(\"bgcdw_login_form\")[0].submit()");
                            AppConsole.Log($"[BrowserPage] Auto-login submitted for '{accountInfo.Name}'.", "INFO");
                        }
                    }
                    catch (Exception ex)
                    {
                        AppConsole.Error(ex, $"[BrowserPage] Error injecting login credentials for '{accountInfo.Name}': {ex.Message}", "ERR ");
                    }
                }
                else if (url.Contains("index.es?action=externalHome&tncnd=1,1"))
                {
                    // Stays on the same host. Completing this navigation leads into the next
                    // branch.
                    sender.Source = new Uri($"https://{sender.Source.Host}/index.es?action=internalStart&loginDone=true");
                    AppConsole.Ok($"[BrowserPage] Login successful for '{accountInfo.Name}'. Waiting for game authentication tokens...", "BROWSER");
                }
                else if (url.Contains("index.es?action=internalStart&loginDone=true") || url.Contains("index.es?action=internalHome"))
                {
                    AppConsole.Ok($"[BrowserPage] Login confirmed for '{accountInfo.Name}'. Extracting game authentication tokens...", "BROWSER");
                    try
                    {
                        // ExecuteScriptAsync returns its result JSON-encoded, so the HTML arrives
                        // as one quoted string with escaped quotes. This is why the values below
                        // strip '"' and '\'.
                        string response = await sender.ExecuteScriptAsync("document.documentElement.outerHTML");
                        // Remove spaces
                        response = response.Replace(" ", "");

                        // Get the initializer
                        string[] tokens = response.Substring("DDNA.init('", ",'PC_CLIENT');", StringComparison.InvariantCulture).Replace("'", "").Replace("}", "").Replace("{", "").Replace("\"", "\"").Split(",");

                        // Get the global ID
                        string varSemTmMid = "varSemTmMid='";
                        int tmMidStart = response.IndexOf(varSemTmMid) + varSemTmMid.Length;
                        int tmMidEnd = response.IndexOf("'", tmMidStart);
                        // The text between the quotes must parse as an Int32. Otherwise
                        // Convert.ToInt32 throws, and the catch logs the error and no client is
                        // started.
                        int globalID = Convert.ToInt32(response.Substring(tmMidStart, tmMidEnd - tmMidStart));

                        // Get and parse the language
                        string lang = SettingsManager.Current.Language.Split("-").First();

                        // The app language prefix is the default, for example "de-DE" gives "de".
                        // The page's gtmLang replaces it only when the game language is wanted and
                        // was found.
                        if (!SettingsManager.Current.UseAppLanguageInGame)
                        {
                            string parsedLang = ParseGameLanguage(response);
                            if (!string.IsNullOrEmpty(parsedLang))
                            {
                                lang = parsedLang;
                            }
                            else
                            {
                                AppConsole.Warn($"[BrowserPage] Could not find in-game language (gtmLang) for '{accountInfo.Name}'. Falling back to app language '{lang}'.", "WARN");
                            }
                        }

                        // Create the authentication info
                        AuthenticateInfo authData = new()
                        {
                            GlobalID = globalID,
                            BaseUrl = sender.Source.IdnHost,
                            Language = lang
                        };

                        // Parse the tokens
                        foreach (string token in tokens)
                        {
                            // Each token is read as "key:value". A key that matches but has no ':'
                            // throws on data[1] and ends in the catch.
                            string[] data = token.Split(':');
                            if (data[0].Contains("sessionID"))
                            {
                                authData.SessionID = data[1].Replace("\"", "").Replace(@"\", "");
                            }
                            else if (data[0].Contains("userID"))
                            {
                                // A non-numeric userID throws and aborts the whole extraction.
                                authData.UserID = Convert.ToInt32(data[1]);
                            }
                            else if (data[0].Contains("instanceID"))
                            {
                                authData.ProjectID = data[1].Replace("\"", "").Replace(@"\", "");
                            }
                            else if (data[0].Contains("uniqueTracking"))
                            {
                                authData.UniqueTrackingID = data[1].Replace("\"", "").Replace(@"\", "");
                            }
                        }

                        // Determine the game server URL
                        if (int.TryParse(authData.ProjectID, out int projectId))
                        {
                            // GameServer stays unset when ProjectID is missing or not an integer.
                            authData.GameServer = GetGameServerUrl(projectId);
                        }

                        AppConsole.Ok($"[BrowserPage] Auth tokens extracted for '{accountInfo.Name}' (UserID: {authData.UserID}, GlobalID: {authData.GlobalID}, ProjectID: {authData.ProjectID}, Host: {authData.BaseUrl}). Initializing client...", "BROWSER");

                        // Check for an already authenticated client of this account
                        bool isDuplicate = App.ClientManager.Clients
                            .Where(x => x.Account != null && x.AuthenticationData != null)
                            .Any(x => x.Account.Name == accountInfo.Name);

                        // A client counts as a duplicate only if it has the same account name and
                        // already has authentication data. In that case a second Initialize is not
                        // called.
                        if (isDuplicate)
                        {
                            AppConsole.Warn($"[BrowserPage] Duplicate GlobalID detected for '{accountInfo.Name}' (GlobalID: {globalID}). This account may already be logged in elsewhere. Aborting client initialization.", "WARN");
                            return;
                        }

                        // Initialize client
                        App.ClientManager.Initialize(accountInfo, authData);
                    }
                    catch (Exception ex)
                    {
                        AppConsole.Error(ex, $"[BrowserPage] Failed to extract authentication tokens for '{accountInfo.Name}': {ex.Message}", "ERR ");
                    }
                }
            }
            else
            {
                AppConsole.Warn($"[BrowserPage] Navigation failed for '{accountInfo.Name}' (URL: '{url}', Status: {args.WebErrorStatus}).", "WARN");
            }
        }

        /// <summary>
        /// This runs once per WebView2 after EnsureCoreWebView2Async. The profile is wiped before
        /// the first navigation, so each start begins logged out.
        /// </summary>
        private async void WebView_CoreWebView2Initialized(WebView2 sender, Microsoft.UI.Xaml.Controls.CoreWebView2InitializedEventArgs args)
        {
            AccountInfo accountInfo = sender.Tag as AccountInfo;
            string accountName = accountInfo?.Name ?? "Unknown";

            if (args.Exception == null)
            {
                // The user agent is set before the first navigation so that navigation already
                // uses it.
                sender.CoreWebView2.Settings.UserAgent = App.UserAgent;
                // DevTools and the right-click menu that opens them follow the DevToolsEnabled setting.
                sender.CoreWebView2.Settings.AreDevToolsEnabled = SettingsManager.Current.DevToolsEnabled;
                sender.CoreWebView2.Settings.AreDefaultContextMenusEnabled = SettingsManager.Current.DevToolsEnabled;

                // Clear session cookies and browsing data for this profile on startup
                try
                {
                    sender.CoreWebView2.CookieManager.DeleteAllCookies();
                    await sender.CoreWebView2.Profile.ClearBrowsingDataAsync(
                        Microsoft.Web.WebView2.Core.CoreWebView2BrowsingDataKinds.DiskCache |
                        Microsoft.Web.WebView2.Core.CoreWebView2BrowsingDataKinds.Cookies |
                        Microsoft.Web.WebView2.Core.CoreWebView2BrowsingDataKinds.AllDomStorage |
                        Microsoft.Web.WebView2.Core.CoreWebView2BrowsingDataKinds.CacheStorage
                    );
                    AppConsole.Ok($"[BrowserPage] Cleared session cookies and storage for '{accountName}'.", "BROWSER");
                }
                catch (Exception)
                {
                    // Ignore cleanup failure
                }

                AppConsole.Log($"[BrowserPage] Navigating '{accountName}' to Seafight homepage (https://www.seafight.com/)...", "INFO");
                // Navigation runs even if clearing failed.
                sender.CoreWebView2.Navigate("https://www.seafight.com/");
            }
            else
            {
                AppConsole.Error(args.Exception, $"[BrowserPage] CoreWebView2 failed to initialize for '{accountName}': {args.Exception.Message}", "ERR ");
            }
        }

        private void ClientManager_ClientAdded(object sender, ClientManager.ClientStateChangedEventArgs args)
        {
            AppConsole.Log($"[BrowserPage] ClientAdded event received for '{args.Account.Name}'. Opening browser tab.", "INFO");
            // Add client to the tabs
            AddClientBrowser(args.Account);
        }

        private void ClientManager_ClientRemoved(object sender, ClientManager.ClientStateChangedEventArgs args)
        {
            AppConsole.Log($"[BrowserPage] ClientRemoved event received for '{args.Account.Name}'. Removing browser tab.", "INFO");

            // Cleanup starts before the tab is removed but finishes asynchronously.
            this.DispatcherQueue.TryEnqueue(() =>
            {
                // Find the tab
                TabViewItem tab = ClientBrowserTabView.TabItems.FirstOrDefault(x => (x as TabViewItem)?.Tag is AccountInfo accountInfo && accountInfo.Name == args.Account.Name) as TabViewItem;
                if (tab != null)
                {
                    // Get the WebView2 control
                    if (tab.Content is Frame frame && frame.Content is WebView2 webView)
                    {
                        CleanseWebView(webView, args.Account.Name);
                    }
                    else if (tab.Content is WebView2 webViewDirect)
                    {
                        CleanseWebView(webViewDirect, args.Account.Name);
                    }


                    ClientBrowserTabView.TabItems.Remove(tab);
                }
                // Runs even when no tab matched, so the hint state always follows the tab count.
                UpdateEmptyStateVisibility();
            });
        }

        private static async System.Threading.Tasks.Task<Microsoft.Web.WebView2.Core.CoreWebView2Environment> GetOrCreateEnvironmentAsync(string accountName)
        {
            // A cached environment is reused, so a tab reopened for the same account gets the same
            // profile folder. Failures are not cached, so a later call tries again.
            if (_accountEnvironments.TryGetValue(accountName, out var existing))
            {
                return existing;
            }

            try
            {
                // Characters not allowed in file names become '_'. For example, "a/b" becomes
                // "a_b", so names that differ only in such characters share one folder.
                string safeAccountName = new([.. accountName.Select(c => System.IO.Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)]);
                string userDataFolder = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "TorvoNex",
                    "WebView2",
                    "Profiles",
                    safeAccountName);

                System.IO.Directory.CreateDirectory(userDataFolder);

                // An empty browser folder means the installed WebView2 runtime is used.
                var environment = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateWithOptionsAsync("", userDataFolder, new Microsoft.Web.WebView2.Core.CoreWebView2EnvironmentOptions());
                _accountEnvironments[accountName] = environment;

                AppConsole.Ok($"[BrowserPage] CoreWebView2Environment created successfully for '{accountName}'.", "BROWSER");
                return environment;
            }
            catch (Exception ex)
            {
                AppConsole.Error(ex, $"[BrowserPage] Failed to create CoreWebView2Environment for '{accountName}': {ex.Message}", "ERR ");
                return null;
            }
        }

        private static string ParseGameLanguage(string html)
        {
            // Spaces were removed from the HTML, so "var gtmLang = '" is matched as
            // "vargtmLang='".
            string key = "vargtmLang='";
            int start = html.IndexOf(key);
            // Returns null for a missing marker, a missing closing quote or a blank value, and the
            // caller then falls back to the app language.
            if (start < 0) return null;

            start += key.Length;
            int end = html.IndexOf("'", start);
            if (end < 0) return null;

            string lang = html.Substring(start, end - start).Trim();
            return string.IsNullOrEmpty(lang) ? null : lang;
        }

        /// <summary>
        /// Each listed ID maps to the same host. Any other ID is placed into the pattern, for
        /// example 7 gives "game-7-ws.prod.seafight.com:443".
        /// </summary>
        public static string GetGameServerUrl(int projectId)
        {
            switch (projectId)
            {
                case 14:
                case 38:
                case 39:
                case 41:
                case 42:
                case 58:
                case 59:
                case 65:
                case 66:
                case 74:
                case 147:
                case 148:
                case 149:
                case 166:
                case 181:
                case 248:
                case 281:
                case 282:
                case 283:
                case 370:
                case 375:
                case 486:
                case 504:
                case 605:
                case 630:
                case 631:
                case 1216:
                    {
                        return "game-14-ws.prod.seafight.com:443";
                    }

                default:
                    {
                        AppConsole.Warn($"[BrowserPage] GetGameServerUrl: Unrecognized ProjectID '{projectId}'. Defaulting to 'game-{projectId}-ws.prod.seafight.com:443'.", "WARN");
                        return $"game-{projectId}-ws.prod.seafight.com:443";
                    }
            }
        }
    }
}
