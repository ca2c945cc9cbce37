/*
 * Enumerates pulse kinds, Feeding first, then one per named trait, numbered from zero.
 */
namespace Evo.PlaySpace
{
    public enum TraitPulseType
    {
        Feeding,
        Fertile,
        FatTissue,
        Horns,
        CoOperation,
        Foraging,
        Intelligence,
        Scavenger,
        LongNeck,
        Trampling,
        Insectivore
    }
}
