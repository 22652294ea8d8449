// Stand-in for the game client process GLClient.exe, for local runs and tests only; it is not the
// game client and talks to no game server. Started as "GLClient.exe -userDir <dir> -senderPort <n>
// -receiverPort <m>" (the ports are also read from SEAFIGHT_SENDER_PORT / SEAFIGHT_RECEIVER_PORT),
// it connects to both ports on 127.0.0.1 and sends the frames listed in <dir>/frames.txt, one per
// line as "sender <hex payload>" or "receiver <hex payload>"; lines appended later are sent as they
// appear. Every frame it receives is appended to <dir>/received.log as one hex line. It makes
// nothing up: it sends only what the file lists. A frame is a big-endian int32 length followed by
// the payload. It exits when the app closes the sender connection.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

string? Arg(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
int Port(string arg, string env) => int.Parse(Arg(arg) ?? Environment.GetEnvironmentVariable(env)!);

string userDir = Arg("-userDir") ?? Environment.CurrentDirectory;
string framesPath = Path.Combine(userDir, "frames.txt");
string logPath = Path.Combine(userDir, "received.log");

using var sender = new TcpClient();
using var receiver = new TcpClient();
sender.Connect(IPAddress.Loopback, Port("-senderPort", "SEAFIGHT_SENDER_PORT"));
receiver.Connect(IPAddress.Loopback, Port("-receiverPort", "SEAFIGHT_RECEIVER_PORT"));
var streams = new Dictionary<string, NetworkStream> { ["sender"] = sender.GetStream(), ["receiver"] = receiver.GetStream() };

// Frames from the app arrive on the sender connection; the program ends when it closes.
var reading = Task.Run(async () =>
{
    var header = new byte[4];
    try
    {
        while (true)
        {
            await streams["sender"].ReadExactlyAsync(header);
            var payload = new byte[BinaryPrimitives.ReadInt32BigEndian(header)];
            await streams["sender"].ReadExactlyAsync(payload);
            File.AppendAllText(logPath, Convert.ToHexString(payload) + "\n");
        }
    }
    catch (Exception ex) when (ex is IOException or EndOfStreamException) { }
});

int sent = 0;
while (!reading.IsCompleted)
{
    string[] lines = File.Exists(framesPath) ? File.ReadAllText(framesPath).Split('\n') : [];
    // The last element is an unfinished line (or empty), so it waits for its newline.
    for (; sent < lines.Length - 1; sent++)
    {
        string[] parts = lines[sent].Trim().Split(' ', 2);
        if (parts.Length != 2 || !streams.TryGetValue(parts[0], out NetworkStream? stream))
            continue;

        byte[] payload = Convert.FromHexString(parts[1].Trim());
        var frame = new byte[4 + payload.Length];
        BinaryPrimitives.WriteInt32BigEndian(frame, payload.Length);
        payload.CopyTo(frame, 4);
        stream.Write(frame);
    }
    await Task.WhenAny(reading, Task.Delay(50));
}
