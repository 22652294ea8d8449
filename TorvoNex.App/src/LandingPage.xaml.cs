using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using TorvoNex.App.Managers;

namespace TorvoNex.App
{
    /// <summary>
    /// The main window, opened after login (App.m_landingWindow, also App.m_mainWindow): a
    /// NavigationView over ContentFrame reaching every page, and the host of the log overlay.
    /// Pages are kept once built, since they hold WebView2s and event subscriptions.
    /// </summary>
    public sealed partial class LandingPage : Window
    {
        public LandingPage()
        {
            InitializeComponent();
            AppWindow.Resize(new Windows.Graphics.SizeInt32(1280, 820));
            WindowManager.Center(this);
            ExtendsContentIntoTitleBar = true;
            SetTitleBar(AppTitleBar);
            SettingsManager.ApplyThemeAndBackdrop(this);

            try
            {
                string iconPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "app.ico");
                if (System.IO.File.Exists(iconPath)) AppWindow.SetIcon(iconPath);
            }
            catch { }

            LocalizationManager.LanguageChanged += (s, e) => UpdateLocalization();
            UpdateLocalization();
            InitializeMinimizeBehavior();

            Closed += (s, e) => App.Terminate(0);
            MainNavigationView.SelectedItem = NavClients;
        }

        private void UpdateLocalization()
        {
            NavAccounts.Content = LocalizationManager.GetString("Nav_Accounts", "Hesaplar");
            NavClients.Content = LocalizationManager.GetString("Nav_Clients", "İstemciler");
            NavBrowser.Content = LocalizationManager.GetString("Nav_Browser", "Tarayıcı");
            NavDictionary.Content = LocalizationManager.GetString("Nav_Dictionary", "Sözlük");
            NavPacketMonitor.Content = LocalizationManager.GetString("Nav_PacketMonitor", "Paket İzleyici");
        }

        private void MainNavigationView_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
        {
            // Each menu item's Tag is its page's type name.
            var pageType = args.IsSettingsSelected ? typeof(Pages.SettingsPage) : Type.GetType((string)((NavigationViewItem)args.SelectedItem).Tag);
            if (ContentFrame.CurrentSourcePageType != pageType)
                ContentFrame.Navigate(pageType);
        }

        private void ContentFrame_Navigated(object sender, NavigationEventArgs e)
        {
            // Kept for the next visit, whether it comes from the menu or from another page.
            if (e.Content is Page page)
                page.NavigationCacheMode = NavigationCacheMode.Required;

            // Pages navigate each other too: keep the menu on the page shown.
            var item = e.SourcePageType == typeof(Pages.SettingsPage)
                ? MainNavigationView.SettingsItem
                : MainNavigationView.MenuItems.OfType<NavigationViewItem>().FirstOrDefault(i => (i.Tag as string) == e.SourcePageType.FullName);
            if (item != null && MainNavigationView.SelectedItem != item)
                MainNavigationView.SelectedItem = item;
        }

        /// <summary>Shows a message over the window for a few seconds (LogOverlayService).</summary>
        internal void ShowLogOverlay(InfoBarSeverity severity, string message)
        {
            DispatcherQueue.TryEnqueue(async () =>
            {
                var bar = new InfoBar { Severity = severity, Message = message, IsOpen = true };
                bar.Closed += (s, e) => LogOverlayHost.Children.Remove(bar);
                LogOverlayHost.Children.Add(bar);
                while (LogOverlayHost.Children.Count > 4)
                    LogOverlayHost.Children.RemoveAt(0);
                await Task.Delay(5000);
                LogOverlayHost.Children.Remove(bar);
            });
        }
    }
}
