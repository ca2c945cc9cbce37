/*
 * Declares the delegate signatures for game events. These cover extinction, watering-hole food
 * changes, phase changes, new species, card dealing and removal, and food cards. They also cover
 * starvation, stat and trait changes, feeding, script tags, and game start and end. The group
 * named with an MP prefix passes players together with int indices, such as species and card
 * indices, instead of species or card objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core.EvoScript;
using AI;
using Random = UnityEngine.Random;

namespace Core.API
{
    public delegate void OnExtinctSpeciesEvent(List<SpeciesExtinctionInfo> speciesExtinctionInfo);
    /// <summary>
    /// Carries only the amount.
    /// </summary>
    public delegate void OnChangeFoodInWH(int amount);
    public delegate void OnPhaseChange(Phase phase);
	public delegate void OnNewSpeciesEvent(TraitPlayAnimationData traitPlayData, bool isAFreeSpecies);
	/// <summary>
	/// Only dealingInfo is required; isUndo and areReplacementCards default to false and
	/// newAddOrReplaceCard to null.
	/// </summary>
	public delegate void OnPlayerAddCardEvent(List<CardDealingInfo> dealingInfo, bool isUndo = false, bool areReplacementCards = false, Card newAddOrReplaceCard = null);
    public delegate void OnPlayerRemoveCardEvent(IPlayer player, Card card, bool shouldAffectImmediately, bool isAutoUndoOnReplace);
    public delegate void OnFoodCardsRevealed(FoodSourceType foodSourceType, int amount);
    public delegate void OnFoodCardReload(IPlayer player, Card card, Phase phase);
    public delegate void OnFoodCardDiscard(IPlayer player, Card card);
	public delegate void OnPlayerStarvationEvent(List<PlayerStarvationInfo> starvationInfo);
    public delegate void OnSetPlayerElement(IPlayer player, bool enabled);
    /// <summary>
    /// The add event carries an optional discarded card, which the matching remove event lacks.
    /// </summary>
    public delegate void OnSpeciesStatAddEvent(IPlayer player, ISpecies species, int change, SpeciesStatChangeType changeType, Card discardedCard = null);
    public delegate void OnSpeciesStatRemoveEvent(IPlayer player, ISpecies species, int change, SpeciesStatChangeType changeType);
    /// <summary>
    /// A call that omits hideTrait passes true, and one that omits isReload passes false.
    /// </summary>
    public delegate void OnSpeciesTraitEvent(IPlayer player, ISpecies species, Card trait, int traitSlot, bool isUndo, bool hideTrait = true, bool isReload = false);
    public delegate void OnSpeciesFoodEvent(GroupFeedingInfo groupFeedingInfo);
    public delegate void OnSpeciesRemoveFoodEvent(GroupFeedingInfo groupFeedingInfo);
    public delegate void OnAutoFeedStart();
    public delegate void OnTagTriggered(string tagName, string scriptName, ISpecies species);
    public delegate void OnGroupStateChangeEvent(List<EvoScript.SpeciesStatChangeInfo>  GroupStateChangeInfo);

    public delegate void OnPlayerEvent(IPlayer player);
    public delegate void OnGameStart();
    public delegate void OnGameEnd();
    public delegate void OnFoodCardsTuckIn();

    public delegate void MPOnDealtCards(List<CardDealingInfo> dealingInfo);
    /// <summary>
    /// Identifies attacker and prey by player plus species index rather than by ISpecies.
    /// </summary>
    public delegate void MPOnEatCarnivore(IPlayer attackerPlayer, IPlayer preyPlayer, int attackerSpeciesIndex,
        int preySpeciesIndex);
    /// <summary>
    /// isAutoFeed defaults to false.
    /// </summary>
    public delegate void MPOnEatWateringHole(IPlayer player, int speciesIndex, bool isAutoFeed = false);
    /// <summary>
    /// discardedCardsIndices is a single int, not a list.
    /// </summary>
    public delegate void MPOnIntelligenceDiscard(IPlayer player, int speciesIndex, int discardedCardsIndices);
    public delegate void MPOnPlayFoodCard(IPlayer player, int foodCardIndex);
    public delegate void MPOnPlayerDropEvent(IPlayer player, IPlayer newHost);
    public delegate void MPOnPlayerEvent(IPlayer player);
    /// <summary>
    /// Carries an enable flag and a float time limit for the given player.
    /// </summary>
    public delegate void MPOnSetTimer(IPlayer player, bool isEnabled, float timeLimit);
    public delegate void MPOnTraitPlayAction(IPlayer player, TraitAction traitAction);
}
