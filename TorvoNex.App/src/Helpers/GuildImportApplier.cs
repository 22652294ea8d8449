using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using TorvoNex.Core.Services;
using TorvoNex.Seafight.Clients;

namespace TorvoNex.App.Helpers
{
    /// <summary>
    /// A client's guild lists, each entry a guild id (Recnum) and its tag or id text: the corner list
    /// and the enemy list of the dashboard's guild tab, kept in GuildLists.json in the account's
    /// settings folder.
    /// </summary>
    public class GuildLists
    {
        private static readonly JsonSerializerOptions Options = new() { IncludeFields = true, WriteIndented = true };
        private readonly string _path;

        public GuildLists(Client client)
        {
            _path = Path.Combine(client.ConfigDirectory, "GuildLists.json");
            try
            {
                if (File.Exists(_path) && JsonSerializer.Deserialize<Data>(ConfigFile.ReadAllText(_path), Options) is { } data)
                    (Corner, Enemy) = (data.Corner ?? new(), data.Enemy ?? new());
            }
            catch (Exception ex)
            {
                AppConsole.Warn(ex, $"Guild lists unreadable: {_path}", "Guilds");
            }
        }

        public List<(int Recnum, string Name)> Corner { get; } = new();
        public List<(int Recnum, string Name)> Enemy { get; } = new();

        /// <summary>Writes both lists; the error text, or null when saved.</summary>
        public string? Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
                ConfigFile.WriteAllText(_path, JsonSerializer.Serialize(new Data(Corner, Enemy), Options));
                return null;
            }
            catch (Exception ex)
            {
                AppConsole.Warn(ex, $"Guild lists not saved: {_path}", "Guilds");
                return ex.Message;
            }
        }

        private sealed record Data(List<(int Recnum, string Name)>? Corner, List<(int Recnum, string Name)>? Enemy);
    }

    /// <summary>Saves what the diplomacy import changed in a client's guild lists.</summary>
    public static class GuildImportApplier
    {
        /// <summary>
        /// Takes the guilds of the client's diplomacy (by id, or by the tag of their island) out of
        /// both lists, so a guild whose relation changed leaves the list it no longer belongs to, then
        /// saves. The error text, or null.
        /// </summary>
        public static string? ClearImports(Client client, GuildLists persistence, Action? onSaved)
        {
            var ids = client.GuildRelations.Where(r => r.guildId is not null).Select(r => r.guildId!.guildId).ToHashSet();
            var tags = client.GuildIslandTags.Values.Where(i => i.data.guildId is not null && ids.Contains(i.data.guildId.guildId)).Select(i => i.data.tag).ToHashSet();
            persistence.Corner.RemoveAll(e => ids.Contains(e.Recnum) || tags.Contains(e.Name));
            persistence.Enemy.RemoveAll(e => ids.Contains(e.Recnum) || tags.Contains(e.Name));
            return SaveList(persistence, persistence.Corner, onSaved);
        }

        /// <summary>Saves the client's lists after list (one of them) changed; the error text, or null.</summary>
        public static string? SaveList(GuildLists persistence, ICollection<(int Recnum, string Name)> list, Action? onSaved)
        {
            string? error = persistence.Save();
            if (error is null) onSaved?.Invoke();
            return error;
        }
    }
}
