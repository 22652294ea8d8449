/*
 * Runs the Seafight Client end to end against the GLClient executable in GLClientDir. Session
 * gives each test its own temp root. Server appends frames to frames.txt for the process to
 * deliver to the Client, and Sent reads back what the Client sent from received.log. Feed skips
 * the process and hands a message straight to the Client and its managers. SessionTests checks
 * process launch, state built from received frames, quest requests and timeouts, map-to-map
 * navigation, fight records and settings that survive a new Client on the same root.
 * SessionRuleTests checks damage folding, automation order, shortcuts and navigation stopping off
 * route.
 */
using System.Diagnostics;
using System.Reflection;
using TorvoNex.Core.Data;
using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Messages;
using TorvoNex.Core.Services;
using TorvoNex.Seafight.Clients;
using TorvoNex.Seafight.Data;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Managers;
using TorvoNex.Seafight.Messages;
using TorvoNex.Seafight.Stubs;
using Xunit;

namespace TorvoNex.Seafight.Tests;

/// <summary>
/// A Client run against the GLClient.exe stand-in (stubs/GLClient): frames the test writes to
/// frames.txt reach the Client as the game client's frames; received.log holds what the Client sent.
/// </summary>
internal sealed class Session : IDisposable
{
    /// <summary>
    /// Single throws unless exactly one assembly metadata entry is keyed "GLClientDir", so every
    /// run that calls Start needs it set.
    /// </summary>
    public static readonly string GLClientDir = typeof(Session).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "GLClientDir").Value!;
    /// <summary>
    /// Each session gets its own temp root, so tests never share config files. Dispose deletes the
    /// root.
    /// </summary>
    public readonly string Root = Directory.CreateTempSubdirectory("tnx").FullName;
    /// <summary>
    /// Kept writable so a test can build a new Client on the same Root and check what was saved.
    /// </summary>
    public Client Client;

    public Session(string account = "Acc")
    {
        Client = new Client(new AccountInfo { Name = account }, Root);
        // UserDir exists before Start, so tests can queue frames in frames.txt first. Their order
        // in the file is the order they arrive.
        Directory.CreateDirectory(UserDir);
    }

    public string UserDir => Path.Combine(Client.ConfigDirectory, "GLClient");

    public Session Start(string? clientDir = null)
    {
        // Start blocks until IsInitialized is true, or the 10 s limit in Until fails the test.
        Assert.True(Client.Initialize(new AuthenticateInfo { UserID = 1 }, clientDir ?? GLClientDir, hideClientProcessAtStart: false));
        Until(() => Client.IsInitialized);
        return this;
    }

    /// <summary>
    /// One line per frame: the port name, then the encoded message in hex. "receiver" frames are
    /// applied as server traffic. "sender" frames count as sent by the game client, so they are
    /// shown in the packet monitor but not applied.
    /// </summary>
    public void Server<T>(T message, string port = "receiver") where T : BaseMessage, IMessage
        => File.AppendAllText(Path.Combine(UserDir, "frames.txt"), $"{port} {Convert.ToHexString(MessageRegistry.Encode(message))}\n");

    /// <summary>Waits until the stand-in logged count frames and returns them decoded.</summary>
    public List<BaseMessage> Sent(int count)
    {
        string log = Path.Combine(UserDir, "received.log");
        // Waits for at least count lines, then decodes the whole log. Repeated calls therefore
        // return every frame sent so far, not just new ones.
        Until(() => File.Exists(log) && File.ReadAllLines(log).Length >= count);
        return File.ReadAllLines(log).Select(l => MessageRegistry.Decode(Convert.FromHexString(l), out _)!).ToList();
    }

    /// <summary>
    /// Polls every 20 ms and fails the test once 10000 ms pass without the condition holding.
    /// </summary>
    public static void Until(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
            Thread.Sleep(20);
        }
    }

    /// <summary>Feeds a message straight to the Client and its listening managers, as a received frame would.</summary>
    public void Feed(BaseMessage message)
    {
        // Calls the Client first, then its managers, as a received frame reaches them. No process
        // is needed, so Feed works without Start.
        foreach (IListensPackets l in new IListensPackets[] { Client, Client.MoveManager, Client.QuestManager, Client.AttackManager })
            l.MessageReceived(message);
    }

    public void Dispose()
    {
        // Disposing the Client first ends the game process, as the first test checks, before its
        // directory is deleted.
        Client.Dispose();
        Directory.Delete(Root, true);
    }
}

