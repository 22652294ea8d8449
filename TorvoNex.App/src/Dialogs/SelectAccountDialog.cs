using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using TorvoNex.App.Managers;
using TorvoNex.App.Pages;
using TorvoNex.Core.Data;
using TorvoNex.Core.Services;

namespace TorvoNex.App.Dialogs
{
    /// <summary>
    /// Lets the user pick one of the saved accounts (Accounts.json) to start. SelectedAccount is the
    /// picked account's name, or null when the dialog was cancelled.
    /// </summary>
    public sealed class SelectAccountDialog : ContentDialog
    {
        private readonly ListView _list = new() { SelectionMode = ListViewSelectionMode.Single, MaxHeight = 320 };

        public string? SelectedAccount { get; private set; }

        public SelectAccountDialog()
        {
            string[] names = [];
            try
            {
                if (File.Exists(AccountsPage.AccountConfigPath))
                    names = JsonSerializer.Deserialize<AccountInfo[]>(ConfigFile.ReadAllText(AccountsPage.AccountConfigPath, Encoding.UTF8))?.Select(a => a.Name).ToArray() ?? [];
            }
            catch (Exception ex)
            {
                AppConsole.Warn(ex, $"Accounts could not be read: {ex.Message}", "SelectAccountDialog");
            }

            Title = LocalizationManager.GetString("SelectAccount_Title", "Hesap Seç");
            _list.ItemsSource = names;
            Content = names.Length > 0
                ? _list
                : new TextBlock { Text = LocalizationManager.GetString("SelectAccount_Empty", "Kayıtlı hesap yok. Hesapları 'Hesapları Yönet' ile ekleyin."), TextWrapping = TextWrapping.Wrap };
            PrimaryButtonText = LocalizationManager.GetString("Accounts_StartButton", "İstemciyi Başlat");
            CloseButtonText = LocalizationManager.GetString("Common_Cancel", "İptal");
            DefaultButton = ContentDialogButton.Primary;
            IsPrimaryButtonEnabled = false;
            _list.SelectionChanged += (s, e) => IsPrimaryButtonEnabled = _list.SelectedItem is not null;
            PrimaryButtonClick += (s, e) => SelectedAccount = _list.SelectedItem as string;
        }
    }
}
