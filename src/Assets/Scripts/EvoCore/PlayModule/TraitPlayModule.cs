/*
 * Applies, replays and undoes the moves a player makes in the trait phase: adding a trait,
 * replacing a trait, adding population, adding body size, and adding a new species. Each move kind
 * has an UpdateGameState method that changes the species, the hand and the discard pile, and a
 * RaisePSEvent method that only fires EvoApi callbacks. UpdateStateForThisTraitAction and
 * UpdatePSForThisTraitAction choose between these by selectedOption. In simultaneous play, moves
 * wait in a per-player queue and are drained in play order once that player's end of turn is
 * resolved. In turn-order play, ending a turn advances ActivePlayer and walks on through players
 * who already registered their end. When no player is left without a finished turn, the feeding
 * phase is requested from the UI.
 */
using Core.API;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TraitPlayModule
{
    /// <summary>
    /// Shared game API: the turn-finished and end-registered flag arrays, undo stacks, discard
    /// pile, limits and every callback fired here come from it.
    /// </summary>
    private EvoApi _evoAPI;
    /// <summary>
    /// One list per player, indexed by PlayerNum, used as a queue of moves waiting to be applied. A
    /// linked list lets a single action be removed from the middle (RemoveTraitMoveFromStorage) and
    /// the newest one be taken back on undo.
    /// </summary>
    private LinkedList<TraitAction>[] _playerTraitMovesList;

    public TraitPlayModule(EvoApi evoAPI)
    {
        _evoAPI                     = evoAPI;
        // Sized once from the player count at construction, so every PlayerNum used later must be
        // below that count.
        _playerTraitMovesList       = new LinkedList<TraitAction>[_evoAPI.Players.Count];
        for (int i = 0; i < _playerTraitMovesList.Length; i++)
        {
            _playerTraitMovesList[i] = new LinkedList<TraitAction>();
        }
    }

    #region UpdateGameState
    #region OnAddTrait
    /// <summary>
    /// When hasAddedTraitOnce is true, the card already in the slot comes off the species and goes
    /// back to the hand before the new card is placed. The action is updated with traitToAdd before
    /// traitAction.traitCard is read for AddTrait, so the slot receives whatever card the action
    /// holds after that update. Returns the removed card, or null on a first add.
    /// </summary>
    public Card OnAddTraitUpdateGameState(TraitAction traitAction, bool hasAddedTraitOnce, Card traitToAdd = null)
    {
        Card oldTrait = null;
        if (hasAddedTraitOnce)
        {
            oldTrait = traitAction.species.RemoveTrait(traitAction.traitSlot);
            traitAction.player.AddCardToHand(oldTrait, true);
            traitAction.UpdateTraitActionOnReplaceTraitFromThisRound(traitToAdd);
        }
        traitAction.species.AddTrait(traitAction.traitCard, traitAction.traitSlot, true);
        traitAction.player.RemoveCardFromHand(traitAction.traitCard, false);
        OnTraitPlayMPEvent(traitAction);
        return oldTrait;
    }

    /// <summary>
    /// Touches only the action, not the species or the hand. It returns the card held before the
    /// update when this slot was already added to this round, otherwise null; that result is the
    /// previousTrait expected by OnAddTraitRaisePSEvent.
    /// </summary>
    public Card OnAddTraitUpdateTraitAction(TraitAction traitAction, Card newTrait, bool hasAddedTraitOnce)
    {
        if (hasAddedTraitOnce)
        {
            var oldTrait = traitAction.traitCard;
            traitAction.UpdateTraitActionOnReplaceTraitFromThisRound(newTrait);
            return oldTrait;
        }
        return null;
    }

    public void OnAddTraitRaisePSEvent(TraitAction traitAction, Card previousTrait)
    {
        // True only for a non-AI player re-adding over an earlier add this round. That case fires
        // a removal event for the earlier card, and afterwards a deal event so the card is shown
        // returning to the hand.
        bool isActualLocalPlayer = traitAction.player.PlayerType != PlayerType.AI && previousTrait != null;
        if (isActualLocalPlayer && _evoAPI.onRemoveTrait != null)
        {
            _evoAPI.onRemoveTrait(traitAction.player, traitAction.species, previousTrait, traitAction.traitSlot, true, true, false);
        }
        if (_evoAPI.onRemoveCardFromPlayer != null)
        {
            _evoAPI.onRemoveCardFromPlayer(traitAction.player, traitAction.traitCard, false, isActualLocalPlayer);
        }
        if (_evoAPI.onAddTrait != null)
        {
            _evoAPI.onAddTrait(traitAction.player, traitAction.species, traitAction.traitCard, traitAction.traitSlot, false, true, false);
        }
        if (isActualLocalPlayer)
        {
            // Runs after the add event, so the previous card is shown going back to the hand only
            // once the new trait is on the species.
            ReturnCardToPlayerOnUndoPS(traitAction, previousTrait, true);
        }
    }
    #endregion

    #region OnReplaceTrait
    public Card OnReplaceTraitUpdateGameState(TraitAction traitAction, Card newTrait, bool playerReplacedTraitBefore)
    {
        // On a repeated replace, the card to restore is the one the action first took off the
        // species, not the card now in the slot, which is the player's earlier replacement.
        Card oldTrait = (playerReplacedTraitBefore) ? traitAction.replacedCard : traitAction.species.Traits[traitAction.traitSlot];

        if (oldTrait == null)
        {
            // A replace needs an occupied slot, or a stored replaced card on a repeat; otherwise
            // the move is rejected here before any state changes.
            throw new Exception("Can't be null");
        }
        Card oldTraitOfSelectedPlayer = null;
        // An AI player always takes this branch, even on a repeat, in which case oldTrait is the
        // stored replacedCard.
        if (!playerReplacedTraitBefore || traitAction.player.PlayerType == PlayerType.AI)
        {
            // -1 means the old trait holds no food container. Undo restores food only when the
            // stored value is above zero. Example: the old trait has a feeding order and the
            // species holds 2 food on it, so foodOnReplacedTrait becomes 2.
            int foodCount = -1;
            string cardType = oldTrait.CardType;

            if (Evo.EvoManager.Instance.EvoScriptController.GetFeedingOrder(cardType) != -1)
            {
                foodCount = traitAction.species.GetFoodOnContainer(cardType);
            }
            traitAction.foodOnReplacedTrait = foodCount;
            traitAction.species.ReplaceTrait(newTrait, traitAction.traitSlot);
            traitAction.player.RemoveCardFromHand(newTrait, false);
            traitAction.traitCard           = newTrait;
            traitAction.replacedCard        = oldTrait;
            // The replaced card goes to the discard pile; OnReplaceTraitUndoUpdateGameState takes
            // it back out.
            _evoAPI.DiscardCard(traitAction.player, oldTrait);
        }
        else if (playerReplacedTraitBefore)
        {
            //undo replace if already added trait
            _evoAPI.RemoveFromDiscardPile(traitAction.player, traitAction.replacedCard);
            traitAction.player.RemoveCardFromHand(newTrait, false);
            oldTraitOfSelectedPlayer = traitAction.traitCard;
            traitAction.species.ReplaceTrait(newTrait, traitAction.traitSlot);
            traitAction.player.AddCardToHand(traitAction.traitCard, false);
            traitAction.UpdateTraitActionOnReplaceTraitFromThisRound(newTrait);
        }
        OnTraitPlayMPEvent(traitAction);
        // Non-null only on the repeat branch, where it is the earlier replacement card that went
        // back to the hand.
        return oldTraitOfSelectedPlayer;
    }

    /// <summary>
    /// Same contract as OnAddTraitUpdateTraitAction, for replaces: returns the earlier replacement
    /// card on a repeat, otherwise null, and changes only the action.
    /// </summary>
    public Card OnReplaceTraitUpdateTraitAction(TraitAction traitAction, Card newTrait, bool hasReplacedTraitBefore)
    {
        if (hasReplacedTraitBefore)
        {
            var oldTrait = traitAction.traitCard;
            traitAction.UpdateTraitActionOnReplaceTraitFromThisRound(newTrait);
            return oldTrait;
        }
        return null;
    }

    public void OnReplaceTraitRaisePSEvent(TraitAction traitAction, Card previousReplacement)
    {
        // A non-null previousReplacement marks a repeat; for a human player the earlier card is
        // shown returning to the hand before the swap events.
        if (traitAction.player.PlayerType != PlayerType.AI && previousReplacement != null)
        {
            ReturnCardToPlayerOnUndoPS(traitAction, previousReplacement, true);
        }

        // Passed to the removal event, so the UI can tell a replace on top of an earlier replace
        // from a first replace.
        bool replacedTraitForTop = previousReplacement != null;
        if (_evoAPI.onRemoveTrait != null)
        {
            _evoAPI.onRemoveTrait(traitAction.player, traitAction.species, traitAction.replacedCard, traitAction.traitSlot, replacedTraitForTop, true, false);
        }
        if (_evoAPI.onRemoveCardFromPlayer != null)
        {
            _evoAPI.onRemoveCardFromPlayer(traitAction.player, traitAction.traitCard, false, true);
        }
        if (_evoAPI.onAddTrait != null)
        {
            _evoAPI.onAddTrait(traitAction.player, traitAction.species, traitAction.traitCard, traitAction.traitSlot, false, true, false);
        }
    }
    #endregion

    #region PlayMoveFromUndoStack
    /// <summary>
    /// Searches the player's undo stack from the newest move down for an action with the same
    /// option, slot and species (species compared by reference). Every popped move is restored
    /// afterwards, so the stack is unchanged. Example: stack C, B, A (C on top), matching B: C then
    /// B go to storage, and pushing them back gives C, B, A again. Returns null when nothing
    /// matches.
    /// </summary>
    public TraitAction GetPreviousPlayerMovesOnTraitSlot(IPlayer player, ISpecies species, int traitSlot, TraitPlayOptions addOrReplace)
    {
        var undoStack = _evoAPI.GetUndoStackForPlayer(player);
        var storageStack = new Stack<TraitAction>();
        int playerMoveCount = undoStack.Count;
        for (int i = 0; i < playerMoveCount; i++)
        {
            var prevAction = undoStack.Pop();
            if (prevAction.selectedOption == addOrReplace && prevAction.traitSlot == traitSlot && prevAction.species == species)
            {
                storageStack.Push(prevAction);
                PushToPlayerUndoStack(undoStack, storageStack);
                return prevAction;
            }
            storageStack.Push(prevAction);
        }
        PushToPlayerUndoStack(undoStack, storageStack);
        return null;
    }

    public void PushToPlayerUndoStack(Stack<TraitAction> playerUndoStack, Stack<TraitAction> storageStack)
    {
        // Count is taken once because each Pop shrinks it. Storage holds moves newest-last, so
        // popping it back restores the original order.
        int movesMadeToStorageStack = storageStack.Count;
        for (int i = 0; i < movesMadeToStorageStack; i++)
        {
            playerUndoStack.Push(storageStack.Pop());
        }
    }

    /// <summary>
    /// Presentation only: wraps the card's dealing info in a one-item list and fires the deal
    /// event, so the UI shows the card returning to the hand. On an automatic undo the action's
    /// current traitCard is passed too; otherwise null is passed.
    /// </summary>
    public void ReturnCardToPlayerOnUndoPS(TraitAction traitAction, Card undoCard, bool isAutoUndo = false)
    {
        CardDealingInfo cardDealingInfo = undoCard.DealingInfo;
        List<CardDealingInfo> newlyDrawnCardInfoList = new List<CardDealingInfo>();
        newlyDrawnCardInfoList.Add(cardDealingInfo);
        if (_evoAPI.onDealCardToPlayer != null)
        {
            _evoAPI.onDealCardToPlayer(newlyDrawnCardInfoList, true, false, (isAutoUndo) ? traitAction.traitCard : null);
        }
    }
    #endregion

    #region OnAddPopulation
    public void OnAddPopulationUpdateGameState(TraitAction traitAction)
    {
        // Below the cap only. Example: with a maximum of 6, population 5 becomes 6, while at 6
        // nothing happens: the card stays in hand and no multiplayer event is sent.
        if (traitAction.species.Population < _evoAPI.MaximumPopulation)
        {
            traitAction.player.RemoveCardFromHand(traitAction.traitCard, false);
            // The played card is the cost of the growth and is discarded right after; undo takes
            // it back out of the discard pile.
            traitAction.species.UpdatePopulation(traitAction.species.Population + 1, SpeciesStatChangeType.DiscardCard, false, traitAction.traitCard);
            _evoAPI.DiscardCard(traitAction.player, traitAction.traitCard);
            OnTraitPlayMPEvent(traitAction);
        }
    }

    public void OnAddPopulationRaisePSEvent(TraitAction traitAction)
    {
        if (_evoAPI.onAddPopulation != null)
        {
            // Reports a change of +1 and then the card leaving the hand, with the same change type
            // the game-state update used.
            _evoAPI.onAddPopulation(traitAction.player, traitAction.species, 1, SpeciesStatChangeType.DiscardCard, traitAction.traitCard);
        }
        if (_evoAPI.onRemoveCardFromPlayer != null)
        {
            _evoAPI.onRemoveCardFromPlayer(traitAction.player, traitAction.traitCard, false, false);
        }
    }
    #endregion

    #region OnAddBodySize
    public void OnAddBodySizeUpdateGameState(TraitAction traitAction)
    {
        // Same pattern as population: below MaximumBodySize the card is spent and discarded for
        // +1, and at the cap nothing changes.
        if (traitAction.species.BodySize < _evoAPI.MaximumBodySize)
        {
            traitAction.player.RemoveCardFromHand(traitAction.traitCard, false);
            traitAction.species.UpdateBodySize(traitAction.species.BodySize + 1, SpeciesStatChangeType.DiscardCard, false, traitAction.traitCard);
            _evoAPI.DiscardCard(traitAction.player, traitAction.traitCard);
            OnTraitPlayMPEvent(traitAction);
        }
    }

    public void OnAddBodySizeRaisePSEvent(TraitAction traitAction)
    {
        if (_evoAPI.onAddBodySize != null)
        {
            _evoAPI.onAddBodySize(traitAction.player, traitAction.species, 1, SpeciesStatChangeType.DiscardCard, traitAction.traitCard);
        }
        if (_evoAPI.onRemoveCardFromPlayer != null)
        {
            _evoAPI.onRemoveCardFromPlayer(traitAction.player, traitAction.traitCard, false, false);
        }
    }
    #endregion

    #region OnAddNewSpecies
    public void OnAddNewSpeciesUpdateGameState(TraitAction traitAction, ISpecies newSpecies)
    {
        // Direction 0 inserts the species at the front of AllSpecies; any other value appends it.
        // The species index is recomputed in OnTraitPlayMPEvent after this insertion.
        if (traitAction.NewSpeciesDirection == 0) // left
        {
            traitAction.player.AllSpecies.Insert(0, newSpecies);
        }
        else
        {
            traitAction.player.AllSpecies.Add(newSpecies);
        }
        traitAction.player.RemoveCardFromHand(traitAction.traitCard, false);
        _evoAPI.DiscardCard(traitAction.player, traitAction.traitCard);
        OnTraitPlayMPEvent(traitAction);
    }

    /// <summary>
    /// Unlike OnTraitPlayMPEvent, this sends the action without first refreshing its species index.
    /// </summary>
    public void OnAddNewSpeciesRaiseMPEvent(TraitAction traitAction)
    {
        if (_evoAPI.mpOnTraitPlayAction != null)
        {
            _evoAPI.mpOnTraitPlayAction(traitAction.player, traitAction);
        }
    }

    public void OnAddNewSpeciesRaisePSEvent(TraitAction traitAction)
    {
        if (_evoAPI.onNewSpecies != null)
        {
            // The direction value is passed as the species index with useIndexAsPosition set, so
            // the UI places the species by side rather than by list position.
            _evoAPI.onNewSpecies(GetTraitPlayAnimationData(traitAction.player, traitAction.species, traitAction.NewSpeciesDirection, true, traitAction.traitCard), false);
        }
        if (_evoAPI.onRemoveCardFromPlayer != null)
        {
            _evoAPI.onRemoveCardFromPlayer(traitAction.player, traitAction.traitCard, false, false);
        }
    }
    #endregion
    #region OnUndo
    /// <summary>
    /// Reverses one action's own effect by its option. The played card is then returned to the hand
    /// for every option, None included. In simultaneous play the action is also dropped from the
    /// pending queue, so it is not applied again at end of turn.
    /// </summary>
    public void OnUndoUpdateGameState(TraitAction prevAction)
    {
        switch (prevAction.selectedOption)
        {
            case TraitPlayOptions.AddPopulation:
                OnAddPopulationUndoUpdateGameState(prevAction);
                break;

            case TraitPlayOptions.AddBodysize:
                OnAddBodySizeUndoUpdateGameState(prevAction);
                break;

            case TraitPlayOptions.AddSpecies:
                OnAddNewSpeciesUndoUpdateGameState(prevAction);
                break;

            case TraitPlayOptions.AddTrait:
                OnAddTraitUndoUpdateGameState(prevAction);
                break;

            case TraitPlayOptions.RemoveTrait:
                // A player never plays RemoveTrait as a move, so undoing one is treated as an
                // error.
                throw new Exception("Player removing trait is not a valid move");

            case TraitPlayOptions.ReplaceTrait:
                OnReplaceTraitUndoUpdateGameState(prevAction);
                break;

            case TraitPlayOptions.None:
                break;

            default:
                break;
        }

        prevAction.player.AddCardToHand(prevAction.traitCard, true);
        if (_evoAPI.IsFakeOrRealSimulPlay())
        {
            RemoveTraitMoveFromStorage(prevAction);
        }
        if (_evoAPI.mpOnUndoTraitPlayAction != null)
        {
            _evoAPI.mpOnUndoTraitPlayAction(prevAction.player);
        }
    }

    /// <summary>
    /// Presentation mirror of OnUndoUpdateGameState. It ends by showing the played card dealt back,
    /// with isAutoUndo false, so no extra card is passed.
    /// </summary>
    public void OnUndoRaisePSEvent(TraitAction prevAction)
    {
        switch (prevAction.selectedOption)
        {
            case TraitPlayOptions.AddPopulation:
                OnAddPopulationUndoRaisePSEvent(prevAction);
                break;

            case TraitPlayOptions.AddBodysize:
                OnAddBodySizeUndoRaisePSEvent(prevAction);
                break;

            case TraitPlayOptions.AddSpecies:
                OnAddNewSpeciesUndoRaisePSEvent(prevAction);
                break;

            case TraitPlayOptions.AddTrait:
                OnAddTraitUndoRaisePSEvent(prevAction);
                break;

            case TraitPlayOptions.RemoveTrait:
                throw new Exception("Player removing trait is not a valid move");

            case TraitPlayOptions.ReplaceTrait:
                OnReplaceTraitUndoRaisePSEvent(prevAction);
                break;

            case TraitPlayOptions.None:
                break;

            default:
                break;
        }
        ReturnCardToPlayerOnUndoPS(prevAction, prevAction.traitCard);
    }
    #endregion

    #region OnUndo_AddTrait
    public void OnAddTraitUndoUpdateGameState(TraitAction traitAction)
    {
        // Only clears the slot; returning the card to the hand is done by OnUndoUpdateGameState.
        traitAction.species.RemoveTrait(traitAction.traitSlot);
    }

    public void OnAddTraitUndoRaisePSEvent(TraitAction traitAction)
    {
        if (_evoAPI.onRemoveTrait != null)
        {
            _evoAPI.onRemoveTrait(traitAction.player, traitAction.species, traitAction.traitCard, traitAction.traitSlot, true, true, false);
        }
    }
    #endregion

    #region OnUndo_ReplaceTrait
    public void OnReplaceTraitUndoUpdateGameState(TraitAction traitAction)
    {
        // Puts the original card back, takes it out of the discard pile where the replace put it,
        // and restores its stored food. Example: 2 food were stored, so 2 go back on the trait and
        // the player's FoodBagScore drops by 2.
        traitAction.species.ReplaceTrait(traitAction.replacedCard, traitAction.traitSlot, true);
        _evoAPI.RemoveFromDiscardPile(traitAction.player, traitAction.replacedCard);
        if (traitAction.foodOnReplacedTrait > 0)
        {
            traitAction.species.SetFoodOnTrait(traitAction.foodOnReplacedTrait, traitAction.replacedCard.CardType);
            traitAction.player.FoodBagScore -= traitAction.foodOnReplacedTrait;
        }
    }

    public void OnReplaceTraitUndoRaisePSEvent(TraitAction traitAction)
    {
        if (_evoAPI.onRemoveTrait != null)
        {
            // Removal of the replacing card comes before the original card is shown back in the
            // slot.
            _evoAPI.onRemoveTrait(traitAction.player, traitAction.species, traitAction.traitCard, traitAction.traitSlot, true, true, false);
        }
        if (_evoAPI.onAddTrait != null)
        {
            _evoAPI.onAddTrait(traitAction.player, traitAction.species, traitAction.replacedCard, traitAction.traitSlot, true, false, false);
        }
    }
    #endregion

    #region OnUndo_AddPopulation
    public void OnAddPopulationUndoUpdateGameState(TraitAction traitAction)
    {
        // Mirrors the add: population goes down by one and the spent card is taken back out of the
        // discard pile; the caller then returns it to the hand.
        traitAction.species.UpdatePopulation(traitAction.species.Population - 1, SpeciesStatChangeType.Undo, false);
        _evoAPI.RemoveFromDiscardPile(traitAction.player, traitAction.traitCard);
    }

    public void OnAddPopulationUndoRaisePSEvent(TraitAction traitAction)
    {
        if (_evoAPI.onRemovePopulation != null)
        {
            _evoAPI.onRemovePopulation(traitAction.player, traitAction.species, -1, SpeciesStatChangeType.Undo);
        }
    }
    #endregion

    #region OnUndo_AddBodySize
    public void OnAddBodySizeUndoUpdateGameState(TraitAction traitAction)
    {
        // Mirrors the body-size add: body size goes down by one and the spent card leaves the
        // discard pile.
        traitAction.species.UpdateBodySize(traitAction.species.BodySize - 1, SpeciesStatChangeType.Undo, false);
        _evoAPI.RemoveFromDiscardPile(traitAction.player, traitAction.traitCard);
    }

    public void OnAddBodySizeUndoRaisePSEvent(TraitAction traitAction)
    {
        if (_evoAPI.onRemoveBodySize != null)
        {
            _evoAPI.onRemoveBodySize(traitAction.player, traitAction.species, -1, SpeciesStatChangeType.Undo);
        }
    }
    #endregion

    #region OnUndo_AddNewSpecies

    void OnAddNewSpeciesUndoUpdateGameState(TraitAction traitAction)
    {
        // Removes the species object by reference and takes the spent card back out of the discard
        // pile.
        traitAction.player.AllSpecies.Remove(traitAction.species);
        _evoAPI.RemoveFromDiscardPile(traitAction.player, traitAction.traitCard);
    }

    void OnAddNewSpeciesUndoRaisePSEvent(TraitAction traitAction)
    {
        // Uses the index stored on the action by UpdateSpeciesIndex when it was played, and
        // reports the removal as an Undo extinction so the UI drops that species.
        traitAction.species.ExtinctionInfo.SpeciesIndex = traitAction.SpeciesIndex;
        traitAction.species.ExtinctionInfo.ExtinctionType = ExtinctionType.Undo;
        if (_evoAPI.onSpeciesExtinct != null)
        {
            _evoAPI.onSpeciesExtinct(new List<SpeciesExtinctionInfo>() { traitAction.species.ExtinctionInfo });
        }
    }
    #endregion

    #endregion

    #region RaisePSEvents
    public void OnTraitPlayMPEvent(TraitAction traitAction)
    {
        // Refreshes the action's species index before listeners see it, so they get the position
        // after the change, for example after a new species was inserted at the front.
        traitAction.UpdateSpeciesIndex();
        if (_evoAPI.mpOnTraitPlayAction != null)
        {
            _evoAPI.mpOnTraitPlayAction(traitAction.player, traitAction);
        }
    }

    public void UpdateStateForThisTraitAction(TraitAction traitAction)
    {
        // Replays a queued action against the game state. Add and replace pass "not repeated"
        // flags, so each queued action is applied as a first-time move. RemoveTrait and None do
        // nothing here.
        switch (traitAction.selectedOption)
        {
            case TraitPlayOptions.AddPopulation:
                OnAddPopulationUpdateGameState(traitAction);
                break;

            case TraitPlayOptions.AddBodysize:
                OnAddBodySizeUpdateGameState(traitAction);
                break;

            case TraitPlayOptions.AddSpecies:
                OnAddNewSpeciesUpdateGameState(traitAction, traitAction.species);
                break;

            case TraitPlayOptions.AddTrait:
                OnAddTraitUpdateGameState(traitAction, false);
                break;

            case TraitPlayOptions.RemoveTrait:
                break;

            case TraitPlayOptions.ReplaceTrait:
                OnReplaceTraitUpdateGameState(traitAction, traitAction.traitCard, false);
                break;
            case TraitPlayOptions.None:
                break;

            default:
                break;
        }
    }

    public void UpdatePSForThisTraitAction(TraitAction traitAction)
    {
        // Presentation counterpart of UpdateStateForThisTraitAction, with no previous card, so no
        // return-to-hand animations are raised.
        switch (traitAction.selectedOption)
        {
            case TraitPlayOptions.AddPopulation:
                OnAddPopulationRaisePSEvent(traitAction);
                break;

            case TraitPlayOptions.AddBodysize:
                OnAddBodySizeRaisePSEvent(traitAction);
                break;

            case TraitPlayOptions.AddSpecies:
                OnAddNewSpeciesRaisePSEvent(traitAction);
                break;

            case TraitPlayOptions.AddTrait:
                OnAddTraitRaisePSEvent(traitAction, null);
                break;

            case TraitPlayOptions.RemoveTrait:
                break;

            case TraitPlayOptions.ReplaceTrait:
                OnReplaceTraitRaisePSEvent(traitAction, null);
                break;

            case TraitPlayOptions.None:
                break;

            default:
                break;
        }
    }
    #endregion

    #region SimulPlay
    public void EnqueuePlayerTraitMove(TraitAction traitAction, bool removeExistingAction = false)
    {
        // With removeExistingAction the same instance is first taken out, so it moves to the back
        // of the queue instead of appearing twice.
        if (removeExistingAction)
        {
            RemoveTraitMoveFromStorage(traitAction);
        }
        _playerTraitMovesList[traitAction.player.PlayerNum].AddLast(traitAction);
    }

    public TraitAction DequePlayerTraitMove(IPlayer player)
    {
        TraitAction traitAction = null;
        // The queue must not be empty, since First is null on an empty list. Callers take the
        // count first and dequeue exactly that many times.
        traitAction = _playerTraitMovesList[player.PlayerNum].First.Value;
        _playerTraitMovesList[player.PlayerNum].RemoveFirst();
        return traitAction;
    }

    public TraitAction DequeuePlayerLastMoveUponUndo(IPlayer player)
    {
        TraitAction traitAction = null;
        // Returns null when the player has nothing queued.
        if (_playerTraitMovesList[player.PlayerNum].Count > 0)
        {
            traitAction = _playerTraitMovesList[player.PlayerNum].Last.Value;
            _playerTraitMovesList[player.PlayerNum].RemoveLast();
        }
        return traitAction;
    }

    public void RemoveTraitMoveFromStorage(TraitAction traitAction)
    {
        // Removes only the first equal entry, and does nothing when the action is not queued.
        if (_playerTraitMovesList[traitAction.player.PlayerNum].Contains(traitAction))
        {
            _playerTraitMovesList[traitAction.player.PlayerNum].Remove(traitAction);
        }
    }

    public void EndTraitPlayTurn(IPlayer player)
    {
        // SimulPlay chooses between resolving players as they finish and resolving them strictly
        // one after another.
        if (_evoAPI.SimulPlay)
        {
            EndTraitPlaySimulPlay(player);
        }
        else
        {
            EndTraitPlayTurnOrder(player);
        }
    }

    private void EndTraitPlaySimulPlay(IPlayer player)
    {
        // Flags are read per phase; the end-registered flag is written straight into the array
        // returned by HasPlayerRegisteredTurnEnd.
        bool[] turnTaken = _evoAPI.GetPlayerTurnsFinished(phaseIndex: 1);
        bool[] endTurnRegisterList = _evoAPI.HasPlayerRegisteredTurnEnd();


        if (turnTaken[player.PlayerNum])
        {
            // A player whose turn is already finished cannot end it again.
            throw new Exception("Turn already registered by player : " + player.PlayerNum + " " + player.PlayerName);
        }
        //only send event once each
        if (!endTurnRegisterList[player.PlayerNum])
        {
            endTurnRegisterList[player.PlayerNum] = true;
            // The local player finishes its own turn first, then resolves every other player who
            // already registered an end.
            if (player.IsLocalPlayer())
            {
                UpdatePlayerTurnState(player, true);
                //update states of players whose minigame has already ended
                UpdateAllPlayersStatesForSimulPlay();
            }
            //for ai, once first registed to all others, end mini game according to ai heuristics
            if (_evoAPI.mpOnEndTraitPlayTurn != null && player.IsAI() && IsPlayerHostedLocally(player))
            {
                // AI players hosted on this machine announce their end to the other players only
                // on this first registration.
                _evoAPI.mpOnEndTraitPlayTurn(player);
            }
            //if local player has taken turn and this is not local player update ps for this player only
            if (HasLocalPlayerTakenTurn() && !player.IsLocalPlayer())
            {
                // Once the local player is done, each later registration is resolved right away
                // for that player alone.
                UpdatePlayerStatesForSimulPlay(player);
            }
        }
        else
        {
            Debug.LogError("Player : " + player.PlayerNum + " has already taken turn once");
        }
        // Checked on every call, duplicate ones included, so the feeding phase starts as soon as
        // the last turn finishes.
        if (!PlayersLeftToTakeTurn())
        {
            _evoAPI.WaitForNewPhaseTriggerFromUI(Phase.FEEDING);
        }
    }

    private bool HasLocalPlayerTakenTurn()
    {
        // Reads the local player's own finished flag.
        return _evoAPI.GetPlayerTurnsFinished(phaseIndex: 1)[_evoAPI.GetLocalPlayer().PlayerNum];
    }

    private void UpdateAllPlayersStatesForSimulPlay()
    {
        // Visits players in the order of the Players list and resolves each one that is not local.
        int playerCount = _evoAPI.Players.Count;
        int playerIndex = _evoAPI.StartingPlayer;
        for (int i = 0; i < playerCount; i++)
        {
            playerIndex++;
            if (playerIndex >= playerCount)
            {
                playerIndex = 0;
            }
            IPlayer otherPlayer = _evoAPI.Players[i];
            if (!otherPlayer.IsLocalPlayer())
            {
                UpdatePlayerStatesForSimulPlay(otherPlayer);
            }
        }
    }

    private void UpdatePlayerStatesForSimulPlay(IPlayer player)
    {
        bool endTurnCalled          = _evoAPI.HasPlayerRegisteredTurnEnd(player.PlayerNum);
        bool turnTaken              = _evoAPI.GetPlayerTurnsFinished(phaseIndex: 1,playerIndex:  player.PlayerNum);
        //player has ended mini game, update game state and add everything to ps

        if (!turnTaken && endTurnCalled)
        {
            //Player ended mini game, but some other player's mini game is still open, show spotlight on current player
            bool addDelayToPSResolution = !IsLastRemainingPlayer(player.PlayerNum);
            UpdatePlayerPSStates(player, addDelayToPSResolution);
            // Marks the turn finished with no event and no ActivePlayer change; this path may then
            // resolve the last player left.
            UpdatePlayerTurnState(player);
        }
    }

    private void RaisePlayerSpotlightEvent(IPlayer player, bool enableSpotlight)
    {
        if (_evoAPI.onSetPlayerSpotlight != null)
        {
            // Forwards the flag to the spotlight callback when one is subscribed.
            _evoAPI.onSetPlayerSpotlight(player, enableSpotlight);
        }
    }
    #endregion

    #region TurnOrder
    private void EndTraitPlayTurnOrder(IPlayer player)
    {
        bool[] turnTaken = _evoAPI.GetPlayerTurnsFinished(phaseIndex: 1);
        bool[] endTurnRegisterList = _evoAPI.HasPlayerRegisteredTurnEnd();
        if (turnTaken[player.PlayerNum])
        {
            throw new Exception("Turn already taken by player : " + player.PlayerNum + " " + player.PlayerName);
        }
        // Only the active player's end moves the turn on; the turn is finished with an event and
        // ActivePlayer advances by one.
        if (player.IsActivePlayer())
        {
            endTurnRegisterList[player.PlayerNum] = true;
            UpdatePlayerTurnState(player, true, true);
            if (!PlayersLeftToTakeTurn())
            {
                _evoAPI.WaitForNewPhaseTriggerFromUI(Phase.FEEDING);
            }
            else
            {
                UpdateNextPlayerStatus();
            }
        }
        else
        {
            // An early end from a player who is not active is only recorded;
            // UpdateNextPlayerStatus resolves it when that player's turn comes.
            endTurnRegisterList[player.PlayerNum] = true;
        }
    }

    private void UpdateNextPlayerStatus()
    {
        bool[] endTurnRegisterList = _evoAPI.HasPlayerRegisteredTurnEnd();
        bool[] turnTaken           = _evoAPI.GetPlayerTurnsFinished(phaseIndex: 1);

        // ActivePlayer has already been advanced by the caller, so this is the player after the
        // one who just finished.
        IPlayer nextPlayer         = _evoAPI.Players[_evoAPI.ActivePlayer];
        // Not registered yet: announce the turn and replay any queued moves to the UI. Example:
        // with three players, player 0 ends, player 1 had ended early, and player 2 has not;
        // player 1 is resolved and finished, then the recursion announces player 2.
        if (!endTurnRegisterList[nextPlayer.PlayerNum])
        {
            if (_evoAPI.onPlayerTakeTurn != null)
            {
                _evoAPI.onPlayerTakeTurn(nextPlayer);
            }
            if (!turnTaken[nextPlayer.PlayerNum])
            {
                UpdatePlayerPSStates(nextPlayer);
            }
        }
        else
        {
            // Already registered: resolve and finish this player too, then keep going until a
            // player who has not ended is reached or no turns are left.
            if (!turnTaken[nextPlayer.PlayerNum])
            {
                UpdatePlayerPSStates(nextPlayer);

                UpdatePlayerTurnState(nextPlayer, true, true);
                if (!PlayersLeftToTakeTurn())
                {
                    _evoAPI.WaitForNewPhaseTriggerFromUI(Phase.FEEDING);
                }
                else
                {
                    UpdateNextPlayerStatus();
                }
            }
        }
    }
    #endregion

    #region Common
    private void UpdatePlayerGameState(IPlayer player)
    {
        bool[] turnTaken = _evoAPI.GetPlayerTurnsFinished(phaseIndex: 1);
        // Applying moves to a player whose turn is finished is rejected.
        if (turnTaken[player.PlayerNum])
        {
            throw new Exception("End play turn called when event already sent");
        }
        // Count is taken once because each dequeue shrinks the queue; moves are applied oldest
        // first and the queue ends empty.
        int movesMade = _playerTraitMovesList[player.PlayerNum].Count;
        for (int i = 0; i < movesMade; i++)
        {
            TraitAction prevAction = DequePlayerTraitMove(player);
            UpdateStateForThisTraitAction(prevAction);
        }
    }

    /// <summary>
    /// This event has to begin immediate to enable trait top on ui side
    /// </summary>
    /// <param name="player"></param>
    private void UpdatePlayerPSStates(IPlayer player, bool raiseStartTraitsResolveEvent = true)
    {
        if (_evoAPI.onPlayerStartTraitsResolve != null && raiseStartTraitsResolveEvent)
        {
            _evoAPI.onPlayerStartTraitsResolve(player);
        }
        // Same draining pattern for presentation: queued moves are raised oldest first and the
        // queue is left empty.
        int movesMade = _playerTraitMovesList[player.PlayerNum].Count;
        for (int i = 0; i < movesMade; i++)
        {
            TraitAction prevAction = DequePlayerTraitMove(player);
            UpdatePSForThisTraitAction(prevAction);
        }
    }

    private void UpdatePlayerTurnState(IPlayer player, bool sendEvent = false,  bool updateActivePlayerCounter = false)
    {
        bool[] turnTaken = _evoAPI.GetPlayerTurnsFinished(phaseIndex: 1);
        // The flag is set in the array returned for phase 1, which is what later
        // PlayersLeftToTakeTurn checks read.
        turnTaken[player.PlayerNum] = true;
        if (updateActivePlayerCounter)
        {
            _evoAPI.ActivePlayer++;
        }
        // The player's undo stack is emptied once the turn is finished, so those moves can no
        // longer be undone.
        _evoAPI.GetUndoStackForPlayer(player).Clear();
        if (sendEvent && _evoAPI.mpOnEndTraitPlayTurn != null)
        {                      
            _evoAPI.mpOnEndTraitPlayTurn(player);
        }
        // Only in simultaneous play: count unfinished players, stopping at two. Example: flags
        // true, false, true give one player, index 1, whose queued moves are replayed now; false,
        // false, true give two, and nothing is replayed.
        if (!updateActivePlayerCounter)
        {
            //each player's mini game can open only once all ps events are sent
            int spotlightPlayer = -1;
            int players = 0;
            for (int i = 0; i < turnTaken.Length; i++)
            {
                if (!turnTaken[i] && players < 2)
                {
                    spotlightPlayer = i;
                    players++;
                }
            }
            if (players == 1)
            {
                //game has not ended yet, update this player as local player
                UpdatePlayerPSStates(_evoAPI.Players[spotlightPlayer]);
            }
        }
        // Raised for every finish, after any follow-up replay for the last remaining player.
        if (_evoAPI.onPlayerEndTraitsResolve != null)
        {
            _evoAPI.onPlayerEndTraitsResolve(player);
        }
    }

    private bool PlayersLeftToTakeTurn()
    {
        bool[] turnTaken = _evoAPI.GetPlayerTurnsFinished(phaseIndex: 1);

        // True while any player index below Players.Count lacks a finished flag.
        for (int i = 0; i < _evoAPI.Players.Count; i++)
        {
            if (!turnTaken[i])
            {
                return true;
            }
        }
        return false;
    }

    private bool PlayersLeftToRegisterEndTurn()
    {
        // Same check against the end-registered flags instead of the finished ones.
        bool[] turnTaken = _evoAPI.HasPlayerRegisteredTurnEnd();
        for (int i = 0; i < _evoAPI.Players.Count; i++)
        {
            if (!turnTaken[i])
            {
                return true;
            }
        }
        return false;
    }

    public bool IsPlayerHostedLocally(IPlayer player)
    {
        // An AI player is cast to AIPlayer, so AI players must be that type. A human player counts
        // as hosted here only when its type is LocalPlayer.
        if (player.PlayerType == PlayerType.AI)
        {
            AIPlayer aiPlayer = (AIPlayer)player;
            return aiPlayer.IsHostedLocally;
        }
        else
        {
            return player.PlayerType == PlayerType.LocalPlayer;
        }
    }

    public bool IsLastRemainingPlayer(int playerIndex)
    {
        // True only when exactly one player has not registered an end and it is playerIndex.
        // Example: flags true, false, true give true for index 1 and false for index 0.
        bool[] turnTaken = _evoAPI.HasPlayerRegisteredTurnEnd();
        int spotlightPlayer = -1;
        int players = 0;
        for (int i = 0; i < turnTaken.Length; i++)
        {
            if (!turnTaken[i] && players < 2)
            {
                spotlightPlayer = i;
                players++;
            }
        }
        return (players == 1 && spotlightPlayer == playerIndex);
    }
    #endregion

    #region Helper methods
    public TraitPlayAnimationData GetTraitPlayAnimationData(IPlayer player, ISpecies species, int speciesIndex, bool useIndexAsPosition, Card discardedCard)
    {
        // Only packs the values for the new-species animation; no game state changes here.
        return new TraitPlayAnimationData()
        {
            PlayerIndex                 = player.PlayerNum,
            Species                     = species,
            SpeciesIndex                = speciesIndex,
            UseSpeciesIndexAsPosition   = useIndexAsPosition,
            DiscardedCard               = discardedCard
        };
    }
    #endregion
}
