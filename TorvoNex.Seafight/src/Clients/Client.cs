using System.Collections.Concurrent;
using System.Text.Json;
using TorvoNex.Core.Data;
using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Messages;
using TorvoNex.Core.Services;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Managers;
using TorvoNex.Seafight.Messages;
using TorvoNex.Seafight.Models;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Clients;

/// <summary>
/// The game session of one account. Initialize starts the game client process (GLClient.exe) with
/// two local ports it connects back to; every frame it reports goes to PacketMonitorService, and the
/// frames it received from the server are decoded and handed to the Client and its managers.
/// Requests are sent back for the game client to pass on. Settings are kept per account under
/// ConfigDirectory.
/// </summary>
public class Client : IListensPackets, IDisposable
{
    private static readonly JsonSerializerOptions MonitorJson = new() { IncludeFields = true };

    private readonly List<IListensPackets> _listeners;
    private GameClientLink? _link;
    private ClientGameProcess? _process;
    private bool _isBotActive;
    private int _disconnected;

    /// <param name="configRoot">Folder holding one settings folder per account; %AppData%\TorvoNex\Configs when null.</param>
    public Client(AccountInfo account, string? configRoot = null)
    {
        Account = account;
        ConfigDirectory = Path.Combine(configRoot ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorvoNex", "Configs"), account.Name);
        TranslationManager = new TranslationManager(this);
        MoveManager = new MoveManager(this);
        QuestManager = new QuestManager(this);
        MonsterManager = new MonsterManager(this);
        AttackManager = new AttackManager(this);
        TargetManager = new TargetManager(this);
        ShortcutManager = new ShortcutManager(this);
        foreach (IHasConfigs configs in new IHasConfigs[] { MoveManager, QuestManager, MonsterManager, TargetManager, ShortcutManager })
            configs.Load();
        _listeners = [this, MoveManager, QuestManager, AttackManager];
    }

    public AccountInfo Account { get; }

    /// <summary>The account's settings folder.</summary>
    public string ConfigDirectory { get; }

    /// <summary>Null until the browser login hands the session data over through Initialize.</summary>
    public AuthenticateInfo? AuthenticationData { get; private set; }

    public PlayerData PlayerData { get; } = new();

    /// <summary>Item amounts by category and item id.</summary>
    public ConcurrentDictionary<InventoryItemTypes, ConcurrentDictionary<int, long>> Inventory { get; } = new();

    public TranslationManager TranslationManager { get; }

    public IReadOnlyList<GuildRelationStub> GuildRelations { get; private set; } = [];

    /// <summary>The guild owning each map's island, by map id.</summary>
    public IReadOnlyDictionary<short, (GuildIslandStub data, bool hasGuildBonus)> GuildIslandTags { get; private set; }
        = new Dictionary<short, (GuildIslandStub, bool)>();

    /// <summary>True while the game client is connected.</summary>
    public bool IsInitialized { get; private set; }

    /// <summary>The main bot switch.</summary>
    public bool IsBotActive
    {
        get => _isBotActive;
        set
        {
            if (_isBotActive == value) return;
            _isBotActive = value;
            BotActiveChanged?.Invoke(value);
        }
    }

    public MoveManager MoveManager { get; }
    public QuestManager QuestManager { get; }
    public MonsterManager MonsterManager { get; }
    public AttackManager AttackManager { get; }
    public TargetManager TargetManager { get; }
    public ShortcutManager ShortcutManager { get; }

    /// <summary>Raised after the player, inventory, map or guild data changed.</summary>
    public event Action? PlayerDataUpdated;

    public event Action<bool>? BotActiveChanged;

    /// <summary>Raised once when the game client exits or its connection ends, but not on Dispose.</summary>
    public event Action? Disconnected;

    /// <summary>
    /// Takes the login's session data and starts the game client from clientPath (the folder
    /// holding GLClient.exe) with the account's game data folder as -userDir and the two ports
    /// this client listens on. The newest translations-*.json in clientPath fills TranslationManager,
    /// which then saves it for the dictionary page. False when the game client could not be started.
    /// </summary>
    public bool Initialize(AuthenticateInfo authenticationData, string clientPath, bool hideClientProcessAtStart)
    {
        AuthenticationData = authenticationData;
        if (TranslationManager.LoadNewest(clientPath))
        {
            TranslationManager.ResolveReferences();
            TranslationManager.SaveToFile();
        }
        _link = new GameClientLink();
        _link.FrameReceived += OnFrame;
        _link.Connected += () => IsInitialized = true;
        _link.Closed += OnDisconnected;

        string userDir = Path.Combine(ConfigDirectory, "GLClient");
        Directory.CreateDirectory(userDir);
        _process = new ClientGameProcess();
        _process.Exited += OnDisconnected;
        if (_process.Start(clientPath, userDir, _link.SenderPort, _link.ReceiverPort, hideClientProcessAtStart))
            return true;

        Dispose();
        return false;
    }

    /// <summary>Sends a request for the game client to pass on; false when it is not connected.</summary>
    public bool Send<T>(T message) where T : BaseMessage, IMessage
    {
        if (_link is null || !_link.Send(MessageRegistry.Encode(message)))
            return false;

        Monitor(PacketType.WssSent, T.MESSAGE_NAME, message, null);
        return true;
    }

    private void OnFrame(PacketType type, byte[] payload)
    {
        BaseMessage? message = null;
        string name = "?";
        try
        {
            message = MessageRegistry.Decode(payload, out name);
        }
        catch (Exception ex)
        {
            AppConsole.Warn(ex, $"Undecodable frame '{name}' ({payload.Length} B).", "Client");
        }

        Monitor(type, name, message, payload);
        if (message is null || type != PacketType.WssReceived)
            return;

        foreach (IListensPackets listener in _listeners)
        {
            try
            {
                listener.MessageReceived(message);
            }
            catch (Exception ex)
            {
                AppConsole.Warn(ex, $"{listener.GetType().Name} failed on {name}.", "Client");
            }
        }
    }

    private void Monitor(PacketType type, string name, BaseMessage? message, byte[]? payload)
    {
        if (!PacketMonitorService.Instance.IsCapturing)
            return;

        PacketMonitorService.Instance.AddPacket(new PacketLogEntry
        {
            Type = type,
            Url = name,
            Payload = message is not null ? JsonSerializer.Serialize(message, message.GetType(), MonitorJson) : Convert.ToHexString(payload ?? []),
            AccountName = Account.Name,
        });
    }

    public void MessageReceived(BaseMessage message)
    {
        switch (message)
        {
            case UserInitMessage user:
                PlayerData.EntityId = user.entityId.entityId;
                PlayerData.Name = user.name;
                PlayerData.UserInitInfo = user.userInitInfo;
                PlayerData.MapId = user.mapId;
                (PlayerData.X, PlayerData.Y) = (user.position.x, user.position.y);
                PlayerData.MaxShipPoints = user.pointMax;
                PlayerData.CurrentShipPoints = user.pointCurrent;
                PlayerData.Presets = user.presets;
                PlayerData.ActivePreset = user.presets.FirstOrDefault(p => p.presetId == user.activePresetId);
                break;
            case PlayerStatusMessage status:
                (PlayerData.X, PlayerData.Y) = (status.position.x, status.position.y);
                PlayerData.CurrentShipPoints = status.pointCurrent;
                (PlayerData.IsRepairing, PlayerData.IsSunk) = (status.isRepairing, status.isSunk);
                PlayerData.ActivePreset = PlayerData.Presets.FirstOrDefault(p => p.presetId == status.activePresetId);
                break;
            case AmsValuesMessage ams:
                var values = ams.permanent ? PlayerData.AmsPermanentValues : PlayerData.AmsValues;
                values.Clear();
                foreach (var (attribute, value) in ams.values)
                    values[attribute] = value;
                break;
            case InventoryMessage inventory:
                foreach (var (category, itemId, amount) in inventory.items)
                {
                    if (!Enum.TryParse(category, ignoreCase: true, out InventoryItemTypes type))
                        continue;
                    var items = Inventory.GetOrAdd(type, _ => new ConcurrentDictionary<int, long>());
                    if (amount > 0) items[itemId] = amount;
                    else items.TryRemove(itemId, out _);
                }
                break;
            case MapInitMessage map:
                PlayerData.MapId = map.mapId;
                break;
            case GuildDataMessage guilds:
                GuildRelations = guilds.relations;
                GuildIslandTags = guilds.islands.GroupBy(i => i.mapId).ToDictionary(g => g.Key, g => (g.Last().island, g.Last().hasGuildBonus));
                break;
            default:
                return;
        }

        PlayerDataUpdated?.Invoke();
    }

    private void OnDisconnected()
    {
        if (Interlocked.Exchange(ref _disconnected, 1) == 1)
            return;

        IsInitialized = false;
        MoveManager.StopNavigation();
        AttackManager.NpcHitHistory.AbandonAll();
        Disconnected?.Invoke();
    }

    /// <summary>Ends the game client and closes the ports; used when the client is removed.</summary>
    public void Dispose()
    {
        Interlocked.Exchange(ref _disconnected, 1);
        IsInitialized = false;
        ShortcutManager.Detach();
        _process?.Dispose();
        _link?.Dispose();
    }
}
