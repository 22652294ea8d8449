/*
 * Builds grid adjacency graphs for the overworld and Atlantis map sets, plus a case-insensitive
 * name index, once in the static constructor. It then uses them to turn a source and a destination
 * map into an ordered route. GetEntry resolves loose names or IDs to entries. FindPath resolves
 * both ends, rejects pairs that cannot be routed, and searches breadth-first in the graph that
 * matches the start map. It then turns the route into jump steps through GetDirection and
 * GetEdgeCoordinates. An optional diagonal mode swaps the plain search for a layered search over
 * maps that lie on some shortest route.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorvoNex.Seafight.Data;

/// <summary>
/// Provides cached adjacency data and shortest multi-map paths between Seafight world maps.
/// </summary>
public static class MapPathfinder
{
    /// <summary>
    /// Adjacency lists keyed by overworld map name. Every overworld map gets a key, even one with
    /// no neighbours, so lookups by a known name do not miss.
    /// </summary>
    private static readonly Dictionary<string, List<WorldMapEntry>> OverworldGraph = new(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<string, List<WorldMapEntry>> AtlantisGraph = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// One index over both map sets. When an Atlantis map shares a name with an overworld map, the
    /// Atlantis entry wins, because it is written second in RebuildCaches.
    /// </summary>
    private static readonly Dictionary<string, WorldMapEntry> MapsByName = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The caches are filled once, before any member is used, so every public method sees complete
    /// graphs.
    /// </summary>
    static MapPathfinder()
    {
        RebuildCaches();
    }

    /// <summary>
    /// Clears and refills all three dictionaries from WorldMapDefinitions. The clear step lets a
    /// second run start from empty lists instead of appending duplicate neighbours.
    /// </summary>
    private static void RebuildCaches()
    {
        OverworldGraph.Clear();
        AtlantisGraph.Clear();
        MapsByName.Clear();

        foreach (WorldMapEntry entry in WorldMapDefinitions.Maps)
        {
            MapsByName[entry.Name] = entry;
            OverworldGraph[entry.Name] = [];
        }

        foreach (WorldMapEntry entry in WorldMapDefinitions.AtlantisMaps)
        {
            MapsByName[entry.Name] = entry;
            AtlantisGraph[entry.Name] = [];
        }

        // Compares every ordered pair of overworld maps, which is quadratic in the map count. Each
        // direction of an adjacency is added separately, so the lists come out symmetric.
        foreach (WorldMapEntry source in WorldMapDefinitions.Maps)
        {
            foreach (WorldMapEntry target in WorldMapDefinitions.Maps)
            {
                if (source == target)
                    continue;

                // Two maps are neighbours only when their Manhattan distance is exactly 1. For
                // example, (2,3) and (2,4) are neighbours, while (2,3) and (3,4) are at distance 2
                // and are not.
                if (Math.Abs(source.Row - target.Row) + Math.Abs(source.Column - target.Column) == 1)
                    OverworldGraph[source.Name].Add(target);
            }
        }

        // Atlantis maps only link to other Atlantis maps, so no edge ever crosses between the two
        // graphs.
        foreach (WorldMapEntry source in WorldMapDefinitions.AtlantisMaps)
        {
            foreach (WorldMapEntry target in WorldMapDefinitions.AtlantisMaps)
            {
                if (source == target)
                    continue;

                if (Math.Abs(source.Row - target.Row) + Math.Abs(source.Column - target.Column) == 1)
                    AtlantisGraph[source.Name].Add(target);
            }
        }
    }

    /// <summary>
    /// Resolves a world map entry by its display name or its Seafight ID.
    /// </summary>
    /// <param name="mapName">The map name or numeric ID.</param>
    /// <returns>The resolved map entry, or <c>null</c> if the map is unknown.</returns>
    public static WorldMapEntry GetEntry(string mapName)
    {
        // Null, empty or whitespace input returns null before any lookup.
        if (string.IsNullOrWhiteSpace(mapName))
            return null;

        string name = mapName.Trim();
        // An exact case-insensitive name match on the trimmed input is tried first and returns at
        // once.
        if (MapsByName.TryGetValue(name, out WorldMapEntry entry))
            return entry;

        // For two fixed prefixes, the text after the first 4 or 7 characters is trimmed and looked
        // up again as a name. A miss falls through to the later rules.
        if (name.StartsWith(mr.qe.Ey(), StringComparison.OrdinalIgnoreCase))
        {
            if (MapsByName.TryGetValue(name.Substring(4).Trim(), out entry))
                return entry;
        }
        else if (name.StartsWith(mr.qe.EZ(), StringComparison.OrdinalIgnoreCase) &&
            MapsByName.TryGetValue(name.Substring(7).Trim(), out entry))
        {
            return entry;
        }

        if (name.Contains(mr.qe.Ez(), StringComparison.OrdinalIgnoreCase) ||
            name.StartsWith(mr.qe.eA(), StringComparison.OrdinalIgnoreCase))
        {
            // Takes the first safe haven, in MapsByName value order, that either equals the input
            // exactly or fits one of the keyword rules. Several rules also check that other
            // keywords are absent, so a name holding more than one keyword maps to one haven only.
            WorldMapEntry safeHaven = MapsByName.Values.FirstOrDefault(candidate =>
                candidate.IsSafeHaven &&
                (string.Equals(candidate.Name, name, StringComparison.OrdinalIgnoreCase) ||
                 (name.Contains(mr.qe.fL()) && candidate.Name == mr.qe.fI()) ||
                 (name.Contains(mr.qe.fl()) && candidate.Name == mr.qe.fg()) ||
                 (name.Contains(mr.qe.fq()) && candidate.Name == mr.qe.fz()) ||
                 (name.Contains(mr.qe.GA()) && !name.Contains(mr.qe.fl()) && !name.Contains(mr.qe.fL()) && !name.Contains(mr.qe.fq()) && candidate.Name == mr.qe.fV()) ||
                 (name.Contains(mr.qe.Ga()) && !name.Contains(mr.qe.fL()) && candidate.Name == mr.qe.fw()) ||
                 (name.Contains(mr.qe.fv()) && candidate.Name == mr.qe.fF()) ||
                 (name.Contains(mr.qe.fP()) && candidate.Name == mr.qe.fd()) ||
                 (name.Contains(mr.qe.fp()) && candidate.Name == mr.qe.FJ()) ||
                 (name.Contains(mr.qe.fQ()) && candidate.Name == mr.qe.FH()) ||
                 (name.Contains(mr.qe.fW()) && candidate.Name == mr.qe.Fk()) ||
                 (name.Contains(mr.qe.GB()) && candidate.Name == mr.qe.FM())));
            if (safeHaven != null)
                return safeHaven;
        }

        if (name.StartsWith(mr.qe.ea(), StringComparison.OrdinalIgnoreCase) ||
            name.StartsWith(mr.qe.eB(), StringComparison.OrdinalIgnoreCase))
        {
            // For inputs longer than three characters, the part after the third character, with
            // leading dashes and spaces stripped, becomes the suffix. That suffix is appended to a
            // fixed prefix and looked up as a map name.
            string suffix = name.Length > 3 ? name.Substring(3).TrimStart('-', ' ') : mr.qe.i();
            if (!string.IsNullOrEmpty(suffix) && MapsByName.TryGetValue(mr.qe.eb() + suffix, out entry))
                return entry;
        }

        // As a last resort, the input goes through the static cell table, and the cell's map name
        // is resolved in the index.
        var staticCell = WorldMapDefinitions.GetStaticMapCell(name);
        if (staticCell != null && MapsByName.TryGetValue(staticCell.mapName, out entry))
            return entry;

        return null;
    }

    public static MapJumpDirection GetDirection(WorldMapEntry from, WorldMapEntry to)
    {
        // Rows are checked before columns, so for a non-adjacent pair the vertical direction wins.
        // From (2,3) to (1,5) the result is North. The same cell gives None.
        if (to.Row < from.Row) return MapJumpDirection.North;
        if (to.Row > from.Row) return MapJumpDirection.South;
        if (to.Column < from.Column) return MapJumpDirection.West;
        if (to.Column > from.Column) return MapJumpDirection.East;
        return MapJumpDirection.None;
    }

    public static (short X, short Y) GetEdgeCoordinates(MapJumpDirection direction)
    {
        // Each direction maps to a fixed corner-like pair inside a 600-unit square. None and any
        // other value fall back to the centre, (300, 300).
        return direction switch
        {
            MapJumpDirection.North => (10, 10),
            MapJumpDirection.East => (590, 10),
            MapJumpDirection.South => (590, 590),
            MapJumpDirection.West => (10, 590),
            _ => (300, 300)
        };
    }

    /// <summary>
    /// Finds the shortest multi-map path between two world maps.
    /// Divine Havens are excluded from routing.
    /// </summary>
    /// <param name="fromMapId">Source map ID.</param>
    /// <param name="toMapId">Destination map ID.</param>
    /// <param name="isAccessible">Optional predicate that rejects individual map names.</param>
    /// <param name="ignoreSafeHaven">
    /// When <c>true</c>, Safe Havens other than the source and destination are avoided as
    /// intermediate maps if a route without them exists.
    /// </param>
    /// <param name="preferDiagonalRoute">When <c>true</c>, a shortest route that follows the straight line between the maps is preferred.</param>
    /// <returns>A map path result with ordered map entries and explicit edge-jump steps.</returns>
    public static MapPathResult FindPath(int fromMapId, int toMapId, Func<string, bool> isAccessible = null, bool ignoreSafeHaven = false, bool preferDiagonalRoute = false)
    {
        // Numeric IDs are translated to map names through the static cell table, and the work is
        // handed to the name-based overload.
        var fromCell = WorldMapDefinitions.GetStaticMapCell(fromMapId);
        var toCell = WorldMapDefinitions.GetStaticMapCell(toMapId);
        if (fromCell == null || toCell == null)
        {
            // An unknown ID keeps its number as text in StartMap or TargetMap and reports failure,
            // so callers can still log which end was missing.
            return new MapPathResult
            {
                StartMap = fromCell?.mapName ?? fromMapId.ToString(),
                TargetMap = toCell?.mapName ?? toMapId.ToString(),
                Success = false
            };
        }

        return FindPath(fromCell.mapName, toCell.mapName, isAccessible, ignoreSafeHaven, preferDiagonalRoute);
    }

    /// <summary>
    /// Finds the shortest multi-map path between two world maps.
    /// Divine Havens are excluded from routing.
    /// </summary>
    /// <param name="fromMapName">Source map name.</param>
    /// <param name="toMapName">Destination map name.</param>
    /// <param name="isAccessible">Optional predicate that rejects individual map names.</param>
    /// <param name="ignoreSafeHaven">
    /// When <c>true</c>, Safe Havens other than the source and destination are avoided as
    /// intermediate maps if a route without them exists.
    /// </param>
    /// <param name="preferDiagonalRoute">When <c>true</c>, a shortest route that follows the straight line between the maps is preferred.</param>
    /// <returns>A map path result with ordered map entries and explicit edge-jump steps.</returns>
    public static MapPathResult FindPath(string fromMapName, string toMapName, Func<string, bool> isAccessible = null, bool ignoreSafeHaven = false, bool preferDiagonalRoute = false)
    {
        // Success defaults to false. Every early return below therefore reports failure unless it
        // sets Success.
        var result = new MapPathResult
        {
            StartMap = fromMapName ?? string.Empty,
            TargetMap = toMapName ?? string.Empty
        };

        if (string.IsNullOrWhiteSpace(fromMapName) || string.IsNullOrWhiteSpace(toMapName))
            return result;

        var start = GetEntry(fromMapName);
        var target = GetEntry(toMapName);
        if (start == null || target == null)
            return result;

        // The target is checked against the predicate before the same-map test, so a rejected
        // target fails even when start and target are the same map.
        if (isAccessible != null && !isAccessible(target.Name))
            return result;

        if (string.Equals(start.Name, target.Name, StringComparison.OrdinalIgnoreCase))
        {
            // Start equal to target succeeds with a single entry and no jump steps.
            result.Success = true;
            result.PathEntries.Add(start);
            return result;
        }

        // Divine Havens are never routed to or from. Only the same-map case above can succeed with
        // one.
        if (target.IsDivineHaven || start.IsDivineHaven)
            return result;

        // The overworld and Atlantis graphs have no shared edges, so a pair that spans both worlds
        // fails at once.
        if (start.IsAtlantis != target.IsAtlantis)
            return result;

        Dictionary<string, List<WorldMapEntry>> graph = start.IsAtlantis ? AtlantisGraph : OverworldGraph;

        // Filter applied to every map the searches may enter. It applies the caller's predicate,
        // always blocks Divine Havens, and, when asked, blocks safe havens other than the two
        // endpoints.
        bool AllowPathMap(WorldMapEntry candidate, bool avoidSafeHavens)
        {
            if (isAccessible != null && !isAccessible(candidate.Name))
                return false;

            if (candidate.IsDivineHaven)
                return false;

            // When avoidSafeHavens is true, Safe Havens are rejected unless they
            // are the start or target. When it is false, they pass.
            return !avoidSafeHavens ||
                   !candidate.IsSafeHaven ||
                   string.Equals(candidate.Name, start.Name, StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(candidate.Name, target.Name, StringComparison.OrdinalIgnoreCase);
        }

        // Plain breadth-first search that returns hop counts from the source to every reachable
        // allowed map. The target side reuses the start graph, which is symmetric, so counts from
        // the target equal counts to it.
        Dictionary<string, int> BuildDistances(WorldMapEntry source, bool avoidSafeHavens)
        {
            var distances = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase) { [source.Name] = 0 };
            var queue = new Queue<string>();
            queue.Enqueue(source.Name);

            while (queue.Count > 0)
            {
                string name = queue.Dequeue();
                if (!graph.TryGetValue(name, out List<WorldMapEntry> neighbors))
                    continue;

                foreach (WorldMapEntry candidate in neighbors)
                {
                    if (!AllowPathMap(candidate, avoidSafeHavens) || distances.ContainsKey(candidate.Name))
                        continue;

                    distances[candidate.Name] = distances[name] + 1;
                    queue.Enqueue(candidate.Name);
                }
            }

            return distances;
        }

        List<string> BuildPath(bool avoidSafeHavens)
        {
            if (!preferDiagonalRoute)
            {
                // previous records the map each one was first reached from. Following it back from
                // the target gives one shortest route, which is then reversed into start-to-target
                // order.
                var previous = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var queue = new Queue<string>();
                var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { start.Name };
                queue.Enqueue(start.Name);

                while (queue.Count > 0)
                {
                    string name = queue.Dequeue();
                    if (string.Equals(name, target.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        var path = new List<string>();
                        while (true)
                        {
                            path.Add(name);
                            if (string.Equals(name, start.Name, StringComparison.OrdinalIgnoreCase))
                                break;
                            name = previous[name];
                        }
                        path.Reverse();
                        return path;
                    }

                    foreach (WorldMapEntry candidate in graph[name])
                    {
                        // HashSet.Add returning false means the map was already queued, so each
                        // map is queued at most once.
                        if (!AllowPathMap(candidate, avoidSafeHavens) || !visited.Add(candidate.Name))
                            continue;

                        previous[candidate.Name] = name;
                        queue.Enqueue(candidate.Name);
                    }
                }

                return null;
            }

            // The diagonal mode first needs the shortest hop count. If the target is unreachable
            // under the current filter, the search gives up with null.
            Dictionary<string, int> distancesFromStart = BuildDistances(start, avoidSafeHavens);
            if (!distancesFromStart.TryGetValue(target.Name, out int shortestEdgeCount))
                return null;

            Dictionary<string, int> distancesToTarget = BuildDistances(target, avoidSafeHavens);
            // A state is a map plus the axis of the last move: 1 for a row change, 2 for a column
            // change, 0 only at the start. Edges counts axis changes along the way, and Cost sums
            // how far each step lies from the start-to-target line.
            var states = new Dictionary<(string Name, int Orientation), (int Edges, long Cost, (string Name, int Orientation)? Previous)>();
            states[(start.Name, 0)] = (0, 0, null);

            int deltaRow = target.Row - start.Row;
            int deltaColumn = target.Column - start.Column;
            // States are expanded layer by layer by their distance from the start. The ToList copy
            // is needed because states is written to while the layer is read.
            for (int distance = 0; distance < shortestEdgeCount; distance++)
            {
                foreach (KeyValuePair<(string Name, int Orientation), (int Edges, long Cost, (string Name, int Orientation)? Previous)> state in
                         states.Where(state => distancesFromStart.TryGetValue(state.Key.Name, out int stateDistance) && stateDistance == distance).ToList())
                {
                    WorldMapEntry stateMap = GetEntry(state.Key.Name);
                    foreach (WorldMapEntry neighbor in graph[state.Key.Name])
                    {
                        // A neighbour is kept only if it lies exactly one layer further on and on
                        // some shortest route. For a route of length 4, that means distance from
                        // the start plus distance to the target equals 4.
                        if (!AllowPathMap(neighbor, avoidSafeHavens) ||
                            !distancesFromStart.TryGetValue(neighbor.Name, out int neighborDistance) ||
                            neighborDistance != distance + 1 ||
                            !distancesToTarget.TryGetValue(neighbor.Name, out int neighborRemaining) ||
                            neighborDistance + neighborRemaining != shortestEdgeCount)
                        {
                            continue;
                        }

                        int orientation = neighbor.Row != stateMap.Row ? 1 : 2;
                        // A turn costs 1 whenever the axis differs from the previous one, except
                        // after the start. Moving row, column, row adds up to 2.
                        int penalty = state.Key.Orientation == 0 || state.Key.Orientation == orientation ? 0 : 1;
                        int nextEdges = state.Value.Edges + penalty;
                        int neighborRowDelta = neighbor.Row - start.Row;
                        int neighborColumnDelta = neighbor.Column - start.Column;
                        // This is the absolute cross product of the neighbour's offset with the
                        // start-to-target offset. With a target offset of (2,2), neighbour (1,1)
                        // adds 0 and neighbour (1,0) adds |1*2 - 0*2| = 2.
                        long orientationCost =
                            state.Value.Cost +
                            Math.Abs((long)neighborRowDelta * deltaColumn - (long)neighborColumnDelta * deltaRow);

                        var nextKey = (neighbor.Name, orientation);
                        // For each map and axis, the state with more turns is kept, and on a tie
                        // the one with the lower deviation. A zig-zag that hugs the straight line
                        // therefore wins.
                        if (!states.TryGetValue(nextKey, out var current) ||
                            nextEdges > current.Edges ||
                            (nextEdges == current.Edges && orientationCost < current.Cost))
                        {
                            states[nextKey] = (
                                nextEdges,
                                orientationCost,
                                state.Key);
                        }
                    }
                }
            }

            (string Name, int Orientation)? selected = states
                .Where(state => string.Equals(state.Key.Name, target.Name, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(state => state.Value.Edges)
                .ThenBy(state => state.Value.Cost)
                .Select(state => ((string Name, int Orientation)?)state.Key)
                .FirstOrDefault();

            if (!selected.HasValue)
                return null;

            var diagonalPath = new List<string>();
            (string Name, int Orientation)? cursor = selected;
            // Previous links are followed back to the start state, whose Previous is null, and the
            // list is then reversed.
            while (cursor.HasValue)
            {
                diagonalPath.Add(cursor.Value.Name);
                cursor = states[cursor.Value].Previous;
            }

            diagonalPath.Reverse();
            return diagonalPath;
        }

        // When safe havens are to be avoided and no route exists without them, the search is run
        // again with them allowed.
        List<string> shortestPath = BuildPath(ignoreSafeHaven);
        if (shortestPath == null && ignoreSafeHaven)
            shortestPath = BuildPath(false);

        if (shortestPath == null)
            return result;

        result.PathEntries = shortestPath
            .Select(GetEntry)
            .Where(entry => entry != null)
            .ToList();
        // Success needs at least one resolved entry. Names that fail to resolve are dropped by the
        // filter above.
        result.Success = result.PathEntries.Count > 0;

        // A route of n maps yields n - 1 steps. Each step stores the jump direction and the edge
        // coordinates that direction maps to.
        for (int i = 0; i < result.PathEntries.Count - 1; i++)
        {
            WorldMapEntry from = result.PathEntries[i];
            WorldMapEntry to = result.PathEntries[i + 1];
            MapJumpDirection direction = GetDirection(from, to);
            (short entryX, short entryY) = GetEdgeCoordinates(direction);
            result.Steps.Add(new MapPathStep
            {
                FromMap = from,
                ToMap = to,
                Direction = direction,
                TargetEdgeCoordinates = (entryX, entryY)
            });
        }

        return result;
    }
}
