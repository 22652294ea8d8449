using System;

using TorvoNex.Seafight.Enums;

namespace TorvoNex.Seafight.Data;

/// <summary>
/// One damaging hit recorded in a fight against an NPC. A value type, so a snapshot of the fight that
/// produced it cannot mutate afterwards.
/// </summary>
/// <param name="At">When the hit was recorded, in <see cref="DateTime.UtcNow"/>.</param>
/// <param name="Hitpoint">Damage dealt to hit points.</param>
/// <param name="Voodoo">Damage dealt to voodoo power.</param>
/// <param name="Critical"><c>true</c> when the hit was critical.</param>
/// <param name="Effect">Status effect the hit inflicted.</param>
/// <param name="Animation">Attack animation that was played.</param>
/// <param name="BySentry"><c>true</c> when the hit was flagged as coming from a sentry.</param>
public readonly record struct NpcHit(
    DateTime At,
    long Hitpoint,
    long Voodoo,
    bool Critical,
    HitEffects Effect,
    AttackAnimationTypes Animation,
    bool BySentry);
