using System.Collections.Concurrent;
using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Messages;
using TorvoNex.Seafight.Clients;
using TorvoNex.Seafight.Data;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Messages;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Managers;

/// <summary>
/// The player's quests as the server reports them, their markers, the requests about them
/// (accept, redeem, quit) and the saved quest automations with their switches. A request marks
/// its quest Pending until the server's reply; with no reply within ReplyTimeout it is marked
/// TimedOut instead.
/// </summary>
public class QuestManager : IHasConfigs, IListensPackets
{
    private readonly Client _client;
    private readonly object _sync = new();
    private readonly ConcurrentDictionary<int, QuestView> _quests = new();
    private readonly ConcurrentDictionary<(int questId, int? conditionId), QuestUpdateMarkerMessage> _markers = new();
    private readonly Dictionary<int, int> _requestSeq = [];
    private List<QuestAutomationEntry> _automations = [];
    private HashSet<int> _autoComplete = [];
    private bool _automationEnabled, _protectAgainstDeath, _preferNearestQuest;

    public QuestManager(Client client) => _client = client;

    /// <summary>How long a request waits for the server's reply before its quest is marked TimedOut.</summary>
    internal TimeSpan ReplyTimeout { get; set; } = TimeSpan.FromSeconds(15);

    public string Name => "Quests";

    /// <summary>The automations in execution order.</summary>
    public IReadOnlyList<QuestAutomationEntry> Automations
    {
        get { lock (_sync) return _automations.ToList(); }
    }

    public bool AutomationEnabled { get => _automationEnabled; set { _automationEnabled = value; Save(); } }
    public bool ProtectAgainstDeath { get => _protectAgainstDeath; set { _protectAgainstDeath = value; Save(); } }
    public bool PreferNearestQuest { get => _preferNearestQuest; set { _preferNearestQuest = value; Save(); } }

    public IReadOnlyList<QuestView> GetSnapshot() => _quests.Values.OrderBy(q => q.Id).ToList();

    /// <summary>The marker of a quest's condition, or with a null conditionId the quest-wide marker.</summary>
    public QuestUpdateMarkerMessage? GetMarker(int questId, int? conditionId)
        => _markers.GetValueOrDefault((questId, conditionId));

    /// <summary>
    /// The roles maps play in the running quests, by map name: giver and execution maps of enabled
    /// automations, and the marker and map-condition maps of active quests.
    /// </summary>
    public IReadOnlyDictionary<string, List<LocalizedText>> GetQuestMapLabels()
    {
        var labels = new Dictionary<string, List<LocalizedText>>(StringComparer.OrdinalIgnoreCase);
        void Add(string? map, string key, string fallback)
        {
            if (string.IsNullOrEmpty(map)) return;
            var list = labels.TryGetValue(map, out var l) ? l : labels[map] = [];
            if (!list.Any(t => t.Key == key)) list.Add(new LocalizedText(key, fallback));
        }

        foreach (QuestAutomationEntry a in Automations.Where(a => a.IsEnabled))
        {
            if (a.GiverMapMode == QuestGiverMapMode.Manual)
                Add(WorldMapDefinitions.GetStaticMapCell(a.TargetMapId)?.mapName, LocalizedStrings.QuestManager.State_MapRoleGiver, LocalizedStrings.QuestManager.Status_MapRoleGiver);
            if (a.ExecutionMapId is short exec)
                Add(WorldMapDefinitions.GetStaticMapCell(exec)?.mapName, LocalizedStrings.QuestManager.State_MapRoleExecution, LocalizedStrings.QuestManager.Status_MapRoleExecution);
        }

        foreach (QuestView q in _quests.Values.Where(q => q.State == QuestStates.Active))
        {
            foreach (var marker in _markers.Where(m => m.Key.questId == q.Id))
                Add(ResolveMapName(marker.Value.mapId), LocalizedStrings.QuestManager.State_MapRoleTarget, LocalizedStrings.QuestManager.Status_MapRoleTarget);
            foreach (QuestConditionStub c in q.Conditions)
                if (QuestMapConditionValues.Parse(c) is { } map)
                    Add(WorldMapDefinitions.GetStaticMapCell(map.MapId)?.mapName, LocalizedStrings.QuestManager.State_MapRoleTarget, LocalizedStrings.QuestManager.Status_MapRoleTarget);
        }

        return labels;
    }

    /// <summary>The name of a map given by id or by name; null when no map matches.</summary>
    public static string? ResolveMapName(string? mapId)
        => int.TryParse(mapId, out int id)
            ? WorldMapDefinitions.GetStaticMapCell(id)?.mapName
            : WorldMapDefinitions.GetStaticMapCell(mapId)?.mapName;

