/*
 * Runs the sign-in window: it sizes and themes itself, restores the saved language and remembered
 * credentials, shows the device hardware ID and keeps its texts in step with the localization
 * manager. A login starts from the button or the Enter key and goes through PerformLoginAsync.
 * That method validates input, calls the auth service and turns each failure into an InfoBar
 * message, with a help dialog for hardware ID mismatches. On success it saves the remember-me
 * choice, starts the heartbeat and hands over to the landing window. Two flags shape the
 * lifecycle: _isLoggingIn blocks overlapping attempts, and _isOpeningLanding decides whether
 * closing this window ends the app.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TorvoNex.App.Managers;
using TorvoNex.Core.Services;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace TorvoNex.App
{
    public sealed partial class LoginPage : Window
    {
        /// <summary>
        /// Stays false until the constructor finishes, so selection changes raised while the
        /// constructor fills the language box are not written back to settings.
        /// </summary>
        private bool _isInitialized = false;
        /// <summary>
        /// Guards PerformLoginAsync against a second attempt while one is running. SetLoadingState
        /// sets and clears it, and a successful login leaves it true so no further attempt starts
        /// before the window closes.
        /// </summary>
        private bool _isLoggingIn = false;
        // Set only when a successful login hands over to the landing page; closing the window
        // otherwise ends the app, also while a login request is pending.
        private bool _isOpeningLanding = false;
        /// <summary>
        /// Hardware ID read once at startup. It holds "Unknown" if the lookup threw, and the copy
        /// button and the mismatch dialog both reuse it.
        /// </summary>
        private string _currentHwid = string.Empty;

        public LoginPage()
        {
            InitializeComponent();
            // Fixed size of 540 by 780; the presenter settings below then block resizing and
            // maximizing, so the layout stays at that size.
            AppWindow.Resize(new Windows.Graphics.SizeInt32(540, 780));
            if (AppWindow.Presenter is OverlappedPresenter presenter)
            {
                presenter.IsResizable = false;
                presenter.IsMaximizable = false;
            }
            WindowManager.Center(this);
            SettingsManager.ApplyThemeAndBackdrop(this);
            SetTitleBar(AppTitleBar);

            // Set window icon
            try
            {
                // The icon is looked for under the app's base directory. A missing file is
                // skipped, and any exception is swallowed so the window still opens.
                string iconPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "app.ico");
                if (System.IO.File.Exists(iconPath)) AppWindow.SetIcon(iconPath);
            }
            catch { }

            // Initialize language dropdown
            LanguageComboBox.ItemsSource = LocalizationManager.AvailableLanguages;
            var savedLang = SettingsManager.Current.Language;
            // Picks the language whose Code matches the saved setting. An unknown or null code
            // falls back to the first available language, and an empty list leaves the selection
            // null. Because _isInitialized is still false, setting SelectedItem here does not save
            // settings.
            var selectedLang = LocalizationManager.AvailableLanguages.FirstOrDefault(l => l.Code == savedLang) ?? LocalizationManager.AvailableLanguages.FirstOrDefault();
            LanguageComboBox.SelectedItem = selectedLang;

            // Pre-load remembered session if RememberMe is active
            if (SettingsManager.Current.RememberMe)
            {
                // Saved values may be null in settings, so they fall back to empty strings before
                // going into the boxes.
                UsernameBox.Text = SettingsManager.Current.SavedUsername ?? string.Empty;
                PasswordBox.Password = SettingsManager.Current.SavedPassword ?? string.Empty;
                RememberMeCheckBox.IsChecked = true;
            }
            else
            {
                RememberMeCheckBox.IsChecked = false;
            }

            // Generate and show current HWID
            try
            {
                // A failure here must not stop the window from opening. The stored value becomes
                // "Unknown", while the label shows the localized unknown text.
                _currentHwid = HwidService.Instance.GetHwid();
                CurrentHwidValueText.Text = _currentHwid;
            }
            catch
            {
                _currentHwid = "Unknown";
                CurrentHwidValueText.Text = LocalizationManager.GetString("Common_Unknown", "Bilinmiyor");
            }

            // Subscribe to dynamic language changes
            LocalizationManager.LanguageChanged += OnLanguageChanged;

            // Fills the localized texts once now. Later refreshes come from the LanguageChanged
            // subscription above or from a pick in the language box.
            UpdateLocalization();

            // Closure Handling
            if (this.AppWindow != null)
            {
                // Closing is raised before Closed, so this terminate call comes first. The Closed
                // handler below repeats the same check in case this one does not end the process.
                this.AppWindow.Closing += (sender, args) =>
                {
                    if (!_isOpeningLanding)
                    {
                        App.Terminate(0);
                    }
                };
            }

            Closed += LoginPage_Closed;
            _isInitialized = true;
        }

        private void LoginPage_Closed(object sender, WindowEventArgs args)
        {
            // The static event would otherwise keep the closed window and update its controls.
            LocalizationManager.LanguageChanged -= OnLanguageChanged;
            if (!_isOpeningLanding)
            {
                App.Terminate(0);
            }
        }

        private void OnLanguageChanged(object? sender, EventArgs e) => UpdateLocalization();

        /// <summary>
        /// Rewrites the labels, headers, placeholders and tooltips from the current language. Each
        /// call also passes built-in default text. It runs at startup, on LanguageChanged and after
        /// a pick in the language box. It ends by refreshing the reveal tooltip, whose text depends
        /// on the password box's current mode.
        /// </summary>
        private void UpdateLocalization()
        {
            LoginTitleText.Text = LocalizationManager.GetString("Login_Title", "TorvoNex Giriş");
            LoginSubTitleText.Text = LocalizationManager.GetString("Login_SubTitle", "Devam etmek için hesabınıza giriş yapın");

            UsernameBox.Header = LocalizationManager.GetString("Dialog_UsernameHeader", "Kullanıcı Adı");
            UsernameBox.PlaceholderText = LocalizationManager.GetString("Dialog_UsernamePlaceholder", "Kullanıcı adınızı girin...");

            PasswordBox.Header = LocalizationManager.GetString("Dialog_PasswordHeader", "Şifre");
            PasswordBox.PlaceholderText = LocalizationManager.GetString("Dialog_PasswordPlaceholder", "Şifrenizi girin...");

            RememberMeCheckBox.Content = LocalizationManager.GetString("Login_RememberMe", "Beni Hatırla");
            LoginBtnText.Text = LocalizationManager.GetString("Login_Button", "Giriş Yap");
            
            CurrentHwidLabel.Text = LocalizationManager.GetString("Login_CurrentHwidLabel", "Cihaz HWID");
            CopyHwidText.Text = LocalizationManager.GetString("Common_Copy", "Kopyala");
            ToolTipService.SetToolTip(CopyHwidButton, LocalizationManager.GetString("Login_CopyHwidTooltip", "HWID Kopyala"));

            UpdatePasswordRevealTooltip();
        }

        private async void CopyHwidButton_Click(object sender, RoutedEventArgs e)
        {
            // Does a fresh lookup only when the stored value is empty. After a failed startup
            // lookup the stored value is "Unknown", and that text is what gets copied.
            var hwid = !string.IsNullOrEmpty(_currentHwid) ? _currentHwid : HwidService.Instance.GetHwid();
            if (!string.IsNullOrEmpty(hwid))
            {
                try
                {
                    var dataPackage = new Windows.ApplicationModel.DataTransfer.DataPackage();
                    dataPackage.SetText(hwid);
                    Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dataPackage);

                    // The button shows the copied state for two seconds, then returns to the copy
                    // icon and text. The restored text is read in whatever language is current at
                    // that moment.
                    CopyHwidIcon.Glyph = "\uE73E"; // Check Mark
                    CopyHwidText.Text = LocalizationManager.GetString("Common_Copied", "Kopyalandı!");

                    // Each click starts its own two-second wait. For example, clicks at 0 s and 1
                    // s reset the label at 2 s, one second after the second click.
                    await Task.Delay(2000);
                        
                        CopyHwidIcon.Glyph = "\uE8C8"; // Copy
                        CopyHwidText.Text = LocalizationManager.GetString("Common_Copy", "Kopyala");
                }
                catch { }
            }
        }

        private void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isInitialized) return;

            if (LanguageComboBox.SelectedItem is LanguageItem item)
            {
                // Persists the chosen code, applies the settings, then redraws this page's texts
                // directly.
                SettingsManager.Current.Language = item.Code;
                SettingsManager.Save();
                SettingsManager.Apply();
                UpdateLocalization();
            }
        }

        private void InputBox_KeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
        {
            if (e.Key == Windows.System.VirtualKey.Enter)
            {
                // Marks Enter as handled so the box does not process it further, then starts the
                // login without awaiting it. PerformLoginAsync ignores the call if an attempt is
                // already running.
                e.Handled = true;
                _ = PerformLoginAsync();
            }
        }

        private void PasswordRevealButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between Hidden and Visible. Any mode other than Hidden counts as shown and
            // switches to Hidden.
            if (PasswordBox.PasswordRevealMode == PasswordRevealMode.Hidden)
            {
                PasswordBox.PasswordRevealMode = PasswordRevealMode.Visible;
                PasswordRevealIcon.Glyph = "\uED1A"; // Hide glyph (Unlock/Eye icon alternate)
            }
            else
            {
                PasswordBox.PasswordRevealMode = PasswordRevealMode.Hidden;
                PasswordRevealIcon.Glyph = "\uE890"; // Password show glyph
            }
            UpdatePasswordRevealTooltip();
        }

        private void UpdatePasswordRevealTooltip()
        {
            // Returns early while the button field is null, so calling it before the named
            // controls exist does nothing.
            if (PasswordRevealButton == null) return;

            var tooltip = PasswordBox.PasswordRevealMode == PasswordRevealMode.Visible
                ? LocalizationManager.GetString("Login_HidePassword", "Şifreyi Gizle")
                : LocalizationManager.GetString("Login_ShowPassword", "Şifreyi Göster");
            ToolTipService.SetToolTip(PasswordRevealButton, tooltip);
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // Fire-and-forget, like the Enter handler. The busy flag inside PerformLoginAsync
            // stops repeated clicks from starting parallel requests.
            _ = PerformLoginAsync();
        }

        private async Task PerformLoginAsync()
        {
            // Only one attempt runs at a time. SetLoadingState(true) below sets the flag, and it
            // stays set after a success.
            if (_isLoggingIn) return;

            // The username is trimmed, but the password is sent exactly as typed. A password of
            // only spaces is still rejected by the check below, while " abc " is sent with its
            // spaces.
            var username = UsernameBox.Text.Trim();
            var password = PasswordBox.Password;

            // Hides any earlier error so the bar only shows the result of this attempt.
            LoginInfoBar.IsOpen = false;

            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
            {
                ShowError(LocalizationManager.GetString("Login_Error_EmptyFields", "Lütfen kullanıcı adı ve şifrenizi girin."));
                return;
            }

            // Transition to loading state
            SetLoadingState(true);

            try
            {
                var appVersion = AppUpdateService.GetCurrentVersion();
                
                // Web server URL (mandatory API connection): the portal setting, ApiConfig.HeartbeatServer
                string serverUrl = TorvoNex.Core.ApiConfig.HeartbeatServer;
                // The base URL is set again on every attempt from ApiConfig.HeartbeatServer, the
                // same address the mismatch dialog uses for its dashboard link.
                AuthService.Instance.BaseUrl = serverUrl;

                AppConsole.Log($"Authenticating '{username}' with web server {serverUrl}...", "INFO");

                // Sends the saved language code, or the manager's current language when the
                // setting is null.
                var selectedLang = SettingsManager.Current.Language ?? LocalizationManager.CurrentLanguage;
                var loginResponse = await AuthService.Instance.LoginAsync(username, password, appVersion, selectedLang);

                // Failures are checked in a fixed order: banned, then HWID collision, then HWID
                // mismatch, then a status-code message. Each branch restores the form, shows one
                // error and returns.
                if (!loginResponse.Success)
                {
                    SetLoadingState(false);

                    if (loginResponse.IsBanned)
                    {
                        var banMessage = !string.IsNullOrEmpty(loginResponse.Message) 
                            ? loginResponse.Message 
                            : LocalizationManager.GetString("Login_Error_Banned", "Cihazınız veya IP adresiniz sistem tarafından engellenmiştir.");
                        ShowError(banMessage);
                    }
                    else if (loginResponse.HwidCollision)
                    {
                        var collisionMessage = !string.IsNullOrEmpty(loginResponse.Message) 
                            ? loginResponse.Message 
                            : LocalizationManager.GetString("Login_Error_HwidCollision", "Bu cihaz (HWID) başka bir kullanıcı hesabına bağlıdır. Çoklu hesap kullanımı yasaktır.");
                        ShowError(collisionMessage);
                    }
                    else if (loginResponse.HwidMismatch || 
                             (loginResponse.StatusCode == 403 && !string.IsNullOrEmpty(loginResponse.Message) && 
                              (loginResponse.Message.Contains("Hardware ID mismatch", StringComparison.OrdinalIgnoreCase) || 
                               loginResponse.Message.Contains("HWID mismatch", StringComparison.OrdinalIgnoreCase) || 
                               loginResponse.Message.Contains("eşleşmiyor", StringComparison.OrdinalIgnoreCase))))
                    {
                        // This branch is also taken without the HwidMismatch flag when a 403
                        // message contains one of the listed phrases, ignoring case. For example,
                        // a 403 with "HWID mismatch for user" lands here, while a 403 with any
                        // other message falls through to the switch. The local text is shown
                        // instead of the server's.
                        var mismatchMessage = LocalizationManager.GetString("Login_Error_HwidMismatch", "Donanım kimliği (HWID) veritabanındaki kayıtla eşleşmiyor. Lütfen web panelinizden HWID sıfırlaması yapın.");
                        ShowError(mismatchMessage);
                        
                        // Show the Help Dialog
                        _ = ShowHwidMismatchDialogAsync(_currentHwid, loginResponse.RegisteredHwid, loginResponse.Message);
                    }
                    else
                    {
                        // Maps the remaining codes: 401 uses the local invalid-credentials text,
                        // 403 prefers the server message, and 0 means no connection. Any other
                        // code uses the server message or, if that is empty, the code inserted
                        // into the format text. For example, status 500 with no message shows the
                        // Login_Error_Code text with 500 in place of {0}.
                        var errorMessage = loginResponse.StatusCode switch
                        {
                            401 => LocalizationManager.GetString("Login_Error_InvalidCredentials", "Geçersiz kullanıcı adı veya şifre."),
                            403 => !string.IsNullOrEmpty(loginResponse.Message) ? loginResponse.Message : LocalizationManager.GetString("Login_Error_Disabled", "Hesabınız devre dışı bırakılmış."),
                            0 => LocalizationManager.GetString("Login_Error_Connection", "Web sunucusuna bağlanılamadı. Lütfen sunucu durumunu ve internet bağlantınızı kontrol edin."),
                            _ => !string.IsNullOrEmpty(loginResponse.Message) ? loginResponse.Message : string.Format(LocalizationManager.GetString("Login_Error_Code", "Hata kodu: {0}"), loginResponse.StatusCode)
                        };
                        ShowError(errorMessage);
                    }
                    return;
                }

                // Prefers a ticket from the response and falls back to the one the auth service
                // holds. With neither, the login is refused even though the server reported
                // success.
                var verifiedTicket = loginResponse.SecurityTicket ?? AuthService.Instance.VerifiedTicket;
                if (verifiedTicket == null)
                {
                    SetLoadingState(false);
                    ShowError(LocalizationManager.GetString("Login_Error_SecurityCheckFailed", "Güvenlik doğrulaması başarısız: Kriptografik oturum bileti doğrulanamadı (Fiddler/Proxy engellendi)."));
                    return;
                }

                // Missing full access does not block the login; it is only logged and the session
                // continues.
                if (!LicenseService.Instance.HasFullAccess)
                {
                    AppConsole.Warn($"'{username}' has no active subscription. Continuing on the free tier.", "LICENSE");
                }

                // Both branches save settings, so logging in with the box unchecked also erases
                // previously saved credentials.
                if (RememberMeCheckBox.IsChecked == true)
                {
                    SettingsManager.Current.SavedUsername = username;
                    SettingsManager.Current.SavedPassword = password;
                    SettingsManager.Current.RememberMe = true;
                    SettingsManager.Save();
                }
                else
                {
                    SettingsManager.Current.SavedUsername = string.Empty;
                    SettingsManager.Current.SavedPassword = string.Empty;
                    SettingsManager.Current.RememberMe = false;
                    SettingsManager.Save();
                }

                // Re-arm fresh heartbeat
                HeartbeatService.Instance.Start(TimeSpan.FromMinutes(5), false);

                // Login succeeded
                AppConsole.Ok($"Login successful! Welcome {loginResponse.User?.Name ?? username}.", "OK  ");

                // Both flags are set before Close(). _isOpeningLanding stops the Closing and
                // Closed handlers from ending the app, and _isLoggingIn blocks another attempt in
                // the meantime.
                _isLoggingIn = true;
                _isOpeningLanding = true;

                // The landing window is kept in App.m_landingWindow and activated before this
                // window closes.
                App.m_landingWindow = new LandingPage();
                App.m_landingWindow.Activate();
                Close();
            }
            catch (Exception ex)
            {
                // Unexpected exceptions restore the form and show the exception message inside the
                // localized error text. Without clearing the loading state here, the busy flag
                // would block every later attempt.
                SetLoadingState(false);
                AppConsole.Error($"Login exception: {ex.Message}", "ERR ");
                ShowError(string.Format(LocalizationManager.GetString("Login_Error_Exception", "Giriş işlemi sırasında hata oluştu: {0}"), ex.Message));
            }
        }

        /// <summary>
        /// Builds a help dialog in code. It holds explanatory text, a card with this device's HWID
        /// and a copy button, the server's registered HWID when it differs, and a primary button
        /// that opens the web dashboard. Failures are logged, not thrown, because the only caller
        /// discards the task.
        /// </summary>
        private async Task ShowHwidMismatchDialogAsync(string localHwid, string registeredHwid, string serverMessage)
        {
            try
            {
                // A ContentDialog needs the window's XamlRoot, so nothing is shown if the content
                // is not loaded.
                if (this.Content?.XamlRoot == null) return;

                var stackPanel = new StackPanel { Spacing = 14, MaxWidth = 420 };

                var helpText = new TextBlock
                {
                    Text = LocalizationManager.GetString("Login_HwidMismatch_Message", "Giriş yapmaya çalıştığınız hesap başka bir bilgisayara kayıtlıdır. Bu cihazdan giriş yapabilmek için lütfen web panelinizden HWID sıfırlaması yapın veya yöneticinizle iletişime geçin."),
                    TextWrapping = TextWrapping.Wrap,
                    FontSize = 13,
                    LineHeight = 20
                };
                stackPanel.Children.Add(helpText);

                // Card info section
                var infoCard = new Border
                {
                    Background = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["CardBackgroundFillColorSecondaryBrush"],
                    BorderBrush = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["CardStrokeColorDefaultBrush"],
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(8),
                    Padding = new Thickness(12, 10, 12, 10)
                };

                var innerPanel = new StackPanel { Spacing = 8 };

                // Local HWID
                var localLabel = new TextBlock
                {
                    Text = LocalizationManager.GetString("Login_HwidMismatch_CurrentDevice", "Bu Cihazın HWID Değeri:"),
                    FontSize = 11,
                    FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                    Foreground = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["TextFillColorSecondaryBrush"]
                };

                // Two columns: the HWID text takes the remaining width and trims with an ellipsis,
                // while the copy button keeps its natural size.
                var localHwidGrid = new Grid { ColumnSpacing = 8 };
                localHwidGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                localHwidGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var localHwidText = new TextBlock
                {
                    Text = !string.IsNullOrEmpty(localHwid) ? localHwid : LocalizationManager.GetString("Common_Unknown", "Bilinmiyor"),
                    FontSize = 11,
                    FontFamily = new Microsoft.UI.Xaml.Media.FontFamily("Consolas"),
                    IsTextSelectionEnabled = true,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                Microsoft.UI.Xaml.Controls.Grid.SetColumn(localHwidText, 0);

                var copyLocalBtn = new Button
                {
                    Padding = new Thickness(6, 3, 6, 3),
                    Style = (Microsoft.UI.Xaml.Style)Microsoft.UI.Xaml.Application.Current.Resources["SubtleButtonStyle"],
                    Content = new FontIcon { Glyph = "\uE8C8", FontSize = 12 }
                };
                ToolTipService.SetToolTip(copyLocalBtn, LocalizationManager.GetString("Login_CopyHwidTooltip", "HWID Kopyala"));
                copyLocalBtn.Click += (s, e) =>
                {
                    try
                    {
                        var dp = new Windows.ApplicationModel.DataTransfer.DataPackage();
                        // Copies the HWID passed in, which is "Unknown" after a failed startup
                        // lookup. The tooltip then switches to the copied text and keeps it while
                        // the dialog stays open.
                        dp.SetText(!string.IsNullOrEmpty(localHwid) ? localHwid : "");
                        Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dp);
                        ToolTipService.SetToolTip(copyLocalBtn, LocalizationManager.GetString("Common_Copied", "Kopyalandı!"));
                    }
                    catch { }
                };
                Microsoft.UI.Xaml.Controls.Grid.SetColumn(copyLocalBtn, 1);

                localHwidGrid.Children.Add(localHwidText);
                localHwidGrid.Children.Add(copyLocalBtn);

                innerPanel.Children.Add(localLabel);
                innerPanel.Children.Add(localHwidGrid);

                // Registered HWID (if present)
                if (!string.IsNullOrEmpty(registeredHwid) && !registeredHwid.Equals(localHwid, StringComparison.OrdinalIgnoreCase))
                {
                    // The registered value appears only when the server sent one and it differs
                    // from the local value ignoring case. For example, local "AB12" and registered
                    // "ab12" count as equal and show no second row.
                    var regLabel = new TextBlock
                    {
                        Text = LocalizationManager.GetString("Login_HwidMismatch_RegisteredDevice", "Veritabanındaki Kayıtlı HWID:"),
                        FontSize = 11,
                        FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                        Foreground = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["TextFillColorSecondaryBrush"],
                        Margin = new Thickness(0, 4, 0, 0)
                    };

                    var regValue = new TextBlock
                    {
                        Text = registeredHwid,
                        FontSize = 11,
                        FontFamily = new Microsoft.UI.Xaml.Media.FontFamily("Consolas"),
                        Foreground = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["TextFillColorSecondaryBrush"],
                        IsTextSelectionEnabled = true,
                        TextTrimming = TextTrimming.CharacterEllipsis
                    };

                    innerPanel.Children.Add(regLabel);
                    innerPanel.Children.Add(regValue);
                }

                infoCard.Child = innerPanel;
                stackPanel.Children.Add(infoCard);

                var dialog = new ContentDialog
                {
                    Title = LocalizationManager.GetString("Login_HwidMismatch_Title", "Donanım Kimliği (HWID) Uyuşmazlığı"),
                    Content = stackPanel,
                    PrimaryButtonText = LocalizationManager.GetString("Login_HwidMismatch_OpenDashboard", "Web Paneline Git (HWID Sıfırla)"),
                    CloseButtonText = LocalizationManager.GetString("Common_Close", "Kapat"),
                    DefaultButton = ContentDialogButton.Primary,
                    XamlRoot = this.Content.XamlRoot
                };

                // Opens the dashboard when the primary button is clicked. The dialog still closes
                // as usual, and launch errors are ignored.
                dialog.PrimaryButtonClick += async (s, e) =>
                {
                    try
                    {
                        await Windows.System.Launcher.LaunchUriAsync(new Uri(TorvoNex.Core.ApiConfig.HeartbeatServer + "/dashboard"));
                    }
                    catch { }
                };

                // WinUI allows only one open ContentDialog at a time. If another is already
                // showing, this call throws and the outer catch logs it.
                _ = await dialog.ShowAsync();
            }
            catch (Exception ex)
            {
                AppConsole.Error($"Error showing HWID mismatch dialog: {ex.Message}", "ERR ");
            }
        }

        private void SetLoadingState(bool isLoading)
        {
            // The busy flag follows the visual state, so the guard in PerformLoginAsync and the
            // disabled controls agree.
            _isLoggingIn = isLoading;

            // Locks the inputs and the language box during a request, so the values sent and the
            // UI language cannot change mid-call.
            LoginButton.IsEnabled = !isLoading;
            UsernameBox.IsEnabled = !isLoading;
            PasswordBox.IsEnabled = !isLoading;
            PasswordRevealButton.IsEnabled = !isLoading;
            RememberMeCheckBox.IsEnabled = !isLoading;
            LanguageComboBox.IsEnabled = !isLoading;

            if (isLoading)
            {
                // The button swaps its content for an active progress ring, and the else branch
                // swaps it back.
                LoginBtnContent.Visibility = Visibility.Collapsed;
                LoginProgressRing.Visibility = Visibility.Visible;
                LoginProgressRing.IsActive = true;
            }
            else
            {
                LoginProgressRing.IsActive = false;
                LoginProgressRing.Visibility = Visibility.Collapsed;
                LoginBtnContent.Visibility = Visibility.Visible;
            }
        }

        private void ShowError(string message)
        {
            LoginInfoBar.Message = message;
            LoginInfoBar.IsOpen = true;

            // Auto-scroll ScrollViewer down to make InfoBar visible
            try
            {
                // The scroll is queued with a 50 ms delay so the opened InfoBar is laid out and
                // counted in ScrollableHeight. It then scrolls to the bottom with animation.
                this.DispatcherQueue.TryEnqueue(async () =>
                {
                    await Task.Delay(50); // Wait for layout to expand
                    LoginScrollViewer?.ChangeView(null, LoginScrollViewer.ScrollableHeight, null, false);
                });
            }
            catch { }
        }
    }
}
