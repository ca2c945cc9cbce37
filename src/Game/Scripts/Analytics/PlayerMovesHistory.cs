/*
 * Appends one text line per reported event to a private list, in call order. Each line starts with
 * P and the acting player's number, followed by the indexes passed in. The list only grows; no
 * member removes entries.
 */
using System.Collections.Generic;
using Core.API;

/// <summary>
/// Records the moves of a game played without a play space (e.g. AI simulations), one line per move.
/// </summary>
public class PlayerMovesHistory
{
    private List<string> _moves = new List<string>();

    public void MPOnPlayFoodCard(IPlayer player, int foodCardIndex)
    {
        _moves.Add("P" + player.PlayerNum + " food card " + foodCardIndex);
    }

    public void MPOnTraitPlayAction(IPlayer player, TraitAction traitAction)
    {
        // With PlayerNum 2, SpeciesIndex 1, traitSlot 0 and TraitCardIndex 3 this adds "P2
        // <option> species 1 slot 0 card 3", where <option> is selectedOption's ToString.
        _moves.Add("P" + player.PlayerNum + " " + traitAction.selectedOption + " species " + traitAction.SpeciesIndex +
            " slot " + traitAction.traitSlot + " card " + traitAction.TraitCardIndex);
    }

    public void MPOnUndoTraitPlayAction(IPlayer player)
    {
        _moves.Add("P" + player.PlayerNum + " undo");
    }

    public void MPOnEndTraitsPlayTurn(IPlayer player)
    {
        _moves.Add("P" + player.PlayerNum + " end trait play");
    }

    public void MPOnEatWateringHole(IPlayer player, int speciesIndex)
    {
        _moves.Add("P" + player.PlayerNum + " species " + speciesIndex + " eats from watering hole");
    }

    public void MPOnEatCarnivore(IPlayer attackerPlayer, IPlayer preyPlayer, int attackerIndex, int preyIndex)
    {
        // Both players' numbers are written, so player 0's species 2 attacking player 1's species
        // 0 reads "P0 species 2 attacks P1 species 0".
        _moves.Add("P" + attackerPlayer.PlayerNum + " species " + attackerIndex + " attacks P" + preyPlayer.PlayerNum + " species " + preyIndex);
    }

    public void MPOnIntelligenceDiscard(IPlayer player, int speciesIndex, int discardedCardIndex)
    {
        _moves.Add("P" + player.PlayerNum + " species " + speciesIndex + " discards card " + discardedCardIndex);
    }

    public void MPOnSkipFeedingTurn(IPlayer player)
    {
        _moves.Add("P" + player.PlayerNum + " skips feeding");
    }

    public void OnPhaseChange(Phase phase)
    {
        _moves.Add("Phase " + phase);
    }

    public void OnGameEnd()
    {
        _moves.Add("Game end");
    }
}