public class SessionTests
{
    /// <summary>
    /// Hit points 250 of 1000 give the 25.0 HpPercentage checked later. Preset 42 "Raid" is the
    /// active one.
    /// </summary>
    private static UserInitMessage User(short mapId = 506) => new()
    {
        entityId = new EntityIdStub { entityId = 1 },
        name = "Captain",
        userInitInfo = new UserInitInfoStub { level = 30, guildId = new GuildIdStub { guildId = 9 } },
        mapId = mapId,
        position = new PositionStub(100, 200),
        pointMax = new ShipPointStub { hitpoint = 1000, voodoo = 50 },
        pointCurrent = new ShipPointStub { hitpoint = 250, voodoo = 50 },
        presets = [new NamedPresetStub { presetId = 42, name = "Raid", presetType = PresetTypes.Battle }],
        activePresetId = 42,
        torpedoSlots = 3,
    };

    private static QuestStub Quest(int id, QuestStates state) => new() { id = id, state = state };

    /// <summary>
    /// Every hit targets entity 100. Only attacker 1, the user's own entity id, counts as the
    /// player's hit.
    /// </summary>
    private static DisplayHitMessage Hit(long attacker, long hp, long voodoo = 0) => new()
    {
        attackerId = new EntityIdStub { entityId = attacker },
        targetId = new EntityIdStub { entityId = 100 },
        damage = new ShipPointStub { hitpoint = hp, voodoo = voodoo },
    };

    [Fact]
    public void Start_LaunchesGameClientWithUserDirAndPorts_AndRemovalEndsIt()
    {
        using var s = new Session().Start();
        // Reads /proc, so this only runs where it exists. It picks the GLClient process whose
        // command line contains this session's UserDir, ignoring those of other sessions.
        Process process = Process.GetProcessesByName("GLClient.exe").Single(p => File.ReadAllText($"/proc/{p.Id}/cmdline").Contains(s.UserDir));
        string[] args = File.ReadAllText($"/proc/{process.Id}/cmdline").Split('\0');
        string[] env = File.ReadAllText($"/proc/{process.Id}/environ").Split('\0');

        // Arguments after the program name are -userDir dir -senderPort port -receiverPort port.
        // Each port must also appear in the matching SEAFIGHT_*_PORT environment variable.
        Assert.Equal(["-userDir", s.UserDir, "-senderPort"], args[1..4]);
        Assert.Contains("SEAFIGHT_SENDER_PORT=" + args[4], env);
        Assert.Equal("-receiverPort", args[5]);
        Assert.Contains("SEAFIGHT_RECEIVER_PORT=" + args[6], env);

        s.Client.Dispose();
        // Dispose must end the process within 5 s and reset IsInitialized.
        Assert.True(process.WaitForExit(5000));
        Assert.False(s.Client.IsInitialized);
    }

