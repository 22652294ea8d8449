/*
 * Describes the player's ship as it enters the game, read field by field in a fixed order with no
 * tags. Read and Write must therefore list the fields identically. Level and guild arrive as flat
 * fields on the wire and are grouped into one UserInitInfoStub here.
 */
using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Messages;
using TorvoNex.Core.Network;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Messages;

/// <summary>
/// The player's ship as it enters the game: identity, level and guild, position, ship points,
/// presets and the number of open torpedo slots.
/// </summary>
public class UserInitMessage : BaseMessage, IMessage
{
    public static string MESSAGE_NAME => "UserInit";

    public EntityIdStub entityId { get; set; } = new();
    public string name { get; set; } = string.Empty;
    public UserInitInfoStub userInitInfo { get; set; } = new();
    public short mapId { get; set; }
    public PositionStub position { get; set; } = new(0, 0);
    public ShipPointStub pointMax { get; set; } = new();
    public ShipPointStub pointCurrent { get; set; } = new();
    public List<NamedPresetStub> presets { get; set; } = [];
    /// <summary>0 when no preset is active.</summary>
    public long activePresetId { get; set; }
    /// <summary>
    /// A single byte, so the slot count ranges from 0 to 255.
    /// </summary>
    public byte torpedoSlots { get; set; }

    public override void Read(ByteBufferReader input)
    {
        entityId = input.ReadEntityId();
        name = input.ReadString();
        // Object initializer members are evaluated in order, so the level int is read before the
        // guild id. A guild id of 0 becomes a null guild.
        userInitInfo = new UserInitInfoStub { level = input.ReadInt(), guildId = input.ReadGuildId() };
        mapId = input.ReadShort();
        position = input.ReadPosition();
        pointMax = input.ReadPoints();
        pointCurrent = input.ReadPoints();
        // Each preset is a long id, a name string and a preset type byte, read in that order
        // inside the initializer.
        presets = input.ReadList(r => new NamedPresetStub { presetId = r.ReadLong(), name = r.ReadString(), presetType = (PresetTypes)r.ReadByte() });
        activePresetId = input.ReadLong();
        torpedoSlots = input.ReadByte();
    }

    public override void Write(ByteBufferWriter output)
    {
        output.WriteEntityId(entityId);
        output.WriteString(name);
        // Level and guild are written flat, in the same order Read consumes them.
        output.WriteInt(userInitInfo.level);
        output.WriteGuildId(userInitInfo.guildId);
        output.WriteShort(mapId);
        output.WritePosition(position);
        output.WritePoints(pointMax);
        output.WritePoints(pointCurrent);
        output.WriteList(presets, (w, p) => { w.WriteLong(p.presetId); w.WriteString(p.name); w.WriteByte((byte)p.presetType); });
        output.WriteLong(activePresetId);
        // Written last, matching the final byte that Read consumes.
        output.WriteByte(torpedoSlots);
    }
}
