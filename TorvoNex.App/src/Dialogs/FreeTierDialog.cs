using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using TorvoNex.App.Managers;
using TorvoNex.Core.Services;

namespace TorvoNex.App.Dialogs
{
    /// <summary>
    /// Shown when ClientManager.AddClient refuses a client: the licence allows no more clients
    /// (LicenseService.MaxClients; the free tier allows LicenseService.FreeTierMaxClients).
    /// </summary>
    public sealed class FreeTierDialog : ContentDialog
    {
        public FreeTierDialog()
        {
            Title = LocalizationManager.GetString("FreeTier_Title", "İstemci Sınırına Ulaşıldı");
            Content = new TextBlock
            {
                Text = string.Format(LocalizationManager.GetString("FreeTier_ClientLimitText", "Lisansınız aynı anda en fazla {0} istemciye izin veriyor. Ücretsiz sürüm {1} istemci ile sınırlıdır; yeni bir istemci başlatmak için önce çalışan bir istemciyi kapatın."),
                    LicenseService.Instance.MaxClients, LicenseService.FreeTierMaxClients),
                TextWrapping = TextWrapping.Wrap
            };
            CloseButtonText = LocalizationManager.GetString("Common_Close", "Kapat");
            DefaultButton = ContentDialogButton.Close;
        }

        public static async Task ShowClientLimitAsync(XamlRoot xamlRoot)
        {
            await new FreeTierDialog { XamlRoot = xamlRoot }.ShowAsync();
        }
    }
}
