/*
 * Moves the automation tied to the selected quest by an offset in the quest manager's order, then
 * refreshes and keeps the selection visible.
 */
using TorvoNex.Seafight.Data;
using TorvoNex.App.Helpers;
using System.Linq;
using TorvoNex.Seafight.Clients;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics;

namespace TorvoNex.App.Views;

public sealed partial class ClientQuestsView : Grid
{
    private void MoveSelectedAutomation(int offset)
    {
        if (SelectedId is not int id) return;
        var entry = _client.QuestManager.Automations.FirstOrDefault(a => a.QuestId == id);
        // Returns without refreshing when the selected quest has no automation or MoveAutomation
        // returns false.
        if (entry == null || !_client.QuestManager.MoveAutomation(entry.Id, offset)) return;
        Refresh();
        // Scrolls after Refresh so the selected item stays in view at its new position.
        if (_list.SelectedItem != null) _list.ScrollIntoView(_list.SelectedItem);
    }
}
