using System;
using System.Collections.Generic;
using System.Linq;

using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Messages;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Data;

/// <summary>
/// Everything matched about one fight against one NPC: the entity, every hit recorded against it and how the
/// encounter ended. Only <see cref="NpcHitHistory"/> moves a record to its closed state.
/// </summary>
public sealed class NpcHitRecord
{
    /// <summary>
    /// Locked on itself because Hits can be read without holding the history's lock.
    /// </summary>
    private readonly List<NpcHit> hits = [];

    /// <summary>
    /// Counters start at zero; NpcHitHistory adds the first hit right after construction.
    /// </summary>
    internal NpcHitRecord(NpcInitMessage npc, string name, short mapId, DateTime firstHitAt)
    {
        EntityId = npc.entityId.entityId;
        NpcId = npc.npcId;
        Name = name;
        MapId = mapId;
        FirstHitAt = firstHitAt;
        LastHitAt = firstHitAt;
        Npc = npc;
    }

    /// <summary>Gets the NPC's entity id, which keys this record.</summary>
    public long EntityId { get; }

    /// <summary>Gets the NPC class id.</summary>
    public short NpcId { get; }

    /// <summary>Gets the NPC's display name.</summary>
    public string Name { get; }

    /// <summary>Gets the id of the map the fight happened on.</summary>
    public short MapId { get; }

    /// <summary>Gets when the first hit was recorded.</summary>
    public DateTime FirstHitAt { get; }

    /// <summary>Gets when the most recent hit was recorded.</summary>
    public DateTime LastHitAt { get; private set; }

    /// <summary>Gets how many hits were recorded (kept independently of <see cref="Hits"/>, which is bounded).</summary>
    public int HitCount { get; private set; }

    /// <summary>Gets how many of those landed as criticals.</summary>
    public int CriticalHits { get; private set; }

    /// <summary>Gets the total hit-point damage across the fight.</summary>
    public long HitpointDamage { get; private set; }

    /// <summary>Gets the total voodoo damage across the fight.</summary>
    public long VoodooDamage { get; private set; }

    /// <summary>Gets how the fight ended, or <see cref="NpcFightOutcome.Ongoing"/> while it is still going on.</summary>
    public NpcFightOutcome Outcome { get; internal set; }

    /// <summary>Gets when the fight ended, or <c>null</c> while it is ongoing.</summary>
    public DateTime? EndedAt { get; internal set; }

    /// <summary>Gets whether the sinking was attributed to one of our own sinker hits.</summary>
    public bool SunkByUs { get; internal set; }

    /// <summary>Gets the NPC's most recently received data.</summary>
    public NpcInitMessage Npc { get; internal set; }

    /// <summary>Gets where the NPC was last seen when it left sight, or <c>null</c> if not known.</summary>
    public PositionStub LastSeenPosition { get; internal set; }

    /// <summary>Gets <c>true</c> while the fight is still open.</summary>
    public bool IsOpen => Outcome is NpcFightOutcome.Ongoing or NpcFightOutcome.Transformed;

    /// <summary>Gets a snapshot of the bounded buffer of hits recorded in this fight, oldest first.</summary>
    public IReadOnlyList<NpcHit> Hits
    {
        get
        {
            lock (hits)
            {
                // Copied under the lock so a reader never sees the list mid-change.
                return hits.ToList();
            }
        }
    }

    internal void AddHit(NpcHit value)
    {
        lock (hits)
        {
            // At capacity the oldest hit is dropped first. After 1,500 hits, Hits holds hits 501
            // to 1,500 while HitCount reads 1,500.
            if (hits.Count >= NpcHitHistory.MAX_HITS_PER_RECORD)
            {
                hits.RemoveAt(0);
            }

            hits.Add(value);
        }

        // These counters sit outside the hits lock; RecordHit calls AddHit under the history lock,
        // which keeps the updates in order.
        LastHitAt = value.At;
        HitCount++;

        if (value.Critical)
        {
            CriticalHits++;
        }

        // Totals include hits already dropped from the bounded buffer.
        HitpointDamage += value.Hitpoint;
        VoodooDamage += value.Voodoo;
    }
}
