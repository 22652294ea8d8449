/*
 * Tests NpcHitHistory, which keeps one NpcHitRecord per NPC entity id. RecordHit opens or extends
 * a record and keeps running totals. OnRemoved closes a record with an outcome chosen from the
 * removal animation and the NPC's remaining hit points. OnSeen reopens a fight that only left
 * sight, and Abandon and AbandonAll close fights still open. Closed records are evicted once more
 * than MAX_RECORDS are held. A record must exist through RecordHit before OnRemoved or OnSeen can
 * affect it.
 */
using TorvoNex.Seafight.Data;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Messages;
using TorvoNex.Seafight.Stubs;
using Xunit;

namespace TorvoNex.Seafight.Tests;

public class NpcHitHistoryTests
{
    /// <summary>
    /// The cast gives an animation that is neither EXPLODE nor TRANSFORM. With hit points left,
    /// such a removal yields OutOfSight, and with zero it yields Sunk.
    /// </summary>
    private const RemoveAnimationTypes LeftSight = (RemoveAnimationTypes)99;

    /// <summary>
    /// Passing a null hp leaves pointCurrent null. npcId is always 7, and the route points are
    /// copied into the message in the order given.
    /// </summary>
    private static NpcInitMessage Npc(long entityId, long? hp = 100, PositionStub? position = null, params PositionStub[] route) => new()
    {
        entityId = new EntityIdStub { entityId = entityId },
        npcId = 7,
        pointCurrent = hp is null ? null : new ShipPointStub { hitpoint = hp.Value },
        position = position,
        route = [.. route],
    };

    private static DisplayHitMessage Hit(long hp, long voodoo = 0, bool critical = false)
        => new() { damage = new ShipPointStub { hitpoint = hp, voodoo = voodoo }, criticalHit = critical };

    [Fact]
    public void RecordHit_KeepsOneRecordPerEntityWithTotals()
    {
        var history = new NpcHitHistory();
        // Trace: hits of 10 (with 2 voodoo, critical), then no damage data, then 5. This gives
        // HitCount 3, CriticalHits 1, HitpointDamage 15 and VoodooDamage 2. A damage-less hit
        // still counts and keeps its BySentry flag.
        history.RecordHit(Npc(1), "Kraken", 5, Hit(10, 2, critical: true), bySentry: false);
        history.RecordHit(Npc(1), "Kraken", 5, new DisplayHitMessage(), bySentry: true); // no damage data
        NpcHitRecord record = history.RecordHit(Npc(1), "Kraken", 5, Hit(5), bySentry: false);
        // A different entity id gets its own record, hence two records in total.
        history.RecordHit(Npc(2), "Shark", 5, Hit(1), bySentry: false);

        Assert.Equal(2, history.Records.Count);
        // OpenFight returns the very record object that RecordHit returned, not a copy.
        Assert.Same(record, history.OpenFight(1));
        Assert.Equal((3, 1, 15L, 2L), (record.HitCount, record.CriticalHits, record.HitpointDamage, record.VoodooDamage));
        Assert.True(record.Hits[1].BySentry);
        Assert.Equal(NpcFightOutcome.Ongoing, record.Outcome);
    }

    [Fact]
    public void Hits_AreBoundedWhileTotalsKeepCounting()
    {
        var history = new NpcHitHistory();
        NpcHitRecord record = null!;
        // Hits 1 to MAX_HITS_PER_RECORD + 1 carry hit points equal to their number. Hits keeps
        // only the newest MAX_HITS_PER_RECORD, so hit 1 is dropped and Hits[0] holds 2, while
        // HitCount still counts every hit.
        for (int i = 1; i <= NpcHitHistory.MAX_HITS_PER_RECORD + 1; i++)
            record = history.RecordHit(Npc(1), "Kraken", 5, Hit(i), false);

        Assert.Equal(NpcHitHistory.MAX_HITS_PER_RECORD, record.Hits.Count);
        Assert.Equal(2, record.Hits[0].Hitpoint);
        Assert.Equal(NpcHitHistory.MAX_HITS_PER_RECORD + 1, record.HitCount);
    }

    /// <summary>
    /// Cases: EXPLODE sinks whatever the hit points. Another animation with 0 hp also sinks.
    /// TRANSFORM yields Transformed. Another animation with hp left yields OutOfSight.
    /// </summary>
    [Theory]
    [InlineData(RemoveAnimationTypes.EXPLODE, 50L, NpcFightOutcome.Sunk)]
    [InlineData(LeftSight, 0L, NpcFightOutcome.Sunk)]          // zero hit points
    [InlineData(RemoveAnimationTypes.TRANSFORM, 50L, NpcFightOutcome.Transformed)]
    [InlineData(LeftSight, 50L, NpcFightOutcome.OutOfSight)]
    public void OnRemoved_ClassifiesTheOutcome(RemoveAnimationTypes animation, long hp, NpcFightOutcome expected)
    {
        var history = new NpcHitHistory();
        NpcHitRecord record = history.RecordHit(Npc(1, hp), "Kraken", 5, Hit(10), false);

        history.OnRemoved(1, null!, animation, bySinker: true);

        Assert.Equal(expected, record.Outcome);
        Assert.NotNull(record.EndedAt);
        // SunkByUs needs both a Sunk outcome and bySinker true. EndedAt is set even for
        // Transformed, which still counts as open.
        Assert.Equal(expected == NpcFightOutcome.Sunk, record.SunkByUs);
        Assert.Equal(expected == NpcFightOutcome.Transformed, record.IsOpen);
        // Only a fight that left sight stays mapped, so OnSeen can reopen it.
        Assert.Equal(expected == NpcFightOutcome.OutOfSight, history.OpenFight(1) is not null);
    }

