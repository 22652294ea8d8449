using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Messages;
using TorvoNex.Core.Services;
using TorvoNex.Seafight.Clients;
using TorvoNex.Seafight.Data;
using TorvoNex.Seafight.Messages;
using TorvoNex.Seafight.Messages.Custom;

namespace TorvoNex.Seafight.Managers;

/// <summary>
/// The ship's map: the current map, the maps it may roam (AllowedMaps), a preset per map, and
/// routes across maps. A planned route (ActivePath) is followed step by step: sail to the step's
/// edge, jump once the ship is there, and on arrival at the target map switch to its preset.
/// </summary>
public class MoveManager : IHasConfigs, IListensPackets
{
    private readonly Client _client;
    private readonly object _sync = new();
    private Dictionary<string, long> _mapPresets = new(StringComparer.OrdinalIgnoreCase);
    private HashSet<string> _allowedMaps = new(StringComparer.OrdinalIgnoreCase);
    private int _stepIndex;
    private bool _jumpSent;

    public MoveManager(Client client) => _client = client;

    public string Name => "Move";

    /// <summary>The map the ship last entered; null before the first map.</summary>
    public MapInitMessage? CurrentMap { get; private set; }

    public MapPathResult? ActivePath { get; private set; }

    public bool IsNavigatingPath { get; private set; }

    public IReadOnlyCollection<string> AllowedMaps
    {
        get { lock (_sync) return _allowedMaps.ToList(); }
    }

    public bool IsMapAllowed(string mapName)
    {
        lock (_sync) return _allowedMaps.Contains(mapName);
    }

    /// <summary>Allows or denies a map and saves the selection.</summary>
    public void SetMapAllowed(string mapName, bool allowed)
    {
        lock (_sync)
        {
            if (allowed) _allowedMaps.Add(mapName);
            else _allowedMaps.Remove(mapName);
        }
        Save();
    }

    public string? GetCurrentMapName() => CurrentMap is { } map ? GetMapName(map.mapId) : null;

    public string? GetMapName(int id) => WorldMapDefinitions.GetStaticMapCell(id)?.mapName;

    public int? GetMapId(string name) => WorldMapDefinitions.GetStaticMapCell(name)?.mapId;

    /// <summary>The map's cell by id when the id is known, otherwise by name.</summary>
    public MapCellDataMessage? GetMapCellData(string name, short id)
        => (id > 0 ? WorldMapDefinitions.GetStaticMapCell(id) : null) ?? WorldMapDefinitions.GetStaticMapCell(name);

    public int? GetMapMinLevel(string name, short id) => GetMapCellData(name, id)?.minLevel;

    public long? GetMapPreset(string mapName)
    {
        lock (_sync) return _mapPresets.TryGetValue(mapName, out long id) ? id : null;
    }

    /// <summary>Stores the preset to switch to on arriving at the map (null clears it) and saves.</summary>
    public void SetMapPreset(string mapName, long? presetId)
    {
        lock (_sync)
        {
            if (presetId is long id) _mapPresets[mapName] = id;
            else _mapPresets.Remove(mapName);
        }
        Save();
    }

    public void ClearMapPreset(string mapName) => SetMapPreset(mapName, null);

    /// <summary>
    /// Plans a route from the current map to the target and makes it the ActivePath; a running
    /// navigation stops. Only allowed maps the player can enter (level and required items) are
    /// used.
    /// </summary>
    public MapPathResult PlanPath(string targetMap)
    {
        string? from = GetCurrentMapName() ?? CurrentMap?.description?.Trim();
        int level = _client.PlayerData.UserInitInfo?.level ?? 0;
        MapPathResult path = MapPathfinder.FindPath(from!, targetMap,
            name => IsMapAllowed(name) && WorldMapDefinitions.IsMapAccessible(name, level, _client.Inventory));
        lock (_sync)
        {
            IsNavigatingPath = false;
            ActivePath = path;
        }
        return path;
    }

    /// <summary>Starts following ActivePath; false when there is no successful route.</summary>
    public bool StartNavigation()
    {
        lock (_sync)
        {
            if (ActivePath is not { Success: true })
                return false;

            _stepIndex = 0;
            IsNavigatingPath = true;
            NextStep();
            return true;
        }
    }

    public void StopNavigation()
    {
        lock (_sync) IsNavigatingPath = false;
    }

    public void MessageReceived(BaseMessage message)
    {
        lock (_sync)
        {
            if (message is MapInitMessage map)
            {
                CurrentMap = map;
                if (!IsNavigatingPath)
                    return;

                if (!IsOn(ActivePath!.Steps[_stepIndex].ToMap))
                {
                    AppConsole.Warn($"Entered map {map.mapId} off the route; navigation stopped.", Name);
                    IsNavigatingPath = false;
                    return;
                }

                _stepIndex++;
                NextStep();
            }
            else if (message is PlayerStatusMessage status && IsNavigatingPath && !_jumpSent)
            {
                MapPathStep step = ActivePath!.Steps[_stepIndex];
                if (status.position.x == step.TargetEdgeCoordinates.X && status.position.y == step.TargetEdgeCoordinates.Y
                    && IsOn(step.FromMap))
                {
                    _jumpSent = _client.Send(new JumpRequest());
                }
            }
        }
    }

    /// <summary>Sails to the next step's edge, or at the end of the route applies the target's preset.</summary>
    private void NextStep()
    {
        _jumpSent = false;
        List<MapPathStep> steps = ActivePath!.Steps;
        if (_stepIndex < steps.Count)
        {
            var (x, y) = steps[_stepIndex].TargetEdgeCoordinates;
            _client.Send(new MoveRequest { x = x, y = y });
            return;
        }

        IsNavigatingPath = false;
        if (GetMapPreset(ActivePath.PathEntries[^1].Name) is long presetId)
            _client.Send(new ChangePresetRequest { presetId = presetId });
    }

    /// <summary>
    /// Whether the current map is the entry: by id when the entry has a static cell (any id listed
    /// under its name), otherwise by the map's description, which carries its name.
    /// </summary>
    private bool IsOn(WorldMapEntry entry)
        => CurrentMap is { } map && (WorldMapDefinitions.GetStaticMapCell(entry.Name) is not null
            ? string.Equals(WorldMapDefinitions.GetStaticMapCell(map.mapId)?.mapName, entry.Name.Trim(), StringComparison.OrdinalIgnoreCase)
            : string.Equals(map.description.Trim(), entry.Name, StringComparison.OrdinalIgnoreCase));

    public bool Save()
    {
        lock (_sync)
            return ManagerConfig.Save(_client, Name, new Config(new(_mapPresets), [.. _allowedMaps]));
    }

    public bool Load()
    {
        if (!ManagerConfig.Load(_client, Name, out Config? config))
            return false;

        lock (_sync)
        {
            _mapPresets = new(config!.MapPresets ?? [], StringComparer.OrdinalIgnoreCase);
            _allowedMaps = new(config.AllowedMaps ?? [], StringComparer.OrdinalIgnoreCase);
        }
        return true;
    }

    private sealed record Config(Dictionary<string, long>? MapPresets, List<string>? AllowedMaps);
}
