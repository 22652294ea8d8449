/*
 * Holds the player's chosen range, gunpowder, ammo and harpoon item ids as a mutable value.
 */
using TorvoNex.Seafight.Enums.Items;

namespace TorvoNex.Seafight.Data
{
    public struct PlayerAttributeModifiers
    {
        public RangeActionItems RangeID { readonly get; set; }

        public GunpowderActionItems GunpowderID { readonly get; set; }

        public short AmmoID { readonly get; set; }

        public short HarpoonID { readonly get; set; }

        /// <summary>
        /// Only new PlayerAttributeModifiers() runs this; default values and array elements skip it
        /// and keep every member zeroed.
        /// </summary>
        public PlayerAttributeModifiers()
        {
            AmmoID = 0;
            HarpoonID = 0;
            RangeID = RangeActionItems.NONE;
            GunpowderID = GunpowderActionItems.NONE;
        }
    }
}
