/*
 * Checks that NpcCatalog reads its entries from the JSON file at NpcCatalog.FilePath and keeps
 * NPCs and monsters apart, so both kinds may share an id. It also checks that Load on a path with
 * no file returns an empty catalogue. The first test overwrites the file at the catalogue's own
 * path.
 */
using TorvoNex.Seafight.Data;
using Xunit;

namespace TorvoNex.Seafight.Tests;

public class NpcCatalogTests
{
    [Fact]
    public void Entries_LoadFromFilePath_AndSplitNpcsFromMonsters()
    {
        // Sample data for the test only: an NPC and a monster sharing id 7.
        Directory.CreateDirectory(Path.GetDirectoryName(NpcCatalog.FilePath)!);
        // The two entries use different property casing and different Type values, and both must
        // load.
        File.WriteAllText(NpcCatalog.FilePath, """
            [ { "id": 7, "name": "A", "type": "Atlantis NPC", "mapIds": [1, 2], "boardingValue": 5,
                "spawnConditions": [ { "condition": "npc_kill", "amount": 3, "npcIds": [7] } ] },
              { "Id": 7, "Name": "B", "Type": "Canavar", "Variants": [ { "Hp": 10, "MapIds": [3] } ] } ]
            """);

        Assert.Equal(["A", "B"], NpcCatalog.Entries.Select(e => e.Name));
        // Find's flag picks the kind: true for NPC, false for monster. So id 7 yields two distinct
        // entries, and each LocaKey prefix follows its kind.
        var npc = NpcCatalog.Find(7, true)!;
        var monster = NpcCatalog.Find(7, false)!;
        Assert.Equal(("A", "seafight.npcs.7", true), (npc.Name, npc.LocaKey, npc.IsBoardable));
        Assert.Equal(("B", "seafight.monsters.7", false), (monster.Name, monster.LocaKey, monster.IsBoardable));
        Assert.Equal(3, npc.SpawnConditions[0].Amount);
        Assert.Equal([3], monster.Variants![0].MapIds);
        // An id with no entry returns null rather than throwing.
        Assert.Null(NpcCatalog.Find(8, true));
    }

    [Fact]
    public void Load_MissingFile_GivesEmptyCatalogue()
        => Assert.Empty(NpcCatalog.Load(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json")));
}