    [Fact]
    public void ReceivedFrames_UpdateSessionState_RaiseEvents_AndReachThePacketMonitor()
    {
        // PacketMonitorService is one shared instance. Packets are filtered by the "Monitored"
        // account so other tests' traffic is not counted, and capture is switched off at the end.
        PacketMonitorService.Instance.IsCapturing = true;
        using var s = new Session("Monitored");
        int updates = 0;
        s.Client.PlayerDataUpdated += () => updates++;
        s.Server(User());
        // The unknown category is dropped, leaving ACTIONITEMS as the only inventory group.
        s.Server(new InventoryMessage { items = [("actionitems", 211, 4), ("NoSuchCategory", 1, 1)] });
        s.Server(new AmsValuesMessage { permanent = true, values = { [(AmsAttributeTypes)3] = 1.5 } });
        s.Server(new MapInitMessage { mapId = 508, description = "Kingdom of Frosthold" });
        s.Server(new QuestListMessage { quests = [Quest(7, QuestStates.Active)] });
        s.Server(new QuestUpdateMarkerMessage { questId = 7, mapId = "508", position = new PositionStub(5, 6) });
        // Both islands are on map 508. The later "ABC" entry replaces "OLD", as checked below.
        s.Server(new GuildDataMessage { relations = [new GuildRelationStub { guildId = new GuildIdStub { guildId = 3 }, colour = GuildColours.Enemy, state = DiplomacyStates.StateCustom1 }], islands = [(508, new GuildIslandStub { tag = "OLD" }, false), (508, new GuildIslandStub { tag = "ABC", guildId = new GuildIdStub { guildId = 3 } }, false)] });
        s.Server(new MapInitMessage { mapId = 1 }, port: "sender"); // sent by the game client itself: shown, not applied
        s.Start();

        // Only five frames raise PlayerDataUpdated. The quest list, the marker and the sender-port
        // frame raise none.
        Session.Until(() => updates == 5); // user, inventory, ams, map, guilds
        Assert.Equal(("Captain", 30, 25.0, "Raid"), (s.Client.PlayerData.Name, s.Client.PlayerData.UserInitInfo!.level, s.Client.PlayerData.HpPercentage, s.Client.PlayerData.ActivePreset!.name));
        Assert.Equal(4, s.Client.Inventory[InventoryItemTypes.ACTIONITEMS][211]);
        Assert.Single(s.Client.Inventory);
        Assert.Equal(1.5, s.Client.PlayerData.AmsPermanentValues[(AmsAttributeTypes)3]);
        Assert.Equal("Kingdom of Frosthold", s.Client.MoveManager.GetCurrentMapName());
        Assert.Equal(QuestStates.Active, s.Client.QuestManager.GetSnapshot().Single().State);
        Assert.Equal("Kingdom of Frosthold", QuestManager.ResolveMapName(s.Client.QuestManager.GetMarker(7, null)!.mapId));
        Assert.Equal(("ABC", "StateCustom1"), (s.Client.GuildIslandTags[508].data.tag, s.Client.GuildRelations.Single().state.ToString()));
        // Eight packets: the seven receiver frames above plus the one MapInit on the sender port.
        Session.Until(() => PacketMonitorService.Instance.Packets.Count(p => p.AccountName == "Monitored") == 8);
        var packets = PacketMonitorService.Instance.Packets.Where(p => p.AccountName == "Monitored").ToList();
        Assert.Equal(7, packets.Count(p => p.Type == PacketType.WssReceived));
        Assert.Contains(packets, p => p.Type == PacketType.WssSent && p.Url == "MapInit");
        // MapId stays 508, because the sender-port MapInit with id 1 is not applied, and no later
        // update raised the count past 5.
        Assert.Equal((508, 5), (s.Client.PlayerData.MapId, updates));
        PacketMonitorService.Instance.IsCapturing = false;
    }

