using System;
using System.Collections.Generic;
using System.Linq;

using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Messages;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Data;

/// <summary>
/// Bounded, thread-safe rolling history of fights against NPCs, keyed by the individual NPC entity, so a
/// removal can be matched to the exact fight it concludes.
/// </summary>
public sealed class NpcHitHistory
{
    /// <summary>
    /// Maximum number of distinct NPCs kept; the oldest <b>closed</b> record is dropped first, so an NPC still
    /// being fought is never evicted.
    /// </summary>
    public const int MAX_RECORDS = 200;

    /// <summary>Maximum number of individual hits retained per record; older ones fall out of <see cref="NpcHitRecord.Hits"/>.</summary>
    public const int MAX_HITS_PER_RECORD = 1000;


    /// <summary>
    /// Guards records and fightsByEntity together; every public member takes it, so the two
    /// collections always change as one.
    /// </summary>
    private readonly object sync = new object();

    private readonly List<NpcHitRecord> records = [];

    /// <summary>
    /// Sunk, transformed and abandoned records leave this map, so a later hit on the same id opens
    /// a fresh record. Out-of-sight records stay mapped so OnSeen can reopen them, until evicted.
    /// </summary>
    private readonly Dictionary<long, NpcHitRecord> fightsByEntity = [];

    /// <summary>Gets every retained record, oldest first. Returns a snapshot safe to enumerate while fights continue.</summary>
    public IReadOnlyList<NpcHitRecord> Records
    {
        get
        {
            lock (sync)
            {
                // Only the list is copied; the records in it are the live objects and keep
                // changing.
                return records.ToList();
            }
        }
    }

    /// <summary>
    /// Records a hit against an NPC, opening its fight if this is the first one.
    /// </summary>
    public NpcHitRecord RecordHit(NpcInitMessage npc, string name, short mapId, DisplayHitMessage hit, bool bySentry)
    {
        // Read before the lock, so FirstHitAt and the first hit's time share one value that
        // reflects the call, not lock contention.
        DateTime now = DateTime.UtcNow;

        lock (sync)
        {
            long entityId = npc.entityId.entityId;

            if (!fightsByEntity.TryGetValue(entityId, out NpcHitRecord record))
            {
                record = new NpcHitRecord(npc, name, mapId, now);
                fightsByEntity[entityId] = record;
                records.Add(record);

                // Runs only when a record is added, the only point where the count can grow.
                Evict();
            }

            // Keeps the latest NPC data so OnRemoved can judge a sinking from current hit points.
            record.Npc = npc;
            // A hit without damage data adds zero to both totals.
            record.AddHit(new NpcHit(
                now,
                hit.damage?.hitpoint ?? 0L,
                hit.damage?.voodoo ?? 0L,
                hit.criticalHit,
                hit.effect,
                hit.animationId,
                bySentry));

            return record;
        }
    }

    /// <summary>Gets the open record for an NPC entity id, or <c>null</c> when no fight is recorded against it.</summary>
    public NpcHitRecord OpenFight(long entityId)
    {
        lock (sync)
        {
            return fightsByEntity.GetValueOrDefault(entityId);
        }
    }

    /// <summary>Gets every fight that is still open, oldest engagement first.</summary>
    public IReadOnlyList<NpcHitRecord> OpenFights()
    {
        lock (sync)
        {
            return records.Where(r => r.IsOpen).ToList();
        }
    }

    /// <summary>An NPC is on screen, so any fight recorded against it is (back) open.</summary>
    public void OnSeen(NpcInitMessage npc)
    {
        lock (sync)
        {
            if (!fightsByEntity.TryGetValue(npc.entityId.entityId, out NpcHitRecord record))
            {
                return;
            }

            record.Npc = npc;
            record.Outcome = NpcFightOutcome.Ongoing;
            record.EndedAt = null;
        }
    }

