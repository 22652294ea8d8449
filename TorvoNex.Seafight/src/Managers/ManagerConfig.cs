using System.Text.Json;
using TorvoNex.Core.Services;
using TorvoNex.Seafight.Clients;

namespace TorvoNex.Seafight.Managers;

/// <summary>
/// Per-account JSON files of the managers: {client's config directory}/{manager name}.json,
/// written and read through ConfigFile.
/// </summary>
internal static class ManagerConfig
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    private static string PathOf(Client client, string name) => Path.Combine(client.ConfigDirectory, name + ".json");

    public static bool Save<T>(Client client, string name, T data)
    {
        try
        {
            ConfigFile.WriteAllText(PathOf(client, name), JsonSerializer.Serialize(data, Options));
            return true;
        }
        catch (Exception ex)
        {
            AppConsole.Warn(ex, $"Saving {name} failed for '{client.Account.Name}'.", name);
            return false;
        }
    }

    /// <summary>False when the file is missing or unreadable; data is then null.</summary>
    public static bool Load<T>(Client client, string name, out T? data) where T : class
    {
        data = null;
        string path = PathOf(client, name);
        if (!File.Exists(path))
            return false;

        try
        {
            data = JsonSerializer.Deserialize<T>(ConfigFile.ReadAllText(path), Options);
            return data is not null;
        }
        catch (Exception ex)
        {
            AppConsole.Warn(ex, $"Loading {name} failed for '{client.Account.Name}'.", name);
            return false;
        }
    }
}
