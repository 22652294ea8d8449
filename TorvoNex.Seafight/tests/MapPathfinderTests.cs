/*
 * Exercises MapPathfinder's route search between game maps, looked up either by numeric id or by
 * name. Each test reads the result's PathEntries (every map on the route, start and goal included)
 * and its Steps (one per jump, each with a direction, edge coordinates and FromMap/ToMap). The
 * tests cover the options that narrow or shape a route: divine havens that are never entered, an
 * accessibility callback, avoiding safe havens, and preferring turns. Unknown names or ids must
 * give a failed result, not an exception.
 */
using TorvoNex.Seafight.Data;
using Xunit;

namespace TorvoNex.Seafight.Tests;

public class MapPathfinderTests
{
    /// <summary>
    /// Turns a route into its plain map names so whole routes compare as string arrays. A route of
    /// n jumps yields n + 1 names, as the four names for three steps below show.
    /// </summary>
    private static string[] Names(MapPathResult r) => r.PathEntries.Select(e => e.Name).ToArray();

    [Fact]
    public void FindPath_GivesMapsDirectionsAndEdges_SameByIdAndByName()
    {
        // 506 = Castle's Ascent (row 3, col 12), 508 = Kingdom of Frosthold (row 5, col 11).
        MapPathResult byId = MapPathfinder.FindPath(506, 508);
        // Name lookup ignores surrounding spaces and letter case: " castle's ascent " resolves to
        // the same map as id 506, so both routes match.
        MapPathResult byName = MapPathfinder.FindPath(" castle's ascent ", "Kingdom of Frosthold");

        Assert.True(byId.Success);
        Assert.Equal(["Castle's Ascent", "Shiver North", "First Strike 2", "Kingdom of Frosthold"], Names(byId));
        Assert.Equal(Names(byId), Names(byName));
        // Steps has one entry per jump, so the four maps give three steps: one West, then two
        // South.
        Assert.Equal([MapJumpDirection.West, MapJumpDirection.South, MapJumpDirection.South], byId.Steps.Select(s => s.Direction));
        // Edge coordinates follow the direction. The West jump targets (10, 590), and each South
        // jump targets (590, 590).
        Assert.Equal([((short)10, (short)590), ((short)590, (short)590), ((short)590, (short)590)], byId.Steps.Select(s => s.TargetEdgeCoordinates));
        // FromMap is the map the jump leaves, so step 1 starts from the route's second map.
        Assert.Equal("Shiver North", byId.Steps[1].FromMap.Name);
    }

    [Fact]
    public void FindPath_NeverEntersDivineHavens()
    {
        // The straight way from Lost And Found to The Key crosses Castaway Camp (Aanuun's Ward).
        MapPathResult r = MapPathfinder.FindPath("Lost And Found", "The Key");

        Assert.True(r.Success);
        // The detour around the haven costs five jumps instead of the straight line.
        Assert.Equal(5, r.Steps.Count);
        Assert.DoesNotContain(r.PathEntries, e => e.IsDivineHaven);
        // A divine haven cannot even be the goal, so a search that ends there fails.
        Assert.False(MapPathfinder.FindPath("Lost And Found", "Castaway Camp").Success);
    }

    [Fact]
    public void FindPath_HonoursAccessibilityCallback()
    {
        // The callback receives a map name and returns whether that map may be used. Excluding
        // Shiver North still leaves a route of the same three-step length.
        MapPathResult r = MapPathfinder.FindPath("Castle's Ascent", "Kingdom of Frosthold", name => name != "Shiver North");

        Assert.True(r.Success);
        Assert.Equal(3, r.Steps.Count);
        Assert.DoesNotContain("Shiver North", Names(r));
        // The callback also applies to the goal: rejecting the destination makes the whole search
        // fail.
        Assert.False(MapPathfinder.FindPath("Castle's Ascent", "Kingdom of Frosthold", name => name != "Kingdom of Frosthold").Success);
    }

    [Fact]
    public void FindPath_UnknownNamesAndIdsFailWithoutThrowing()
    {
        Assert.Null(MapPathfinder.GetEntry("Nowhere"));
        Assert.False(MapPathfinder.FindPath("Nowhere", "The Key").Success);
        MapPathResult r = MapPathfinder.FindPath(99999, 506);
        Assert.False(r.Success);
        // For an unknown id, the failed result still reports the requested start, written as the
        // number's text.
        Assert.Equal("99999", r.StartMap);
    }

    [Fact]
    public void FindPath_IgnoreSafeHaven_AvoidsHavensAsIntermediateMaps()
    {
        // Heartwood Refuge (safe haven) sits between the two maps.
        Assert.Contains("Heartwood Refuge", Names(MapPathfinder.FindPath("Shifting Glade Encampment", "Glimmerwood")));

        // With ignoreSafeHaven set, the search routes around havens. Here that takes four jumps,
        // and no entry on the route is a safe haven.
        MapPathResult r = MapPathfinder.FindPath("Shifting Glade Encampment", "Glimmerwood", ignoreSafeHaven: true);
        Assert.Equal(4, r.Steps.Count);
        Assert.DoesNotContain(r.PathEntries, e => e.IsSafeHaven);
    }

    [Fact]
    public void FindPath_PreferDiagonalRoute_TurnsAtEveryStepOfAShortestRoute()
    {
        MapPathResult r = MapPathfinder.FindPath("Wildwax Shore", "Hushed Ruins", preferDiagonalRoute: true);

        // The route keeps a shortest length of four jumps. The loop then checks that no two
        // consecutive steps share a direction.
        Assert.Equal(4, r.Steps.Count);
        for (int i = 1; i < r.Steps.Count; i++)
            Assert.NotEqual(r.Steps[i - 1].Direction, r.Steps[i].Direction);
    }
}
