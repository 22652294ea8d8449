/*
 * Carries the player's AMS attribute values, either the permanent or the current set, as a flag
 * followed by a counted list of attribute and value pairs.
 */
using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Messages;
using TorvoNex.Core.Network;
using TorvoNex.Seafight.Enums;

namespace TorvoNex.Seafight.Messages;

/// <summary>
/// The player's AMS attribute values, either the current ones or the permanent ones.
/// </summary>
public class AmsValuesMessage : BaseMessage, IMessage
{
    public static string MESSAGE_NAME => "AmsValues";

    public bool permanent { get; set; }
    public Dictionary<AmsAttributeTypes, double> values { get; set; } = [];

    public override void Read(ByteBufferReader input)
    {
        permanent = input.ReadBool();
        // Each pair is a short attribute code and then a double, and the pairs become a
        // dictionary. ToDictionary throws if one attribute appears twice in the same message.
        values = input.ReadList(r => ((AmsAttributeTypes)r.ReadShort(), r.ReadDouble())).ToDictionary(v => v.Item1, v => v.Item2);
    }

    public override void Write(ByteBufferWriter output)
    {
        output.WriteBool(permanent);
        // The attribute is narrowed to a short so that it matches the short that Read expects.
        output.WriteList(values, (w, v) => { w.WriteShort((short)v.Key); w.WriteDouble(v.Value); });
    }
}
