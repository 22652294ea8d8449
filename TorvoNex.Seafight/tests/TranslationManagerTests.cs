/*
 * Tests for TranslationManager build a manager by writing straight into its Translations table,
 * then check the strings its lookups return. They cover resource ids with %n parameters and
 * {%@key%} references; item, NPC and category names; the item-name cache; and saving and reloading
 * the table as JSON. The last two tests use the shared Data/Translations folder beside the test
 * binaries and delete it first, so a file left by an earlier run cannot satisfy LoadSaved.
 */
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Managers;
using TorvoNex.Seafight.Stubs;
using Xunit;

namespace TorvoNex.Seafight.Tests;

public class TranslationManagerTests
{
    /// <summary>
    /// Entries are written with the indexer, so a repeated key keeps its last value instead of
    /// throwing.
    /// </summary>
    private static TranslationManager With(params (string Key, string Value)[] entries)
    {
        var tm = new TranslationManager();
        foreach (var (key, value) in entries)
            tm.Translations[key] = value;
        return tm;
    }

    [Fact]
    public void FormatResourceId_FillsParametersAndReferences()
    {
        var tm = With(
            ("seafight.quests.informer", "{%@seafight.npcs.5%} : %1 (%3)"),
            ("seafight.npcs.5", "Informer"),
            ("seafight.quests.giver", "Ahmet"),
            ("seafight.greeting", "Hello %1 and %12"));

        // %1 takes the single value while %3 has no value and stays as written; the reference is
        // replaced by the text stored under seafight.npcs.5.
        Assert.Equal("Informer : 4388041 (%3)", tm.FormatResourceId(new ResourceIdStub { resourceId = "seafight.quests.informer", values = ["4388041"] }));
        // '!' ids are tried as dotted keys, and values that are keys are translated.
        Assert.Equal("Hello Ahmet and %12", tm.FormatResourceId("seafight.greeting", ["quests!giver"]));
        Assert.Equal("Informer : a (%3)", tm.FormatResourceId("quests!informer", ["a"]));
        // An id with no entry falls back to the id, followed by its values in parentheses and
        // separated by commas.
        Assert.Equal("unknown.id (a, b)", tm.FormatResourceId("unknown.id", ["a", "b"]));
        // A reference to a missing key is left in place unchanged.
        Assert.Equal("see {%@missing%}", tm.ResolveValue("see {%@missing%}"));
    }

    [Fact]
    public void ResolveReferences_FlattensNestedReferencesInTheTable()
    {
        // a reaches C only through b, so resolution has to follow references found inside
        // referenced text.
        var tm = With(("a", "A{%@b%}"), ("b", "B{%@c%}"), ("c", "C"));
        tm.ResolveReferences();
        Assert.Equal("ABC", tm.Translations["a"]);
    }

    [Fact]
    public void NamesItemsNpcsAndCategories()
    {
        var tm = With(
            ("seafight.inventory.item.7", "Iron Ball"),
            ("some.harpoons.12", "Spear"),
            ("seafight.npcs.5", "Great Kraken"),
            ("seafight.npcs.9", "great kraken"),
            ("seafight.inventory.group.BALLS", "Ammunition"),
            ("seafight.group.CANNONS", "Guns"));

        Assert.Equal("Iron Ball (#7)", tm.GetItemTranslation(InventoryItemTypes.BALLS, 7));
        // The harpoon name is found under a key that only ends in harpoons.12.
        Assert.Equal("Spear (#12)", tm.GetItemTranslation(InventoryItemTypes.HARPOONS, 12));
        // 112 does not match that key, so only "#" and the id come back.
        Assert.Equal("#112", tm.GetItemTranslation(InventoryItemTypes.HARPOONS, 112));
        Assert.Equal("Ammunition #8", tm.GetAmmunitionTranslation(8));
        Assert.Equal("Great Kraken", tm.GetNpcTranslation(5));
        // A missing NPC falls back to "NPC #" followed by the id.
        Assert.Equal("NPC #6", tm.GetNpcTranslation(6));
        // Name search ignores case and matches part of a name; the ids are sorted because the test
        // does not check the result's order.
        Assert.Equal([5, 9], tm.GetNpcIdsByName("GREAT KRAKEN").Order());
        Assert.Equal([5, 9], tm.GetNpcIdsByName("Kraken").Order());
        Assert.Equal("Ammunition", tm.GetCategoryGroupTranslation(InventoryItemTypes.BALLS));
        Assert.Equal("Guns", tm.GetCategoryGroupTranslation(InventoryItemTypes.CANNONS));
        // With no group entry, the enum name is returned.
        Assert.Equal("GEMS", tm.GetCategoryGroupTranslation(InventoryItemTypes.GEMS));
    }

