/*
 * Builds and shows a modal dialog for importing guilds from diplomacy snapshots into a guild list.
 * The user picks which roles to take, whether to store tags or IDs, whether to clear the list
 * first, and whether to act on one client or on every started client. A local function rewrites
 * each snapshot's ListText from the current control state. The primary-button handler turns the
 * checkboxes into a role set and hands it to ImportDiplomacyGuildSnapshotsForClient for each
 * chosen client. A failure or an import that changes nothing cancels the click, so the dialog
 * stays open, and every outcome is reported through LogOverlayService.
 */
using TorvoNex.App.Helpers;
using TorvoNex.App.Managers;
using TorvoNex.App.Services;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Windows.System;
using Windows.UI;
using ScannerModule = TorvoNex.Core.Services.Scanner;

namespace TorvoNex.App.Pages
{
    public sealed partial class ClientDashboardView : Grid
    {
        /// <summary>
        /// targetList is the shared collection that the clear and import helpers change, and
        /// onSaved is passed on to the save helpers. isCorner only picks which role checkboxes
        /// start out checked. The task completes once the dialog is closed.
        /// </summary>
        private async Task ImportDiplomacyGuildsAsync(ICollection<(int Recnum, string Name)> targetList, Action onSaved, bool isCorner)
        {
            var panel = new StackPanel { Spacing = 14, Width = 380 };
            panel.Children.Add(new TextBlock
            {
                Text = LocalizationManager.GetString("Guilds_ImportDialogDesc", "Listeye aktarılacak lonca diplomasi renklerini seçin:"),
                TextWrapping = TextWrapping.Wrap,
                FontSize = 13,
                Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"]
            });

            var formatBorder = new Border
            {
                Background = (Brush)Application.Current.Resources["LayerOnAcrylicFillColorDefaultBrush"],
                BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12)
            };
            var formatPanel = new StackPanel { Spacing = 8 };

            var formatRadio = new RadioButtons
            {
                Header = LocalizationManager.GetString("Guilds_ImportFormat", "Listeye eklenecek değer"),
                MaxColumns = 2,
                SelectedIndex = 0
            };
            formatRadio.Items.Add(LocalizationManager.GetString("Guilds_ImportFormatTag", "Filo Etiketi"));
            formatRadio.Items.Add(LocalizationManager.GetString("Guilds_ImportFormatId", "Filo ID"));
            // Inserting at index 0 puts the format choice above the description text, which was
            // added first, so the order is format radio, description, role box, then options.
            panel.Children.Insert(0, formatRadio);

            // With isCorner true, only the peace box starts checked. With false, the war box and
            // both custom group boxes start checked and peace does not. Neutral starts unchecked
            // either way.
            var peaceCheckBox = new CheckBox { Content = LocalizationManager.GetString("Guilds_DiplomacyImportPeace", "Barışçıl"), IsChecked = isCorner };
            var warCheckBox = new CheckBox { Content = LocalizationManager.GetString("Guilds_DiplomacyImportWar", "Savaşçı"), IsChecked = !isCorner };
            var custom1CheckBox = new CheckBox { Content = "Custom Group 1", IsChecked = !isCorner };
            var custom2CheckBox = new CheckBox { Content = "Custom Group 2", IsChecked = !isCorner };
            var neutralCheckBox = new CheckBox { Content = LocalizationManager.GetString("Map_Guild_Neutral", "Nötr"), IsChecked = false };

