/*
 * Backs a settings page that mirrors the shared SettingsManager.Current object into combo boxes
 * and toggle switches, and writes each user change straight back. Page_Loaded copies the stored
 * values into the controls and sets all visible text through UpdateLocalization. Only then does it
 * raise the _isInitialized flag that every selection and toggle handler checks, so the control
 * assignments made while loading are not saved as user edits. Each change handler stores the new
 * value and calls SettingsManager.Save, and some also call SettingsManager.Apply. A separate
 * button runs an asynchronous update check and reports the outcome in an info bar or a dialog.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using TorvoNex.App.Managers;
using TorvoNex.App.Dialogs;
using TorvoNex.Core.Services;
using TorvoNex.Core.Data;

namespace TorvoNex.App.Pages
{
    public sealed partial class SettingsPage : Page
    {
        /// <summary>
        /// Stays false until Page_Loaded has filled every control. While it is false, the selection
        /// and toggle handlers return at once, because assigning SelectedItem, SelectedIndex or
        /// IsOn in code raises the same events as a user action.
        /// </summary>
        private bool _isInitialized;

        public SettingsPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Fills the controls from SettingsManager.Current before any handler may react. The order
        /// matters: _isInitialized is raised only as the last step, after every value and text has
        /// been assigned.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Bind available languages to ComboBox
            LanguageComboBox.ItemsSource = LocalizationManager.AvailableLanguages;

            // Load current settings
            var currentLang = LocalizationManager.AvailableLanguages.FirstOrDefault(l => l.Code == SettingsManager.Current.Language) ?? LocalizationManager.AvailableLanguages.FirstOrDefault();
            // Picks the language whose Code equals the saved one, or else the first available
            // language. With an empty list the result is null and no item is selected.
            LanguageComboBox.SelectedItem = currentLang;

            // Theme and backdrop are stored as raw positions in the combo boxes' item order, so
            // reordering the XAML items changes what a saved index means.
            ThemeComboBox.SelectedIndex = SettingsManager.Current.ThemeIndex;
            BackdropComboBox.SelectedIndex = SettingsManager.Current.BackdropIndex;
            
            // Maps the stored string to an item position. Any other string, including null, falls
            // to the discard arm and selects index 0, the Ask item; for example, "Tray" selects
            // index 1.
            MinimizeBehaviorComboBox.SelectedIndex = SettingsManager.Current.MinimizeBehavior switch
            {
                "Ask" => 0,
                "Tray" => 1,
                "Taskbar" => 2,
                _ => 0
            };

            HideClientProcessToggle.IsOn = SettingsManager.Current.HideClientProcessAtStart;
            AutoLoginToggle.IsOn = SettingsManager.Current.AutoLoginEnabled;
            CleanseBrowserToggle.IsOn = SettingsManager.Current.CleanseBrowser;
            UseAppLanguageInGameToggle.IsOn = SettingsManager.Current.UseAppLanguageInGame;
            CloseClientOnDisconnectToggle.IsOn = SettingsManager.Current.CloseClientOnDisconnect;
            DevToolsToggle.IsOn = SettingsManager.Current.DevToolsEnabled;
            PacketSnifferToggle.IsOn = SettingsManager.Current.PacketSnifferEnabled;
            DiscordRpcToggle.IsOn = SettingsManager.Current.DiscordRpcEnabled;

            // Only the four listed counts map to items. A stored value such as 750 shows the 1000
            // item (index 1), yet Current.MaxPackets keeps 750 until the user picks another entry.
            MaxPacketsComboBox.SelectedIndex = SettingsManager.Current.MaxPackets switch
            {
                500 => 0,
                1000 => 1,
                2000 => 2,
                5000 => 3,
                _ => 1
            };

            // Hide advanced cards
            DevToolsCard.Visibility = Visibility.Collapsed;
            // These controls are collapsed on every load regardless of the stored values, while
            // their toggles above still receive the saved DevTools and packet sniffer states.
            OpenAppFolderButton.Visibility = Visibility.Collapsed;
            PacketSnifferCount.Visibility = Visibility.Collapsed;
            PacketSnifferCard.Visibility = Visibility.Collapsed;
            NetworkSectionTitle.Visibility = Visibility.Collapsed;

            // Labels and item captions are written after the selections are set. Changing an
            // item's Content does not change which item is selected, so no change event follows.
            UpdateLocalization();
            _isInitialized = true;
        }

        /// <summary>
        /// Writes every visible string of the page, passing LocalizationManager a resource key and
        /// a Turkish literal for each. It runs on load and again after a language change, so a new
        /// control must get its text here to follow the selected language.
        /// </summary>
        private void UpdateLocalization()
        {
            SettingsHeaderTitle.Text = LocalizationManager.GetString("Settings_Title", "Ayarlar");
            SettingsHeaderSubTitle.Text = LocalizationManager.GetString("Settings_SubTitle", "Uygulama görünümünü, davranışını ve paket izleme seçeneklerini özelleştirin");

            LanguageSectionTitle.Text = LocalizationManager.GetString("Settings_LanguageSection", "Dil / Language");
            LanguageLabelText.Text = LocalizationManager.GetString("Settings_LanguageLabel", "Arayüz Dili / Language");
            LanguageDescText.Text = LocalizationManager.GetString("Settings_LanguageDesc", "Uygulama genelinde görüntülenecek dili seçin");

            ThemeSectionTitle.Text = LocalizationManager.GetString("Settings_ThemeSection", "Görünüm ve Tema");
            ThemeLabelText.Text = LocalizationManager.GetString("Settings_ThemeLabel", "Uygulama Teması");
            ThemeDescText.Text = LocalizationManager.GetString("Settings_ThemeDesc", "Uygulama genelinde görüntülenecek renk temasını seçin");
            ThemeItemSystem.Content = LocalizationManager.GetString("Settings_ThemeSystem", "Sistem Ayarlarını Kullan");
            ThemeItemLight.Content = LocalizationManager.GetString("Settings_ThemeLight", "Açık Tema");
            ThemeItemDark.Content = LocalizationManager.GetString("Settings_ThemeDark", "Koyu Tema");

            BackdropLabelText.Text = LocalizationManager.GetString("Settings_BackdropLabel", "Pencere Arka Plan Efekti");
            BackdropDescText.Text = LocalizationManager.GetString("Settings_BackdropDesc", "Ana pencere için saydam arka plan efektini seçin");
            BackdropItemMicaAlt.Content = LocalizationManager.GetString("Settings_BackdropMicaAlt", "Mica (Alt)");
            BackdropItemMicaMain.Content = LocalizationManager.GetString("Settings_BackdropMicaMain", "Mica (Ana)");
            BackdropItemAcrylic.Content = LocalizationManager.GetString("Settings_BackdropAcrylic", "Masaüstü Akrilik");
            BackdropItemNone.Content = LocalizationManager.GetString("Settings_BackdropNone", "Yok (Düz Renk)");

            MinimizeBehaviorLabelText.Text = LocalizationManager.GetString("Settings_Minimize_Title", "Simge Durumuna Küçültme Davranışı");
            MinimizeBehaviorDescText.Text = LocalizationManager.GetString("Settings_Minimize_Desc", "Pencere küçültüldüğünde nereye küçültüleceğini belirleyin");
            MinimizeItemAsk.Content = LocalizationManager.GetString("Settings_Minimize_Ask", "Her Zaman Sor");
            MinimizeItemTray.Content = LocalizationManager.GetString("Settings_Minimize_Tray", "Sistem Tepsisi (Bildirim Alanı)");
            MinimizeItemTaskbar.Content = LocalizationManager.GetString("Settings_Minimize_Taskbar", "Görev Çubuğu");

            ClientSectionTitle.Text = LocalizationManager.GetString("Settings_ClientSection", "İstemciler ve Tarayıcı");

            HideClientProcessLabelText.Text = LocalizationManager.GetString("Settings_HideClientProcessLabel", "İstemci Penceresini Başlangıçta Gizle");
            HideClientProcessDescText.Text = LocalizationManager.GetString("Settings_HideClientProcessDesc", "İstemci oyunu başlatıldığında harici Seafight penceresini gizler");
            // The same Common_Off and Common_On pair is reapplied to the off and on captions of
            // each toggle switch below.
            HideClientProcessToggle.OffContent = LocalizationManager.GetString("Common_Off", "Kapalı");
            HideClientProcessToggle.OnContent = LocalizationManager.GetString("Common_On", "Açık");

            AutoLoginLabelText.Text = LocalizationManager.GetString("Settings_AutoLoginLabel", "Otomatik Giriş");
            AutoLoginDescText.Text = LocalizationManager.GetString("Settings_AutoLoginDesc", "Captcha soruluyorsa bunu devre dışı bırakın");
            AutoLoginToggle.OffContent = LocalizationManager.GetString("Common_Off", "Kapalı");
            AutoLoginToggle.OnContent = LocalizationManager.GetString("Common_On", "Açık");

            CleanseBrowserLabelText.Text = LocalizationManager.GetString("Settings_CleanseBrowserLabel", "Tarayıcı Sayfası Otomatik Temizleme");
            CleanseBrowserDescText.Text = LocalizationManager.GetString("Settings_CleanseBrowserDesc", "Başlatıldığında WebView içindeki oyun arayüz elemanlarını otomatik olarak temizler");
            CleanseBrowserToggle.OffContent = LocalizationManager.GetString("Common_Off", "Kapalı");
            CleanseBrowserToggle.OnContent = LocalizationManager.GetString("Common_On", "Açık");

            UseAppLanguageInGameLabelText.Text = LocalizationManager.GetString("Settings_UseAppLanguageInGameLabel", "Oyun İçinde Arayüz Dilini Kullan");
            UseAppLanguageInGameDescText.Text = LocalizationManager.GetString("Settings_UseAppLanguageInGameDesc", "Oyunu uygulamanın arayüz dilinde başlatır. Kapalıyken hesabın kendi oyun dili korunur");
            UseAppLanguageInGameToggle.OffContent = LocalizationManager.GetString("Common_Off", "Kapalı");
            UseAppLanguageInGameToggle.OnContent = LocalizationManager.GetString("Common_On", "Açık");

            CloseClientOnDisconnectLabelText.Text = LocalizationManager.GetString("Settings_CloseClientOnDisconnectLabel", "Disconnect Olunca Client Kapat");
            CloseClientOnDisconnectDescText.Text = LocalizationManager.GetString("Settings_CloseClientOnDisconnectDesc", "Sunucudan bağlantı kesme mesajı geldiğinde istemciyi, tarayıcı ve istemci sayfasıyla birlikte otomatik kapatır");
            CloseClientOnDisconnectToggle.OffContent = LocalizationManager.GetString("Common_Off", "Kapalı");
            CloseClientOnDisconnectToggle.OnContent = LocalizationManager.GetString("Common_On", "Açık");

            DevToolsLabelText.Text = LocalizationManager.GetString("Settings_DevToolsLabel", "Tarayıcı DevTools Sağ Tık Menüsü");
            DevToolsDescText.Text = LocalizationManager.GetString("Settings_DevToolsDesc", "Sağ tık ile tarayıcı öge inceleyicisinin (DevTools) açılmasına izin verin");
            DevToolsToggle.OffContent = LocalizationManager.GetString("Common_Off", "Kapalı");
            DevToolsToggle.OnContent = LocalizationManager.GetString("Common_On", "Açık");

            DiscordRpcLabelText.Text = LocalizationManager.GetString("Settings_DiscordRpcLabel", "Discord Durumu (RPC)");
            DiscordRpcDescText.Text = LocalizationManager.GetString("Settings_DiscordRpcDesc", "Discord üzerinde oyun içi etkinliğinizi gösterir");
            DiscordRpcToggle.OffContent = LocalizationManager.GetString("Common_Off", "Kapalı");
            DiscordRpcToggle.OnContent = LocalizationManager.GetString("Common_On", "Açık");

            NetworkSectionTitle.Text = LocalizationManager.GetString("Settings_NetworkSection", "Paket İzleyici ve Ağ");

            PacketSnifferLabelText.Text = LocalizationManager.GetString("Settings_PacketSnifferLabel", "Dahili Paket Yakalayıcı");
            PacketSnifferDescText.Text = LocalizationManager.GetString("Settings_PacketSnifferDesc", "Oyun ağ paketlerini (WebSocket & HTTP) dinler ve kaydeder");
            PacketSnifferToggle.OffContent = LocalizationManager.GetString("Common_Off", "Kapalı");
            PacketSnifferToggle.OnContent = LocalizationManager.GetString("Common_On", "Açık");

            MaxPacketsLabelText.Text = LocalizationManager.GetString("Settings_MaxPacketsLabel", "Maksimum Kaydedilen Paket Sayısı");
            MaxPacketsDescText.Text = LocalizationManager.GetString("Settings_MaxPacketsDesc", "Paket İzleyici bellek kaydında tutulacak maksimum paket sayısı");
            
            // The item caption is itself a localized format. With "{0:N0}", string.Format groups
            // digits by the current culture; under an English culture, 5000 becomes "5,000 Paket".
            string maxPktFormat = LocalizationManager.GetString("Settings_MaxPacketsItem", "{0:N0} Paket");
            MaxPacketsItem500.Content = string.Format(maxPktFormat, 500);
            MaxPacketsItem1000.Content = string.Format(maxPktFormat, 1000);
            MaxPacketsItem2000.Content = string.Format(maxPktFormat, 2000);
            MaxPacketsItem5000.Content = string.Format(maxPktFormat, 5000);

            AboutSectionTitle.Text = LocalizationManager.GetString("Settings_AboutSection", "Hakkında");
            AboutAppTitleText.Text = LocalizationManager.GetString("Settings_AboutAppTitle", "TorvoNex Uygulaması");
            
            // The version line is rebuilt on each call, so its prefix is relabelled along with
            // everything else after a language switch.
            var currentVer = AppUpdateService.GetCurrentVersion();
            AboutAppVersionText.Text = LocalizationManager.GetString("Settings_Version", "Sürüm") + " " + currentVer + " (.NET 10 / WinUI 3)";
            
            AboutAppDescText.Text = LocalizationManager.GetString("Settings_AboutAppDesc", "TorvoNex, çoklu hesap yönetimi için tasarlanmış otomatik istemci altyapısı ve paket izleme platformudur.");
            CheckUpdatesBtnText.Text = LocalizationManager.GetString("Settings_CheckUpdates", "Güncellemeleri Denetle");
            OpenAppFolderBtnText.Text = LocalizationManager.GetString("Settings_OpenFolder", "Uygulama Klasörünü Aç");
        }

        /// <summary>
        /// Unlike the other handlers, this one re-runs UpdateLocalization, so the whole page is
        /// relabelled in the newly chosen language without reloading. A null selection, or one that
        /// is not a LanguageItem, is ignored.
        /// </summary>
        private void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isInitialized) return;

            if (LanguageComboBox.SelectedItem is LanguageItem selected)
            {
                SettingsManager.Current.Language = selected.Code;
                SettingsManager.Save();
                SettingsManager.Apply();
                UpdateLocalization();
            }
        }

        /// <summary>
        /// SelectedIndex is stored as is; when nothing is selected it is -1, and that value would
        /// be applied and saved as well.
        /// </summary>
        private void ThemeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isInitialized) return;

            SettingsManager.Current.ThemeIndex = ThemeComboBox.SelectedIndex;
            SettingsManager.Apply();
            SettingsManager.Save();
        }

        private void BackdropComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isInitialized) return;

            SettingsManager.Current.BackdropIndex = BackdropComboBox.SelectedIndex;
            SettingsManager.Apply();
            SettingsManager.Save();
        }

        /// <summary>
        /// Inverse of the mapping in Page_Loaded, so the two switches must list the same strings in
        /// the same order. Only Save is called here, with no Apply.
        /// </summary>
        private void MinimizeBehaviorComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isInitialized) return;

            SettingsManager.Current.MinimizeBehavior = MinimizeBehaviorComboBox.SelectedIndex switch
            {
                0 => "Ask",
                1 => "Tray",
                2 => "Taskbar",
                _ => "Ask"
            };
            SettingsManager.Save();
        }

        /// <summary>
        /// This handler and the next five only copy IsOn into the settings and save; none of them
        /// calls Apply.
        /// </summary>
        private void HideClientProcessToggle_Toggled(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;

            SettingsManager.Current.HideClientProcessAtStart = HideClientProcessToggle.IsOn;
            SettingsManager.Save();
        }

        private void AutoLoginToggle_Toggled(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;

            SettingsManager.Current.AutoLoginEnabled = AutoLoginToggle.IsOn;
            SettingsManager.Save();
        }

        private void CleanseBrowserToggle_Toggled(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;

            SettingsManager.Current.CleanseBrowser = CleanseBrowserToggle.IsOn;
            SettingsManager.Save();
        }

        private void UseAppLanguageInGameToggle_Toggled(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;

            SettingsManager.Current.UseAppLanguageInGame = UseAppLanguageInGameToggle.IsOn;
            SettingsManager.Save();
        }

        private void CloseClientOnDisconnectToggle_Toggled(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;

            SettingsManager.Current.CloseClientOnDisconnect = CloseClientOnDisconnectToggle.IsOn;
            SettingsManager.Save();
        }

        private void DevToolsToggle_Toggled(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;

            SettingsManager.Current.DevToolsEnabled = DevToolsToggle.IsOn;
            SettingsManager.Save();
        }

        /// <summary>
        /// This toggle and the packet sniffer toggle call Apply before Save, in the same order as
        /// the theme and backdrop handlers.
        /// </summary>
        private void DiscordRpcToggle_Toggled(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;

            SettingsManager.Current.DiscordRpcEnabled = DiscordRpcToggle.IsOn;
            SettingsManager.Apply();
            SettingsManager.Save();
        }

        private void PacketSnifferToggle_Toggled(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;

            SettingsManager.Current.PacketSnifferEnabled = PacketSnifferToggle.IsOn;
            SettingsManager.Apply();
            SettingsManager.Save();
        }

        /// <summary>
        /// Index 3 stores 5000. An index of -1 or any other unlisted index stores 1000, matching
        /// the fallback used when loading.
        /// </summary>
        private void MaxPacketsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isInitialized) return;

            SettingsManager.Current.MaxPackets = MaxPacketsComboBox.SelectedIndex switch
            {
                0 => 500,
                1 => 1000,
                2 => 2000,
                3 => 5000,
                _ => 1000
            };
            SettingsManager.Apply();
            SettingsManager.Save();
        }

        /// <summary>
        /// The button is disabled for the whole check and re-enabled in finally. A second click
        /// therefore cannot start an overlapping check, whether the check finds an update, finds
        /// none or throws.
        /// </summary>
        private async void CheckUpdatesButton_Click(object sender, RoutedEventArgs e)
        {
            CheckUpdatesButton.IsEnabled = false;
            UpdateInfoBar.IsOpen = true;
            UpdateInfoBar.Severity = InfoBarSeverity.Informational;
            UpdateInfoBar.Title = LocalizationManager.GetString("Update_Checking", "Güncellemeler Denetleniyor...");
            UpdateInfoBar.Message = LocalizationManager.GetString("Update_CheckingDesc", "Lütfen bekleyin, en son sürüm bilgisi alınıyor.");
            // Clears any action button left over from an earlier result before the new check
            // starts.
            UpdateInfoBar.ActionButton = null;

            try
            {
                // The await resumes on the UI context it started from, so the info bar and dialog
                // changes after it run on the UI thread.
                var info = await AppUpdateService.Instance.CheckForUpdatesAsync();

                if (info.IsUpdateAvailable)
                {
                    // The bar is closed because the dialog takes over reporting an available
                    // update.
                    UpdateInfoBar.IsOpen = false;
                    // The dialog gets the page's XamlRoot so that it is shown in this page's
                    // window, which WinUI 3 requires for content dialogs.
                    var dialog = new UpdateAvailableDialog(info)
                    {
                        XamlRoot = this.XamlRoot
                    };
                    // The dialog result is discarded. The handler waits only for the dialog to
                    // close, so the button stays disabled until then.
                    _ = await dialog.ShowAsync();
                }
                else
                {
                    UpdateInfoBar.Severity = InfoBarSeverity.Informational;
                    UpdateInfoBar.Title = LocalizationManager.GetString("Update_UpToDateTitle", "TorvoNex Güncel");
                    // The localized format receives info.CurrentVersion; for a version 1.2.0 the
                    // message contains "(v1.2.0)".
                    UpdateInfoBar.Message = string.Format(LocalizationManager.GetString("Update_UpToDateDesc", "En son sürümü (v{0}) kullanıyorsunuz."), info.CurrentVersion);
                    UpdateInfoBar.ActionButton = null;
                }
            }
            catch (Exception ex)
            {
                UpdateInfoBar.Severity = InfoBarSeverity.Error;
                UpdateInfoBar.Title = LocalizationManager.GetString("Update_ErrorTitle", "Güncelleme Hatası");
                // The exception message is shown unchanged and is not passed through
                // LocalizationManager.
                UpdateInfoBar.Message = ex.Message;
                UpdateInfoBar.ActionButton = null;
            }
            finally
            {
                CheckUpdatesButton.IsEnabled = true;
            }
        }

        private void OpenAppFolderButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // BaseDirectory is the directory the application was loaded from.
                var folder = AppDomain.CurrentDomain.BaseDirectory;
                // UseShellExecute must be true for a folder path, because otherwise .NET tries to
                // run the path as an executable instead of opening it in the shell. Any exception
                // from the launch is ignored by the empty catch.
                Process.Start(new ProcessStartInfo { FileName = folder, UseShellExecute = true, Verb = "open" });
            }
            catch { }
        }
    }
}
