/*
 * Tests for WorldMapDefinitions' static lookups: map cells by id or name, raid maps, haven and
 * layer checks, and whether a player's level and inventory open a map. Inventory builds the nested
 * type-to-id-to-amount dictionaries that IsMapAccessible reads, so each case states exactly which
 * item type holds each amount.
 */
using System.Collections.Concurrent;
using TorvoNex.Seafight.Data;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Enums.Items;
using Xunit;

namespace TorvoNex.Seafight.Tests;

public class WorldMapDefinitionsTests
{
    /// <summary>
    /// A repeated type and id pair overwrites the earlier amount rather than adding to it.
    /// </summary>
    private static ConcurrentDictionary<InventoryItemTypes, ConcurrentDictionary<int, long>> Inventory(
        params (InventoryItemTypes Type, int Id, long Amount)[] items)
    {
        var inventory = new ConcurrentDictionary<InventoryItemTypes, ConcurrentDictionary<int, long>>();
        foreach (var (type, id, amount) in items)
            inventory.GetOrAdd(type, _ => new())[id] = amount;
        return inventory;
    }

    [Fact]
    public void Lookups_ByIdAndName()
    {
        Assert.Equal("Castle's Ascent", WorldMapDefinitions.GetStaticMapCell(506)!.mapName);
        // Name lookups trim surrounding spaces and ignore case.
        Assert.Equal(506, WorldMapDefinitions.GetStaticMapCell("  CASTLE'S ASCENT ")!.mapId);
        // A repeated name resolves to the cell listed last.
        Assert.Equal(209, WorldMapDefinitions.GetStaticMapCell("Felladrad's Reef")!.mapId);
        // An unknown id gives null rather than throwing.
        Assert.Null(WorldMapDefinitions.GetStaticMapCell(99999));
        Assert.Equal("Black Lagoon", WorldMapDefinitions.GetRaidMap(300)!.Name);
    }

    /// <summary>
    /// Divine haven status follows the region of the map's grid entry. A safe haven in another
    /// region and a name with no grid entry both give false.
    /// </summary>
    [Theory]
    [InlineData("Kingdom of Naviette", true)]   // Aanuun's Ward
    [InlineData("Port Failure", true)]          // safe haven in Aanuun's Ward
    [InlineData("Battlebound Shores 4", false)] // Ragnarok safe haven, other region
    [InlineData("Castle's Ascent", false)]
    [InlineData("DH-1", false)]                 // only a static cell name, no grid entry
    public void IsDivineHaven_FollowsTheRegion(string name, bool expected)
        => Assert.Equal(expected, WorldMapDefinitions.IsDivineHaven(name));

    [Fact]
    public void HavenAndLayerRules()
    {
        Assert.True(WorldMapDefinitions.IsDivineHaven(501));
        // Name checks here also trim spaces and ignore case.
        Assert.True(WorldMapDefinitions.IsSafeHaven(" swift harmony"));
        Assert.True(WorldMapDefinitions.IsSafeHaven(91));
        Assert.False(WorldMapDefinitions.IsSafeHaven(506)); // zone SafeHaven, grid entry not flagged
        Assert.True(WorldMapDefinitions.IsAtlantis("Shoal of Lies"));
        Assert.False(WorldMapDefinitions.IsAtlantis("Aton's Crash")); // Atlantis zone, no grid entry
        Assert.True(WorldMapDefinitions.IsRagnarok("Battlebound Shores 9"));
        Assert.Equal(MapLayers.Atlantis, WorldMapDefinitions.GetLayer("Tuukinat"));
        // The base name without a number still maps to Ragnarok.
        Assert.Equal(MapLayers.Ragnarok, WorldMapDefinitions.GetLayer("Battlebound Shores"));
        Assert.Equal(MapLayers.Surface, WorldMapDefinitions.GetLayer("Castle's Ascent"));
        // A null name falls back to Surface.
        Assert.Equal(MapLayers.Surface, WorldMapDefinitions.GetLayer(null));
    }

    [Fact]
    public void IsMapAccessible_ByLevelItemAndAmount()
    {
        // North Poseidon (11004): level 17 and 4 of item 211, counted over ACTIONITEMS and NONPERISHABLE.
        var enough = Inventory((InventoryItemTypes.ACTIONITEMS, 211, 3), (InventoryItemTypes.NONPERISHABLE, 211, 1));
        // 3 + 1 = 4 items across the two types, at exactly level 17, is enough.
        Assert.True(WorldMapDefinitions.IsMapAccessible(11004, 17, enough));
        // One level short of 17 fails.
        Assert.False(WorldMapDefinitions.IsMapAccessible(11004, 16, enough));
        // 3 items in ACTIONITEMS alone are one short of 4.
        Assert.False(WorldMapDefinitions.IsMapAccessible(11004, 17, Inventory((InventoryItemTypes.ACTIONITEMS, 211, 3))));
        // Items in QUESTITEMS are not counted, even 9 of them.
        Assert.False(WorldMapDefinitions.IsMapAccessible(11004, 17, Inventory((InventoryItemTypes.QUESTITEMS, 211, 9))));
        // A null inventory gives false rather than an exception, even at level 60.
        Assert.False(WorldMapDefinitions.IsMapAccessible("North Poseidon", 60, null!));

        // Level-only map: Curtains (56) needs level 22.
        Assert.False(WorldMapDefinitions.IsMapAccessible(56, 21, Inventory()));
        // Exactly level 22 passes, and the lowercase name still finds the map.
        Assert.True(WorldMapDefinitions.IsMapAccessible("curtains", 22, Inventory()));

        // Raid: Black Lagoon (300) needs level 16 and one BEHEMOTH ticket.
        var ticket = Inventory((InventoryItemTypes.ACTIONITEMS, (int)RaidMapActionItems.BEHEMOTH, 1));
        // The ticket is counted by the BEHEMOTH enum value as an id under ACTIONITEMS.
        Assert.True(WorldMapDefinitions.IsMapAccessible(300, 16, ticket));
        Assert.False(WorldMapDefinitions.IsMapAccessible(300, 16, Inventory()));

        // Maps without a static cell are open.
        Assert.True(WorldMapDefinitions.IsMapAccessible(99999, 0, Inventory()));
    }
}