    [Fact]
    public void OutOfSight_RemembersLastPositionAndReopensOnSight()
    {
        var history = new NpcHitHistory();
        // The routed NPC's last seen position is the route's final point (30, 40), not its
        // position (1, 1). The NPC without a route keeps its position (8, 9).
        NpcHitRecord routed = history.RecordHit(Npc(1, 50, new PositionStub(1, 1), new PositionStub(3, 4), new PositionStub(30, 40)), "A", 5, Hit(1), false);
        NpcHitRecord still = history.RecordHit(Npc(2, 50, new PositionStub(8, 9)), "B", 5, Hit(1), false);

        history.OnRemoved(1, null!, LeftSight, false);
        history.OnRemoved(2, null!, LeftSight, false);
        Assert.Equal((30, 40), (routed.LastSeenPosition.x, routed.LastSeenPosition.y));
        Assert.Equal((8, 9), (still.LastSeenPosition.x, still.LastSeenPosition.y));
        // Out-of-sight records stay reachable through OpenFight, yet OpenFights() lists none of
        // them.
        Assert.Empty(history.OpenFights());

        // OnSeen matches the record by entity id, sets it back to Ongoing and clears EndedAt.
        history.OnSeen(Npc(1));
        Assert.Equal(NpcFightOutcome.Ongoing, routed.Outcome);
        Assert.Null(routed.EndedAt);
        Assert.Equal([routed], history.OpenFights());
    }

    [Fact]
    public void Abandon_ClosesOpenFightsButKeepsASinking()
    {
        var history = new NpcHitHistory();
        NpcHitRecord sunk = history.RecordHit(Npc(1), "A", 5, Hit(1), false);
        NpcHitRecord open = history.RecordHit(Npc(2), "B", 5, Hit(1), false);
        NpcHitRecord away = history.RecordHit(Npc(3), "C", 5, Hit(1), false);
        NpcHitRecord transformed = history.RecordHit(Npc(4), "D", 5, Hit(1), false);
        history.OnRemoved(1, null!, RemoveAnimationTypes.EXPLODE, false);
        history.OnRemoved(3, null!, LeftSight, false);
        history.OnRemoved(4, null!, RemoveAnimationTypes.TRANSFORM, false);

        // Abandon leaves a sunk record's outcome untouched, but marks an open one Abandoned and
        // unmaps it.
        history.Abandon(sunk);
        history.Abandon(open);
        Assert.Equal(NpcFightOutcome.Sunk, sunk.Outcome);
        Assert.Equal(NpcFightOutcome.Abandoned, open.Outcome);
        Assert.Null(history.OpenFight(2));

        // AbandonAll also closes the out-of-sight and transformed records, leaving no open fight.
        history.AbandonAll();
        Assert.Equal(NpcFightOutcome.Abandoned, away.Outcome);
        Assert.Null(history.OpenFight(3));
        Assert.Equal(NpcFightOutcome.Abandoned, transformed.Outcome);
        Assert.Empty(history.OpenFights());
    }

    [Fact]
    public void Evict_DropsOnlyClosedRecordsPastTheLimit()
    {
        var history = new NpcHitHistory();
        // MAX_RECORDS + 1 open records are all kept, because eviction only drops closed records.
        for (int id = 1; id <= NpcHitHistory.MAX_RECORDS + 1; id++)
            history.RecordHit(Npc(id), "N", 5, Hit(1), false);
        Assert.Equal(NpcHitHistory.MAX_RECORDS + 1, history.Records.Count); // all open, none dropped

        // Closing entity 5 makes it the only evictable record. The next new record therefore drops
        // it, leaving the count at MAX_RECORDS + 1 and entity 1 still first.
        history.OnRemoved(5, null!, RemoveAnimationTypes.EXPLODE, false);
        history.RecordHit(Npc(1000), "N", 5, Hit(1), false);

        Assert.Equal(NpcHitHistory.MAX_RECORDS + 1, history.Records.Count);
        Assert.DoesNotContain(history.Records, r => r.EntityId == 5);
        Assert.Equal(1, history.Records[0].EntityId);

        // An evicted out-of-sight fight is forgotten: a later hit opens a record that the history holds.
        history.OnRemoved(6, null!, LeftSight, false);
        // Entity 6 is now the only closed record, so this new record evicts it together with its
        // open-fight mapping.
        history.RecordHit(Npc(1001), "N", 5, Hit(1), false);
        Assert.Null(history.OpenFight(6));
        Assert.Contains(history.RecordHit(Npc(6), "N", 5, Hit(1), false), history.Records);
    }
}
