/*
 * Holds one player ability flag as a mutable value type.
 */
namespace TorvoNex.Seafight.Data
{
    public struct PlayerAbilities
    {

        public bool CanRepairWhileMoving { readonly get; set; }
    }
}
