/*
 * Groups a prey player number, prey species and horns trait slot, each set once by the
 * constructor.
 */
using Core.API;

public class HornsExtinctionInfo {
    public int PreyPlayer;
    public ISpecies PreySpecies;
    public int HornsTraitSlot;

    public HornsExtinctionInfo(int player, ISpecies species, int traitSlot) {
        PreyPlayer = player;
        PreySpecies = species;
        HornsTraitSlot = traitSlot;
    }
}