    /// <summary>An NPC was removed from sight, so its fight concludes here with a classified outcome.</summary>
    public void OnRemoved(long entityId, NpcInitMessage npc, RemoveAnimationTypes animation, bool bySinker)
    {
        lock (sync)
        {
            if (!fightsByEntity.TryGetValue(entityId, out NpcHitRecord record))
            {
                return;
            }

            if (npc is not null)
            {
                record.Npc = npc;
            }

            record.EndedAt = DateTime.UtcNow;

            // An explosion counts as a sinking, as do last known hit points of zero or below. A
            // null point, or one that is not a ShipPointStub, never counts.
            bool sunk = animation == RemoveAnimationTypes.EXPLODE
                || record.Npc.pointCurrent is ShipPointStub p && p.hitpoint <= 0;

            if (sunk)
            {
                record.Outcome = NpcFightOutcome.Sunk;
                record.SunkByUs = bySinker;
                fightsByEntity.Remove(entityId);
                return;
            }

            // Transformed still counts as open in IsOpen, but after leaving the map only
            // OpenFights lists it; OpenFight no longer finds it.
            if (animation == RemoveAnimationTypes.TRANSFORM)
            {
                record.Outcome = NpcFightOutcome.Transformed;
                fightsByEntity.Remove(entityId);
                return;
            }

            //The NPC left sight: remember the last waypoint of its route, or its position when it has none.
            record.Outcome = NpcFightOutcome.OutOfSight;
            List<PositionStub> route = record.Npc.route;
            PositionStub last = route is { Count: > 0 } ? route[^1] : record.Npc.position;
            // Copied into a new stub so later updates to the NPC data cannot move it. Null when
            // there is neither a route nor a position.
            record.LastSeenPosition = last is not null ? new PositionStub(last.x, last.y) : null;
        }
    }

    /// <summary>Closes a fight that can no longer be followed, without inventing a sinking.</summary>
    public void Abandon(NpcHitRecord record)
    {
        lock (sync)
        {
            // A closed record keeps its outcome, so a sinking is never overwritten.
            if (!record.IsOpen)
            {
                return;
            }

            record.Outcome = NpcFightOutcome.Abandoned;
            // Keeps an earlier end time, such as the moment a transform was seen.
            record.EndedAt ??= DateTime.UtcNow;

            // Removing an id that is already gone, as after a transform, does nothing.
            fightsByEntity.Remove(record.EntityId);
        }
    }

    /// <summary>Closes every fight still tracked.</summary>
    public void AbandonAll()
    {
        lock (sync)
        {
            DateTime now = DateTime.UtcNow;

            // Out-of-sight records are still mapped, and transformed ones are open though no
            // longer mapped, so both are abandoned too and keep their original end time.
            foreach (NpcHitRecord record in fightsByEntity.Values.Union(records.Where(r => r.IsOpen)))
            {
                record.Outcome = NpcFightOutcome.Abandoned;
                record.EndedAt ??= now;
            }

            // Cleared after the loop because changing a dictionary while enumerating it throws.
            fightsByEntity.Clear();
        }
    }

    /// <summary>Drops the oldest closed records until the history is back within <see cref="MAX_RECORDS"/>.</summary>
    private void Evict()
    {
        // With 203 records, excess is 3 and the three oldest closed records go.
        int excess = records.Count - MAX_RECORDS;

        if (excess <= 0)
        {
            return;
        }

        // Open records are skipped, so with too few closed ones the history stays above
        // MAX_RECORDS. The HashSet keeps each lookup during RemoveAll constant time.
        HashSet<NpcHitRecord> doomed = records.Where(r => !r.IsOpen).Take(excess).ToHashSet();
        records.RemoveAll(doomed.Contains);

        // An evicted out-of-sight record leaves the map too; a newer fight mapped under its id stays.
        foreach (NpcHitRecord record in doomed.Where(r => fightsByEntity.GetValueOrDefault(r.EntityId) == r))
        {
            fightsByEntity.Remove(record.EntityId);
        }
    }
}
