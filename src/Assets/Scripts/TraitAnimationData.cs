/*
 * Builds trait-play animation data through three static factory overloads, and the other two call
 * the first. Those two pass -1 as the species index and turn positional use off. The last one also
 * records a stat change amount and type. Fields that none of them set keep their defaults until a
 * caller assigns them.
 */
using Core.API;

public class TraitPlayAnimationData {
    public int PlayerIndex;
    public int SpeciesIndex;
    public ISpecies Species;
    public int ChangeAmount;
    public string TraitToChange;
    public int TraitSlot;
    public bool HideTrait;
    public bool IsUndo;
    public bool IsReset;
    public Card DiscardedCard;
    public SpeciesStatChangeType ChangeType;
    public bool UseSpeciesIndexAsPosition;

    /// <summary>
    /// Reads PlayerNum from player, so player must not be null, while discardedCard may be null.
    /// </summary>
    public static TraitPlayAnimationData GetTraitPlayAnimationData(IPlayer player, ISpecies species, int speciesIndex, bool useIndexAsPosition, Card discardedCard = null) {
        return new TraitPlayAnimationData(){PlayerIndex = player.PlayerNum, Species = species, SpeciesIndex = speciesIndex, UseSpeciesIndexAsPosition = useIndexAsPosition, DiscardedCard = discardedCard };
    }
    
    public static TraitPlayAnimationData GetTraitPlayAnimationData(IPlayer player, ISpecies species, Card discardedCard) {
        return GetTraitPlayAnimationData(player, species, -1, false, discardedCard);
    }
    
    public static TraitPlayAnimationData GetTraitPlayAnimationData(IPlayer player, ISpecies species, Card discardedCard, int changeAmount, SpeciesStatChangeType changeType) {
        // The change fields are written onto the object that the base overload returns.
        TraitPlayAnimationData data = GetTraitPlayAnimationData(player, species, -1, false, discardedCard);
        data.ChangeAmount = changeAmount;
        data.ChangeType = changeType;
        return data;
    }
}
