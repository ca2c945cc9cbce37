using System;
using System.Collections.Generic;
using Core.EvoScript;
using UnityEngine;

namespace Core.API
{
    /// <summary>
    /// Holds one seat's species, hand and food bag. The private lists are scratch buffers reused
    /// across calls, so their contents only hold until the next call that uses them.
    /// </summary>
    public class Player : IPlayer // class encapsulating a single player
    {
        private List<ISpecies> _speciesList = new List<ISpecies>(); // scratch list during runtime, so we dont have to call new List() 
        public List<PlayerStarvationInfo> _allStarvingSpecies = new List<PlayerStarvationInfo>(); // for in game record (ai testing, MP replication); who starved was eaten; decompression server side has to know the outcome
        
        private List<ISpecies> _availableFoodList = new List<ISpecies>(); // scratch list during runtime, so we dont have to call new List()
        private List<CardDealingInfo> _dealingInfo = new List<CardDealingInfo>(); // dealing info after starvation, passed to the AnimationManager. Scratchlist
        private List<SpeciesExtinctionInfo> _speciesExtinctionInfo = new List<SpeciesExtinctionInfo>(); // species extinction info after starvation, passed to the AnimationManager. Scratchlist
        private List<SpeciesStatChangeInfo> _speciesPopLossInfo = new List<SpeciesStatChangeInfo>(); // when some species dont get fed at all in a species pack; gets population lossses reported 

        private List<ISpecies> _allSpecies;
        private List<Card> _cardsInHand;
        private int _score = 0;
        private PlayerType _playerType;
        private bool _hasSkippedFeeding;
        private bool _isHost; // when the game is MP, view component script will determine who is the host on this local user. Local ONLY. Used for AI and GUI determination
        
        private EvoApi _evoAPI; // reference to evoApi

        public Player(int playerNum, PlayerType playerType, string playerName, EvoApi evoApi = null)
        {
            // Only seats 0 to 3 are accepted; any other number throws before any field is set.
            if (playerNum < 0 || playerNum >= 4) throw new System.Exception("Invalid parameters");

            PlayerName = playerName;
            PlayerNum = playerNum;
            PlayerType = playerType;
            CardsInHand = new List<Card>();
            AllSpecies = new List<ISpecies>();
            // evoApi may be omitted, but RemoveCardFromHand, Starvation,
            // HasFertileWithIntelligenceOrFatTissue and the local, active and turn checks read it,
            // so they need it set.
            _evoAPI = evoApi;
        }

        public int PlayerNum { get; private set; }
        public string PlayerName { get; private set; }
        public bool HasSkippedFeeding { get { return _hasSkippedFeeding; } set { _hasSkippedFeeding = value; } }

        public int FoodBagScore { get { return _score; } set { _score = value; } }
        public PlayerType PlayerType { get { return _playerType; } set { _playerType = value; } }
        public List<ISpecies> AllSpecies { get { return _allSpecies; } private set { _allSpecies = value; } }
        public List<Card> CardsInHand { get { return _cardsInHand; } private set { _cardsInHand = value; } }

        public void CopyDataFromPlayer(IPlayer player) // to copy game state data to this new, AI simulated player class so AI has no knowledge whatsoever beyond the exact game state
        {
            HasSkippedFeeding = player.HasSkippedFeeding;
            // Lists are assigned by reference, so AllSpecies and CardsInHand become the source
            // player's own list objects, and changes through either player show in both.
            // PlayerNum, PlayerName, PlayerType and the host flag are not copied.
            AllSpecies = player.AllSpecies;
            CardsInHand = player.CardsInHand;

            FoodBagScore = player.FoodBagScore;
        }

