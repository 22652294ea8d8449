using System.Text.Json;
using TorvoNex.Core.Services;

namespace TorvoNex.Seafight.Data;

/// <summary>
/// The NPC and monster catalogue the dictionary page shows, read once from FilePath: a JSON array
/// of <see cref="Entry"/> objects, property names matched without regard to case. NPC and monster
/// ids are separate ranges (the game's "seafight.npcs." and "seafight.monsters." keys), so an id is
/// looked up together with its kind. A missing or unreadable file gives an empty catalogue and a
/// log line.
/// </summary>
public static class NpcCatalog
{
    /// <summary>The type of monsters; every other type (NPC, Atlantis NPC, Ragnarok NPC) is an NPC.</summary>
    public const string MonsterType = "Canavar";

    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };
    private static readonly Lazy<IReadOnlyList<Entry>> _entries = new(() => Load(FilePath));

    public static string FilePath => Path.Combine(AppContext.BaseDirectory, "Data", "NpcCatalog.json");

    /// <summary>All entries in file order.</summary>
    public static IReadOnlyList<Entry> Entries => _entries.Value;

    /// <summary>The entry with this id among the NPCs (isNpc) or the monsters; null when absent.</summary>
    public static Entry? Find(int id, bool isNpc) => Entries.FirstOrDefault(e => e.Id == id && e.IsNpc == isNpc);

    internal static IReadOnlyList<Entry> Load(string path)
    {
        try
        {
            return JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(path), Json) ?? [];
        }
        catch (Exception ex)
        {
            AppConsole.Warn($"NPC catalogue not read: {path} - {ex.Message}", nameof(NpcCatalog));
            return [];
        }
    }

    public sealed class Entry
    {
        public int Id { get; set; }
        /// <summary>The raw name, shown when no translation has the entry's LocaKey.</summary>
        public string Name { get; set; } = string.Empty;
        /// <summary>"NPC", "Atlantis NPC", "Ragnarok NPC" or <see cref="MonsterType"/>.</summary>
        public string Type { get; set; } = string.Empty;
        public bool IsNpc => Type != MonsterType;
        /// <summary>The game's translation key of the name.</summary>
        public string LocaKey => (IsNpc ? "seafight.npcs." : "seafight.monsters.") + Id;
        public bool IsAdmiral { get; set; }
        /// <summary>An NPC without a boarding value cannot be boarded.</summary>
        public bool IsBoardable => BoardingValue.HasValue;
        public List<string> Regions { get; set; } = [];
        public List<int> MapIds { get; set; } = [];
        public long? Hp { get; set; }
        public long? VoodooHp { get; set; }
        public long? BoardingValue { get; set; }
        /// <summary>HP per group of maps; when present they replace Hp and MapIds for the HP column.</summary>
        public List<Variant>? Variants { get; set; }
        public List<SpawnCondition> SpawnConditions { get; set; } = [];
    }

    public sealed class Variant
    {
        public long? Hp { get; set; }
        public List<int> MapIds { get; set; } = [];
    }

    /// <summary>
    /// Condition is one of npc_kill, npc_kill_any, npc_damage, npc_damage_any, admiral_points,
    /// spawn (Number = minutes), item_use (Number = item id), map_event (Text) or random.
    /// </summary>
    public sealed class SpawnCondition
    {
        public string Condition { get; set; } = string.Empty;
        public int? Amount { get; set; }
        public List<int> NpcIds { get; set; } = [];
        public List<AdmiralPoint> AdmiralPoints { get; set; } = [];
        public int? Number { get; set; }
        public string? Text { get; set; }
    }

    public sealed class AdmiralPoint
    {
        public int NpcId { get; set; }
        public int Points { get; set; }
    }
}
