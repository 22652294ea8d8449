using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using TorvoNex.App.Views;

namespace TorvoNex.App.Pages;

/// <summary>
/// The quests tab: the client's ClientQuestsView (issue 9), which re-reads QuestManager itself
/// while it is loaded. Kept out of the compile by the csproj's issue8 group until the quests view
/// compiles; without this file the partial call below is dropped and the tab is left out.
/// </summary>
public sealed partial class ClientDashboardView
{
    partial void AddQuestsTab()
    {
        var tab = new Grid { Visibility = Visibility.Collapsed };
        tab.Children.Add(new ClientQuestsView(_client));
        AddTab("Clients_TabQuests", "Görevler", tab, () => { });
    }
}