        public bool HasCard(Card card) // self explanatory
        {
            return CardsInHand.Contains(card);
        }
        public bool HasCardWithType(string cardType) // self explanatory
        {
            for (int i = 0; i < CardsInHand.Count; i++)
            {
                if (CardsInHand[i].CardType.Equals(cardType)) return true;
            }
            return false;
        }
        public bool HasMultipleCardsWithType(string cardType) // self explanatory
        {
            int count = 0;
            for (int i = 0; i < CardsInHand.Count; i++)
            {
                if (CardsInHand[i].CardType.Equals(cardType))
                {
                    count++;
                    // Stops at the second match without counting further.
                    if (count > 1) return true;
                }
            }
            return false;
        }
        public int HasOtherCardWithType(Card card) // if player has another card with the same type as the card passed in, return it's index in the list
        {
            // IndexOf gives -1 when the card is not in hand, and then any card of that type is
            // returned. Otherwise returns the first matching position other than the card's own.
            int index = CardsInHand.IndexOf(card);
            for (int i = 0; i < CardsInHand.Count; i++)
            {
                if (i != index && CardsInHand[i].CardType.Equals(card.CardType)) return i;
            }
            return -1;
        }
        public Card RemoveCardFromHand(Card card, bool shouldAffectImmediately = true, bool isAutoUndoOnReplace = false, bool sendEvent = true) // going to be removing a card from a player's hand; this is called from mostly the trait play scripts, and card replacement
        {
            if (HasCard(card)) // how this normally runs
            {
                // List.Remove drops only the first equal entry. The event fires only when
                // sendEvent is true and a handler is attached.
                CardsInHand.Remove(card);
                if (_evoAPI.onRemoveCardFromPlayer != null && sendEvent) _evoAPI.onRemoveCardFromPlayer(this, card, shouldAffectImmediately, isAutoUndoOnReplace); // send an event to animation queue, to loop through all card unity objects in player's hand and update positions
                return card;
            }

            // A missing card returns null instead of throwing, so callers must check the result.
            Debug.LogError("The card is not in player's hand"); // only needed in testing for AI undo... not actually an error
            return null;
        }
        public void AddCardToHand(Card card, bool isUndo = false)
        {
            CardsInHand.Add(card);
            // card.DealingInfo must be non-null here.
            card.DealingInfo.Player = this; // record the player that drew this card
        }
        public bool PlayerHasSpeciesWithTrait(string traitType)
        {
            for (int i = 0; i < AllSpecies.Count; i++)
            {
                if (AllSpecies[i].HasTrait(traitType)) return true;
            }
            return false;
        }
        public int GetCurrentPlantFoodCapacity() // for opponent carnivore turn skip logic
        {
            int availablePlantFood = 0;
            for (int i = 0; i < AllSpecies.Count; i++)
            {
                // Carnivores are left out; only non-carnivore capacity is summed.
                if (!AllSpecies[i].IsCarnivore()) availablePlantFood += AllSpecies[i].GetCurrentFoodCapacity();
            }
            return availablePlantFood;
        }
        public bool HasAvailableFeedingMoves() // used in boss turn skip logic
        {
            if (HasSkippedFeeding) return false; // you can skip turn, so you shouldnt have feeding moves anymore

            // Free food is checked first; intelligence food only matters when no hungry species
            // can take free food.
            bool hasFreeFood = HasHungrySpeciesWithAvailableFreeFood(); // if this is false, there are not enough shared food bank to feed all hungry players. Then everyone must feed if any of their species have an intelligence trait
                
            if (hasFreeFood) return true; // if we in here, there is enough food in food bank to feed all hungry players, so its just a matter if player can feed SOMETHING

            if (HasHungrySpeciesWithAvailableIntelligenceFood() && !HasSkippedFeeding) return true; // if this is true, there are not enough shared food bank to feed all hungry players, and the player can still feed something. Else its skip feeding

            return false;
        }
        public bool CanSkipFeedingTurn()
        {
            // An empty species list gives true.
            for (int i = 0; i < AllSpecies.Count; i++)
            {
                if (AllSpecies[i].HasToFeed()) return false;
            }

            return true;
        }
        public bool CanOnlyFeedCarnivoreWithOwnSpecies() // for animal AI logic; animal is FORCED to feed carnivore trait only
        {
            if (!HasAvailableFeedingMoves()) return false; // player cant feed; invalid setup in animal AI logic if this method is called in that case; we are assuming animal AI player has available moves beyond this point
            for (int i = 0; i < AllSpecies.Count; i++)
            {
                ISpecies species = AllSpecies[i];
                if (species.CanFeed() && species.HasAvailableFood())
                {
                    if (!species.IsCarnivore()) return false; // animal has ANY species left that is not a carnivore, and can be fed. FALSE

                   // if we in here, species IS carnivore, can feed, and has available food
                   if (!species.HasToAttackFriendlySpecies(this)) return false; // a carnivore that does not have to attack a species of this player so thats a valid move. FALSE
                }
            }
            // Also reached when no species passes both CanFeed and HasAvailableFood.
            return true; // TRUE, animal can only feed a species with MC that has to attack another player's species, to obey rules
        }
        /// <summary>
        /// The Get methods append to the passed list and never clear it.
        /// </summary>
        public void GetHungrySpeciesWithAvailableIntelligenceFood(List<ISpecies> speciesList) // used in boss turn skip logic; species list to populate is passed in via method params
        {
            for (int i = 0; i < AllSpecies.Count; i++)
            {
                ISpecies species = AllSpecies[i];
                if (species.CanFeed() && species.HasAvailableIntelligenceFood()) speciesList.Add(species);
            }
        }
        public void GetHungrySpeciesWithAvailableFreeFood(List<ISpecies> speciesList) // used in boss turn skip logic; species list to populate is passed in via method params
        {
            for (int i = 0; i < AllSpecies.Count; i++)
            {
                ISpecies species = AllSpecies[i];
                if (species.CanFeed() && species.HasAvailableFreeFood()) speciesList.Add(species);
            }
        }
        public void GetAllHungrySpeciesWithAvailableFood(List<ISpecies> speciesList) // for animal AI; species list to populate is passed in via method params
        {
            // Clears the shared scratch list, so the caller must not pass _speciesList itself.
            // Free-food species come first, then intelligence-fed ones not already present; the
            // caller's list is appended to, not cleared.
            _speciesList.Clear();
            GetHungrySpeciesWithAvailableFreeFood(speciesList);
            GetHungrySpeciesWithAvailableIntelligenceFood(_speciesList);
            for (int i = 0; i < _speciesList.Count; i++)
            {
                ISpecies species = _speciesList[i];
                if (!speciesList.Contains(species)) speciesList.Add(species);
            }
        }
        /// <summary>
        /// These Has methods overwrite _speciesList, so only the returned count means anything; no
        /// result survives the next call.
        /// </summary>
        public bool HasHungrySpeciesWithAvailableIntelligenceFood() // boss turn skip feeding logic; is there enough to feed everyone, so can only skip if this is false
        {
            _speciesList.Clear();
            GetHungrySpeciesWithAvailableIntelligenceFood(_speciesList);
            return _speciesList.Count > 0;
        }
        public bool HasHungrySpeciesWithAvailableFreeFood() // boss turn skip feeding logic; is there enough for free to feed this player, don't have to worry about skipping feeding
        {
            // Uses its own scratch list, so calling this between the _speciesList-based checks
            // does not disturb them.
            _availableFoodList.Clear();
            GetHungrySpeciesWithAvailableFreeFood(_availableFoodList);
            return _availableFoodList.Count > 0;
        }
        public void GetHungryOmnivoresWithAvailableIntelligenceFood(List<ISpecies> speciesList)
        {
            for (int i = 0; i < AllSpecies.Count; i++)
            {
                ISpecies species = AllSpecies[i];
                if (!species.IsCarnivore() && species.CanFeed() && species.HasAvailableIntelligenceFood()) speciesList.Add(species);
            }
        }
        public void GetHungryCarnivoresWithAvailableIntelligenceFood(List<ISpecies> speciesList)
        {
            for (int i = 0; i < AllSpecies.Count; i++)
            {
                ISpecies species = AllSpecies[i];
                if (species.IsCarnivore() && species.CanFeed() && species.HasAvailableIntelligenceFood()) speciesList.Add(species);
            }
        }
        public bool HasHungryOmnivoresWithAvailableIntelligenceFood()
        {
            _speciesList.Clear();
            GetHungryOmnivoresWithAvailableIntelligenceFood(_speciesList);
            return _speciesList.Count > 0;
        }
        public bool HasHungryCarnivoresWithAvailableIntelligenceFood()
        {
            _speciesList.Clear();
            GetHungryCarnivoresWithAvailableIntelligenceFood(_speciesList);
            return _speciesList.Count > 0;
        }
        public bool HasFertileWithIntelligenceOrFatTissue() // used for AI special logic on playing fertile with intelligence or fat tissue
        {
            bool hasFertile = false;
            bool hasIntelligenceWithCardsOrFat = false;
            for (int i = 0; i < AllSpecies.Count; i++)
            {
                ISpecies species = AllSpecies[i];
                if (species.HasTrait("Fertile") && species.Population < _evoAPI.MaximumPopulation) hasFertile = true;
                // The Fertile condition and the Intelligence or FatTissue condition may be met by
                // different species. Intelligence counts only while the hand holds at least one
                // card.
                if ((species.HasTrait("Intelligence") && CardsInHand.Count > 0) || species.HasTrait("FatTissue")) hasIntelligenceWithCardsOrFat = true;
            }

            return hasFertile && hasIntelligenceWithCardsOrFat;
        }
        public bool HasHungryCarnivoresWithAvailableFood() // for AI opponent feeding methods; carnivores MUST be fed plants first
        {
            for (int i = 0; i < AllSpecies.Count; i++)
            {
                ISpecies species = AllSpecies[i];
                if (species.IsCarnivore() && species.CanFeed() && species.HasAvailableFood()) return true;
            }
            return false;
        }
        public bool HasOnlyHungryIntelligentOmnivoresToFeed()
        {
            if (HasHungrySpeciesWithAvailableFreeFood()) return false;
            if (HasHungryOmnivoresWithAvailableIntelligenceFood() && !HasHungryCarnivoresWithAvailableIntelligenceFood()) return true;

            return false;
        }

