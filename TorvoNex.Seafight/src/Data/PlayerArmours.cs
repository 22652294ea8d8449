/*
 * Holds one on/off flag per armour kind, each settable independently; a default instance has every
 * flag false.
 */
namespace TorvoNex.Seafight.Data
{
    public struct PlayerArmours
    {
        public bool ArmorActive { readonly get; set; }

        public bool LionsBulwarkActive { readonly get; set; }

        public bool SuperArmorActive { readonly get; set; }

        public bool CoatedArmorActive { readonly get; set; }

        public bool LayeredArmorActive { readonly get; set; }
    }
}
