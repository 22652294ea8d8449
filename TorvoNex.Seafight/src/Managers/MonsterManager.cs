using TorvoNex.Core.Interfaces;
using TorvoNex.Seafight.Clients;

namespace TorvoNex.Seafight.Managers;

/// <summary>
/// The monster hunter's switch and its targets, saved per account. The hunting itself is not part
/// of this library.
/// </summary>
public class MonsterManager : IHasConfigs
{
    private readonly Client _client;

    public MonsterManager(Client client) => _client = client;

    public string Name => "Monsters";

    public bool IsActive { get; set; }

    public List<MonsterTargetEntry> Targets { get; private set; } = [];

    public bool Save() => ManagerConfig.Save(_client, Name, new Config(IsActive, Targets));

    public bool Load()
    {
        if (!ManagerConfig.Load(_client, Name, out Config? config))
            return false;

        (IsActive, Targets) = (config!.IsActive, config.Targets ?? []);
        return true;
    }

    private sealed record Config(bool IsActive, List<MonsterTargetEntry>? Targets);
}
