/*
 * Immutable quest listing whose DisplayName appends the ID, such as "Escort #12".
 */
namespace TorvoNex.Seafight.Data;

public sealed record QuestCatalogEntry(int Id, string Name, string Description)
{
    public string DisplayName
        => $"{Name} #{Id}";
}
