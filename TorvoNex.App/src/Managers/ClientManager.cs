using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorvoNex.Core.Data;
using TorvoNex.Core.Services;
using TorvoNex.Seafight.Clients;

namespace TorvoNex.App.Managers
{
    /// <summary>
    /// The game sessions, one Client per account name. AddClient opens one for the browser login (up to
    /// LicenseService.MaxClients), Initialize hands it the login's session data and starts its game
    /// client, RemoveClient ends both. Every event carries the AccountInfo given to AddClient, the
    /// instance the pages use as tab tags. One instance, also reached as App.ClientManager.
    /// </summary>
    public class ClientManager
    {
        public delegate void ClientStateChange(object sender, ClientStateChangedEventArgs args);
        public delegate void ClientInitialize(object sender, ClientInitializedEventArgs args);

        public class ClientStateChangedEventArgs : EventArgs
        {
            public ClientStateChangedEventArgs(AccountInfo account) => Account = account;
            public AccountInfo Account { get; }
        }

        public class ClientInitializedEventArgs : EventArgs
        {
            public ClientInitializedEventArgs(AccountInfo account) => Account = account;
            public AccountInfo Account { get; }
        }

        /// <summary>One guild of a started client's diplomacy (its guild relations), for the dashboard's guild import.</summary>
        public class DiplomacyGuildSnapshot
        {
            /// <summary>The guild's diplomacy state name (DiplomacyStates).</summary>
            public string Role { get; init; } = string.Empty;
            public string? ClientName { get; init; }
            public long GuildId { get; init; }
            /// <summary>The guild's tag where one of its islands is known, else null.</summary>
            public string? Tag { get; init; }
            public string ListText { get; set; } = string.Empty;
        }

        public static ClientManager Instance { get; } = new();

        /// <summary>The sessions; writers lock this list.</summary>
        public List<Client> Clients { get; } = new();

        public event ClientStateChange? ClientAdded;
        public event ClientStateChange? ClientRemoved;
        public event ClientInitialize? ClientInitialized;

        private ClientManager() { }

        /// <summary>
        /// Opens a session for the account, not yet logged in. False when the licence's client limit is
        /// reached; an account that already has one keeps it.
        /// </summary>
        public bool AddClient(AccountInfo account)
        {
            Client client;
            lock (Clients)
            {
                if (Find(account.Name) is not null) return true;
                if (Clients.Count >= LicenseService.Instance.MaxClients)
                {
                    AppConsole.Warn($"Client limit ({LicenseService.Instance.MaxClients}) reached; '{account.Name}' not started.", "ClientManager");
                    return false;
                }
                client = new Client(account);
                client.Disconnected += () =>
                {
                    if (SettingsManager.Current.CloseClientOnDisconnect) RemoveClient(account);
                };
                Clients.Add(client);
            }

            AppConsole.Log($"Client added for '{account.Name}'.", "ClientManager");
            ClientAdded?.Invoke(this, new ClientStateChangedEventArgs(account));
            return true;
        }

        /// <summary>
        /// Hands the browser login's session data to the account's Client and starts its game client
        /// (GLClient.exe from GameClientPath). A game client that cannot start ends the session.
        /// </summary>
        public void Initialize(AccountInfo account, AuthenticateInfo authenticateInfo)
        {
            Client? client;
            lock (Clients) client = Find(account.Name);
            if (client is null)
            {
                AppConsole.Warn($"No client for '{account.Name}' to initialize.", "ClientManager");
                return;
            }

            string clientPath = string.IsNullOrWhiteSpace(SettingsManager.Current.GameClientPath)
                ? Path.Combine(AppContext.BaseDirectory, "GLClient")
                : SettingsManager.Current.GameClientPath;
            if (!client.Initialize(authenticateInfo, clientPath, SettingsManager.Current.HideClientProcessAtStart))
            {
                AppConsole.Error($"The game client for '{account.Name}' could not be started.", "ClientManager");
                RemoveClient(account);
                return;
            }

            ClientInitialized?.Invoke(this, new ClientInitializedEventArgs(client.Account));
        }

        /// <summary>Ends the account's session and its game client.</summary>
        public void RemoveClient(AccountInfo account)
        {
            Client? client;
            lock (Clients)
            {
                client = Find(account.Name);
                if (client is null) return;
                Clients.Remove(client);
            }

            client.Dispose();
            AppConsole.Log($"Client removed for '{account.Name}'.", "ClientManager");
            ClientRemoved?.Invoke(this, new ClientStateChangedEventArgs(client.Account));
        }

        /// <summary>Ends every session (app exit).</summary>
        public void RemoveAllClients()
        {
            foreach (Client client in Snapshot())
                RemoveClient(client.Account);
        }

        /// <summary>The sessions whose game client was started.</summary>
        public IEnumerable<Client> GetStartedClients() => Snapshot().Where(c => c.AuthenticationData is not null);

        /// <summary>Every guild in the started clients' diplomacy, one entry per client and guild.</summary>
        public IEnumerable<DiplomacyGuildSnapshot> GetDiplomacyGuildSnapshots() =>
            GetStartedClients().SelectMany(c => c.GuildRelations.Where(r => r.guildId is not null).Select(r => new DiplomacyGuildSnapshot
            {
                Role = r.state.ToString(),
                ClientName = c.Account.Name,
                GuildId = r.guildId!.guildId,
                Tag = c.GuildIslandTags.Values.FirstOrDefault(i => r.guildId.IsEqual(i.data.guildId)).data?.tag,
            })).ToList();

        /// <summary>Removes from targetList the guilds the started clients' diplomacy imports (by id or tag).</summary>
        public void ClearGuildImportsForActiveClients(ICollection<(int Recnum, string Name)> targetList)
        {
            var guilds = GetDiplomacyGuildSnapshots().ToList();
            foreach (var entry in targetList.Where(e => guilds.Any(g => g.GuildId == e.Recnum || (g.Tag is not null && g.Tag == e.Name))).ToList())
                targetList.Remove(entry);
        }

        private Client? Find(string name) => Clients.FirstOrDefault(c => c.Account.Name == name);

        private List<Client> Snapshot()
        {
            lock (Clients) return Clients.ToList();
        }
    }
}