    [Fact]
    public void ItemNames_AreCachedUntilInvalidated()
    {
        var tm = new TranslationManager();
        // The first lookup stores "#3" in the cache, so adding the entry afterwards does not
        // change the answer until InvalidateCache clears it.
        Assert.Equal("#3", tm.GetItemTranslation(InventoryItemTypes.GEMS, 3));
        tm.Translations["gems.3"] = "Ruby";
        Assert.Equal("#3", tm.GetItemTranslation(InventoryItemTypes.GEMS, 3));
        tm.InvalidateCache();
        Assert.Equal("Ruby (#3)", tm.GetItemTranslation(InventoryItemTypes.GEMS, 3));
    }

    [Fact]
    public void SaveToFile_AndLoadSaved_RoundTrip()
    {
        string dir = Path.Combine(AppContext.BaseDirectory, "Data", "Translations");
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
        // The non-ASCII value checks that the text survives the file's encoding. The unresolved
        // reference in b must come back as written, since the final comparison needs both tables
        // equal.
        var tm = With(("seafight.npcs.5", "Büyük Kraken"), ("b", "{%@seafight.npcs.5%}"));

        tm.SaveToFile("en", "en_US");
        TranslationManager? loaded = null;
        // Polls up to 100 times at 50 ms each, about five seconds, until a loaded table holds both
        // entries.
        for (int i = 0; i < 100 && loaded?.Translations.Count != 2; i++)
        {
            Thread.Sleep(50); // the save runs in the background
            loaded = TranslationManager.LoadSaved();
        }

        // The file name joins both arguments given to SaveToFile.
        Assert.True(File.Exists(Path.Combine(dir, "translations-en-en_US.json")));
        Assert.Equal(tm.Translations.OrderBy(kv => kv.Key), loaded!.Translations.OrderBy(kv => kv.Key));
    }

    [Fact]
    public void ClientStart_LoadsTheGameClientsNewestTranslations_AndSavesThemForLoadSaved()
    {
        string dir = Path.Combine(AppContext.BaseDirectory, "Data", "Translations");
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
        // The stub client's files are copied into a fresh folder, so translation files can be
        // added without touching the shared stub folder.
        string clientDir = Directory.CreateTempSubdirectory("tnx").FullName;
        foreach (string file in Directory.GetFiles(Session.GLClientDir))
            File.Copy(file, Path.Combine(clientDir, Path.GetFileName(file)));
        File.WriteAllText(Path.Combine(clientDir, "translations-en.json"), """{ "seafight.monsters.3": "Old Kraken" }""");
        // The English file is dated a day back, which makes the Turkish file the newest; the
        // assertions below expect its entries, with its reference resolved.
        File.SetLastWriteTimeUtc(Path.Combine(clientDir, "translations-en.json"), DateTime.UtcNow.AddDays(-1));
        File.WriteAllText(Path.Combine(clientDir, "translations-tr.json"), """{ "seafight.monsters.3": "{%@kraken%}", "kraken": "Kraken" }""");

        using var s = new Session().Start(clientDir);
        Assert.Equal(["Kraken"], s.Client.TranslationManager.GetMonsterNameList());
        TranslationManager? saved = null;
        // The check succeeds once LoadSaved returns a table, meaning the session's save has
        // reached disk.
        Session.Until(() => (saved = TranslationManager.LoadSaved()) is not null);
        Assert.Equal("Kraken", saved!.GetMonsterTranslation(3));
    }
}
