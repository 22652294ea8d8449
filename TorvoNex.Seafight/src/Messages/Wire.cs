/*
 * Extension methods on the byte buffer reader and writer that encode the nested structures the
 * messages share. List and optional helpers take a delegate per item, so they compose. For
 * example, a quest is a counted list of conditions, and each condition holds a counted list of
 * strings.
 */
using TorvoNex.Core.Network;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Messages;

/// <summary>
/// Reads and writes the nested structures the messages share. An optional value is a bool
/// "present" byte followed by the value; a list is a ushort count followed by its items.
/// </summary>
internal static class Wire
{
    public static List<T> ReadList<T>(this ByteBufferReader r, Func<ByteBufferReader, T> item)
    {
        // The count is an unsigned 16-bit value, so a list holds at most 65,535 items. The list
        // capacity is set from the count up front.
        int count = r.ReadUShort();
        var list = new List<T>(count);
        for (int i = 0; i < count; i++)
            list.Add(item(r));
        return list;
    }

    public static void WriteList<T>(this ByteBufferWriter w, IReadOnlyCollection<T>? items, Action<ByteBufferWriter, T> item)
    {
        // A null collection is written as count 0 and reads back as an empty list. The cast wraps
        // larger counts: 65,536 items are written as count 0, but all of them still follow.
        w.WriteUShort((ushort)(items?.Count ?? 0));
        foreach (T value in items ?? [])
            item(w, value);
    }

    public static T? ReadOptional<T>(this ByteBufferReader r, Func<ByteBufferReader, T> value) where T : class
        => r.ReadBool() ? value(r) : null;

    public static void WriteOptional<T>(this ByteBufferWriter w, T? value, Action<ByteBufferWriter, T> write) where T : class
    {
        // The flag is written even for null, so the reader always finds one byte before deciding
        // whether a value follows.
        w.WriteBool(value is not null);
        if (value is not null)
            write(w, value);
    }

    /// <summary>
    /// Constructor arguments are evaluated left to right, so x is read before y.
    /// </summary>
    public static PositionStub ReadPosition(this ByteBufferReader r) => new(r.ReadShort(), r.ReadShort());

    public static void WritePosition(this ByteBufferWriter w, PositionStub p)
    {
        w.WriteShort(p.x);
        w.WriteShort(p.y);
    }

    public static ShipPointStub ReadPoints(this ByteBufferReader r) => new() { hitpoint = r.ReadLong(), voodoo = r.ReadLong() };

    public static void WritePoints(this ByteBufferWriter w, ShipPointStub p)
    {
        w.WriteLong(p.hitpoint);
        w.WriteLong(p.voodoo);
    }

    public static EntityIdStub ReadEntityId(this ByteBufferReader r) => new() { entityId = r.ReadLong() };

    /// <summary>
    /// A null id is written as 0.
    /// </summary>
    public static void WriteEntityId(this ByteBufferWriter w, EntityIdStub? id) => w.WriteLong(id?.entityId ?? 0);

    /// <summary>A guild id of 0 means "no guild" and reads as null.</summary>
    public static GuildIdStub? ReadGuildId(this ByteBufferReader r) => r.ReadLong() is var id and not 0 ? new GuildIdStub { guildId = id } : null;

    /// <summary>
    /// A null guild is written as 0, which ReadGuildId reads back as null.
    /// </summary>
    public static void WriteGuildId(this ByteBufferWriter w, GuildIdStub? id) => w.WriteLong(id?.guildId ?? 0);

    /// <summary>
    /// A condition is an int id, a type byte, a state byte and then a counted list of strings,
    /// which the collection expression copies into an array.
    /// </summary>
    public static QuestConditionStub ReadCondition(this ByteBufferReader r) => new()
    {
        id = r.ReadInt(),
        type = (QuestConditionTypeIDs)r.ReadByte(),
        state = (QuestConditionStates)r.ReadByte(),
        values = [.. r.ReadList(x => x.ReadString())],
    };

    public static void WriteCondition(this ByteBufferWriter w, QuestConditionStub c)
    {
        w.WriteInt(c.id);
        w.WriteByte((byte)c.type);
        w.WriteByte((byte)c.state);
        // A null values array is written as an empty list.
        w.WriteList(c.values, (x, v) => x.WriteString(v));
    }

    /// <summary>
    /// A quest is an int id and a state byte, followed by the conditions list and then the fail
    /// conditions list.
    /// </summary>
    public static QuestStub ReadQuest(this ByteBufferReader r) => new()
    {
        id = r.ReadInt(),
        state = (QuestStates)r.ReadByte(),
        conditions = r.ReadList(x => x.ReadCondition()),
        failConditions = r.ReadList(x => x.ReadCondition()),
    };

    public static void WriteQuest(this ByteBufferWriter w, QuestStub q)
    {
        w.WriteInt(q.id);
        w.WriteByte((byte)q.state);
        w.WriteList(q.conditions, (x, c) => x.WriteCondition(c));
        w.WriteList(q.failConditions, (x, c) => x.WriteCondition(c));
    }
}