    public bool AcceptQuest(int questId) => Request(questId, new QuestAcceptRequest { questId = questId });

    public bool RedeemQuest(int questId) => Request(questId, new QuestRedeemRequest { questId = questId });

    /// <summary>Sends the quit request; false when nothing was sent.</summary>
    public bool QuitQuest(int questId) => Request(questId, new QuestQuitRequest { questId = questId });

    private bool Request<T>(int questId, T request) where T : BaseMessage, IMessage
    {
        int seq;
        // Sent under the lock, so a reply cannot be applied before the quest is marked Pending.
        lock (_sync)
        {
            if (!_client.Send(request))
                return false;

            seq = _requestSeq[questId] = _requestSeq.GetValueOrDefault(questId) + 1;
            if (_quests.TryGetValue(questId, out QuestView? view))
                (view.Pending, view.TimedOut) = (true, false);
        }

        _ = Task.Delay(ReplyTimeout).ContinueWith(_ =>
        {
            lock (_sync)
            {
                if (_requestSeq.GetValueOrDefault(questId) == seq && _quests.TryGetValue(questId, out QuestView? view) && view.Pending)
                    (view.Pending, view.TimedOut) = (false, true);
            }
        });
        return true;
    }

    /// <summary>Marks a quest to be redeemed automatically once done, and saves.</summary>
    public void SetAutoComplete(int questId, bool on)
    {
        lock (_sync)
        {
            if (on) _autoComplete.Add(questId);
            else _autoComplete.Remove(questId);
            if (_quests.TryGetValue(questId, out QuestView? view))
                view.AutoComplete = on;
        }
        Save();
    }

    public void AddAutomation(QuestAutomationEntry entry)
    {
        lock (_sync) _automations.Add(entry);
        Save();
    }

    /// <summary>Moves an automation by offset places; false past either end of the list.</summary>
    public bool MoveAutomation(string automationId, int offset)
    {
        lock (_sync)
        {
            int index = _automations.FindIndex(a => a.Id == automationId);
            int target = index + offset;
            if (index < 0 || target < 0 || target >= _automations.Count)
                return false;

            QuestAutomationEntry entry = _automations[index];
            _automations.RemoveAt(index);
            _automations.Insert(target, entry);
        }
        return Save();
    }

    /// <summary>Removes an automation with its NPC and map settings; the quest stays taken in the game.</summary>
    public bool RemoveAutomation(string automationId)
    {
        lock (_sync)
        {
            if (_automations.RemoveAll(a => a.Id == automationId) == 0)
                return false;
        }
        return Save();
    }

    public void MessageReceived(BaseMessage message)
    {
        lock (_sync)
        {
            switch (message)
            {
                case QuestListMessage list:
                    _quests.Clear();
                    foreach (QuestStub quest in list.quests)
                        Apply(quest);
                    break;
                case QuestUpdateMessage update:
                    Apply(update.quest);
                    break;
                case QuestUpdateMarkerMessage marker:
                    _markers[(marker.questId, marker.conditionId)] = marker;
                    break;
            }
        }
    }

    /// <summary>Stores the server's view of a quest; being a reply, it clears Pending and TimedOut.</summary>
    private void Apply(QuestStub quest)
    {
        _requestSeq.Remove(quest.id);
        _quests[quest.id] = new QuestView
        {
            Id = quest.id,
            State = quest.state,
            AutoComplete = _autoComplete.Contains(quest.id),
            Conditions = quest.conditions,
            FailConditions = quest.failConditions,
        };
    }

    public bool Save()
    {
        lock (_sync)
            return ManagerConfig.Save(_client, Name, new Config(_automations, _automationEnabled, _protectAgainstDeath, _preferNearestQuest, [.. _autoComplete]));
    }

    public bool Load()
    {
        if (!ManagerConfig.Load(_client, Name, out Config? config))
            return false;

        lock (_sync)
        {
            _automations = config!.Automations ?? [];
            (_automationEnabled, _protectAgainstDeath, _preferNearestQuest) = (config.AutomationEnabled, config.ProtectAgainstDeath, config.PreferNearestQuest);
            _autoComplete = [.. config.AutoComplete ?? []];
        }
        return true;
    }

    private sealed record Config(List<QuestAutomationEntry>? Automations, bool AutomationEnabled, bool ProtectAgainstDeath, bool PreferNearestQuest, List<int>? AutoComplete);
}
