/*
 * Drives Discord Rich Presence from the state of the running game clients. A lazily created
 * singleton owns one DiscordRpcClient, a ten-second refresh timer and the set of game clients
 * whose PlayerDataUpdated and BotActiveChanged events it listens to. Initialize hooks the client
 * manager's events and starts the client if settings allow it, and SetEnabled later starts or
 * stops it. Timer ticks, client add, remove and initialize events, and player or bot changes all
 * lead to UpdatePresence, which rebuilds the whole presence from the current client list under the
 * shared lock. Dispose stops the client and unhooks the manager events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DiscordRPC;
using DiscordRPC.Logging;
using TorvoNex.Seafight.Clients;
using TorvoNex.Core.Services;
using TorvoNex.Seafight.Data;
using TorvoNex.App.Managers;
using TorvoNex.App.Constants;

namespace TorvoNex.App.Services
{
    /// <summary>
    /// Centralized service handling Discord Rich Presence (RPC) logic for TorvoNex.
    /// Manages client lifecycle, connection, and dynamic real-time status updates based on player/game state.
    /// </summary>
    public sealed class DiscordRpcService : IDisposable
    {
        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safety mode runs the private constructor once,
        /// even if Instance is first read from several threads at the same time.
        /// </summary>
        private static readonly Lazy<DiscordRpcService> _instance = new Lazy<DiscordRpcService>(() => new DiscordRpcService());

        /// <summary>
        /// Gets the lazily created singleton instance of the Discord RPC service.
        /// </summary>
        public static DiscordRpcService Instance => _instance.Value;

        private DiscordRpcClient _rpcClient;
        private Timer _refreshTimer;
        /// <summary>
        /// Captured when a new RPC client is created, so the elapsed time shown in Discord counts
        /// from that start and is not reset by the periodic refreshes.
        /// </summary>
        private Timestamps _sessionTimestamps;
        private bool _isEnabled;
        private bool _isInitialized;
        /// <summary>
        /// Guards the enabled flag, the RPC client and the subscription set. Monitor locks are
        /// reentrant, so SetEnabled can hold the lock while StartInternal calls
        /// SubscribeToCurrentClients, which locks again.
        /// </summary>
        private readonly object _syncLock = new object();
        /// <summary>
        /// Records which Client instances have handlers attached, so each one is subscribed at most
        /// once and can be detached when it leaves the manager.
        /// </summary>
        private readonly HashSet<Client> _subscribedClients = new HashSet<Client>();

        /// <summary>
        /// Gets a value indicating whether the Discord RPC client is active, connected, and enabled.
        /// </summary>
        public bool IsActive
        {
            get
            {
                lock (_syncLock)
                {
                    return _isEnabled && _rpcClient != null && _rpcClient.IsInitialized;
                }
            }
        }

        /// <summary>
        /// Private so that Instance is the only way to obtain the service.
        /// </summary>
        private DiscordRpcService()
        {
        }

        /// <summary>
        /// Starts or stops the Discord RPC service based on the user settings.
        /// </summary>
        /// <param name="enabled">True to enable, false to disable.</param>
        public void SetEnabled(bool enabled)
        {
            lock (_syncLock)
            {
                // Repeating the current value does nothing, so a second enable does not create
                // another timer and a second disable does not tear down again.
                if (_isEnabled == enabled)
                    return;

                _isEnabled = enabled;
                if (_isEnabled)
                {
                    StartInternal();
                }
                else
                {
                    StopInternal();
                }
            }
        }

        /// <summary>
        /// Initializes the Discord RPC service.
        /// Hooks into ClientManager events and sets the initial enabled state from user settings.
        /// </summary>
        public void Initialize()
        {
            lock (_syncLock)
            {
                // Makes Initialize idempotent; a second run would attach the manager handlers
                // twice and refresh twice per event.
                if (_isInitialized) return;
                _isInitialized = true;

                // Subscribe to lifecycle events
                if (App.ClientManager is not null)
                {
                    App.ClientManager.ClientAdded += OnClientStateChanged;
                    App.ClientManager.ClientRemoved += OnClientStateChanged;
                    App.ClientManager.ClientInitialized += OnClientStateChanged;
                }

                // Try to start if already enabled in settings
                if (SettingsManager.Current.DiscordRpcEnabled)
                {
                    // Sets the flag directly instead of going through SetEnabled, so a later
                    // SetEnabled(true) finds the same value and returns early.
                    _isEnabled = true;
                    StartInternal();
                }
            }
        }

        private void StartInternal()
        {
            try
            {
                // Do not initialize RPC at all if ApplicationId is not configured
                if (!DiscordRpcConstants.IsConfigured)
                {
                    // No client is created here, so _rpcClient stays null and the guard in
                    // UpdatePresence makes every refresh return immediately.
                    AppConsole.Log("[DiscordRPC] ApplicationId is not configured. Discord RPC will be inactive until configured.", "INFO");
                    return;
                }

                // A live client is reused. After StopInternal the field is null, so enabling again
                // builds a fresh client with fresh handlers and a new session timestamp.
                if (_rpcClient is null || _rpcClient.IsDisposed)
                {
                    _rpcClient = new DiscordRpcClient(DiscordRpcConstants.ApplicationId)
                    {
                        Logger = new ConsoleLogger { Level = LogLevel.Warning }
                    };

                    _rpcClient.OnReady += (sender, msg) =>
                    {
                        AppConsole.Log($"[DiscordRPC] Connected to Discord RPC as user: {msg.User?.Username}", "INFO");
                    };

                    _rpcClient.OnError += (sender, msg) =>
                    {
                        AppConsole.Warn($"[DiscordRPC] RPC Error ({msg.Code}): {msg.Message}", "WARN");
                    };

                    // The client keeps retrying while Discord is closed; only the first failure is
                    // logged, to prevent log spam.
                    bool failureLogged = false;
                    // failureLogged is captured per created client, so each new client logs its
                    // first connection failure once and stays silent on the retries after it.
                    _rpcClient.OnConnectionFailed += (sender, msg) =>
                    {
                        if (failureLogged) return;
                        failureLogged = true;
                        AppConsole.Log("[DiscordRPC] No Discord client found; presence stays disconnected until Discord runs.", "INFO");
                    };

                    // Set before Initialize, so the first presence the timer sends already carries
                    // the session start.
                    _sessionTimestamps = Timestamps.Now;

                    _rpcClient.Initialize();
                    AppConsole.Ok("[DiscordRPC] Discord RPC client initialized.", "OK  ");
                }

                // Also runs when the client already existed, which picks up game clients that
                // appeared while the service was disabled.
                SubscribeToCurrentClients();

                // Timer for periodic status refreshing (e.g., HP updates)
                _refreshTimer?.Dispose();
                // A due time of zero makes the first refresh run at once. Callbacks run on
                // thread-pool threads, which is why UpdatePresence takes the lock. The old timer
                // is disposed first so that only one timer is ever running.
                _refreshTimer = new Timer(_ =>
                {
                    UpdatePresence();
                }, null, TimeSpan.Zero, TimeSpan.FromSeconds(10));
            }
            catch (Exception ex)
            {
                // Failures are only logged; _isEnabled keeps the value the caller set.
                AppConsole.Warn(ex, "[DiscordRPC] Failed to start Discord RPC service.", "WARN");
            }
        }

        private void StopInternal()
        {
            try
            {
                // The timer goes first, so no new refresh is scheduled while the client is being
                // torn down.
                _refreshTimer?.Dispose();
                _refreshTimer = null;

                UnsubscribeAllClients();

                if (_rpcClient is not null && !_rpcClient.IsDisposed)
                {
                    // Clearing the presence before Deinitialize removes the status from Discord
                    // while the connection is still open.
                    _rpcClient.ClearPresence();
                    _rpcClient.Deinitialize();
                    _rpcClient.Dispose();
                    _rpcClient = null;
                    AppConsole.Log("[DiscordRPC] Discord RPC stopped and presence cleared.", "INFO");
                }
            }
            catch (Exception ex)
            {
                AppConsole.Warn(ex, "[DiscordRPC] Error while stopping Discord RPC.", "WARN");
            }
        }

        /// <summary>
        /// Shared handler for the added, removed and initialized events: it first resyncs the event
        /// subscriptions, then rebuilds the presence.
        /// </summary>
        private void OnClientStateChanged(object sender, EventArgs args)
        {
            if (!_isEnabled) return;

            SubscribeToCurrentClients();
            UpdatePresence();
        }

        private void SubscribeToCurrentClients()
        {
            lock (_syncLock)
            {
                // Snapshot of the manager's clients. A null manager or list yields an empty list,
                // which detaches every tracked client.
                var activeClients = App.ClientManager?.Clients?.ToList() ?? new List<Client>();

                // Unsubscribe from removed clients
                foreach (var client in _subscribedClients.Where(c => !activeClients.Contains(c)).ToList())
                {
                    // The outer loop walks a ToList copy, because removing from the HashSet while
                    // enumerating it directly would throw.
                    client.PlayerDataUpdated -= OnClientDataUpdated;
                    client.BotActiveChanged -= OnClientBotActiveChanged;
                    _subscribedClients.Remove(client);
                }

                // Subscribe to new clients
                foreach (var client in activeClients)
                {
                    // HashSet.Add returns false for a client that is already tracked, so handlers
                    // are attached only once per client.
                    if (_subscribedClients.Add(client))
                    {
                        client.PlayerDataUpdated += OnClientDataUpdated;
                        client.BotActiveChanged += OnClientBotActiveChanged;
                    }
                }
            }
        }

        private void UnsubscribeAllClients()
        {
            lock (_syncLock)
            {
                foreach (var client in _subscribedClients)
                {
                    client.PlayerDataUpdated -= OnClientDataUpdated;
                    client.BotActiveChanged -= OnClientBotActiveChanged;
                }
                // Cleared after the loop, because changing the set inside the foreach would throw.
                _subscribedClients.Clear();
            }
        }

        /// <summary>
        /// The update carries no payload; any change triggers a full rebuild of the presence.
        /// </summary>
        private void OnClientDataUpdated()
        {
            if (!_isEnabled) return;
            UpdatePresence();
        }

        /// <summary>
        /// The isActive value is not used; the presence is rebuilt from the current client state.
        /// </summary>
        private void OnClientBotActiveChanged(bool isActive)
        {
            if (!_isEnabled) return;
            UpdatePresence();
        }

        /// <summary>
        /// Updates the Discord Rich Presence status dynamically based on current player and game state.
        /// </summary>
        public void UpdatePresence()
        {
            lock (_syncLock)
            {
                // Returns silently when the service is disabled, not configured, never initialized
                // or already disposed.
                if (!_isEnabled || _rpcClient is null || !_rpcClient.IsInitialized || _rpcClient.IsDisposed)
                    return;

                try
                {
                    var activeClients = App.ClientManager?.Clients?.ToList() ?? new List<Client>();
                    var presence = new RichPresence
                    {
                        Timestamps = _sessionTimestamps ?? Timestamps.Now,
                        Assets = new Assets
                        {
                            LargeImageKey = "large_logo",
                            LargeImageText = "TorvoNex",
                            SmallImageKey = "small_logo",
                            SmallImageText = "Seafight"
                        }
                    };

                    // The client count picks the layout: 0 gives In Menus / Idle, 1 gives
                    // per-player detail, and 3 gives "Managing 3 Game Sessions".
                    if (activeClients.Count == 0)
                    {
                        // No active game sessions running
                        presence.Details = "In Menus";
                        presence.State = "Idle";
                    }
                    else if (activeClients.Count == 1)
                    {
                        var client = activeClients[0];
                        var player = client.PlayerData;

                        // A null player falls back to map id 0, which GetFriendlyMapName turns
                        // into "World Ocean".
                        string mapName = GetFriendlyMapName(player?.MapId ?? 0);

                        // Sunk is checked before repairing, so a ship that is both shows only the
                        // respawn state.
                        if (player != null && player.IsSunk)
                        {
                            presence.Details = "Ship Sunk";
                            presence.State = $"Awaiting Respawn • {mapName}";
                        }
                        else if (player != null && player.IsRepairing)
                        {
                            presence.Details = "Repairing Ship";
                            // The "0" format rounds to a whole number, so 73.6 becomes "74% HP".
                            presence.State = $"{mapName} • {player.HpPercentage:0}% HP";
                        }
                        else
                        {
                            presence.Details = "Sailing the Seas";
                            presence.State = $"{mapName}";
                        }
                    }
                    else
                    {
                        // Multiple sessions active
                        presence.Details = $"Managing {activeClients.Count} Game Sessions";
                        // With several sessions, no per-player state is shown.
                        presence.State = "Sailing the Seas";
                    }

                    _rpcClient.SetPresence(presence);
                }
                catch (Exception ex)
                {
                    // A failed update is only logged; the next timer tick tries again.
                    AppConsole.Warn(ex, "[DiscordRPC] Error updating presence.", "WARN");
                }
            }
        }

        public void Dispose()
        {
            // Stops the timer, the subscriptions and the client first, then detaches from the
            // manager events.
            StopInternal();

            if (App.ClientManager is not null)
            {
                App.ClientManager.ClientAdded -= OnClientStateChanged;
                App.ClientManager.ClientRemoved -= OnClientStateChanged;
                App.ClientManager.ClientInitialized -= OnClientStateChanged;
            }
        }

        private static string GetFriendlyMapName(int mapId)
        {
            // Zero or negative ids, including the fallback for a missing player, map to "World
            // Ocean".
            if (mapId <= 0) return "World Ocean";

            try
            {
                // Linear search of the static map table; the first entry with a matching id wins.
                var map = WorldMapDefinitions.StaticMaps.FirstOrDefault(m => m.mapId == mapId);
                if (map is not null && !string.IsNullOrWhiteSpace(map.mapName))
                {
                    return $"Map {map.mapName}";
                }
            }
            catch { }

            // Used when no entry matches, its name is blank or the lookup throws; id 42 then gives
            // "Map 42".
            return $"Map {mapId}";
        }
    }
}
