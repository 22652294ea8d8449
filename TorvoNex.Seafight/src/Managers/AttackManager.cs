using System.Collections.Concurrent;
using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Messages;
using TorvoNex.Seafight.Clients;
using TorvoNex.Seafight.Data;
using TorvoNex.Seafight.Messages;

namespace TorvoNex.Seafight.Managers;

/// <summary>
/// The player's fights against NPCs: every hit of the player's ship on a known NPC goes into
/// NpcHitHistory and into DealtDamage, and an NPC's removal concludes its fight.
/// </summary>
public class AttackManager : IListensPackets
{
    /// <summary>After this many hits the average is folded into a single hit.</summary>
    private const long FoldHits = 1000;

    private readonly Client _client;
    private readonly object _sync = new();
    private readonly ConcurrentDictionary<long, NpcInitMessage> _npcs = new();
    private long _hits, _total;
    private long? _presetId;

    public AttackManager(Client client) => _client = client;

    public NpcHitHistory NpcHitHistory { get; } = new();

    /// <summary>True while a fight the player's ship took part in is still open.</summary>
    public bool IsAttacking => NpcHitHistory.OpenFights().Count > 0;

    /// <summary>Open torpedo slots of the player's ship.</summary>
    public int TorpedoSlotCount { get; private set; }

    /// <summary>
    /// Hits, total damage (hit points and voodoo together) and damage per hit with the active
    /// preset; reset when the preset changes.
    /// </summary>
    public (long hits, long total, double average) DealtDamage
    {
        get { lock (_sync) return (_hits, _total, _hits > 0 ? (double)_total / _hits : 0); }
    }

    public void MessageReceived(BaseMessage message)
    {
        switch (message)
        {
            case UserInitMessage user:
                TorpedoSlotCount = user.torpedoSlots;
                ResetOnPresetChange();
                break;
            case PlayerStatusMessage:
                ResetOnPresetChange();
                break;
            case NpcInitMessage npc:
                _npcs[npc.entityId.entityId] = npc;
                NpcHitHistory.OnSeen(npc);
                break;
            case DisplayHitMessage hit when hit.attackerId.entityId == _client.PlayerData.EntityId
                                         && _npcs.TryGetValue(hit.targetId.entityId, out NpcInitMessage? target):
                short mapId = _client.MoveManager.CurrentMap?.mapId ?? (short)_client.PlayerData.MapId;
                NpcHitHistory.RecordHit(target, _client.TranslationManager.GetNpcTranslation(target.npcId), mapId, hit, bySentry: false);
                AddDamage((hit.damage?.hitpoint ?? 0) + (hit.damage?.voodoo ?? 0));
                break;
            case RemoveEntityMessage removed:
                _npcs.TryRemove(removed.entityId.entityId, out NpcInitMessage? last);
                NpcHitHistory.OnRemoved(removed.entityId.entityId, last!, removed.animation,
                    removed.sinkerId.entityId == _client.PlayerData.EntityId);
                break;
        }
    }

    private void AddDamage(long damage)
    {
        lock (_sync)
        {
            _hits++;
            _total += damage;
            if (_hits >= FoldHits)
                (_total, _hits) = ((long)Math.Round((double)_total / _hits), 1);
        }
    }

    private void ResetOnPresetChange()
    {
        lock (_sync)
        {
            long? preset = _client.PlayerData.ActivePreset?.presetId;
            if (preset != _presetId)
                (_presetId, _hits, _total) = (preset, 0, 0);
        }
    }
}
