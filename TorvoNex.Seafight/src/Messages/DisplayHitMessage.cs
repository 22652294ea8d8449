using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Messages;
using TorvoNex.Core.Network;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Messages;

/// <summary>
/// A hit that landed on an entity.
/// </summary>
public class DisplayHitMessage : BaseMessage, IMessage
{
    public static string MESSAGE_NAME => "DisplayHit";

    /// <summary>The entity that fired, so the receiver can tell its own hits apart.</summary>
    public EntityIdStub attackerId { get; set; } = new();
    /// <summary>The entity that was hit.</summary>
    public EntityIdStub targetId { get; set; } = new();
    /// <summary>Damage dealt; null when the hit carried none.</summary>
    public ShipPointStub? damage { get; set; }
    public bool criticalHit { get; set; }
    public HitEffects effect { get; set; }
    public AttackAnimationTypes animationId { get; set; }

    public override void Read(ByteBufferReader input)
    {
        attackerId = input.ReadEntityId();
        targetId = input.ReadEntityId();
        damage = input.ReadOptional(r => r.ReadPoints());
        criticalHit = input.ReadBool();
        effect = (HitEffects)input.ReadByte();
        animationId = (AttackAnimationTypes)input.ReadByte();
    }

    public override void Write(ByteBufferWriter output)
    {
        output.WriteEntityId(attackerId);
        output.WriteEntityId(targetId);
        output.WriteOptional(damage, (w, p) => w.WritePoints(p));
        output.WriteBool(criticalHit);
        output.WriteByte((byte)effect);
        output.WriteByte((byte)animationId);
    }
}