    [Fact]
    public void QuestRequests_AreSent_ReplyClearsPending_NoReplyTimesOut()
    {
        using var s = new Session();
        // Before Start there is no link, so the request is refused and returns false.
        Assert.False(s.Client.QuestManager.QuitQuest(1)); // not connected: nothing sent
        // A short timeout lets unanswered requests time out within the test.
        s.Client.QuestManager.ReplyTimeout = TimeSpan.FromMilliseconds(300);
        s.Server(new QuestListMessage { quests = [Quest(1, QuestStates.Active), Quest(2, QuestStates.Available), Quest(3, QuestStates.ReadyToComplete)] });
        s.Start();
        Session.Until(() => s.Client.QuestManager.GetSnapshot().Count == 3);
        QuestView View(int id) => s.Client.QuestManager.GetSnapshot().Single(q => q.Id == id);

        Assert.True(s.Client.QuestManager.QuitQuest(1));
        Assert.True(View(1).Pending);
        s.Sent(1);
        // A QuestUpdate for quest 1 counts as its reply: it clears Pending and applies the new
        // state.
        s.Server(new QuestUpdateMessage { quest = Quest(1, QuestStates.Available) });
        Session.Until(() => !View(1).Pending);
        Assert.Equal(QuestStates.Available, View(1).State);

        Assert.True(s.Client.QuestManager.AcceptQuest(2));
        Assert.True(s.Client.QuestManager.RedeemQuest(3));
        // Quests 2 and 3 get no reply, so after 300 ms they are marked TimedOut and no longer
        // Pending. Quest 1 was answered and never times out.
        Session.Until(() => View(2).TimedOut && View(3).TimedOut);
        Assert.False(View(2).Pending || View(1).TimedOut);
        // Requests go out in call order, each as its own type carrying the quest id.
        Assert.Equal([typeof(QuestQuitRequest), typeof(QuestAcceptRequest), typeof(QuestRedeemRequest)], s.Sent(3).Select(m => m.GetType()));
        Assert.Equal([1, 2, 3], s.Sent(3).Cast<QuestRequestMessage>().Select(m => m.questId));
    }

    [Fact]
    public void Navigation_FollowsFindPathSteps_AndAppliesTargetPresetOnArrival()
    {
        using var s = new Session();
        // Only allowed maps may appear on a route, as the last test shows for a map left out.
        foreach (string map in (string[])["Castle's Ascent", "Shiver North", "First Strike 2", "Kingdom of Frosthold", "Tuukinat", "Adjeakishkuvik", "Anuun Reef"])
            s.Client.MoveManager.SetMapAllowed(map, true);
        // A preset set for the destination makes the Client send ChangePreset 42 on arrival there.
        s.Client.MoveManager.SetMapPreset("Kingdom of Frosthold", 42);
        s.Server(User());
        s.Server(new InventoryMessage { items = [("actionitems", 143, 1)] }); // Adjeakishkuvik's token
        s.Start();
        var expected = new List<string>();

        // The second route enters Adjeakishkuvik as 203, one of the two ids listed under its name.
        foreach (var (fromId, target, ids) in new[] { ((short)506, "Kingdom of Frosthold", new Dictionary<string, short> { ["Kingdom of Frosthold"] = 508 }), (201, "Anuun Reef", new() { ["Adjeakishkuvik"] = 203 }) })
        {
            s.Server(new MapInitMessage { mapId = fromId, description = "start" });
            Session.Until(() => s.Client.MoveManager.CurrentMap?.mapId == fromId);
            // PlanPath starts from CurrentMap, which is why the test first waits for the starting
            // MapInit to apply. StartNavigation then follows the planned route.
            MapPathResult path = s.Client.MoveManager.PlanPath(target);
            Assert.Contains(path.Steps, step => ids.ContainsKey(step.ToMap.Name));
            Assert.True(s.Client.MoveManager.StartNavigation());
            foreach (MapPathStep step in path.Steps)
            {
                Assert.True(s.Client.MoveManager.IsNavigatingPath);
                var (x, y) = step.TargetEdgeCoordinates;
                expected.AddRange([$"Move {x},{y}", "Jump"]);
                // Sent(expected.Count - 1) waits for the Move to the edge. The PlayerStatus at
                // that spot triggers the Jump, which Sent(expected.Count) then waits for. The next
                // MapInit advances navigation to the following step.
                s.Sent(expected.Count - 1);
                s.Server(new PlayerStatusMessage { position = new PositionStub(x, y), activePresetId = 42 });
                s.Sent(expected.Count);
                s.Server(new MapInitMessage { mapId = ids.GetValueOrDefault(step.ToMap.Name), description = step.ToMap.Name });
            }
            Session.Until(() => !s.Client.MoveManager.IsNavigatingPath);
            Assert.Equal(target, s.Client.MoveManager.CurrentMap!.description);
            // Only Kingdom of Frosthold has a preset, so its ChangePreset is expected after that
            // route's last jump.
            if (target == "Kingdom of Frosthold") expected.Add("ChangePreset 42");
        }

        // Move and ChangePreset are formatted, and any other sent message is taken as a Jump.
        var sent = s.Sent(expected.Count).Select(m => m switch
        {
            MoveRequest mv => $"Move {mv.x},{mv.y}",
            ChangePresetRequest p => $"ChangePreset {p.presetId}",
            _ => "Jump",
        });
        Assert.Equal(expected, sent);
    }

