/*
 * Drives the ClientManager singleton against a GLClient.exe process started from the folder named
 * by the assembly's GLClientDir metadata. Each test points GameClientPath at that folder, adds an
 * account and calls Initialize to start the game process, then finds that process by the client's
 * ConfigDirectory in its command line. The tests check event order, the one-client limit,
 * diplomacy read from frames.txt, and removal on process exit under CloseClientOnDisconnect. The
 * manager is shared and event handlers are never detached, so each test removes its client before
 * it ends.
 */
using System.Diagnostics;
using System.Reflection;
using TorvoNex.App.Managers;
using TorvoNex.Core.Data;
using TorvoNex.Seafight.Clients;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Messages;
using TorvoNex.Seafight.Stubs;
using Xunit;

// The tests share SettingsManager.Current (Load replaces it), so they do not run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>ClientManager with the real Client of 004; its game client is the GLClient.exe stand-in (stubs/GLClient).</summary>
public class ClientManagerTests
{
    /// <summary>
    /// Single throws if the GLClientDir metadata key is absent or repeated.
    /// </summary>
    private static readonly string GLClientDir = typeof(ClientManagerTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "GLClientDir").Value!;
    private readonly ClientManager _manager = ClientManager.Instance;

    public ClientManagerTests()
    {
        // The clients' settings folders (%AppData%\TorvoNex\Configs) go to a temporary folder.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("tnx").FullName);
        // Set in the constructor because xUnit makes a new instance for each test, and a Load
        // elsewhere may have replaced Current.
        SettingsManager.Current.HideClientProcessAtStart = false;
    }

    [Fact]
    public void AddWithinLimitThenInitializeAndRemoveEndTheGameClient()
    {
        var events = new List<(string, AccountInfo)>();
        _manager.ClientAdded += (s, e) => events.Add(("added", e.Account));
        _manager.ClientInitialized += (s, e) => events.Add(("initialized", e.Account));
        _manager.ClientRemoved += (s, e) => events.Add(("removed", e.Account));
        var a = new AccountInfo { Name = "A" };
        var b = new AccountInfo { Name = "B" };

        // No licence ticket: the free tier's one client.
        Assert.True(_manager.AddClient(a));
        // B is refused while A holds the only slot.
        Assert.False(_manager.AddClient(b));

        // A game client that cannot start ends the session.
        SettingsManager.Current.GameClientPath = Path.Combine(GLClientDir, "missing");
        // The failed start removes A, which adds the first "removed" entry to events.
        _manager.Initialize(a, new AuthenticateInfo());
        Assert.Empty(_manager.Clients);

        SettingsManager.Current.GameClientPath = GLClientDir;
        Assert.True(_manager.AddClient(a));
        _manager.Initialize(a, new AuthenticateInfo { UserID = 7 });
        // GetStartedClients yields only the initialized client, so Single finds it.
        Client client = Assert.Single(_manager.GetStartedClients());
        Assert.Equal(7, client.AuthenticationData!.UserID);
        Process game = GameProcess(client);

        // The game client's diplomacy reaches the dashboard's import under the state's name.
        var guilds = new GuildDataMessage { relations = [new GuildRelationStub { guildId = new GuildIdStub { guildId = 5 }, state = DiplomacyStates.StateCustom1 }] };
        // The encoded message is appended as hex after "receiver" to frames.txt in this client's
        // folder; it arrives asynchronously, so the test polls.
        File.AppendAllText(Path.Combine(client.ConfigDirectory, "GLClient", "frames.txt"), $"receiver {Convert.ToHexString(MessageRegistry.Encode(guilds))}\n");
        Until(() => _manager.GetDiplomacyGuildSnapshots().Any());
        // Role carries the DiplomacyStates member name, not its number.
        Assert.Equal("StateCustom1", _manager.GetDiplomacyGuildSnapshots().Single().Role);

        _manager.RemoveClient(a);
        Assert.True(game.WaitForExit(10000));
        Assert.Empty(_manager.Clients);
        // Order: first add, removal after the failed start, second add, initialize, final removal.
        Assert.Equal([("added", a), ("removed", a), ("added", a), ("initialized", a), ("removed", a)], events);
    }

    [Theory, InlineData(true), InlineData(false)]
    public void GameClientExitRemovesTheClientOnlyWithCloseClientOnDisconnect(bool close)
    {
        SettingsManager.Current.GameClientPath = GLClientDir;
        SettingsManager.Current.CloseClientOnDisconnect = close;
        var account = new AccountInfo { Name = "C" };
        Assert.True(_manager.AddClient(account));
        _manager.Initialize(account, new AuthenticateInfo());
        Client client = _manager.Clients.Single();
        bool disconnected = false;
        client.Disconnected += () => disconnected = true; // runs after the manager's handler
        Until(() => client.IsInitialized);

        GameProcess(client).Kill();
        Until(() => disconnected);
        // With close the exit removes the client (0 left); without it the client stays (1), which
        // the next line clears.
        Assert.Equal(close ? 0 : 1, _manager.Clients.Count);
        _manager.RemoveClient(account);
    }

    /// <summary>
    /// Reading /proc/&lt;pid&gt;/cmdline ties this to Linux; matching ConfigDirectory picks this
    /// client's process among several.
    /// </summary>
    private static Process GameProcess(Client client) => Process.GetProcessesByName("GLClient.exe")
        .Single(p => File.ReadAllText($"/proc/{p.Id}/cmdline").Contains(client.ConfigDirectory));

    /// <summary>
    /// Polls every 20 ms and fails the test after 10 seconds.
    /// </summary>
    private static void Until(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
            Thread.Sleep(20);
        }
    }
}