            // Reads the controls each time it runs and writes the resulting text back onto the
            // snapshots from ClientManager. Nothing is shown or returned here.
            void updateDiplomacyListItems()
            {
                var diplomacyGuilds = global::TorvoNex.App.Managers.ClientManager.Instance.GetDiplomacyGuildSnapshots();
                bool tags = formatRadio.SelectedIndex == 0;
                // Each key is searched for as a substring of a snapshot's role. The "Peaceful"
                // entry follows the format radio. The other entries follow their checkbox and fall
                // back to another label when that box is unchecked.
                var labels = new Dictionary<string, string>
                {
                    ["Peaceful"] = tags ? LocalizationManager.GetString("Guilds_ImportFormatTag", "Filo Etiketi") : LocalizationManager.GetString("Guilds_ImportFormatId", "Filo ID"),
                    ["Aggressor"] = peaceCheckBox.IsChecked == true ? LocalizationManager.GetString("Guilds_DiplomacyImportPeace", "Barışçıl") : LocalizationManager.GetString("Guilds_DiplomacyImportCorners", "Koşucu"),
                    ["AggressorStrong"] = peaceCheckBox.IsChecked == true ? LocalizationManager.GetString("Guilds_DiplomacyImportPeace", "Barışçıl") : LocalizationManager.GetString("Guilds_DiplomacyImportCorners", "Koşucu"),
                    ["WarStateSimple"] = warCheckBox.IsChecked == true ? LocalizationManager.GetString("Guilds_DiplomacyImportWar", "Savaşçı") : LocalizationManager.GetString("Guilds_DiplomacyImportAvoid", "Kaçınan"),
                    ["WarStateStrong"] = warCheckBox.IsChecked == true ? LocalizationManager.GetString("Guilds_DiplomacyImportWar", "Savaşçı") : LocalizationManager.GetString("Guilds_DiplomacyImportAvoid", "Kaçınan"),
                    ["StateCustom1"] = custom1CheckBox.IsChecked == true ? "Custom Group 1" : LocalizationManager.GetString("Guilds_DiplomacyImportAvoid", "Kaçınan"),
                    ["StateCustom2"] = custom2CheckBox.IsChecked == true ? "Custom Group 2" : LocalizationManager.GetString("Guilds_DiplomacyImportAvoid", "Kaçınan"),
                    ["Neutral"] = neutralCheckBox.IsChecked == true ? LocalizationManager.GetString("Guilds_DiplomacyImportPeace", "Barışçıl") : LocalizationManager.GetString("Guilds_DiplomacyImportCorners", "Koşucu")
                };
                foreach (var snapshot in diplomacyGuilds)
                {
                    string role = snapshot.Role;
                    // The first key found while enumerating that occurs anywhere in the role wins.
                    // For example, "warstatestrong" fails every earlier key and matches
                    // "WarStateStrong". A role that contains no key keeps its raw text.
                    foreach (var key in labels.Keys)
                    {
                        if (role.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            role = labels[key];
                            break;
                        }
                    }

                    // A blank client name or "?" leaves just the label. Otherwise a client "Main"
                    // whose role matched with the war box checked gets "Main - " followed by the
                    // war label.
                    snapshot.ListText = string.IsNullOrWhiteSpace(snapshot.ClientName) || snapshot.ClientName == "?"
                        ? role
                        : $"{snapshot.ClientName} - {role}";
                }
            }
            // Runs once so ListText is filled before the dialog opens, and again whenever the
            // format selection changes.
            updateDiplomacyListItems();
            formatRadio.SelectionChanged += (_, _) => updateDiplomacyListItems();
            formatPanel.Children.Add(peaceCheckBox);
            formatPanel.Children.Add(warCheckBox);
            formatPanel.Children.Add(custom1CheckBox);
            formatPanel.Children.Add(custom2CheckBox);
            formatPanel.Children.Add(neutralCheckBox);
            formatBorder.Child = formatPanel;
            panel.Children.Add(formatBorder);

            var optionsPanel = new StackPanel { Spacing = 8, Margin = new Thickness(0, 4, 0, 0) };
            var clearExistingCheckBox = new CheckBox { Content = LocalizationManager.GetString("Guilds_ClearExistingFirst", "Aktarmadan önce mevcut listeyi temizle"), IsChecked = true };
            var applyToAllClientsCheckBox = new CheckBox
            {
                Content = LocalizationManager.GetString("Guilds_ApplyToAllClients", "Tüm aktif istemcilere uygula (Global)"),
                IsChecked = false
            };

            optionsPanel.Children.Add(clearExistingCheckBox);
            optionsPanel.Children.Add(applyToAllClientsCheckBox);
            panel.Children.Add(optionsPanel);

            var dialog = new ContentDialog
            {
                Title = LocalizationManager.GetString("Guilds_ImportDialogTitle", "Diplomasiden Loncaları Aktar"),
                Content = panel,
                PrimaryButtonText = LocalizationManager.GetString("Common_Import", "Aktar"),
                CloseButtonText = LocalizationManager.GetString("Common_Cancel", "İptal"),
                DefaultButton = ContentDialogButton.Primary,
                XamlRoot = this.XamlRoot
            };