        public int GetTotalScore()
        {
            // Example: 7 food in the bag, populations 3 and 2, and 4 active traits give 16.
            return GetFoodOnFoodBag() + GetPopulationOnAllSpecies() + GetTraitsOnAllSpecies();
        }

        public int GetFoodOnFoodBag() // used in endgame results window; score table
        {
            return FoodBagScore;
        }

        public int GetPopulationOnAllSpecies() // used in endgame results window
        {
            int count = 0;

            for (int i = 0; i < AllSpecies.Count; i++)
            {
                count += AllSpecies[i].Population;
            }

            return count;
        }
        public int GetTraitsOnAllSpecies() // used in endgame results window
        {
            int count = 0;

            for (int i = 0; i < AllSpecies.Count; i++)
            {
                count += AllSpecies[i].GetNumberOfActiveTraits();
            }

            return count;
        }

        public void EndRoundScoring(bool isRoundLast)
        {
            for (int i = 0; i < AllSpecies.Count; i++)
            {
                // Round-end scores are added for every species; trait food is also collected only
                // on the last round.
                FoodBagScore += AllSpecies[i].GetRoundEndScores();
                if (isRoundLast)
                {
                    AllSpecies[i].CollectFoodOnTraits();
                }
            }

            // Reset so the next round's feeding starts with no skip recorded.
            HasSkippedFeeding = false;
        }
        public PlayerStarvationInfo Starvation() // called after teh feeding turn part of a round is over, to take away whatever food is left over on a species
        {
            // Scratch lists are reused on every call and cleared first, so one round's results do
            // not carry into the next.
            _dealingInfo.Clear();
            _speciesExtinctionInfo.Clear();
            _speciesPopLossInfo.Clear();

            // Walks backwards so RemoveAt(i) never shifts a species not yet visited. Each recorded
            // SpeciesIndex is therefore valid when the removals are replayed in recorded order,
            // highest index first.
            for (int i = AllSpecies.Count - 1; i >= 0; i--)
            {
                ISpecies species = AllSpecies[i];

                if (species.GetFoodOnPopulation() == 0)
                {
                    int index = AllSpecies.IndexOf(species);
                    // Trait food is collected before the species leaves AllSpecies; once it is
                    // removed, nothing here can reach it.
                    AllSpecies[i].CollectFoodOnTraits(); // move food from traits to food bank, before the trait object goes bye bye
                    // When the option is on, the player is dealt one card per trait the lost
                    // species had.
                    if (_evoAPI.GiftCardsOnLostSpecies) _evoAPI.DealCards(this, species.GetTotalTraits(), _dealingInfo, true);
                    species.ExtinctionInfo.SpeciesIndex = index;
                    species.ExtinctionInfo.ExtinctionType = ExtinctionType.Starvation; // recorded so starving species show up in the game record
                    _speciesExtinctionInfo.Add(species.ExtinctionInfo);
                    AllSpecies.RemoveAt(i);
                }
                else
                {
                    if (AllSpecies[i].GetFoodOnPopulation() < AllSpecies[i].Population) // going to lose some population
                    {
                        // Negative loss. With 2 food on a population of 5, changeAmount is -3 and
                        // the population drops to 2.
                        int changeAmount = (AllSpecies[i].GetFoodOnPopulation() - AllSpecies[i].Population);
                        AllSpecies[i].UpdatePopulation(AllSpecies[i].GetFoodOnPopulation(), SpeciesStatChangeType.Starvation, false);
                        _speciesPopLossInfo.Add(new SpeciesStatChangeInfo(this, AllSpecies[i], changeAmount, SpeciesStatChangeType.Starvation));
                    }
                    // Every surviving species ends with no food on its population; the food it
                    // held only decides how much population is kept.
                    species.RemoveFoodFromPopulation(species.GetFoodOnPopulation());
                }
            }
            return new PlayerStarvationInfo(this, _speciesExtinctionInfo, _speciesPopLossInfo, _dealingInfo);
        }

        public bool IsLocalPlayer() // is this the local human player? will always be true for the local human player in SP
        {
            return _evoAPI.GetLocalPlayer() == this;
        }
        public bool IsActivePlayer() // for GUI purposes
        {
            // ActivePlayer is a seat number compared with PlayerNum.
            return _evoAPI.ActivePlayer == PlayerNum;
        }
        public bool CanTakeTurn() // for AI and GUI purposes; can the active player in this instance of evoAI/evoAPI take a turn? e.g. either local human or AI
        {
            return _evoAPI.CanTakeTurn(this); // if any move anywhere we are doing MP, then the player can take the turn
        }
        public bool IsAI() // for GUI purposes
        {
            return PlayerType == PlayerType.AI;
        }
        public bool IsHost() // is this player the host in an MP game? this is set during the in game gui MP component script; TRUE for human player instance in SP
        {
            return _isHost;
        }
        public void MakePlayerNewMPHost() // in multiplayer, if local human leaves, we have to make another human player the new host
        {
            // _isHost starts false, and this is the only place in this class that sets it.
            _isHost = true;
        }
    }
}
