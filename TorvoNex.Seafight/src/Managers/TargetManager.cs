/*
 * Holds the NPC target list and saves or loads it through ManagerConfig under the name "Targets",
 * using the client it was built with.
 */
using TorvoNex.Core.Interfaces;
using TorvoNex.Seafight.Clients;

namespace TorvoNex.Seafight.Managers;

/// <summary>
/// The NPC targets with their torpedo loadouts, saved per account.
/// </summary>
public class TargetManager : IHasConfigs
{
    private readonly Client _client;

    public TargetManager(Client client) => _client = client;

    public string Name => "Targets";

    public List<NpcTargetEntry> Targets { get; private set; } = [];

    public bool Save() => ManagerConfig.Save(_client, Name, Targets);

    public bool Load()
    {
        // A failed load returns false and leaves the current Targets as they were.
        if (!ManagerConfig.Load(_client, Name, out List<NpcTargetEntry>? targets))
            return false;

        Targets = targets!;
        return true;
    }
}
