/*
 * Gives each trait's card type string a short name in the Database namespace, each taken from
 * APIConstants.
 */
using Core.API;

namespace Database
{
    /// <summary>
    /// Card type names of the traits, for comparing with Card.CardType.
    /// </summary>
    public static class Gameplay
    {
        /// <summary>
        /// As consts, these values are copied into the calling code at compile time, so after a
        /// change in APIConstants that code must be rebuilt to see it.
        /// </summary>
        public const string Ambush = APIConstants.TRAIT_AMBUSH;
        public const string Burrowing = APIConstants.TRAIT_BURROWING;
        public const string Carnivore = APIConstants.TRAIT_CARNIVORE;
        public const string Climbing = APIConstants.TRAIT_CLIMBING;
        public const string CoOperation = APIConstants.TRAIT_COOPERATION;
        public const string DefensiveHerding = APIConstants.TRAIT_DEFENSIVE_HERDING;
        public const string FatTissue = APIConstants.TRAIT_FAT_TISSUE;
        public const string Fertile = APIConstants.TRAIT_FERTILE;
        public const string Foraging = APIConstants.TRAIT_FORAGING;
        public const string HardShell = APIConstants.TRAIT_HARD_SHELL;
        public const string Horns = APIConstants.TRAIT_HORNS;
        public const string Intelligence = APIConstants.TRAIT_INTELLIGENCE;
        public const string LongNeck = APIConstants.TRAIT_LONG_NECK;
        public const string PackHunting = APIConstants.TRAIT_PACK_HUNTING;
        public const string Scavenger = APIConstants.TRAIT_SCAVENGER;
        public const string Symbiosis = APIConstants.TRAIT_SYMBIOSIS;
        /// <summary>
        /// The names follow alphabetical order, through WarningCall.
        /// </summary>
        public const string WarningCall = APIConstants.TRAIT_WARNING_CALL;
    }
}
