/*
 * xUnit tests for the core library. They cover packet monitor numbering, trimming and export,
 * config file writes under concurrency, byte buffer round trips, rejection of bad tickets and
 * subscription rules. They also check the free-tier default, HWID stability in a child process and
 * heartbeat rejection of 2xx replies without a verified ticket. Several tests go through
 * process-wide singletons such as LicenseService, AuthService and HwidService, so they assume
 * nothing earlier in the same process has logged in or changed those.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using TorvoNex.Core.Data;
using TorvoNex.Core.Network;
using TorvoNex.Core.Security;
using TorvoNex.Core.Services;

namespace TorvoNex.Core.Tests;

public class CoreTests
{
    [Fact]
    public void PacketMonitorCapturesNumbersTrimsClearsAndExports()
    {
        // A cap of 2 means three captured packets exercise the trimming.
        var monitor = new PacketMonitorService { MaxPacketCount = 2 };
        var captured = new List<long>();
        monitor.PacketCaptured += (_, e) => captured.Add(e.Id);

        // This packet is added before capturing starts; the later ids begin at 1, so it is neither
        // numbered nor kept.
        monitor.AddPacket(new PacketLogEntry { Payload = "dropped" });
        monitor.IsCapturing = true;
        foreach (var payload in new[] { "a", "b", "c" })
            monitor.AddPacket(new PacketLogEntry { Type = PacketType.WssSent, Payload = payload });

        // All three packets raise the event with ids 1 to 3, even though only the last two remain
        // in Packets.
        Assert.Equal([1L, 2L, 3L], captured);
        Assert.Equal(["b", "c"], monitor.Packets.Select(p => p.Payload));
        var exported = JsonDocument.Parse(monitor.ExportToJson()).RootElement;
        Assert.Equal(2, exported.GetArrayLength());
        Assert.Equal("c", exported[1].GetProperty("Payload").GetString());

        monitor.Clear();
        Assert.Empty(monitor.Packets);
        monitor.AddPacket(new PacketLogEntry());
        // After Clear, numbering starts again at 1.
        Assert.Equal(1, monitor.Packets.Single().Id);
    }

    [Fact]
    public void ConfigFileRoundTripsAndConcurrentWritersNeverInterleave()
    {
        // The "acc" folder does not exist yet, so WriteAllText has to create it.
        var path = Path.Combine(Directory.CreateTempSubdirectory("tnx-cfg").FullName, "acc", "Accounts.json");
        ConfigFile.WriteAllText(path, "{\"Name\":\"ünïcode\"}");
        Assert.Equal("{\"Name\":\"ünïcode\"}", ConfigFile.ReadAllText(path));

        // Sixteen distinct strings of 50,000 characters each; a read that mixed two writes would
        // match none of them.
        var contents = Enumerable.Range(0, 16).Select(i => new string((char)('a' + i), 50_000)).ToArray();
        var reads = new List<string>();
        Parallel.For(0, 64, i =>
        {
            // Every fourth iteration reads (16 reads) and the other 48 write.
            if (i % 4 == 0) lock (reads) reads.Add(ConfigFile.ReadAllText(path));
            else ConfigFile.WriteAllText(path, contents[i % 16]);
        });
        Assert.Contains(ConfigFile.ReadAllText(path), contents);
        // A read may still see the initial JSON if it ran before any write had finished.
        Assert.All(reads, r => Assert.True(contents.Contains(r) || r.StartsWith("{\"Name\"")));
        // Exactly one file must remain, so no temporary files are left behind.
        Assert.Single(Directory.GetFiles(Path.GetDirectoryName(path)!));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ByteBuffersRoundTripEveryTypeInBothByteOrders(bool bigEndian)
    {
        var w = new ByteBufferWriter(bigEndian);
        w.WriteByte(0xFE); w.WriteSByte(-5); w.WriteBool(true); w.WriteShort(-2); w.WriteUShort(65534);
        w.WriteInt(int.MinValue); w.WriteUInt(uint.MaxValue); w.WriteLong(0x0102030405060708); w.WriteULong(ulong.MaxValue);
        w.WriteFloat(1.5f); w.WriteDouble(-2.25); w.WriteString("héllo"); w.WriteString(""); w.WriteBytes([9, 8, 7]);
        var bytes = w.ToArray();
        // Byte, sbyte and bool take one byte each, so bytes[3..5] holds the short -2: FF FE
        // big-endian, FE FF little-endian.
        Assert.Equal(bigEndian ? new byte[] { 0xFF, 0xFE } : [0xFE, 0xFF], bytes[3..5]);

        var r = new ByteBufferReader(bytes, bigEndian);
        Assert.Equal(0xFE, r.ReadByte()); Assert.Equal(-5, r.ReadSByte()); Assert.True(r.ReadBool());
        Assert.Equal(-2, r.ReadShort()); Assert.Equal(65534, r.ReadUShort());
        Assert.Equal(int.MinValue, r.ReadInt()); Assert.Equal(uint.MaxValue, r.ReadUInt());
        Assert.Equal(0x0102030405060708, r.ReadLong()); Assert.Equal(ulong.MaxValue, r.ReadULong());
        Assert.Equal(1.5f, r.ReadFloat()); Assert.Equal(-2.25, r.ReadDouble());
        Assert.Equal("héllo", r.ReadString()); Assert.Equal("", r.ReadString()); Assert.Equal([9, 8, 7], r.ReadBytes(3));
        // Everything written must be consumed exactly, with no bytes left over.
        Assert.Equal(0, r.BytesRemaining);
    }

    [Fact]
    public void ShortBufferThrowsAndKeepsPosition()
    {
        // Three bytes are too few for an int or a long. The failed reads must throw without
        // advancing Position.
        var r = new ByteBufferReader([0, 1, 2]);
        Assert.Throws<EndOfStreamException>(() => r.ReadInt());
        Assert.Throws<EndOfStreamException>(() => r.ReadLong());
        Assert.Equal(0, r.Position);
        // A truncated string must throw as well.
        var s = new ByteBufferReader([0, 5, (byte)'a']);
        Assert.Throws<EndOfStreamException>(() => s.ReadString());
    }

    /// <summary>
    /// Each token fails at a different stage of verification, and each case names a fragment of the
    /// expected error message.
    /// </summary>
    [Theory]
    [InlineData("", "missing")]
    [InlineData("not-a-ticket", "Expected version 'v1'")]
    [InlineData("v2.e30.AAAA", "Expected version 'v1'")]
    [InlineData("v1.a.AAAA", "Corrupted ticket base64")]
    [InlineData("v1.eyJ1bmFtZSI6ImFsaWNlIiwiZXhwIjo5OTk5OTk5OTk5fQ.AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA", "forged")]
    public void VerifierRejectsBadTickets(string token, string error)
    {
        var result = AuthTokenVerifier.VerifyTicket(token, "HWID", "alice");
        Assert.False(result.Success);
        Assert.Null(result.Ticket);
        Assert.Contains(error, result.ErrorMessage);
    }

    /// <summary>
    /// expDays is a day offset from now written as a string, and null means the ticket carries no
    /// expiry date.
    /// </summary>
    [Theory]
    [InlineData(true, 30, null, "+30", true)]    // active, days left, future date
    [InlineData(true, 30, null, null, true)]     // no date: days decide
    [InlineData(false, 30, null, "+30", false)]  // inactive
    [InlineData(true, 0, null, "+30", false)]    // no days left
    [InlineData(true, 30, true, "+30", false)]   // server says expired
    [InlineData(true, 30, false, "-1", true)]    // server flag wins over a past date
    [InlineData(true, 30, null, "-1", false)]    // past date
    public void SubscriptionRules(bool active, int days, bool? serverExpired, string? expDays, bool pro)
    {
        // Ticket expiry is set one hour ahead, so only the subscription claims decide the outcome.
        var ticket = new VerifiedSecurityTicket
        {
            ExpiresAtUnix = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds(),
            Subscription = new VerifiedSubscriptionClaims
            {
                IsActive = active, DaysRemaining = days, IsExpiredFromServer = serverExpired,
                ExpiresAt = expDays == null ? null : DateTime.UtcNow.AddDays(int.Parse(expDays)).ToString("o")
            }
        };
        Assert.False(ticket.IsExpired);
        Assert.Equal(pro, ticket.HasActiveSubscription);
        // A ticket without an "exp" claim counts as expired.
        Assert.True(new VerifiedSecurityTicket().IsExpired); // no "exp" claim
    }

    [Fact]
    public void LicenseStaysOnFreeTierWithoutAVerifiedTicket()
    {
        // This assumes no login has happened in this test process, which leaves the free tier with
        // one client.
        LicenseService.Instance.Refresh();
        Assert.Null(AuthService.Instance.VerifiedTicket);
        Assert.False(LicenseService.Instance.HasFullAccess);
        Assert.Equal(1, LicenseService.Instance.MaxClients);
    }

    [Fact]
    public void HwidStaysTheSameWhenTheProcessSeesFewerProcessors()
    {
        // The test assembly's Program runs with "hwid" in a child process. A processor count of 1
        // and a different PROCESSOR_IDENTIFIER must not change the printed HWID, because
        // ReadCpuModel reads the registry or /proc/cpuinfo instead.
        var psi = new System.Diagnostics.ProcessStartInfo("dotnet", [typeof(Program).Assembly.Location, "hwid"]) { RedirectStandardOutput = true };
        psi.Environment["DOTNET_PROCESSOR_COUNT"] = "1";
        psi.Environment["PROCESSOR_IDENTIFIER"] = "another";
        using var child = System.Diagnostics.Process.Start(psi)!;
        Assert.Equal(HwidService.Instance.GetHwid(), child.StandardOutput.ReadToEnd());
    }

    [Theory]
    [InlineData("{\"valid\":true}", "no verified signed ticket")]
    [InlineData("{\"valid\":true,\"hwidMatched\":false}", "HWID MISMATCH")]
    [InlineData("{\"valid\":true,\"signed_token\":\"v1.e30.AAAA\"}", "tamper-evidence")]
    [InlineData("<html>ok</html>", "JSON parse error")]
    public async Task Heartbeat2xxWithoutVerifiedTicketFails(string body, string error)
    {
        using var heartbeat = new HeartbeatService(new HttpClient(new Reply(body))) { BaseUrl = "http://127.0.0.1:9" };
        var result = await heartbeat.SendHeartbeatAsync();
        Assert.False(result.Success);
        Assert.Contains(error, result.Message);
    }

    /// <summary>
    /// A stub handler that ignores the request and always returns HTTP 200 with the fixed body,
    /// encoded as UTF-8.
    /// </summary>
    private sealed class Reply(string body) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body, Encoding.UTF8) });
    }
}