    [Fact]
    public void NpcHitsAndRemoval_MakeFightRecord_AndDealtDamageAverage()
    {
        using var s = new Session();
        s.Server(User());
        s.Server(new NpcInitMessage { entityId = new EntityIdStub { entityId = 100 }, npcId = 7, pointCurrent = new ShipPointStub { hitpoint = 500 } });
        s.Server(Hit(1, 30, 5));
        // Attacker 2 is another ship, so its 99 points never enter the fight record or
        // DealtDamage.
        s.Server(Hit(2, 99)); // another ship's hit
        s.Server(Hit(1, 20));
        // The sinker id 1 is the user's own entity, so the EXPLODE removal makes the record Sunk
        // with SunkByUs set.
        s.Server(new RemoveEntityMessage { entityId = new EntityIdStub { entityId = 100 }, animation = RemoveAnimationTypes.EXPLODE, sinkerId = new EntityIdStub { entityId = 1 } });
        s.Start();
        Session.Until(() => s.Client.AttackManager.NpcHitHistory.Records.FirstOrDefault()?.Outcome == NpcFightOutcome.Sunk);

        NpcHitRecord record = s.Client.AttackManager.NpcHitHistory.Records.Single();
        // Two own hits: 30 + 20 = 50 hit points and 5 voodoo. NpcId 7 comes from the NpcInit
        // message.
        Assert.Equal((2, 50L, 5L, true, (short)7), (record.HitCount, record.HitpointDamage, record.VoodooDamage, record.SunkByUs, record.NpcId));
        // DealtDamage is (hits, total, average). The total counts voodoo too: 30 + 5 + 20 = 55
        // over 2 hits gives 27.5.
        Assert.Equal((2L, 55L, 27.5), s.Client.AttackManager.DealtDamage);
        // Once the target is sunk, the manager no longer reports an attack.
        Assert.False(s.Client.AttackManager.IsAttacking);
    }

