using System.Collections.Concurrent;
using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Messages;
using TorvoNex.Core.Network;

namespace TorvoNex.Seafight.Messages;

/// <summary>
/// Maps a frame's message name to its message type. A frame's payload is the message name (a
/// UTF-8 string with a ushort length) followed by the message body, big-endian.
/// </summary>
public static class MessageRegistry
{
    private static readonly ConcurrentDictionary<string, Func<BaseMessage>> Factories = new();

    static MessageRegistry()
    {
        Register<UserInitMessage>();
        Register<PlayerStatusMessage>();
        Register<AmsValuesMessage>();
        Register<InventoryMessage>();
        Register<MapInitMessage>();
        Register<QuestListMessage>();
        Register<QuestUpdateMessage>();
        Register<QuestUpdateMarkerMessage>();
        Register<GuildDataMessage>();
        Register<NpcInitMessage>();
        Register<DisplayHitMessage>();
        Register<RemoveEntityMessage>();
        Register<QuestAcceptRequest>();
        Register<QuestRedeemRequest>();
        Register<QuestQuitRequest>();
        Register<MoveRequest>();
        Register<JumpRequest>();
        Register<ChangePresetRequest>();
    }

    public static void Register<T>() where T : BaseMessage, IMessage, new()
        => Factories[T.MESSAGE_NAME] = () => new T();

    public static byte[] Encode<T>(T message) where T : BaseMessage, IMessage
    {
        var writer = new ByteBufferWriter();
        writer.WriteString(T.MESSAGE_NAME);
        message.Write(writer);
        return writer.ToArray();
    }

    /// <summary>
    /// Reads the name of a frame's payload and, for a registered name, the message. Returns null
    /// for an unknown name; a body that does not match its type throws.
    /// </summary>
    public static BaseMessage? Decode(byte[] payload, out string name)
    {
        var reader = new ByteBufferReader(payload);
        name = reader.ReadString();
        if (!Factories.TryGetValue(name, out var factory))
            return null;

        BaseMessage message = factory();
        message.Read(reader);
        return message;
    }
}
