using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using TorvoNex.App.Views;

namespace TorvoNex.App.Pages;

/// <summary>
/// The quests tab: the client's ClientQuestsView, which re-reads QuestManager itself while it is
/// loaded.
/// </summary>
public sealed partial class ClientDashboardView
{
    private void AddQuestsTab()
    {
        var tab = new Grid { Visibility = Visibility.Collapsed };
        tab.Children.Add(new ClientQuestsView(_client));
        AddTab("Clients_TabQuests", "Görevler", tab, () => { });
    }
}