    [Fact]
    public void ManagerSettings_SurviveSaveAndReload()
    {
        using var s = new Session();
        Client c = s.Client;
        c.MoveManager.SetMapPreset("The Key", 5);
        c.MoveManager.SetMapPreset("Shiver North", 6);
        // Clearing Shiver North's preset means it reads back as null after reload.
        c.MoveManager.ClearMapPreset("Shiver North");
        c.MoveManager.SetMapAllowed("The Key", true);
        c.MonsterManager.IsActive = true;
        c.MonsterManager.Targets.Add(new MonsterTargetEntry { MonsterId = 3, Layer = MapLayers.Atlantis, HarpoonId = 2, PresetId = 5, IsActive = true });
        // Monster, target and shortcut managers are saved explicitly. No Save call is made here
        // for MoveManager or QuestManager, yet their settings come back below.
        c.MonsterManager.Save();
        c.TargetManager.Targets.Add(new NpcTargetEntry { NpcId = 7, TorpedoIds = [0, 12] });
        c.TargetManager.Save();
        c.ShortcutManager.Shortcuts.Add(new ShortcutEntry { VirtualKeyCode = 0x70, ActionType = ShortcutActionType.ApplyPreset, PresetId = 5, IsEnabled = true });
        c.ShortcutManager.Save();
        c.QuestManager.AddAutomation(new QuestAutomationEntry { QuestId = 11, TargetMapId = 506 });
        c.QuestManager.AddAutomation(new QuestAutomationEntry { QuestId = 12 });
        // Moving the second automation by -1 swaps the pair, giving the 12, 11 order checked after
        // reload.
        Assert.True(c.QuestManager.MoveAutomation(c.QuestManager.Automations[1].Id, -1));
        c.QuestManager.AutomationEnabled = true;
        c.QuestManager.PreferNearestQuest = true;
        c.QuestManager.SetAutoComplete(11, true);
        c.Dispose();

        // A new Client with the same account name and root reads the files the first one wrote.
        s.Client = new Client(new AccountInfo { Name = "Acc" }, s.Root);
        c = s.Client;
        // Preset lookup ignores case, since "the key" finds the preset set for "The Key".
        Assert.Equal((5L, (long?)null), (c.MoveManager.GetMapPreset("the key")!.Value, c.MoveManager.GetMapPreset("Shiver North")));
        Assert.Equal(["The Key"], c.MoveManager.AllowedMaps);
        Assert.True(c.MonsterManager.IsActive);
        Assert.Equal((3, MapLayers.Atlantis, (short?)2, (long?)5, true), c.MonsterManager.Targets.Select(t => (t.MonsterId, t.Layer, t.HarpoonId, t.PresetId, t.IsActive)).Single());
        Assert.Equal([0, 12], c.TargetManager.Targets.Single().TorpedoIds!);
        Assert.Equal((0x70, 5L), c.ShortcutManager.Shortcuts.Select(e => (e.VirtualKeyCode, e.PresetId!.Value)).Single());
        Assert.Equal([12, 11], c.QuestManager.Automations.Select(a => (int)a.QuestId));
        // ProtectAgainstDeath was never set, so it stays false.
        Assert.Equal((true, false, true), (c.QuestManager.AutomationEnabled, c.QuestManager.ProtectAgainstDeath, c.QuestManager.PreferNearestQuest));
        // The auto-complete flag is stored by quest id and applies once quest 11 arrives in a
        // quest list.
        s.Feed(new QuestListMessage { quests = [Quest(11, QuestStates.Active)] });
        Assert.True(c.QuestManager.GetSnapshot().Single().AutoComplete);
    }
}

public class SessionRuleTests
{
    private static DisplayHitMessage OwnHit(long hp) => new()
    {
        attackerId = new EntityIdStub { entityId = 1 },
        targetId = new EntityIdStub { entityId = 100 },
        damage = new ShipPointStub { hitpoint = hp },
    };

    [Fact]
    public void DealtDamage_ResetsOnPresetChange_AndFoldsEvery1000Hits()
    {
        using var s = new Session();
        // Feed is used without Start. The user is entity 1, matching OwnHit's attacker.
        s.Feed(new UserInitMessage { entityId = new EntityIdStub { entityId = 1 }, presets = [new() { presetId = 1 }, new() { presetId = 2 }], activePresetId = 1 });
        s.Feed(new NpcInitMessage { entityId = new EntityIdStub { entityId = 100 } });
        s.Feed(OwnHit(10));
        // Switching from preset 1 to preset 2 resets DealtDamage to all zeros.
        s.Feed(new PlayerStatusMessage { activePresetId = 2 });
        Assert.Equal((0L, 0L, 0.0), s.Client.AttackManager.DealtDamage);

        for (int i = 0; i < 999; i++)
            s.Feed(OwnHit(i % 2 == 0 ? 4 : 2));
        s.Feed(OwnHit(3)); // hit 1000: 3000 / 1000 = 3 folds into one hit
        // After the fold, the state is one hit worth 3. Adding a hit of 5 gives 2 hits, 8 in total
        // and an average of 4.0.
        s.Feed(OwnHit(5));
        Assert.Equal((2L, 8L, 4.0), s.Client.AttackManager.DealtDamage);
    }

