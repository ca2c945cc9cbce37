/*
 * Carries out the feeding phase: a species feeds from the watering hole, attacks another species
 * as a carnivore, or has cards discarded for it, and EndFeedingTurn then passes the turn on or
 * ends the round. Each feeding action runs script tags through EvoManager's script controller,
 * appends the resulting GroupFeedingInfo to UndoGroupFeeding, and raises whichever EvoApi
 * callbacks are set, including the mp ones for multiplayer. Cards discarded for a carnivore wait
 * in a pending list until the next FeedCarnivore attaches them to its record, so that discard has
 * to come before the attack. When IsAutoFeedActive finds the watering hole can be shared out
 * without choices, ProcessAutoFeed feeds species one at a time, player after player.
 */
using Core.API;
using Core.EvoScript;
using Evo;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Core.API
{
    /// <summary>
    /// Record of one species' feed: the food kind, its source, the feeding rule used, and how much
    /// came from each food container.
    /// </summary>
    public class SpeciesFeedingInfo
    {
        public ISpecies Species;
        public FoodType FoodType;
        public FoodSourceType FoodSourceType;
        public FeedingType FeedingType;
        /// <summary>
        /// The constructor replaces this initializer with the caller's dictionary reference.
        /// </summary>
        public Dictionary<FoodContainer, int> FedFoodContainers = new Dictionary<FoodContainer, int>();

        public SpeciesFeedingInfo(ISpecies species, FoodType foodType, FoodSourceType foodSourceType, FeedingType feedingType, Dictionary<FoodContainer, int> fedFoodContainers)
        {
            Species = species;
            FoodType = foodType;
            FoodSourceType = foodSourceType;
            FeedingType = feedingType;
            FedFoodContainers = fedFoodContainers;
        }

    }

    /// <summary>
    /// Collects what one feeding event caused: the per-species feeds, plus the attacker, prey and
    /// outcome that StoreGroupFeedingInfo sets for carnivore attacks. FeedingModule pushes these
    /// records onto its undo list and passes them to onSpeciesFoodEvent.
    /// </summary>
    public class GroupFeedingInfo
    {
        public List<SpeciesFeedingInfo> SpeciesFeedingInfoList;
        public FeedingTriggerType FeedingTrigger;
        public ISpecies Prey;
        /// <summary>
        /// Position of the prey in its owner's species list, as returned by GetSpeciesIndex.
        /// </summary>
        public int PreyIndex;
        public IPlayer PreyPlayer;
        public IPlayer AttackerPlayer;
        /// <summary>
        /// FeedCarnivore also sets this true whenever the attacker is left with 0 population.
        /// </summary>
        public bool AttackerLostPopulationToHorns;
        public bool IsPreyExtinct;
        public List<Card> DiscardedIntelligenceCards = new List<Card>();

        public GroupFeedingInfo(FeedingTriggerType feedingTrigger)
        {
            SpeciesFeedingInfoList = new List<SpeciesFeedingInfo>();
            FeedingTrigger = feedingTrigger;
        }

        /// <summary>
        /// FeedCarnivore calls this for the attack record and again for the follow-up ONCARNIATTACK
        /// record, where the attacker is null.
        /// </summary>
        public void StoreGroupFeedingInfo(IPlayer attackerPlayer, IPlayer preyPlayer, ISpecies prey, int preySpeciesIndex, bool attackerLostPop, bool isPreyExtinct)
        {
            AttackerPlayer = attackerPlayer;
            PreyPlayer = preyPlayer;
            Prey = prey;
            PreyIndex = preySpeciesIndex;
            AttackerLostPopulationToHorns = attackerLostPop;
            IsPreyExtinct = isPreyExtinct;
        }
    }

    public class FeedingModule
    {
        private EvoApi _evoAPI;
        /// <summary>
        /// Feeding records with the newest last. Feeding actions append to it, and
        /// RemoveLastItemInUndoList removes the newest. The 20 is only a starting capacity; the
        /// list grows past it.
        /// </summary>
        public List<GroupFeedingInfo> UndoGroupFeeding = new List<GroupFeedingInfo>(20);
        /// <summary>
        /// Cards discarded through Intelligence for a carnivore. They wait here until the next
        /// FeedCarnivore copies them into its record and clears this list.
        /// </summary>
        private List<Card> _lastIntelligenceDiscardCards = new List<Card>(4);

        public FeedingModule(EvoApi evoAPI)
        {
            _evoAPI = evoAPI;
        }

        /// <summary>
        /// Moves one plant food from the watering hole to the species, runs the feeding tag and
        /// records the result. When isAutoFeed is true the call is one step of AutoFeedNextSpecies,
        /// so the turn is not ended here and the loop carries on.
        /// </summary>
        public void FeedFromWateringHole(ISpecies species, bool isAutoFeed)
        {
            IPlayer player = _evoAPI.GetPlayerWithSpecies(species);
            // The player and index are looked up before feeding, for the multiplayer message.
            int speciesIndex = _evoAPI.GetSpeciesIndex(player, species);

            // Food leaves the hole before AddFood and the tag scripts, so the scripts see the
            // reduced hole.
            _evoAPI.WateringHole.RemoveFood(1);
            SpeciesFeedingInfo feedingInfo = species.AddFood(1, FoodType.plantfood, FoodSourceType.WH, FeedingType.WateringHole);

            string tagName = ActionInstruction.GetFeedingTagFromFoodTypeAndSource(FoodType.plantfood, FoodSourceType.WH);
            // The GroupFeedingInfo carried by this param is the one stored for undo and sent to
            // the food event.
            EvoTagParamFeeding param = new EvoTagParamFeeding(tagName, feedingInfo, FeedingTriggerType.WateringHole);
            EvoManager.Instance.EvoScriptController.InvokeTag(tagName, param);
            UndoGroupFeeding.Add(param.GroupFeedingInfo);

            if (_evoAPI.onSpeciesFoodEvent != null)
            {
                _evoAPI.onSpeciesFoodEvent(param.GroupFeedingInfo);
            }

           if(_evoAPI.mpOnEatWateringHole != null)
           {
                //For Host send also feeding information about all species that have been auto feeded
                if(!isAutoFeed || _evoAPI.GetLocalPlayer().IsHost())
                {
                    _evoAPI.mpOnEatWateringHole(player, speciesIndex, isAutoFeed);
                }
                
           }

            // Auto feeds leave turn flow to the auto-feed loop.
            if (isAutoFeed == false)
            {
                EndFeedingTurn(false);
            }
        }

        /// <summary>
        /// Discards the given cards from the player's hand for the species. For a carnivore, each
        /// card runs the discard tag with its own EvoTagParamDiscard and joins the pending list for
        /// the next attack, and no turn handling follows. Otherwise, each card runs the tag on one
        /// shared feeding param, and turn flow continues after the loop. A species that is neither
        /// a carnivore nor able to feed has its cards skipped, but still reaches the turn flow
        /// below.
        /// </summary>
        public void IntelligenceDiscard(IPlayer player, ISpecies species, List<Card> cards)
        {
            int speciesIndex = _evoAPI.GetSpeciesIndex(player, species);

            //This is for triggering Trait "Cooperation"
            EvoTagParamFeeding param = new EvoTagParamFeeding(EvoScriptConstants.TAG_ONDISCARD, null, FeedingTriggerType.Intelligence);

            for (int i = 0; i < cards.Count; i++)
            {
                Card card = cards[i];
                if (!player.HasCard(card))
                {
                    // Cards earlier in the list have already been discarded when this throws.
                    throw new Exception("The cards belong to a different player");
                }

                if (species.IsCarnivore())
                {

                    EvoTagParamDiscard discardParam = new EvoTagParamDiscard(EvoScriptConstants.TAG_ONDISCARD, species, 1);
                    EvoManager.Instance.EvoScriptController.InvokeTag(EvoScriptConstants.TAG_ONDISCARD, discardParam);

                    // The card leaves the hand and goes to the discard pile before the multiplayer
                    // message, which identifies it by card.Index rather than by its position in
                    // the loop.
                    _evoAPI.Players[player.PlayerNum].RemoveCardFromHand(card, true, false, true);
                    _evoAPI.DiscardCard(player, card);
                    _lastIntelligenceDiscardCards.Add(card);

                    if (_evoAPI.mpOnIntelligenceDiscard != null)
                    {
                        _evoAPI.mpOnIntelligenceDiscard(player, speciesIndex, card.Index);
                    }
                }
                else if (species.CanFeed())
                {
                    // One param is reused for every card, so each script call sees the same
                    // GroupFeedingInfo and DiscardedIntelligenceCards ends up holding every card
                    // from this call.
                    param.species = species;
                    EvoManager.Instance.EvoScriptController.InvokeTag(EvoScriptConstants.TAG_ONDISCARD, param);
                    param.GroupFeedingInfo.DiscardedIntelligenceCards.Add(card);

                    _evoAPI.Players[player.PlayerNum].RemoveCardFromHand(card, true, false, true);
                    _evoAPI.DiscardCard(player, card);
                    UndoGroupFeeding.Add(param.GroupFeedingInfo);

                    if (_evoAPI.mpOnIntelligenceDiscard != null)
                    {
                        _evoAPI.mpOnIntelligenceDiscard(player, speciesIndex, card.Index);
                    }
                }
            }

            // A non-carnivore discard does not end the turn by itself. The turn ends if the player
            // has no moves left, auto feed starts if it now applies, and otherwise the same player
            // is given the turn again.
            if (!species.IsCarnivore())
            {
                if (_evoAPI.onSpeciesFoodEvent != null)
                {
                    _evoAPI.onSpeciesFoodEvent(param.GroupFeedingInfo);
                }

                if (!player.HasAvailableFeedingMoves())
                {
                    EndFeedingTurn(false);
                }
                else if (IsAutoFeedActive())
                {
                    ProcessAutoFeed();
                }
                else
                {
                    if (_evoAPI.onPlayerTakeTurn != null)
                    {
                        _evoAPI.onPlayerTakeTurn(player);
                    }

                    if (_evoAPI.onAllowLocalPlayerInput != null && player.IsLocalPlayer())
                    {
                        // fire input event for humans.
                        _evoAPI.onAllowLocalPlayerInput(player);
                    }
                }
            }
        }

        /// <summary>
        /// A carnivore may discard only if some other species of any player, its own owner
        /// included, is a target: an attack score of 1 or more, or a score of 0 against a species
        /// with Horns. A score of -1 moves on to the next species. Other species may discard
        /// whenever they can feed.
        /// </summary>
        public bool CanDiscardForIntelligence(ISpecies species)
        {
            if (species.IsCarnivore())
            {
                for (int i = 0; i < _evoAPI.Players.Count; i++)
                {
                    for (int j = 0; j < _evoAPI.Players[i].AllSpecies.Count; j++)
                    {
                        ISpecies otherSpecies = _evoAPI.Players[i].AllSpecies[j];
                        if (species == otherSpecies)
                            continue;

                        int score = _evoAPI.GetAttackScore(species, otherSpecies);
                        if (score >= 1) // 1 or more is a valid kill
                            return true;

                        if (score == 0 && otherSpecies.HasTrait("Horns")) // 0 is a stalemate 
                            return true;
                    }
                }

                return false;
            }

            return species.CanFeed();
        }

        /// <summary>
        /// Resolves one carnivore attack. The prey loses one population, and the attacker eats if
        /// it still has population or goes extinct through Horns if it has none. Prey extinction,
        /// the ONCARNIATTACK scripts for all species and the callbacks follow, and the turn then
        /// ends.
        /// </summary>
        public void FeedCarnivore(ISpecies prey, ISpecies attacker)
        {
            IPlayer wentHungryPlayer = _evoAPI.GetPlayerWithSpecies(attacker);
            IPlayer playerToReduce = _evoAPI.GetPlayerWithSpecies(prey);

            int attackerSpeciesIndex = _evoAPI.GetSpeciesIndex(wentHungryPlayer, attacker);
            int preySpeciesIndex = _evoAPI.GetSpeciesIndex(playerToReduce, prey);

            // The ONATTACKED scripts run with Attack lowered by the prey's Defense, and it is set
            // to 0 right after them.
            attacker.Attack -= prey.Defense;

            EvoTagParamAttack evoTagParam = new EvoTagParamAttack(EvoScriptConstants.TAG_ONATTACKED, prey, attacker);
            EvoManager.Instance.EvoScriptController.InvokeTag(EvoScriptConstants.TAG_ONATTACKED, evoTagParam);

            attacker.Attack = 0;

            SpeciesFeedingInfo feedingInfo = null;

            prey.UpdatePopulation(prey.Population - 1, SpeciesStatChangeType.CarnivoreAttack, false);
            // Read after the prey update and before any food is added.
            bool attackerLostPopulation = attacker.RecentlyLostPopulationToHorns();

            // An attacker with population left eats. One reduced to 0 gets an empty feed record
            // and goes extinct through Horns.
            if (attacker.Population != 0)
            {
                int foodCapacity = attacker.GetCurrentFoodCapacity();
                // Food is the smaller of capacity and body size. For example, body size 4 with
                // capacity 2 feeds 2, and with capacity 5 it feeds 4.
                if (foodCapacity >= prey.BodySize)
                {
                    feedingInfo = attacker.AddFood(prey.BodySize, FoodType.meatfood, FoodSourceType.FB, FeedingType.Carnivore);
                }
                else
                {
                    feedingInfo = attacker.AddFood(foodCapacity, FoodType.meatfood, FoodSourceType.FB, FeedingType.Carnivore);
                }

                string tagName = ActionInstruction.GetFeedingTagFromFoodTypeAndSource(FoodType.meatfood, FoodSourceType.FB);
                EvoTagParamFeeding param = new EvoTagParamFeeding(tagName, feedingInfo, FeedingTriggerType.Carnivore);
                param.GroupFeedingInfo.StoreGroupFeedingInfo(wentHungryPlayer, playerToReduce, prey, preySpeciesIndex, attackerLostPopulation, prey.Population == 0);
                // Pending Intelligence discards are copied into this attack's record and cleared,
                // so they belong to this one attack.
                param.GroupFeedingInfo.DiscardedIntelligenceCards.AddRange(_lastIntelligenceDiscardCards);
                _lastIntelligenceDiscardCards.Clear();

                // The feeding tag runs only if the attacker could take food. With capacity 0 the
                // record is still stored and reported.
                if (foodCapacity > 0)
                {
                    EvoManager.Instance.EvoScriptController.InvokeTag(tagName, param);
                }

                UndoGroupFeeding.Add(param.GroupFeedingInfo);
                if (_evoAPI.onSpeciesFoodEvent != null)
                {
                    _evoAPI.onSpeciesFoodEvent(param.GroupFeedingInfo);
                }

                if (attackerLostPopulation && _evoAPI.onRemovePopulation != null)
                {
                    _evoAPI.onRemovePopulation(wentHungryPlayer, attacker, -1, SpeciesStatChangeType.Horns);
                }
            }
            else
            {
                feedingInfo = attacker.AddFood(0, FoodType.meatfood, FoodSourceType.FB, FeedingType.Carnivore);

                string tagName = ActionInstruction.GetFeedingTagFromFoodTypeAndSource(FoodType.meatfood, FoodSourceType.FB);
                EvoTagParamFeeding param = new EvoTagParamFeeding(tagName, feedingInfo, FeedingTriggerType.Carnivore);
                // In this branch the lost-population flag is passed as true rather than read from
                // RecentlyLostPopulationToHorns.
                param.GroupFeedingInfo.StoreGroupFeedingInfo(wentHungryPlayer, playerToReduce, prey, preySpeciesIndex, true, prey.Population == 0);
                param.GroupFeedingInfo.DiscardedIntelligenceCards.AddRange(_lastIntelligenceDiscardCards);
                _lastIntelligenceDiscardCards.Clear();

                UndoGroupFeeding.Add(param.GroupFeedingInfo);

                if (_evoAPI.onSpeciesFoodEvent != null)
                {
                    _evoAPI.onSpeciesFoodEvent(param.GroupFeedingInfo);
                }

                if (_evoAPI.onRemovePopulation != null)
                {
                    // The attacker's loss of one is reported with Horns as the cause. Its
                    // extinction names the prey's owner and the prey as the cause.
                    _evoAPI.onRemovePopulation(wentHungryPlayer, attacker, -1, SpeciesStatChangeType.Horns);
                }
                attacker.OnSpeciesExtinction(attackerSpeciesIndex, ExtinctionType.Horns, playerToReduce, prey);
            }

            // The prey's loss of one is reported in both branches.
            if (_evoAPI.onRemovePopulation != null)
            {
                _evoAPI.onRemovePopulation(playerToReduce, prey, -1, SpeciesStatChangeType.CarnivoreAttack);
            }

            if (prey.Population == 0)
            {
                prey.OnSpeciesExtinction(preySpeciesIndex, ExtinctionType.Carnivore, null, null);
            }

            // A second record, with a null attacker, carries ONCARNIATTACK to every species of
            // every player, the prey and attacker included. It goes onto the undo list after the
            // attack's record.
            EvoTagParamFeeding attackParam = new EvoTagParamFeeding(EvoScriptConstants.TAG_ONCARNIATTACK, null, FeedingTriggerType.Scavenger);
            attackParam.GroupFeedingInfo.StoreGroupFeedingInfo(null, playerToReduce, prey, preySpeciesIndex, false, prey.Population == 0);
            for (int i = 0; i < _evoAPI.Players.Count; i++)
            {
                for (int j = 0; j < _evoAPI.Players[i].AllSpecies.Count; j++)
                {
                    attackParam.species = _evoAPI.Players[i].AllSpecies[j];
                    EvoManager.Instance.EvoScriptController.InvokeTag(EvoScriptConstants.TAG_ONCARNIATTACK, attackParam);
                }
            }
            UndoGroupFeeding.Add(attackParam.GroupFeedingInfo);

            if (_evoAPI.onSpeciesFoodEvent != null)
            {
                _evoAPI.onSpeciesFoodEvent(attackParam.GroupFeedingInfo);
            }

            if (_evoAPI.mpOnEatCarnivore != null)
            {
                _evoAPI.mpOnEatCarnivore(wentHungryPlayer, playerToReduce, attackerSpeciesIndex, preySpeciesIndex);
            }

            // didPlayerSkip is false here, so all skip flags are cleared.
            EndFeedingTurn(false);
        }

        /// <summary>
        /// Ends the turn without clearing skips, so skip flags build up until some player takes a
        /// real feeding action.
        /// </summary>
        public void SkipFeedingTurn(IPlayer player)
        {
            player.HasSkippedFeeding = true;

            if (_evoAPI.mpOnSkipFeedingTurn != null)
            {
                _evoAPI.mpOnSkipFeedingTurn(player);
            }
            EndFeedingTurn(true);
        }

        /// <summary>
        /// Passes the turn on. A turn that was not a skip clears every player's skip flag first.
        /// The round then ends if no player can feed, auto feed takes over if it now applies, or
        /// else the next player with moves becomes active, single-player games are saved, and that
        /// player is offered the turn.
        /// </summary>
        public void EndFeedingTurn(bool didPlayerSkip)
        {
            if (!didPlayerSkip)
            {
                ResetSkips();
            }

            if(_evoAPI.onPlayerTookFeedingTurn != null)
            {
                _evoAPI.onPlayerTookFeedingTurn(_evoAPI.Players[_evoAPI.ActivePlayer]);
            }

            if (!_evoAPI.CanPlayersFeed())
            {
                _evoAPI.OnRoundEnd();
            }
            else if (IsAutoFeedActive())
            {
                IPlayer nextPlayerForFeedingTurn =  GetNextPlayerForFeedingTurn(_evoAPI.ActivePlayer);
                _evoAPI.ActivePlayer = nextPlayerForFeedingTurn.PlayerNum;
                ProcessAutoFeed();
            }
            else
            {
                IPlayer nextPlayerForFeedingTurn = GetNextPlayerForFeedingTurn(_evoAPI.ActivePlayer);
                _evoAPI.ActivePlayer = nextPlayerForFeedingTurn.PlayerNum;

                if (_evoAPI.GetCurrentGameFormat() == GameFormat.Single_Player)
                {
                    // The snapshot is taken after ActivePlayer has moved to the next player.
                    PlatformManager.Instance.SavedGame = _evoAPI.ToJSON();
                }

                if (_evoAPI.onPlayerTakeTurn != null)
                {
                    if (!nextPlayerForFeedingTurn.HasAvailableFeedingMoves()) // This can happen if the player has skipped or is out of cards. Skip processing turn in this case.
                    {
                        // Ends this player's turn without asking for input, with skips cleared.
                        EndFeedingTurn(false);
                    }
                    else
                    {
                        _evoAPI.onPlayerTakeTurn(nextPlayerForFeedingTurn);
                    }
                }

                if (_evoAPI.onAllowLocalPlayerInput != null && nextPlayerForFeedingTurn.IsLocalPlayer())
                {
                    // fire input event for humans.
                    _evoAPI.onAllowLocalPlayerInput(nextPlayerForFeedingTurn);
                }
            }
        }

        private void ResetSkips()
        {
            for (int i = 0; i < _evoAPI.Players.Count; i++)
            {
                _evoAPI.Players[i].HasSkippedFeeding = false;
            }
        }

        /// <summary>
        /// Runs BEFOREFEEDINGTURN once for each of the player's species on one shared feeding
        /// param, then reports that param's group record. The param is built as EvoTagParamFeeding,
        /// so the type check passes. This record is not added to the undo list.
        /// </summary>
        public void BeforeFeedingTurnInvokeTag(IPlayer player)
        {
            string feedingTag = "BEFOREFEEDINGTURN";
            EvoTagParamBase param = new EvoTagParamFeeding(feedingTag, null, FeedingTriggerType.Insectivore);
            for (int j = 0; j < player.AllSpecies.Count; j++)
            {
                ISpecies species = player.AllSpecies[j];
                param.species = species;
                Evo.EvoManager.Instance.EvoScriptController.InvokeTag(feedingTag, param);
            }

            if (param is EvoTagParamFeeding)
            {
                EvoTagParamFeeding feedingParam = (EvoTagParamFeeding)param;
                if (Evo.EvoManager.Instance.EvoAPI.onSpeciesFoodEvent != null)
                {
                    Evo.EvoManager.Instance.EvoAPI.onSpeciesFoodEvent(feedingParam.GroupFeedingInfo);
                }
            }
        }

        /// <summary>
        /// On an empty list, RemoveAt(-1) throws ArgumentOutOfRangeException.
        /// </summary>
        public void RemoveLastItemInUndoList()
        {
            UndoGroupFeeding.RemoveAt(UndoGroupFeeding.Count - 1);
        }

        /// <summary>
        /// Decides whether the rest of the watering hole can be handed out without any choices. It
        /// returns false in sequence, simulation or scenario-tool modes, when the hole is empty, or
        /// while any player has a hungry carnivore with food available. Otherwise it compares the
        /// hole's food with the plant food all players can still take.
        /// </summary>
        public bool IsAutoFeedActive()
        {
            if (_evoAPI.IsSequence() || _evoAPI.IsSimulation() || _evoAPI.GetCurrentGameFormat() == GameFormat.Scenario_Tool)
            {
                return false;
            }

            if (_evoAPI.WateringHole.GetFood() == 0)
            {
                return false;
            }

            bool playerLeftHungryCarnivores = false;
            bool isFertileSpeciesWithIntelligenceOrFatTissue = false;
            int totalPopulationFatTissueCapacity = 0;

            for (int i = 0; i < _evoAPI.Players.Count; i++)
            {
                IPlayer player = _evoAPI.Players[i];
                playerLeftHungryCarnivores = player.HasHungryCarnivoresWithAvailableFood();
                if (playerLeftHungryCarnivores)
                {
                    return false;
                }

                if (player.HasFertileWithIntelligenceOrFatTissue())
                {
                    isFertileSpeciesWithIntelligenceOrFatTissue = true;
                }

                totalPopulationFatTissueCapacity += player.GetCurrentPlantFoodCapacity();
            }

            // For example, 6 food against a capacity of 4 gives an excess of 2 and true. 4 against
            // 4 gives true only if no player has a fertile species with Intelligence or Fat
            // Tissue. 3 against 4 gives false.
            int excessFood = _evoAPI.WateringHole.GetFood() - totalPopulationFatTissueCapacity;

            if (excessFood > 0)
            {
                return true;
            }
            else if (excessFood == 0 && !isFertileSpeciesWithIntelligenceOrFatTissue)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For single-player, scenario, multiplayer and challenge formats, auto feed runs to the
        /// end of the round within this call. In any other format only onAutoFeedStart fires.
        /// </summary>
        public void ProcessAutoFeed()
        {
            if( _evoAPI.onAutoFeedStart != null)
            {
                _evoAPI.onAutoFeedStart();
            }

            if (_evoAPI.IsSinglePlayer() || _evoAPI.IsScenario() || _evoAPI.IsMultiplayer() || _evoAPI.GetCurrentGameFormat() == GameFormat.Challenge)
            {
                AutoFeedAllSpecies();
                _evoAPI.OnRoundEnd();
            }
        }

        /// <summary>
        /// Starts with the active player, or with the next player that has moves if the active one
        /// has none.
        /// </summary>
        private void AutoFeedAllSpecies()
        {
            IPlayer activePlayer = _evoAPI.Players[_evoAPI.ActivePlayer];

            if (!activePlayer.HasAvailableFeedingMoves())
            {
                activePlayer = GetNextPlayerForFeedingTurn(activePlayer.PlayerNum);
            }

            AutoFeedNextSpecies(activePlayer);
        }

        /// <summary>
        /// Feeds one species of this player, then recurses to the next player with moves while
        /// CanPlayersFeed holds, so players take one food each in turn order. Recursion depth grows
        /// with the number of feeds.
        /// </summary>
        private void AutoFeedNextSpecies(IPlayer nextPlayer)
        {
            _evoAPI.ActivePlayer = nextPlayer.PlayerNum;
            ISpecies nextSpeciesToAutoFeed = GetNextSpeciesToAutoFeed(nextPlayer);

            // A player chosen here that has no species able to feed from free food makes this
            // throw.
            if (nextSpeciesToAutoFeed == null)
                throw new Exception("Next species to feed can't be null");
            FeedFromWateringHole(nextSpeciesToAutoFeed, true);

            if (_evoAPI.CanPlayersFeed())
            {
                nextPlayer = GetNextPlayerForFeedingTurn(nextPlayer.PlayerNum);
                AutoFeedNextSpecies(nextPlayer);
            }
        }

        /// <summary>
        /// Returns the first species in list order that can feed and has free food available, or
        /// null if there is none.
        /// </summary>
        private ISpecies GetNextSpeciesToAutoFeed(IPlayer nextPlayer)
        {
            for (int i = 0; i < nextPlayer.AllSpecies.Count; i++)
            {
                if (nextPlayer.AllSpecies[i].CanFeed() && nextPlayer.AllSpecies[i].HasAvailableFreeFood())
                {
                    return nextPlayer.AllSpecies[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Checks at most Players.Count players, starting after currPlayerNum and wrapping round,
        /// so the current player is checked last. With 3 players and current 0, the order is 1, 2,
        /// 0. Throws if none of them has feeding moves.
        /// </summary>
        private IPlayer GetNextPlayerForFeedingTurn(int currPlayerNum)
        {
            IPlayer nextPlayer = GetNextInOrder(currPlayerNum);

            for (int i = 0; i < _evoAPI.Players.Count; i++) // In case no species can feed, but a player feels they should still feed
            {
                if (nextPlayer.HasAvailableFeedingMoves())
                {
                    return nextPlayer;
                }
                nextPlayer = GetNextInOrder(nextPlayer.PlayerNum);
            }
            throw new Exception("No player can take feeding turn");
        }

        private IPlayer GetNextInOrder(int current)
        {
            // With 4 players, player 3 wraps to 0.
            int nextPlayer = (current + 1) % _evoAPI.Players.Count;
            return _evoAPI.Players[nextPlayer];
        }

    }
}
