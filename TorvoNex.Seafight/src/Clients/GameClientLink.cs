using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using TorvoNex.Core.Data;

namespace TorvoNex.Seafight.Clients;

/// <summary>
/// The two local ports the game client connects to. On the sender port it reports the frames it
/// sends to the server, on the receiver port the frames it receives; frames written to the sender
/// port are requests for it to pass on to the server. A frame is a big-endian int32 length followed
/// by that many payload bytes.
/// </summary>
public sealed class GameClientLink : IDisposable
{
    private readonly TcpListener _senderListener = new(IPAddress.Loopback, 0);
    private readonly TcpListener _receiverListener = new(IPAddress.Loopback, 0);
    private readonly CancellationTokenSource _cts = new();
    private readonly object _writeLock = new();
    private NetworkStream? _senderStream;
    private int _connected;

    public GameClientLink()
    {
        _senderListener.Start();
        _receiverListener.Start();
        _ = RunAsync(_senderListener, PacketType.WssSent);
        _ = RunAsync(_receiverListener, PacketType.WssReceived);
    }

    public int SenderPort => ((IPEndPoint)_senderListener.LocalEndpoint).Port;
    public int ReceiverPort => ((IPEndPoint)_receiverListener.LocalEndpoint).Port;

    /// <summary>A frame from the game client: WssSent from the sender port, WssReceived from the receiver port.</summary>
    public event Action<PacketType, byte[]>? FrameReceived;

    /// <summary>Raised once both ports are connected.</summary>
    public event Action? Connected;

    /// <summary>Raised when a connection ends.</summary>
    public event Action? Closed;

    /// <summary>Writes a frame to the sender port; false when it is not connected or the write fails.</summary>
    public bool Send(byte[] payload)
    {
        var frame = new byte[4 + payload.Length];
        BinaryPrimitives.WriteInt32BigEndian(frame, payload.Length);
        payload.CopyTo(frame, 4);
        lock (_writeLock)
        {
            try
            {
                if (_senderStream is null) return false;
                _senderStream.Write(frame);
                return true;
            }
            catch (Exception ex) when (ex is IOException or ObjectDisposedException)
            {
                return false;
            }
        }
    }

    private async Task RunAsync(TcpListener listener, PacketType type)
    {
        try
        {
            using TcpClient tcp = await listener.AcceptTcpClientAsync(_cts.Token);
            listener.Stop();
            NetworkStream stream = tcp.GetStream();
            if (type == PacketType.WssSent)
                lock (_writeLock) _senderStream = stream;
            if (Interlocked.Increment(ref _connected) == 2)
                Connected?.Invoke();

            var header = new byte[4];
            while (true)
            {
                await stream.ReadExactlyAsync(header, _cts.Token);
                var payload = new byte[BinaryPrimitives.ReadInt32BigEndian(header)];
                await stream.ReadExactlyAsync(payload, _cts.Token);
                FrameReceived?.Invoke(type, payload);
            }
        }
        catch (Exception ex) when (ex is IOException or EndOfStreamException or OperationCanceledException or ObjectDisposedException or SocketException)
        {
        }

        if (!_cts.IsCancellationRequested)
            Closed?.Invoke();
    }

    public void Dispose()
    {
        _cts.Cancel();
        _senderListener.Stop();
        _receiverListener.Stop();
        lock (_writeLock) _senderStream?.Dispose();
    }
}