    [Fact]
    public void AutomationOrder_RefusesMovesPastEitherEnd_AndUnknownIds()
    {
        using var s = new Session();
        QuestManager q = s.Client.QuestManager;
        q.AddAutomation(new QuestAutomationEntry { QuestId = 1 });
        q.AddAutomation(new QuestAutomationEntry { QuestId = 2 });
        string first = q.Automations[0].Id;

        // With two entries, the first cannot move by -1 or by 2, and unknown ids are refused.
        Assert.False(q.MoveAutomation(first, -1));
        Assert.False(q.MoveAutomation(first, 2));
        Assert.False(q.MoveAutomation("none", 1));
        Assert.False(q.RemoveAutomation("none"));
        // Moving the first entry down by one, then removing it, leaves only quest 2.
        Assert.True(q.MoveAutomation(first, 1));
        Assert.True(q.RemoveAutomation(first));
        Assert.Equal([2], q.Automations.Select(a => (int)a.QuestId));
    }

    [Fact]
    public void Shortcut_RunsOnlyEnabledEntriesOfTheActiveAccount_AndBadFramesDoNotStopTheLink()
    {
        using var s = new Session("Keys");
        s.Client.ShortcutManager.Shortcuts.AddRange([
            new ShortcutEntry { VirtualKeyCode = 0x70, ActionType = ShortcutActionType.ApplyPreset, PresetId = 7, IsEnabled = true },
            new ShortcutEntry { VirtualKeyCode = 0x71, ActionType = ShortcutActionType.ApplyPreset, PresetId = 8 }]);
        File.WriteAllText(Path.Combine(s.UserDir, "frames.txt"), "receiver 0003414243\nreceiver 00074D6170496E6974FFFF\n"); // unknown name, then a truncated MapInit
        // The bad frames come first in the file. Reaching map 506 afterwards shows the link kept
        // reading past them.
        s.Server(new MapInitMessage { mapId = 506 });
        s.Start();
        Session.Until(() => s.Client.MoveManager.CurrentMap?.mapId == 506);

        // ActiveAppAccountName and KeyPressed are static, so a key press acts only for the Client
        // whose account name is active.
        ShortcutManager.ActiveAppAccountName = "Keys";
        ShortcutManager.KeyPressed(0x71); // disabled
        ShortcutManager.KeyPressed(0x70);
        ShortcutManager.ActiveAppAccountName = "Other";
        ShortcutManager.KeyPressed(0x70);
        // With "Other" active, the second 0x70 press sends nothing. The direct Jump therefore
        // comes right after ChangePreset 7 in the log.
        s.Client.Send(new JumpRequest());
        var sent = s.Sent(2);
        Assert.Equal(7, Assert.IsType<ChangePresetRequest>(sent[0]).presetId);
        Assert.IsType<JumpRequest>(sent[1]);
    }

    [Fact]
    public void Navigation_StopsWhenTheShipEntersAMapOffTheRoute()
    {
        using var s = new Session();
        foreach (string map in (string[])["Castle's Ascent", "Shiver North", "First Strike 2", "Kingdom of Frosthold"])
            s.Client.MoveManager.SetMapAllowed(map, true);
        s.Feed(new MapInitMessage { mapId = 506 });
        // The Key is not among the allowed maps, so no route can be planned to it.
        Assert.False(s.Client.MoveManager.PlanPath("The Key").Success); // not allowed
        Assert.True(s.Client.MoveManager.PlanPath("Kingdom of Frosthold").Success);
        s.Client.MoveManager.StartNavigation();
        // A MapInit naming a map off the planned route ends navigation.
        s.Feed(new MapInitMessage { description = "The Key" });
        Assert.False(s.Client.MoveManager.IsNavigatingPath);
    }
}
