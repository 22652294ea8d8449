using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using TorvoNex.App.Managers;
using TorvoNex.Core.Data;
using TorvoNex.Core.Services;

namespace TorvoNex.App.Dialogs
{
    /// <summary>
    /// Offers a found update. Its primary button downloads the package and starts the updater
    /// (AppUpdateService.PrepareAndLaunchUpdaterAsync), which waits for this process; the app then ends
    /// through App.Terminate.
    /// </summary>
    public sealed class UpdateAvailableDialog : ContentDialog
    {
        private readonly AppUpdateInfo _info;
        private readonly ProgressBar _progressBar = new() { Minimum = 0, Maximum = 100, Visibility = Visibility.Collapsed };
        private readonly TextBlock _statusText = new() { TextWrapping = TextWrapping.Wrap };

        public UpdateAvailableDialog(AppUpdateInfo info)
        {
            _info = info;
            Title = LocalizationManager.GetString("Update_AvailableTitle", "Güncelleme Mevcut");
            _statusText.Text = string.Format(LocalizationManager.GetString("Update_AvailableDesc", "Yeni bir sürüm mevcut: v{1} (şu anki sürüm v{0}). Şimdi güncellemek ister misiniz?"), info.CurrentVersion, info.LatestVersion);
            var panel = new StackPanel { Spacing = 12 };
            panel.Children.Add(_statusText);
            panel.Children.Add(_progressBar);
            Content = panel;
            PrimaryButtonText = LocalizationManager.GetString("Update_Install", "Şimdi Güncelle");
            CloseButtonText = LocalizationManager.GetString("Common_Close", "Kapat");
            DefaultButton = ContentDialogButton.Primary;
            PrimaryButtonClick += OnPrimaryButtonClick;
        }

        private async void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // The dialog stays open while the package downloads.
            args.Cancel = true;
            IsPrimaryButtonEnabled = false;
            _progressBar.Visibility = Visibility.Visible;
            _statusText.Text = LocalizationManager.GetString("Update_Downloading", "Güncelleme indiriliyor...");

            var progress = new Progress<double>(p => _progressBar.Value = p);
            var launched = await AppUpdateService.Instance.PrepareAndLaunchUpdaterAsync(_info, progress: progress);
            if (launched)
            {
                App.Terminate(0);
                return;
            }

            _progressBar.Visibility = Visibility.Collapsed;
            _statusText.Text = LocalizationManager.GetString("Update_Failed", "Güncelleme başlatılamadı. Lütfen daha sonra tekrar deneyin.");
            IsPrimaryButtonEnabled = true;
        }
    }
}