            // Runs while the dialog is still open. Setting args.Cancel keeps it open, so the user
            // can change the choices and try again.
            dialog.PrimaryButtonClick += (_, args) =>
            {
                bool applyToAllClients = applyToAllClientsCheckBox.IsChecked == true;
                var client = GetActiveClient();
                var persistence = GetClientPersistence();
                // Global mode can go on without an active client or persistence, but single-client
                // mode needs both, and the later null-forgiving uses rely on this check.
                if (!applyToAllClients && (client == null || persistence == null))
                {
                    LogOverlayService.WarningMessage(LocalizationManager.GetString("Log_SafetyAddFailed", "Option add failed: selected client is unavailable"), "system", "Guilds");
                    args.Cancel = true;
                    return;
                }

                bool useTags = formatRadio.SelectedIndex == 0;
                var allowedRoles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Role names are compared case-insensitively against snapshot roles. The peace box
                // also brings in the aggressor roles.
                if (peaceCheckBox.IsChecked == true)
                {
                    allowedRoles.Add("peaceful");
                    allowedRoles.Add("aggressor");
                    allowedRoles.Add("aggressorstrong");
                }
                // Neutral is added only through its own checkbox, while the peace box above also
                // brings in the aggressor roles.
                if (neutralCheckBox.IsChecked == true)
                    allowedRoles.Add("neutral");
                if (warCheckBox.IsChecked == true)
                {
                    allowedRoles.Add("warstatesimple");
                    allowedRoles.Add("warstatestrong");
                }
                if (custom1CheckBox.IsChecked == true)
                    allowedRoles.Add("statecustom1");
                if (custom2CheckBox.IsChecked == true)
                    allowedRoles.Add("statecustom2");

                // changed becomes true after any clear or import. changedClientCount counts only
                // clients that received at least one imported guild.
                int changedClientCount = 0;
                bool changed = false;
                if (applyToAllClients)
                {
                    if (clearExistingCheckBox.IsChecked == true)
                    {
                        // Clearing happens before any import, so the guilds imported below land in
                        // an emptied list.
                        ClientManager.Instance.ClearGuildImportsForActiveClients(targetList);
                        // Saved here, since the imports below save only when they add a guild.
                        if (persistence != null) GuildImportApplier.SaveList(persistence, targetList, onSaved);
                        changed = true;
                    }

                    // For example, with three started clients of which two import something,
                    // changedClientCount ends at 2.
                    foreach (var targetClient in ClientManager.Instance.GetStartedClients())
                    {
                        int importedCount = ImportDiplomacyGuildSnapshotsForClient(targetClient, targetList, allowedRoles, useTags);
                        if (importedCount > 0)
                        {
                            changed = true;
                            changedClientCount++;
                        }
                    }

                    // The scanner's safety cache is invalidated in this global branch, and only
                    // when a clear or an import happened.
                    if (changed)
                        ScannerModule.Instance.InvalidateSafetyCache();
                }
                else
                {
                    if (clearExistingCheckBox.IsChecked == true)
                    {
                        // An empty or whitespace result means the clear worked. Any other text is
                        // shown as a warning and the dialog stays open.
                        var clearError = GuildImportApplier.ClearImports(client!, persistence!, onSaved);
                        if (!string.IsNullOrWhiteSpace(clearError))
                        {
                            LogOverlayService.WarningMessage(clearError, "system", "Guilds");
                            args.Cancel = true;
                            return;
                        }
                        changed = true;
                    }

                    // Saving happens only when at least one guild was imported. A clear with
                    // nothing imported still counts as a change but saves nothing here.
                    int importedCount = ImportDiplomacyGuildSnapshotsForClient(client!, targetList, allowedRoles, useTags);
                    if (importedCount > 0)
                    {
                        var saveError = GuildImportApplier.SaveList(persistence!, targetList, onSaved);
                        if (!string.IsNullOrWhiteSpace(saveError))
                        {
                            LogOverlayService.WarningMessage(saveError, "system", "Guilds");
                            args.Cancel = true;
                            return;
                        }
                        changed = true;
                        changedClientCount = 1;
                    }
                }

                // Reached when nothing was cleared and no client imported anything. The info
                // message is shown and the dialog stays open.
                if (!changed)
                {
                    LogOverlayService.InfoMessage(LocalizationManager.GetString("Guilds_DiplomacyImportEmposo", "Seçilen ayarlar için client'larda diplomasi bilgisi bulunamadı."), "system", "Guilds");
                    args.Cancel = true;
                    return;
                }

                // The second value is the count from GetLastGuildImportApplyCount, or 0 when no
                // client imported anything. So a clear with no matches reports 0 clients and 0
                // guilds.
                string addedText = string.Format(
                    LocalizationManager.GetString("Guilds_DiplomacyImportAddedGlobal", "{0} client için {1} eşleşen filo aktarıldı."),
                    changedClientCount,
                    changedClientCount > 0 ? GetLastGuildImportApplyCount() : 0);
                LogOverlayService.SuccessMessage(addedText, "system", "Guilds");
            };

            // The click handler has finished its clearing, importing and saving before the dialog
            // closes and this await returns.
            await dialog.ShowAsync();
        }

    }
}
