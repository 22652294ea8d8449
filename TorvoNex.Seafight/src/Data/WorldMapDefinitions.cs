/*
 * Holds the game's fixed map catalogue and answers lookups against it. Two grid layouts, surface
 * and Atlantis, place named sectors at row and column positions. Three cell lists give each map id
 * its name, zone, minimum level and entry-token requirement. On first use of the type, field
 * initializers build the lists and the safe-haven name set. The static constructor then indexes
 * every cell by id and by case-insensitive name, and only after that links each grid entry to its
 * up, down, left and right neighbours through those names. The public members only read these
 * tables afterwards: corner and cell lookups, layer and haven classification, raid lookup, and
 * access checks against a player's level and inventory.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using TorvoNex.Seafight.Stubs;
using TorvoNex.Seafight.Messages.Custom;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Enums.Items;
using static TorvoNex.Seafight.Enums.MapZonesTypes;

namespace TorvoNex.Seafight.Data;

/// <summary>
/// Static, so every table is built once, on first access to the type, and shared by all callers.
/// </summary>
public static class WorldMapDefinitions
{
    /// <summary>
    /// Surface grid. Row and Column place each entry on the plane, and Name is its only link to a
    /// static cell. InitializePlane treats positions one step apart as neighbours, so gaps leave
    /// that side empty: rows 3 and 5 have no column 0, and rows 6 to 8 start at column 4. Positions
    /// must be unique within this list because the plane builder keys a dictionary on them. Entries
    /// flagged IsSafeHaven feed SafeHavenNames, and entries flagged IsRagnarok drive IsRagnarok.
    /// </summary>
    public static readonly List<WorldMapEntry> Maps = new()
    {
        // Row 0
        new WorldMapEntry { Row = 0, Column = 0, Name = "The White Court", Region = "Aanuun's Ward", Badge = "Divine_Haven_0" , IslandPosition = new PositionStub(361, 69)},
        new WorldMapEntry { Row = 0, Column = 1, Name = "Albatross", Region = "Aanuun's Ward", Badge = "Divine_Haven_0", IslandPosition = new PositionStub(245, 89) },
        new WorldMapEntry { Row = 0, Column = 2, Name = "Shaman Bay", Region = "Aanuun's Ward", Badge = "Divine_Haven_0", IslandPosition = new PositionStub(284, -109) },
        new WorldMapEntry { Row = 0, Column = 3, Name = "Skraper", Region = "Aanuun's Ward", Badge = "Divine_Haven_0", IslandPosition = new PositionStub(290, -5), IslandScale = 3 },
        new WorldMapEntry { Row = 0, Column = 4, Name = "Sanctuary", Region = "Aanuun's Ward", Badge = "Divine_Haven_0", IslandPosition = new PositionStub(230, 72) },
        new WorldMapEntry { Row = 0, Column = 5, Name = "Kingdom of Naviette", Region = "Aanuun's Ward", Badge = "Divine_Haven_0", IslandPosition = new PositionStub(182, -8) },
        new WorldMapEntry { Row = 0, Column = 6, Name = "Knightswatch Sea", Region = "Seaflame Way", Badge = "Dungeon_0", IslandPosition = new PositionStub(307, 123) },
        new WorldMapEntry { Row = 0, Column = 7, Name = "Cat Bay", Region = "Seaflame Way", Badge = "Dungeon_0", IslandPosition = new PositionStub(326, 40) },
        new WorldMapEntry { Row = 0, Column = 8, Name = "Sorghish Channel", Region = "Seaflame Way", Badge = "Dungeon_0", IslandPosition = new PositionStub(146, -4) },
        new WorldMapEntry { Row = 0, Column = 9, Name = "Mochi Twins Run", Region = "Seaflame Way", Badge = "Dungeon_0", IslandPosition = new PositionStub(307, 123) },
        new WorldMapEntry { Row = 0, Column = 10, Name = "Sandy Deja Vu", Region = "Seaflame Way", Badge = "Dungeon_0", IslandPosition = new PositionStub(326, 40) },
        new WorldMapEntry { Row = 0, Column = 11, Name = "The Grid", Region = "Seaflame Way", Badge = "Dungeon_0", IslandPosition = new PositionStub(245, -7) },

        // Row 1
        new WorldMapEntry { Row = 1, Column = 0, Name = "San Luis Bay", Region = "Aanuun's Ward", Badge = "Divine_Haven_0", IslandPosition = new PositionStub(116, -6) },
        new WorldMapEntry { Row = 1, Column = 1, Name = "Port Failure", Region = "Aanuun's Ward", IsSafeHaven = true, Badge = "Safe_Haven_0" },
        new WorldMapEntry { Row = 1, Column = 2, Name = "Skraper 3", Region = "Aanuun's Ward", Badge = "Divine_Haven_0", IslandPosition = new PositionStub(290, -5), IslandScale = 3 },
        new WorldMapEntry { Row = 1, Column = 3, Name = "Kidd's Strait", Region = "Aanuun's Ward", Badge = "Divine_Haven_0", IslandPosition = new PositionStub(117, -7) },
        new WorldMapEntry { Row = 1, Column = 4, Name = "Singer's Sanctuary", Region = "Aanuun's Ward", IsSafeHaven = true, Badge = "Safe_Haven_0" },
        new WorldMapEntry { Row = 1, Column = 5, Name = "Castle's Approach", Region = "Aanuun's Ward", Badge = "Divine_Haven_0", IslandPosition = new PositionStub(268, -95) },
        new WorldMapEntry { Row = 1, Column = 6, Name = "Mochi Twins Rise", Region = "Seaflame Way", Badge = "Dungeon_0", IslandPosition = new PositionStub(360, 6) },
        new WorldMapEntry { Row = 1, Column = 7, Name = "Kitten's Play", Region = "Aanuun's Ward", IsSafeHaven = true, Badge = "Safe_Haven_0" },
        new WorldMapEntry { Row = 1, Column = 8, Name = "Lost And Found", Region = "Seaflame Way", Badge = "Dungeon_0", IslandPosition = new PositionStub(424, 70) },
        new WorldMapEntry { Row = 1, Column = 9, Name = "Spice Bravado Rue", Region = "Seaflame Way", Badge = "Dungeon_0", IslandPosition = new PositionStub(360, 5) },
        new WorldMapEntry { Row = 1, Column = 10, Name = "Castaway Camp", Region = "Aanuun's Ward", IsSafeHaven = true, Badge = "Safe_Haven_0" },
        new WorldMapEntry { Row = 1, Column = 11, Name = "The Key", Region = "Seaflame Way", Badge = "Dungeon_0", IslandPosition = new PositionStub(277, 25) },

        // Row 2
        new WorldMapEntry { Row = 2, Column = 0, Name = "Sanctuary 2", Region = "Aanuun's Ward", Badge = "Divine_Haven_0", IslandPosition = new PositionStub(230, 40) },
        new WorldMapEntry { Row = 2, Column = 1, Name = "Bast's Landing", Region = "Aanuun's Ward", Badge = "Divine_Haven_0", IslandPosition = new PositionStub(446, -15) },
        new WorldMapEntry { Row = 2, Column = 2, Name = "Hot Sands", Region = "Aanuun's Ward", Badge = "Divine_Haven_0", IslandPosition = new PositionStub(150, -7) },
        new WorldMapEntry { Row = 2, Column = 3, Name = "Garston's Harbor", Region = "Aanuun's Ward", Badge = "Divine_Haven_0", IslandPosition = new PositionStub(298, 4) },
        new WorldMapEntry { Row = 2, Column = 4, Name = "The School", Region = "Aanuun's Ward", Badge = "Divine_Haven_0", IslandPosition = new PositionStub(311, 119) },
        new WorldMapEntry { Row = 2, Column = 5, Name = "Cave Island", Region = "Aanuun's Ward", Badge = "Divine_Haven_0", IslandPosition = new PositionStub(496, -2) },
        new WorldMapEntry { Row = 2, Column = 6, Name = "Electric Bay", Region = "Seaflame Way", Badge = "Dungeon_0", IslandPosition = new PositionStub(261, 39) },
        new WorldMapEntry { Row = 2, Column = 7, Name = "Pink Gong Haze", Region = "Seaflame Way", Badge = "Dungeon_0", IslandPosition = new PositionStub(276, 58) },
        new WorldMapEntry { Row = 2, Column = 8, Name = "Lakatros Isles", Region = "Seaflame Way", Badge = "Dungeon_0", IslandPosition = new PositionStub(295, -25) },
        new WorldMapEntry { Row = 2, Column = 9, Name = "Bassfang Sea", Region = "Seaflame Way", Badge = "Dungeon_0", IslandPosition = new PositionStub(260, 42) },
        new WorldMapEntry { Row = 2, Column = 10, Name = "Soft Sun", Region = "Seaflame Way", Badge = "Dungeon_0", IslandPosition = new PositionStub(276, 58) },
        new WorldMapEntry { Row = 2, Column = 11, Name = "Wastelands of the Fallen Dominion", Region = "Seaflame Way", Badge = "Dungeon_0", IslandPosition = new PositionStub(295, -25) },

        // Row 3
        new WorldMapEntry { Row = 3, Column = 1, Name = "Battlebound Shores", Region = "Ragnarok", IsRagnarok = true },
        new WorldMapEntry { Row = 3, Column = 2, Name = "Battlebound Shores 2", Region = "Ragnarok", IsRagnarok = true },
        new WorldMapEntry { Row = 3, Column = 3, Name = "Battlebound Shores 3", Region = "Ragnarok", IsRagnarok = true },
        new WorldMapEntry { Row = 3, Column = 4, Name = "Nation's Call", Region = "Endwind's Passage", IslandPosition = new PositionStub(308, 138) },
        new WorldMapEntry { Row = 3, Column = 5, Name = "Hunters' Grace", Region = "Endwind's Passage", IslandPosition = new PositionStub(446, -64) },
        new WorldMapEntry { Row = 3, Column = 6, Name = "Clear Evening", Region = "Endwind's Passage", IslandPosition = new PositionStub(431, -113) },
        new WorldMapEntry { Row = 3, Column = 7, Name = "The Fortress", Region = "Endwind's Passage", IslandPosition = new PositionStub(323, 154) },
        new WorldMapEntry { Row = 3, Column = 8, Name = "Knowledge Sea", Region = "Mirage Plateau", Badge = "Dungeon_1" },
        new WorldMapEntry { Row = 3, Column = 9, Name = "Pie Port", Region = "Mirage Plateau", Badge = "Dungeon_1" },
        new WorldMapEntry { Row = 3, Column = 10, Name = "Flamandboro", Region = "Mirage Plateau", Badge = "Dungeon_1" },
        new WorldMapEntry { Row = 3, Column = 11, Name = "Shiver North", Region = "Mirage Plateau", Badge = "Dungeon_1", IslandPosition = new PositionStub(398, 34) },
        new WorldMapEntry { Row = 3, Column = 12, Name = "Castle's Ascent", Region = "Mirage Plateau", Badge = "Dungeon_1", IslandPosition = new PositionStub(515, -20) },
        new WorldMapEntry { Row = 3, Column = 13, Name = "First Strike", Region = "Mirage Plateau", Badge = "Dungeon_1", IslandPosition = new PositionStub(253, -77) },
        
        // Row 4
        new WorldMapEntry { Row = 4, Column = 0, Name = "Battlebound Shores 4", Region = "Ragnarok", IsRagnarok = true, IsSafeHaven = true },
        new WorldMapEntry { Row = 4, Column = 1, Name = "Battlebound Shores 5", Region = "Ragnarok", IsRagnarok = true },
        new WorldMapEntry { Row = 4, Column = 2, Name = "Battlebound Shores 6", Region = "Ragnarok", IsRagnarok = true },
        new WorldMapEntry { Row = 4, Column = 3, Name = "Battlebound Shores 7", Region = "Ragnarok", IsRagnarok = true },
        new WorldMapEntry { Row = 4, Column = 4, Name = "Port Failure 2", Region = "Aanuun's Ward", IsSafeHaven = true, Badge = "Safe_Haven_0" },
        new WorldMapEntry { Row = 4, Column = 5, Name = "Second Strike", Region = "Endwind's Passage", IslandPosition = new PositionStub(296, -10) },
        new WorldMapEntry { Row = 4, Column = 6, Name = "Royal Frame", Region = "Endwind's Passage", IslandPosition = new PositionStub(329, -11) },
        new WorldMapEntry { Row = 4, Column = 7, Name = "Knightswatch Port", Region = "Aanuun's Ward", IsSafeHaven = true, Badge = "Safe_Haven_0" },
        new WorldMapEntry { Row = 4, Column = 8, Name = "Shiver South", Region = "Mirage Plateau", Badge = "Dungeon_1" },
        new WorldMapEntry { Row = 4, Column = 9, Name = "Pie Port 2", Region = "Mirage Plateau", Badge = "Dungeon_1" },
        new WorldMapEntry { Row = 4, Column = 10, Name = "Singer's Port", Region = "Aanuun's Ward", IsSafeHaven = true, Badge = "Safe_Haven_0" },
        new WorldMapEntry { Row = 4, Column = 11, Name = "First Strike 2", Region = "Mirage Plateau", Badge = "Dungeon_1", IslandPosition = new PositionStub(253, -77) },
        new WorldMapEntry { Row = 4, Column = 12, Name = "Castle's Peak", Region = "Mirage Plateau", Badge = "Dungeon_1", IslandPosition = new PositionStub(387, -147) },
        new WorldMapEntry { Row = 4, Column = 13, Name = "Castaway Paradise", Region = "Aanuun's Ward", IsSafeHaven = true, Badge = "Safe_Haven_0" },
        
        // Row 5
        new WorldMapEntry { Row = 5, Column = 1, Name = "Battlebound Shores 8", Region = "Ragnarok", IsRagnarok = true },
        new WorldMapEntry { Row = 5, Column = 2, Name = "Battlebound Shores 9", Region = "Ragnarok", IsRagnarok = true },
        new WorldMapEntry { Row = 5, Column = 3, Name = "Battlebound Shores 10", Region = "Ragnarok", IsRagnarok = true },
        new WorldMapEntry { Row = 5, Column = 4, Name = "Wildwax Shore", Region = "Endwind's Passage", IslandPosition = new PositionStub(291, 155) },
        new WorldMapEntry { Row = 5, Column = 5, Name = "Traders' Watch", Region = "Endwind's Passage", IslandPosition = new PositionStub(362, -12) },
        new WorldMapEntry { Row = 5, Column = 6, Name = "Three Player Cake", Region = "Endwind's Passage", IslandPosition = new PositionStub(424, 119) },
        new WorldMapEntry { Row = 5, Column = 7, Name = "Royal Frame 2", Region = "Endwind's Passage", IslandPosition = new PositionStub(366, -144) },
        new WorldMapEntry { Row = 5, Column = 8, Name = "Dune Security Checkpoint", Region = "Mirage Plateau", Badge = "Dungeon_1" },
        new WorldMapEntry { Row = 5, Column = 9, Name = "Neo Plaza", Region = "Mirage Plateau", Badge = "Dungeon_1" },
        new WorldMapEntry { Row = 5, Column = 10, Name = "Anglier's Proper", Region = "Mirage Plateau", Badge = "Dungeon_1" },
        new WorldMapEntry { Row = 5, Column = 11, Name = "Kingdom of Frosthold", Region = "Mirage Plateau", Badge = "Dungeon_1", IslandPosition = new PositionStub(448, 16) },
        new WorldMapEntry { Row = 5, Column = 12, Name = "Castle's Ascent 2", Region = "Mirage Plateau", Badge = "Dungeon_1", IslandPosition = new PositionStub(515, -20) },
        new WorldMapEntry { Row = 5, Column = 13, Name = "Celtaeri Port", Region = "Mirage Plateau", Badge = "Dungeon_1", IslandPosition = new PositionStub(86, -6) },
        
        // Row 6
        new WorldMapEntry { Row = 6, Column = 4, Name = "Shifting Glade Encampment", Region = "Endwind's Passage" },
        new WorldMapEntry { Row = 6, Column = 5, Name = "Silent Waters", Region = "Endwind's Passage" },
        new WorldMapEntry { Row = 6, Column = 6, Name = "Crimson Course", Region = "Endwind's Passage", IslandPosition = new PositionStub(242, 140)},
        new WorldMapEntry { Row = 6, Column = 7, Name = "Changing Cove", Region = "Endwind's Passage", IslandPosition = new PositionStub(344, 38)},
        new WorldMapEntry { Row = 6, Column = 8, Name = "Nox Port", Region = "Valor Vortex", Badge = "PvP", IslandPosition = new PositionStub(244, -14), IslandScale = 1.5 },
        new WorldMapEntry { Row = 6, Column = 9, Name = "Excalibur Arena", Region = "Valor Vortex", Badge = "PvP", IslandPosition = new PositionStub(244, -14), IslandScale = 1.5 },
        new WorldMapEntry { Row = 6, Column = 10, Name = "Queen's Rook Arena", Region = "Valor Vortex", Badge = "PvP", IslandPosition = new PositionStub(244, -14), IslandScale = 1.5 },
        new WorldMapEntry { Row = 6, Column = 11, Name = "Charity's Arena", Region = "Valor Vortex", Badge = "PvP", IslandPosition = new PositionStub(244, -14), IslandScale = 1.5 },
        new WorldMapEntry { Row = 6, Column = 12, Name = "Chaos Arena", Region = "Valor Vortex", Badge = "PvP", IslandPosition = new PositionStub(244, -14), IslandScale = 1.5 },
        new WorldMapEntry { Row = 6, Column = 13, Name = "Red Arena", Region = "Valor Vortex", Badge = "PvP", IslandPosition = new PositionStub(244, -14), IslandScale = 1.5 },
        // Row 7
        new WorldMapEntry { Row = 7, Column = 4, Name = "Heartwood Refuge", Region = "Endwind's Passage", IsSafeHaven = true, Badge = "Safe_Haven_0" },
        new WorldMapEntry { Row = 7, Column = 5, Name = "Dancing Bough", Region = "Endwind's Passage" },
        new WorldMapEntry { Row = 7, Column = 6, Name = "Hushed Ruins", Region = "Endwind's Passage", IslandPosition = new PositionStub(360, 53) },
        new WorldMapEntry { Row = 7, Column = 7, Name = "Faerie Fountain", Region = "Endwind's Passage", IsSafeHaven = true, Badge = "Safe_Haven_0" },
        new WorldMapEntry { Row = 7, Column = 8, Name = "Servant's Arena", Region = "Valor Vortex", Badge = "PvP", IslandPosition = new PositionStub(244, -14), IslandScale = 1.5 },
        new WorldMapEntry { Row = 7, Column = 9, Name = "Lightspeed Arena", Region = "Valor Vortex", Badge = "PvP", IslandPosition = new PositionStub(244, -14), IslandScale = 1.5 },
        new WorldMapEntry { Row = 7, Column = 10, Name = "Swift Harmony", Region = "Valor Vortex", IsSafeHaven = true, Badge = "Safe_Haven_0" },
        new WorldMapEntry { Row = 7, Column = 11, Name = "Orb's Arena", Region = "Valor Vortex", Badge = "PvP", IslandPosition = new PositionStub(244, -14), IslandScale = 1.5 },
        new WorldMapEntry { Row = 7, Column = 12, Name = "Vigillant's Arena", Region = "Valor Vortex", Badge = "PvP", IslandPosition = new PositionStub(244, -14), IslandScale = 1.5 },
        new WorldMapEntry { Row = 7, Column = 13, Name = "Safe Haven", Region = "Valor Vortex", IsSafeHaven = true, Badge = "Safe_Haven_0" },

        // Row 8
        new WorldMapEntry { Row = 8, Column = 4, Name = "Glimmerwood", Region = "Endwind's Passage" },
        new WorldMapEntry { Row = 8, Column = 5, Name = "Verdant Shade", Region = "Endwind's Passage" },
        new WorldMapEntry { Row = 8, Column = 6, Name = "Emerald Crossing", Region = "Endwind's Passage", IslandPosition = new PositionStub(313, -17) },
        new WorldMapEntry { Row = 8, Column = 7, Name = "Bloodgrove Ruins", Region = "Endwind's Passage", IslandPosition = new PositionStub(442, 68) },
        new WorldMapEntry { Row = 8, Column = 8, Name = "Arena of Fear", Region = "Valor Vortex", Badge = "PvP", IslandPosition = new PositionStub(244, -14), IslandScale = 1.5 },
        new WorldMapEntry { Row = 8, Column = 9, Name = "Copycat Arena", Region = "Valor Vortex", Badge = "PvP", IslandPosition = new PositionStub(244, -14), IslandScale = 1.5 },
        new WorldMapEntry { Row = 8, Column = 10, Name = "Tempest Arena", Region = "Valor Vortex", Badge = "PvP", IslandPosition = new PositionStub(244, -14), IslandScale = 1.5 },
        new WorldMapEntry { Row = 8, Column = 11, Name = "Seasons Arena", Region = "Valor Vortex", Badge = "PvP", IslandPosition = new PositionStub(244, -14), IslandScale = 1.5 },
        new WorldMapEntry { Row = 8, Column = 12, Name = "Three-Way Arena", Region = "Valor Vortex", Badge = "PvP", IslandPosition = new PositionStub(244, -14), IslandScale = 1.5 },
        new WorldMapEntry { Row = 8, Column = 13, Name = "Seeker Arena", Region = "Valor Vortex", Badge = "PvP", IslandPosition = new PositionStub(244, -14), IslandScale = 1.5 },


    };

    /// <summary>
    /// Atlantis grid in its own coordinate space, reusing positions (0,0) to (2,5) that also exist
    /// on the surface. It is passed to InitializePlane on its own, so its sectors never link to
    /// surface sectors. Its names alone decide IsAtlantis, and its safe-haven flags join
    /// SafeHavenNames through AllMaps.
    /// </summary>
    public static readonly List<WorldMapEntry> AtlantisMaps = new()
    {
        // Row 0
        new WorldMapEntry { Row = 0, Column = 0, Name = "Anuun Reef", Region = "Atlantean Expanse", IsAtlantis = true, Badge = "Dungeon_3" },
        new WorldMapEntry { Row = 0, Column = 1, Name = "Shoal of Lies", Region = "Atlantean Expanse", IsAtlantis = true, Badge = "Dungeon_3" },
        new WorldMapEntry { Row = 0, Column = 2, Name = "Islets of Truth", Region = "Atlantean Expanse", IsAtlantis = true, Badge = "Dungeon_3" },
        new WorldMapEntry { Row = 0, Column = 3, Name = "Alvendar's Bullet", Region = "Atlantean Expanse", IsAtlantis = true, Badge = "Dungeon_3" },
        new WorldMapEntry { Row = 0, Column = 4, Name = "Anuunstorm", Region = "Atlantean Expanse", IsAtlantis = true, Badge = "Dungeon_3" },
        new WorldMapEntry { Row = 0, Column = 5, Name = "Muisak's Island", Region = "Atlantean Expanse", IsAtlantis = true, Badge = "Dungeon_3" },
        // Row 1
        new WorldMapEntry { Row = 1, Column = 0, Name = "Adjeakishkuvik", Region = "Atlantean Expanse", IsAtlantis = true, Badge = "Dungeon_3" },
        new WorldMapEntry { Row = 1, Column = 1, Name = "Bavarowai's Storm", Region = "Atlantean Expanse", IsAtlantis = true, IsSafeHaven = true, Badge = "Safe_Haven_3" },
        new WorldMapEntry { Row = 1, Column = 2, Name = "Dawnsea Aisle", Region = "Atlantean Expanse", IsAtlantis = true, Badge = "Dungeon_3" },
        new WorldMapEntry { Row = 1, Column = 3, Name = "Ilmaiq", Region = "Atlantean Expanse", IsAtlantis = true, Badge = "Dungeon_3" },
        new WorldMapEntry { Row = 1, Column = 4, Name = "Zitiskwan Storm", Region = "Atlantean Expanse", IsAtlantis = true, IsSafeHaven = true, Badge = "Safe_Haven_3" },
        new WorldMapEntry { Row = 1, Column = 5, Name = "Felladrad's Reef", Region = "Atlantean Expanse", IsAtlantis = true, Badge = "Dungeon_3" },
        // Row 2
        new WorldMapEntry { Row = 2, Column = 0, Name = "Tuukinat", Region = "Atlantean Expanse", IsAtlantis = true, Badge = "Dungeon_3" },
        new WorldMapEntry { Row = 2, Column = 1, Name = "Tivgjoklituk Belt", Region = "Atlantean Expanse", IsAtlantis = true, Badge = "Dungeon_3" },
        new WorldMapEntry { Row = 2, Column = 2, Name = "Squid's Leap", Region = "Atlantean Expanse", IsAtlantis = true, Badge = "Dungeon_3" },
        new WorldMapEntry { Row = 2, Column = 3, Name = "Seascourge", Region = "Atlantean Expanse", IsAtlantis = true, Badge = "Dungeon_3" },
        new WorldMapEntry { Row = 2, Column = 4, Name = "Ferdight's Battle", Region = "Atlantean Expanse", IsAtlantis = true, Badge = "Dungeon_3" },
        new WorldMapEntry { Row = 2, Column = 5, Name = "Wekayaat's Maelstrom", Region = "Atlantean Expanse", IsAtlantis = true, Badge = "Dungeon_3" },
    };

    /// <summary>
    /// Id and entry rules for surface, dungeon, PvP and Sirendell maps. List order only matters
    /// where names repeat, because the name index keeps the last entry written: both 68 and 33 use
    /// DeepHavenArrival, and name lookups return 33. An item id of 0 with amount 0 means the access
    /// check looks at level alone. Entries with item 211 also need that many tokens; for example,
    /// West Poseidon (11002) needs 2.
    /// </summary>
    public static readonly IReadOnlyList<MapCellDataMessage> StaticMaps =
    [
         new()
        {
            // Needs level 17 plus one of item 211. The Sirendell cells below use the same item
            // with counts from 1 to 9.
            mapId = 166, mapName = "Aton's Crash", zone = MapZones.Atlantis, minLevel = 17, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 211), requiredItemAmount = 1,
        },
        new()
        {
            mapId = 68, mapName = WorldMapEntry.DeepHavenArrival, zone = MapZones.Dungeon1, minLevel = 30, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 62, mapName = "Thunderous Net", zone = MapZones.Dungeon1, minLevel = 26, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 61, mapName = "The Bullhorn", zone = MapZones.Dungeon1, minLevel = 26, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 60, mapName = "Savage Shores", zone = MapZones.Dungeon1, minLevel = 25, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 58, mapName = "Ridgeway", zone = MapZones.Dungeon1, minLevel = 23, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 57, mapName = "The Gauntlet", zone = MapZones.Dungeon1, minLevel = 23, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 72, mapName = "Northern Hawking Grounds", zone = MapZones.Dungeon2, minLevel = 32, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 73, mapName = "Southern Hawking Grounds", zone = MapZones.Dungeon2, minLevel = 33, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 76, mapName = "Lagoon's Revenge", zone = MapZones.Dungeon2, minLevel = 35, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 78, mapName = "Troving North", zone = MapZones.Dungeon2, minLevel = 36, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 80, mapName = "Troving South", zone = MapZones.Dungeon2, minLevel = 37, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 84, mapName = "Trodden North", zone = MapZones.Dungeon2, minLevel = 40, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 67, mapName = "The Intersection", zone = MapZones.Dungeon1, minLevel = 29, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 506, mapName = "Castle's Ascent", zone = MapZones.SafeHaven, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 63, mapName = "Rathbole Tunnel Route", zone = MapZones.Dungeon1, minLevel = 27, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 59, mapName = "The Forgotten Ruins", zone = MapZones.Dungeon1, minLevel = 24, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 505, mapName = "Castle's Peak", zone = MapZones.SafeHaven, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 56, mapName = "Curtains", zone = MapZones.Dungeon1, minLevel = 22, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 71, mapName = "Southern Craigdance Outpost", zone = MapZones.Dungeon2, minLevel = 32, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 507, mapName = "Castle's Approach", zone = MapZones.SafeHaven, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 75, mapName = "Pilum Cannon Line", zone = MapZones.Dungeon2, minLevel = 34, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 77, mapName = "Walm Island", zone = MapZones.Dungeon2, minLevel = 36, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 508, mapName = "Kingdom of Frosthold", zone = MapZones.SafeHaven, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 82, mapName = "Trodden South", zone = MapZones.Dungeon2, minLevel = 38, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 66, mapName = "Curtails Link Out", zone = MapZones.Dungeon1, minLevel = 28, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 65, mapName = "Cathedral of Clouds", zone = MapZones.Dungeon1, minLevel = 28, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 64, mapName = "Deep Haven", zone = MapZones.Dungeon1, minLevel = 27, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 54, mapName = "Port Anuun", zone = MapZones.Dungeon1, minLevel = 21, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 53, mapName = "North Anuun Crossing", zone = MapZones.Dungeon1, minLevel = 21, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 55, mapName = "West Figurehead", zone = MapZones.Dungeon1, minLevel = 22, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 69, mapName = "Narie Skewer", zone = MapZones.Dungeon2, minLevel = 31, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 70, mapName = "Radiant Beam Outpost", zone = MapZones.Dungeon2, minLevel = 31, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 74, mapName = "Cooltron HQ", zone = MapZones.Dungeon2, minLevel = 33, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 79, mapName = "Cooltron Slip", zone = MapZones.Dungeon2, minLevel = 37, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 81, mapName = "Trodden West", zone = MapZones.Dungeon2, minLevel = 38, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 83, mapName = "Trodden East", zone = MapZones.Dungeon2, minLevel = 39, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 11004, mapName = "North Poseidon", zone = MapZones.Sirendell, minLevel = 17, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 211), requiredItemAmount = 4,
        },
        new()
        {
            mapId = 11003, mapName = "East Poseidon", zone = MapZones.Sirendell, minLevel = 17, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 211), requiredItemAmount = 3,
        },
        new()
        {
            mapId = 11002, mapName = "West Poseidon", zone = MapZones.Sirendell, minLevel = 17, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 211), requiredItemAmount = 2,
        },
        new()
        {
            mapId = 52, mapName = "Lagoon's Edge", zone = MapZones.Dungeon1, minLevel = 20, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 48, mapName = "The Backyard", zone = MapZones.Dungeon1, minLevel = 16, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 47, mapName = "Twin Waters", zone = MapZones.Dungeon1, minLevel = 15, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 46, mapName = "The Doorstep", zone = MapZones.Dungeon1, minLevel = 14, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 10001, mapName = "Malum Permite", zone = MapZones.Dungeon3, minLevel = 52, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 10002, mapName = "Annualdis", zone = MapZones.Dungeon3, minLevel = 53, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 10003, mapName = "Ignus Fatuus", zone = MapZones.Dungeon3, minLevel = 54, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 10011, mapName = "Retribution", zone = MapZones.Dungeon3, minLevel = 56, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 10016, mapName = "Mobilis seu Inerta", zone = MapZones.Dungeon3, minLevel = 57, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 10014, mapName = "Argenta", zone = MapZones.Dungeon3, minLevel = 59, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 11005, mapName = "West Poseidon Link", zone = MapZones.Sirendell, minLevel = 17, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 211), requiredItemAmount = 5,
        },
        new()
        {
            mapId = 11009, mapName = "Domes", zone = MapZones.Sirendell, minLevel = 17, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 211), requiredItemAmount = 9,
        },
        new()
        {
            mapId = 11001, mapName = "Midway Port", zone = MapZones.Sirendell, minLevel = 17, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 211), requiredItemAmount = 1,
        },
        new()
        {
            mapId = 504, mapName = "Battlebound Shores", zone = MapZones.DivineHaven, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 49, mapName = "Castaway Camp Outer Sea", zone = MapZones.Dungeon1, minLevel = 17, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 45, mapName = "Midway Hook", zone = MapZones.Dungeon1, minLevel = 13, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 503, mapName = "Battlebound Shores 2", zone = MapZones.DivineHaven, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 10004, mapName = "Kendo", zone = MapZones.Dungeon3, minLevel = 51, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 10005, mapName = "Captains Bay", zone = MapZones.Dungeon3, minLevel = 48, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 511, mapName = "Battlebound Shores 9", zone = MapZones.SafeHaven, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 10009, mapName = "Scryer Ridge", zone = MapZones.Dungeon3, minLevel = 55, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 10010, mapName = "Fabulosa", zone = MapZones.Dungeon3, minLevel = 55, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 512, mapName = "Battlebound Shores 10", zone = MapZones.SafeHaven, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 11006, mapName = "South Poseidon", zone = MapZones.Sirendell, minLevel = 17, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 211), requiredItemAmount = 6,
        },
        new()
        {
            mapId = 11007, mapName = "West Poseidon Island One", zone = MapZones.Sirendell, minLevel = 17, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 211), requiredItemAmount = 7,
        },
        new()
        {
            mapId = 11008, mapName = "West Poseidon Island Two", zone = MapZones.Sirendell, minLevel = 17, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 211), requiredItemAmount = 8,
        },
        new()
        {
            mapId = 51, mapName = "Travelers Paradise", zone = MapZones.Dungeon1, minLevel = 19, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 50, mapName = "Petram Port", zone = MapZones.Dungeon1, minLevel = 18, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 44, mapName = "Puzzlekeep's Lockbox", zone = MapZones.Dungeon1, minLevel = 12, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 43, mapName = "Castaway Camp Inner Sea", zone = MapZones.Dungeon1, minLevel = 11, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 10006, mapName = "Aftermath", zone = MapZones.Dungeon3, minLevel = 50, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 10007, mapName = "Mars Obscura", zone = MapZones.Dungeon3, minLevel = 50, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 10008, mapName = "Sulpher Riptide", zone = MapZones.Dungeon3, minLevel = 45, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 10013, mapName = "Decrepit Wharf", zone = MapZones.Dungeon3, minLevel = 56, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 10015, mapName = "Wavecliff Catacombs", zone = MapZones.Dungeon3, minLevel = 58, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 10012, mapName = "Aurora Ascent", zone = MapZones.Dungeon3, minLevel = 60, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 36, mapName = "San Luis Bay: Tidehaven", zone = MapZones.DivineHaven, minLevel = 4, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 37, mapName = "San Luis Bay: Felhollowe", zone = MapZones.DivineHaven, minLevel = 5, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 38, mapName = "San Luis Bay: Astor's Grand", zone = MapZones.DivineHaven, minLevel = 6, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 42, mapName = "The Flags", zone = MapZones.Dungeon1, minLevel = 10, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 87, mapName = "Swift Harmony Lagan", zone = MapZones.PvP, minLevel = 42, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 89, mapName = "Copycat Lagan", zone = MapZones.PvP, minLevel = 43, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 92, mapName = "Dancing Bough Lagan", zone = MapZones.PvP, minLevel = 45, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 95, mapName = "Charity's Lagan", zone = MapZones.PvP, minLevel = 47, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 98, mapName = "Duel Lagan", zone = MapZones.PvP, minLevel = 48, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 100, mapName = "Orb's Lagan", zone = MapZones.PvP, minLevel = 50, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 501, mapName = "Kingdom of Naviette", zone = MapZones.SafeHaven, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 35, mapName = "Skraper Rise", zone = MapZones.DivineHaven, minLevel = 3, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 39, mapName = "Skraper Petrel", zone = MapZones.DivineHaven, minLevel = 7, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 502, mapName = "Endwind's Passage", zone = MapZones.SafeHaven, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 85, mapName = "Nox Port Lagan", zone = MapZones.PvP, minLevel = 41, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 86, mapName = "Excalibur Lagan", zone = MapZones.PvP, minLevel = 41, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 509, mapName = "Aanuun's Ward", zone = MapZones.SafeHaven, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 93, mapName = "Servant's Lagan", zone = MapZones.PvP, minLevel = 46, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 94, mapName = "Lightspeed Lagan", zone = MapZones.PvP, minLevel = 46, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 510, mapName = "Aisle of Cats", zone = MapZones.SafeHaven, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 33, mapName = WorldMapEntry.DeepHavenArrival, zone = MapZones.DivineHaven, minLevel = 1, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 34, mapName = "Skraper Center", zone = MapZones.DivineHaven, minLevel = 2, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 40, mapName = "Skraper Riml", zone = MapZones.DivineHaven, minLevel = 8, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 41, mapName = "Skraper Mast", zone = MapZones.DivineHaven, minLevel = 9, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 88, mapName = "Servant's Arena Lagan", zone = MapZones.PvP, minLevel = 42, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 90, mapName = "Lightspeed Arena Lagan", zone = MapZones.PvP, minLevel = 43, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 91, mapName = "Swift Harmony", zone = MapZones.PvP, minLevel = 44, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 96, mapName = "Orb's Arena Lagan", zone = MapZones.PvP, minLevel = 47, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 97, mapName = "Vigillant's Lagan", zone = MapZones.PvP, minLevel = 48, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },
        new()
        {
            mapId = 99, mapName = "Seeker's Lagan's", zone = MapZones.PvP, minLevel = 49, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 0), requiredItemAmount = 0,
        },

    ];

    /// <summary>
    /// Atlantis cell rules. Every entry has minLevel 0, so access depends only on holding item 143
    /// in the stated count. Several names cover more than one id: Felladrad's Reef 208/209,
    /// Seascourge 207/210, Adjeakishkuvik 203/204, Tivgjoklituk Belt 205/206 and Wekayaat's
    /// Maelstrom 216/215/213. Id lookups reach each of them, but the name index keeps the last one
    /// listed. Name lookups, and the grid links built from them, therefore use 209, 210, 204, 206
    /// and 213.
    /// </summary>
    public static readonly IReadOnlyList<MapCellDataMessage> StaticAtlantisMaps = new List<MapCellDataMessage>
    {
        new()
        {
            // With minLevel 0 the level guard is skipped. A player at any level holding one item
            // 143, counted across ACTIONITEMS and NONPERISHABLE, may enter 202; with none,
            // IsMapAccessible returns false.
            mapId = 202, mapName = "Bavarowai's Storm", zone = MapZones.Atlantis, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 143), requiredItemAmount = 1,
        },
        new()
        {
            mapId = 201, mapName = "Tuukinat", zone = MapZones.Atlantis, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 143), requiredItemAmount = 1,
        },
        new()
        {
            mapId = 208, mapName = "Felladrad's Reef", zone = MapZones.Atlantis, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 143), requiredItemAmount = 2,
        },
        new()
        {
            mapId = 209, mapName = "Felladrad's Reef", zone = MapZones.Atlantis, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 143), requiredItemAmount = 3,
        },
        new()
        {
            mapId = 216, mapName = "Wekayaat's Maelstrom", zone = MapZones.Atlantis, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 143), requiredItemAmount = 6,
        },
        new()
        {
            mapId = 215, mapName = "Wekayaat's Maelstrom", zone = MapZones.Atlantis, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 143), requiredItemAmount = 6,
        },
        new()
        {
            mapId = 203, mapName = "Adjeakishkuvik", zone = MapZones.Atlantis, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 143), requiredItemAmount = 1,
        },
        new()
        {
            mapId = 521, mapName = "Shoal of Lies", zone = MapZones.Atlantis, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 143), requiredItemAmount = 1,
        },
        new()
        {
            mapId = 207, mapName = "Seascourge", zone = MapZones.Atlantis, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 143), requiredItemAmount = 2,
        },
        new()
        {
            mapId = 210, mapName = "Seascourge", zone = MapZones.Atlantis, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 143), requiredItemAmount = 3,
        },
        new()
        {
            mapId = 522, mapName = "Dawnsea Aisle", zone = MapZones.Atlantis, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 143), requiredItemAmount = 1,
        },
        new()
        {
            mapId = 214, mapName = "Ilmaiq", zone = MapZones.Atlantis, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 143), requiredItemAmount = 5,
        },
        new()
        {
            mapId = 204, mapName = "Adjeakishkuvik", zone = MapZones.Atlantis, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 143), requiredItemAmount = 1,
        },
        new()
        {
            mapId = 205, mapName = "Tivgjoklituk Belt", zone = MapZones.Atlantis, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 143), requiredItemAmount = 2,
        },
        new()
        {
            mapId = 206, mapName = "Tivgjoklituk Belt", zone = MapZones.Atlantis, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 143), requiredItemAmount = 2,
        },
        new()
        {
            mapId = 211, mapName = "Ferdight's Battle", zone = MapZones.Atlantis, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 143), requiredItemAmount = 4,
        },
        new()
        {
            mapId = 212, mapName = "Ferdight's Battle", zone = MapZones.Atlantis, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 143), requiredItemAmount = 4,
        },
        new()
        {
            mapId = 213, mapName = "Wekayaat's Maelstrom", zone = MapZones.Atlantis, minLevel = 0, type = 0,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, 143), requiredItemAmount = 5,
        }
    };

    /// <summary>
    /// Raid definitions whose level bands run 1-15, 16-20, 21-30, 31-50 and 51-60 without gaps.
    /// Only MapId, Name, Item and MinLevel are copied into StaticRaidMaps; MaxLevel stays on these
    /// entries.
    /// </summary>
    public static readonly IReadOnlyList<RaidMapEntry> RaidMaps =
    [
        new() { MapId = 301, Name = "Twin's Sail", Item = RaidMapActionItems.LIGHT, MinLevel = 1, MaxLevel = 15 },
        new() { MapId = 300, Name = "Black Lagoon", Item = RaidMapActionItems.BEHEMOTH, MinLevel = 16, MaxLevel = 20 },
        new() { MapId = 302, Name = "Mirage Plateau", Item = RaidMapActionItems.COMMONWEALTH, MinLevel = 21, MaxLevel = 30 },
        new() { MapId = 305, Name = "Salt Ridge Summit", Item = RaidMapActionItems.HAI_YAN, MinLevel = 31, MaxLevel = 50 },
        new() { MapId = 307, Name = "Seaflame Way", Item = RaidMapActionItems.KALYTRON, MinLevel = 51, MaxLevel = 60 }
    ];

    /// <summary>
    /// Projects each raid into a cell with zone Raid, type 3, the raid's item cast to short as the
    /// token id, and an amount of 1. ToList runs once during type initialization, so later reads
    /// see this fixed snapshot. RaidMaps must be declared above this field because static field
    /// initializers run in textual order.
    /// </summary>
    public static readonly IReadOnlyList<MapCellDataMessage> StaticRaidMaps =
        RaidMaps.Select(raid => new MapCellDataMessage
        {
            mapId = raid.MapId,
            mapName = raid.Name,
            zone = MapZones.Raid,
            minLevel = raid.MinLevel,
            type = 3,
            requiredItem = new DefaultItemKey(DefaultItemTypes.NONE, (short)raid.Item),
            requiredItemAmount = 1
        }).ToList();

    /// <summary>
    /// Surface entries followed by Atlantis entries. This is a new lazy sequence on every access,
    /// so each IsRagnarok or IsDivineHaven call rescans both lists.
    /// </summary>
    public static IEnumerable<WorldMapEntry> AllMaps => Maps.Concat(AtlantisMaps);
    /// <summary>
    /// Id index over all three cell lists, filled by the static constructor. Writes use the
    /// indexer, so a repeated id keeps the last cell written.
    /// </summary>
    private static readonly Dictionary<int, MapCellDataMessage> StaticMapCellsById = new();
    /// <summary>
    /// Case-insensitive name index. For repeated names the last write wins; raid cells are written
    /// after Atlantis cells, which are written after StaticMaps.
    /// </summary>
    private static readonly Dictionary<string, MapCellDataMessage> StaticMapCellsByName = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Neighbour records keyed by the current cell's map id, filled by InitializePlane.
    /// </summary>
    private static readonly Dictionary<short, MapCorner> mapCornerData = new();
    /// <summary>
    /// The same neighbour records keyed by the grid entry's name, ignoring case.
    /// </summary>
    private static readonly Dictionary<string, MapCorner> mapCornerDataByName = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Read-only views over the private corner dictionaries, so callers can enumerate records
    /// without changing them.
    /// </summary>
    public static IReadOnlyDictionary<short, MapCorner> MapCornerData => mapCornerData;
    public static IReadOnlyDictionary<string, MapCorner> MapCornerDataByName => mapCornerDataByName;
    /// <summary>
    /// Names of every grid entry flagged IsSafeHaven, compared ignoring case. It is built by a
    /// field initializer, which runs before the static constructor and after Maps and AtlantisMaps
    /// above are already filled.
    /// </summary>
    private static readonly HashSet<string> SafeHavenNames = AllMaps
        .Where(m => m.IsSafeHaven)
        .Select(m => m.Name)
        .ToHashSet(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Order matters here: all three cell lists must be indexed before InitializeMapCorners runs.
    /// InitializePlane resolves every grid entry and every neighbour through GetStaticMapCell by
    /// name. Run earlier, every lookup would miss and no corner record would be stored.
    /// </summary>
    static WorldMapDefinitions()
    {
        // Initialize Static Map Cells
        foreach (var cell in StaticMaps)
        {
            // Uses indexer assignment rather than Add, so a duplicate id or name overwrites the
            // earlier entry instead of throwing during type initialization.
            StaticMapCellsById[cell.mapId] = cell;
            // StaticMaps has two cells named DeepHavenArrival, 68 and then 33; this write leaves
            // 33 in the name index.
            StaticMapCellsByName[cell.mapName] = cell;
        }

        // Atlantis cells are indexed after StaticMaps, so on a shared id or name the Atlantis cell
        // replaces the earlier one.
        foreach (var cell in StaticAtlantisMaps)
        {
            StaticMapCellsById[cell.mapId] = cell;
            StaticMapCellsByName[cell.mapName] = cell;
        }

        // Raid cells are written last and win any id or name clash with the earlier lists.
        foreach (var cell in StaticRaidMaps)
        {
            StaticMapCellsById[cell.mapId] = cell;
            StaticMapCellsByName[cell.mapName] = cell;
        }

        // Builds the neighbour records now that name lookups resolve.
        InitializeMapCorners();
    }

    /// <summary>
    /// Rebuilds both corner dictionaries from the two grids.
    /// </summary>
    private static void InitializeMapCorners()
    {
        // Clearing first makes a repeat call start from empty instead of merging with old records.
        mapCornerData.Clear();
        mapCornerDataByName.Clear();

        // Each grid gets its own coordinate dictionary inside InitializePlane, so surface (0,0)
        // and Atlantis (0,0) never become neighbours.
        InitializePlane(Maps);
        // The Atlantis pass runs second, so on an id or name shared with the surface its record
        // replaces the surface one.
        InitializePlane(AtlantisMaps);
    }

    /// <summary>
    /// Returns the out value from TryGetValue and discards the success flag, so an id without a
    /// record yields the default for MapCorner.
    /// </summary>
    public static MapCorner? GetMapCorner(short mapId)
    {
        _ = mapCornerData.TryGetValue(mapId, out var corner);
        return corner;
    }

    /// <summary>
    /// Narrows the id to short before lookup. In the default unchecked context an id above 32767
    /// wraps (32768 becomes -32768), so it either misses or matches a different key.
    /// </summary>
    public static MapCorner? GetMapCorner(int mapId) => GetMapCorner((short)mapId);

    /// <summary>
    /// Null, empty or whitespace input returns null without a lookup. Otherwise the name is trimmed
    /// and matched ignoring case, so " castle's peak " finds the record stored for Castle's Peak.
    /// </summary>
    public static MapCorner? GetMapCorner(string? mapName)
    {
        if (string.IsNullOrWhiteSpace(mapName))
            return null;

        _ = mapCornerDataByName.TryGetValue(mapName.Trim(), out var corner);
        return corner;
    }

    /// <summary>
    /// Id lookup across all three cell lists. A miss returns null because MapCellDataMessage is a
    /// class.
    /// </summary>
    public static MapCellDataMessage? GetStaticMapCell(int mapId)
    {
        _ = StaticMapCellsById.TryGetValue(mapId, out var cell);
        return cell;
    }

    /// <summary>
    /// Trimmed, case-insensitive name lookup; blank input returns null. Where names repeat, the
    /// cell written last by the static constructor comes back; for example, Seascourge gives 210.
    /// </summary>
    public static MapCellDataMessage? GetStaticMapCell(string? mapName)
    {
        if (string.IsNullOrWhiteSpace(mapName))
            return null;

        _ = StaticMapCellsByName.TryGetValue(mapName.Trim(), out var cell);
        return cell;
    }

    /// <summary>
    /// True only when the trimmed name matches an AtlantisMaps entry, ignoring case, by linear scan
    /// on each call. The cell's zone is not consulted, so Aton's Crash returns false: it is zoned
    /// Atlantis but has no AtlantisMaps entry.
    /// </summary>
    public static bool IsAtlantis(string? mapName) =>
        !string.IsNullOrWhiteSpace(mapName) &&
        AtlantisMaps.Any(atlantis => string.Equals(atlantis.Name, mapName.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Scans surface and Atlantis entries for one flagged IsRagnarok whose name matches the trimmed
    /// input. In this data only the Battlebound Shores grid entries carry that flag, so
    /// "battlebound shores 7" gives true.
    /// </summary>
    public static bool IsRagnarok(string? mapName) =>
        !string.IsNullOrWhiteSpace(mapName) &&
        AllMaps.Any(ragnarok =>
            ragnarok.IsRagnarok &&
            string.Equals(ragnarok.Name, mapName.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Atlantis is tested before Ragnarok, so a name listed under both would report Atlantis.
    /// Anything else, including null or an unknown name, falls through to Surface.
    /// </summary>
    public static MapLayers GetLayer(string? mapName)
    {
        // Relies on IsAtlantis's trimmed, case-insensitive match, so " tuukinat " gives Atlantis.
        if (IsAtlantis(mapName))
            return MapLayers.Atlantis;

        if (IsRagnarok(mapName))
            return MapLayers.Ragnarok;

        return MapLayers.Surface;
    }

    /// <summary>
    /// Linear search of the five raids by id; for example, 305 yields Salt Ridge Summit.
    /// </summary>
    public static RaidMapEntry? GetRaidMap(int mapId) => RaidMaps.FirstOrDefault(raid => raid.MapId == mapId);

    /// <summary>
    /// Treats a null result from GetRaidMap as not a raid.
    /// </summary>
    public static bool IsRaidMap(int mapId) => GetRaidMap(mapId) is not null;

    public const string DeepHavenArrival = "DH-1";

    /// <summary>
    /// Matches the trimmed name, ignoring case, against grid entries whose IsDivineHaven is true;
    /// blank input returns false.
    /// </summary>
    public static bool IsDivineHaven(string? mapName) =>
        !string.IsNullOrWhiteSpace(mapName) &&
        AllMaps.Any(map => map.IsDivineHaven && string.Equals(map.Name, mapName.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Resolves the id to its cell name first. An unknown id passes null and returns false.
    /// </summary>
    public static bool IsDivineHaven(int mapId) => IsDivineHaven(GetStaticMapCell(mapId)?.mapName);

    /// <summary>
    /// A map counts as a safe haven when its trimmed name is in SafeHavenNames or starts with
    /// either prefix below, both compared ignoring case. The cell's zone is never read. Castle's
    /// Ascent (506) has zone SafeHaven, but its grid entry has no IsSafeHaven flag, so it returns
    /// false. Swift Harmony (91) has zone PvP, but the grid entry of that name is flagged, so it
    /// returns true.
    /// </summary>
    public static bool IsSafeHaven(string? mapName)
    {
        if (string.IsNullOrWhiteSpace(mapName))
            return false;

        // Trimmed once, so the set lookup and both prefix tests see the same text.
        var normalized = mapName.Trim();

        // The name set catches flagged grid entries. The prefix tests also accept any name
        // starting with either fixed text, even one with no grid entry or cell.
        return SafeHavenNames.Contains(normalized) ||
               normalized.StartsWith("SAFE_HAVEN_PREFIX_1", StringComparison.OrdinalIgnoreCase) ||
               normalized.StartsWith("SAFE_HAVEN_PREFIX_2", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Resolves the id through the cell index; an id without a cell is not a safe haven.
    /// </summary>
    public static bool IsSafeHaven(int mapId)
    {
        var cell = GetStaticMapCell(mapId);
        return cell is not null && IsSafeHaven(cell.mapName);
    }

    /// <summary>
    /// Id overload. A map id with no static cell is treated as accessible; otherwise the cell
    /// overload decides.
    /// </summary>
    public static bool IsMapAccessible(
        int mapId,
        int level,
        System.Collections.Concurrent.ConcurrentDictionary<
            TorvoNex.Seafight.Enums.InventoryItemTypes,
            System.Collections.Concurrent.ConcurrentDictionary<int, long>> inventory)
    {
        var cell = GetStaticMapCell(mapId);
        if (cell == null) return true;

        return IsMapAccessible(cell, level, inventory);
    }

    /// <summary>
    /// Name overload with the same rule: an unresolved name is accessible. A null or blank name
    /// also takes that path, since GetStaticMapCell returns null for it.
    /// </summary>
    public static bool IsMapAccessible(
        string mapName,
        int level,
        System.Collections.Concurrent.ConcurrentDictionary<
            TorvoNex.Seafight.Enums.InventoryItemTypes,
            System.Collections.Concurrent.ConcurrentDictionary<int, long>> inventory)
    {
        var cell = GetStaticMapCell(mapName);
        if (cell == null) return true;

        return IsMapAccessible(cell, level, inventory);
    }

    /// <summary>
    /// Decides entry from level and inventory. Cells without a real token requirement (no item, or
    /// amount 0) need only minLevel &lt;= level. Token cells fail when minLevel is above zero and
    /// above the player's level. Otherwise the token's total across the ACTIONITEMS and
    /// NONPERISHABLE categories must reach requiredItemAmount.
    /// </summary>
    public static bool IsMapAccessible(
        MapCellDataMessage cell,
        int level,
        System.Collections.Concurrent.ConcurrentDictionary<
            TorvoNex.Seafight.Enums.InventoryItemTypes,
            System.Collections.Concurrent.ConcurrentDictionary<int, long>> inventory)
    {
        // A null cell is accessible, matching the two overloads above.
        if (cell == null) return true;

        // Every cell defined in this class uses type NONE, so in practice the id decides here, and
        // 0 means no token.
        var needsItem = cell.requiredItem.Type != DefaultItemTypes.NONE || cell.requiredItem.Id > 0;
        var needsAmount = cell.requiredItemAmount > 0;

        // Some rooms store a token item but amount 0 (not actually consumed/required).
        if (!needsItem || !needsAmount)
        {
            // Example: The Doorstep (46) has minLevel 14 and no token, so level 13 gives false and
            // level 14 gives true. A negative level fails even against minLevel 0.
            return cell.minLevel <= level;
        }

        // If a required item exists and consumes 1+, enforce level and token possession.
        if (cell.minLevel > 0 && cell.minLevel > level) return false;

        // Running total of the token across categories, kept as long to match the inventory's long
        // counts.
        long found = 0;
        // With no inventory the total stays 0. Because requiredItemAmount is positive on this
        // path, the result is then false.
        if (inventory != null)
        {
            // Only these two categories are searched; a token held under any other category does
            // not count.
            foreach (var cat in inventory.Where(category =>
                         category.Key == TorvoNex.Seafight.Enums.InventoryItemTypes.ACTIONITEMS ||
                         category.Key == TorvoNex.Seafight.Enums.InventoryItemTypes.NONPERISHABLE))
            {
                // Matches on requiredItem.Id alone; the item's type is not compared.
                if (cat.Value.TryGetValue(cell.requiredItem.Id, out var amount))
                    found += amount;
            }
        }

        // Example: Wekayaat's Maelstrom (216) needs six of item 143. Four in ACTIONITEMS plus two
        // in NONPERISHABLE sum to 6 and pass; five in total fail.
        return found >= cell.requiredItemAmount;
    }

    /// <summary>
    /// Builds neighbour records for one grid. Each entry that resolves to a static cell by name
    /// gets a MapCorner holding the cell ids of the entries directly above, below, left and right
    /// of it. The record is stored under the entry's id and under its name, so the cell indexes
    /// must be filled first. Example: Castle's Ascent (3,12) resolves to 506. Castle's Peak below
    /// it resolves to 505, while Shiver North on the left and First Strike on the right have no
    /// cell. The record therefore holds DownMapID 505 and null on every other side.
    /// </summary>
    internal static void InitializePlane(IEnumerable<WorldMapEntry> maps)
    {
        // Materialized once, so the dictionary build and the loop below see the same entries and a
        // lazy source is enumerated only once.
        var materializedMaps = maps.ToList();
        // Keyed by (Row, Column). ToDictionary throws ArgumentException if two entries in one grid
        // share a position, which would abort type initialization.
        var mapsByCoordinates = materializedMaps.ToDictionary(map => (map.Row, map.Column));

        foreach (var map in materializedMaps)
        {
            #region Get Static Map Cell

            // An entry whose name has no cell, such as The White Court, gets no record at all. It
            // is still found as a neighbour below, but then yields a null id.
            var currentCell = GetStaticMapCell(map.Name);
            if (currentCell is null)
                continue;

            #endregion

            #region Get Static Map Cell for each direction

            // Row minus one is up and row plus one is down. TryGetValue leaves the variable null
            // at the grid's edge or at a gap.
            mapsByCoordinates.TryGetValue((map.Row - 1, map.Column), out var upMap);
            mapsByCoordinates.TryGetValue((map.Row + 1, map.Column), out var downMap);
            // Column minus one is left and column plus one is right.
            mapsByCoordinates.TryGetValue((map.Row, map.Column - 1), out var leftMap);
            mapsByCoordinates.TryGetValue((map.Row, map.Column + 1), out var rightMap);
            
            #endregion
            
            #region Set mapCornerData given the dimension

            // Each side becomes the neighbour's cell id, or null when there is no neighbour or the
            // neighbour's name has no cell. In the Atlantis grid, Bavarowai's Storm (1,1, id 202)
            // gets up 521 (Shoal of Lies) and right 522 (Dawnsea Aisle). It gets left 204 and down
            // 206, because Adjeakishkuvik and Tivgjoklituk Belt resolve to their last-indexed ids.
            var corner = new MapCorner
            {
                UpperMapID = GetStaticMapCell(upMap?.Name)?.mapId is { } upMapId ? upMapId : null,
                DownMapID = GetStaticMapCell(downMap?.Name)?.mapId is { } downMapId ? downMapId : null,
                LeftMapID = GetStaticMapCell(leftMap?.Name)?.mapId is { } leftMapId ? leftMapId : null,
                RightMapID = GetStaticMapCell(rightMap?.Name)?.mapId is { } rightMapId ? rightMapId : null,
            };

            // Keyed by the cell's id, so if two grid entries resolve to the same cell, only the
            // record of the one processed later remains.
            mapCornerData[currentCell.mapId] = corner;
            // Keyed by the grid name, which GetMapCorner(string) reaches with trimmed,
            // case-insensitive input.
            mapCornerDataByName[map.Name] = corner;
            
            #endregion
        }
    }
}
