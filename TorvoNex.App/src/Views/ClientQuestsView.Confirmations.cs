/*
 * Shows confirmation dialogs for quitting a quest and for removing a quest's automation entry,
 * both acting on the client's quest manager. Each handler refuses to start while any of the three
 * dialog flags is set or the view has no XamlRoot. Otherwise it sets its own flag and shows a
 * ContentDialog whose default button is cancel, and acts only on the primary button. Failures go
 * to the feedback bar, and a finally block clears the flag and calls Refresh even on cancel or
 * error.
 */
using TorvoNex.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TorvoNex.Seafight.Clients;
using TorvoNex.Seafight.Data;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Managers;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.App.Views;

/// <summary>
/// Client quests + quest automation.
/// </summary>
public sealed partial class ClientQuestsView : Grid
{
    private readonly ObservableCollection<QuestListItem> _display = new();
    private List<QuestAutomationEntry> _automations = new();
    private bool _updating;
    /// <summary>
    /// Both confirm handlers check these three flags together, so a second confirmation cannot
    /// start while one is pending.
    /// </summary>
    private bool _quitDialogOpen;
    private bool _acceptDialogOpen;
    private bool _removeDialogOpen;

    public ClientQuestsView(Client client)
    {
        _client = client;
        // A single star-sized row lets the built content fill the grid's full height.
        RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        Children.Add(BuildContent());
    }

    private async void ConfirmQuit(int id)
    {
        // This return happens before the flag is set, so the finally block does not run and
        // nothing is refreshed.
        if (_quitDialogOpen || _acceptDialogOpen || _removeDialogOpen || XamlRoot == null)
        {
            return;
        }

        _quitDialogOpen = true;
        try
        {
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = L("Quests_Quit_Title", "Görevi bırak?"),
                Content = Lf("Quests_Quit_Content", "{0} (#{1}) görevini bırakmak istiyor musunuz? Görev ilerlemeniz kaybolabilir.",
                    new object[] { Translate(id, "Headline", Lf("Quests_QuestName", "Görev #{0}", new object[] { id })), id }),
                PrimaryButtonText = L("Quests_Quit_Confirm", "Görevi bırak"),
                CloseButtonText = L("Quests_Cancel", "Vazgeç"),
                DefaultButton = ContentDialogButton.Close
            };

            // Close is the default button, so pressing Enter or dismissing the dialog cancels;
            // only a Primary result quits the quest.
            if (await dialog.ShowAsync() == ContentDialogResult.Primary)
            {
                Run(() => _client.QuestManager.QuitQuest(id));
            }
        }
        catch (Exception ex)
        {
            _feedback.Severity = InfoBarSeverity.Error;
            _feedback.Message = Lf("Quests_Feedback_Failed", "İşlem başarısız: {0}", new object[] { ex.Message });
            _feedback.IsOpen = true;
        }
        finally
        {
            _quitDialogOpen = false;
            Refresh();
        }
    }

    private async void ConfirmRemoveAutomation(int questId)
    {
        if (_removeDialogOpen || _quitDialogOpen || _acceptDialogOpen || XamlRoot == null)
        {
            return;
        }

        // The entry is found by quest id, but removal later uses the automation's own Id. With no
        // matching entry there is nothing to confirm.
        var automation = _client.QuestManager.Automations.FirstOrDefault(a => a.QuestId == questId);
        if (automation == null)
        {
            return;
        }

        _removeDialogOpen = true;
        // The button is re-enabled in the finally block on every path past this point, including
        // cancel and exceptions.
        _removeAutomation.IsEnabled = false;
        try
        {
            // The generic numbered label is used only when the stored automation name is null or
            // empty; either way it is passed to Translate with the quest id.
            string name = Translate(questId, "Headline",
                string.IsNullOrEmpty(automation.QuestName)
                    ? Lf("Quests_QuestName", "Görev #{0}", new object[] { questId })
                    : automation.QuestName);

            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = L("Quests_Remove_Title", "Otomasyondan kaldır?"),
                Content = Lf("Quests_Remove_Content", "{0} (#{1}) otomasyon listesinden kaldırılacak ve kayıtlı NPC/harita ayarları silinecek. Görev oyunda alınmışsa bırakılmaz.",
                    new object[] { name, questId }),
                PrimaryButtonText = L("Quests_Remove_Confirm", "Kaldır"),
                CloseButtonText = L("Quests_Cancel", "Vazgeç"),
                DefaultButton = ContentDialogButton.Close
            };

            if (await dialog.ShowAsync() != ContentDialogResult.Primary)
            {
                // Returning here still runs the finally block, which clears the flag, re-enables
                // the button and refreshes.
                return;
            }

            _client.QuestManager.RemoveAutomation(automation.Id);
            _feedback.Severity = InfoBarSeverity.Informational;
            _feedback.Message = Lf("Quests_Feedback_Removed", "{0} otomasyondan kaldırıldı.", new object[] { name });
            _feedback.IsOpen = true;
        }
        catch (Exception ex)
        {
            _feedback.Severity = InfoBarSeverity.Error;
            _feedback.Message = Lf("Quests_Feedback_Failed", "İşlem başarısız: {0}", new object[] { ex.Message });
            _feedback.IsOpen = true;
        }
        finally
        {
            _removeDialogOpen = false;
            _removeAutomation.IsEnabled = true;
            Refresh();
        }
    }
}
