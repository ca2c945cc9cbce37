/*
 * Models one species on a player's board: its population, body size, attack and defense, three
 * trait slots with face-down flags, and food containers keyed by feeding order. Food enters
 * through AddFood, which fills containers in ascending key order, and leaves when a container is
 * removed or population drops; the displaced food is added to the owning player's FoodBagScore.
 * Most methods ask the game-wide script controller for the feeding order of a trait or container
 * name, where -1 means it holds no food. ResetSpecies stores the player, so it must run before any
 * method that touches _player. TraitAction keeps what is needed to undo a trait play, and
 * TraitFoodContainer gives a trait its own food store.
 */
using Core.EvoScript;
using Evo;
using EvoLogger;
using System;
using System.Collections.Generic;

namespace Core.API
{
    public class Species : ISpecies
    {
        #region ISpecies implementation
        /// <summary>
        /// Container name looked up in the script controller's feeding order to find the population
        /// container's key in FoodContainers.
        /// </summary>
        public const string POP_FEEDING_CONTAINER = "Population";
        private int _population;
        public int Population => _population;

        private int _bodysize;
        public int BodySize => _bodysize;

        /// <summary>
        /// The buffed values hold a stat plus any temporary bonus; UpdatePopulation and
        /// UpdateBodySize keep the gap between the buffed and base value when the base changes.
        /// </summary>
        public int _buffedBodysize;
        public int _buffedPopulation;

        public int _defense;
        public int _attack;

        public int Defense { get => _defense; set => _defense = value; }
        public int Attack { get => _attack; set => _attack = value; }
        public int BuffedBodySize { get => _buffedBodysize; set => _buffedBodysize = value; }
        public int BuffedPopulation { get => _buffedPopulation; set => _buffedPopulation = value; }

        /// <summary>
        /// Counts slots whose face-down flag is set. AddTrait sets the flag and RemoveTrait clears
        /// it, so a set flag always belongs to an occupied slot.
        /// </summary>
        public int FaceDownTraits
        {
            get
            {
                int total = 0;
                for (int i = 0; i < _isTraitFaceDown.Count; i++)
                {
                    if (_isTraitFaceDown[i])
                    {
                        total++;
                    }
                }
                return total;
            }
        }

        // Player reset at the start of a stage to manage food
        private IPlayer _player;

        /// <summary>
        /// Prepares the species for a new stage: stores the player, restores starting stats,
        /// empties all three trait slots and resets the extinction record. The player is stored
        /// first because RemoveTrait goes through RemoveFoodContainer, which adds food to
        /// _player.FoodBagScore.
        /// </summary>
        public void ResetSpecies(IPlayer player)
        {
            _player = player;
            _bodysize = _evoApi.StartingBodySize;
            _population = _evoApi.StartingPopulation;
            _defense = 0;

            // Each removed trait's container food goes to the player's food bag before the slot is
            // emptied.
            for (int i = 0; i < _traits.Count; i++)
            {
                if (_traits[i] != null)
                {
                    RemoveTrait(i);
                }
            }

            // A population container is required. If one is already keyed, it is only emptied, so
            // the species starts the stage with no food on population.
            int populationContainerIndex = Evo.EvoManager.Instance.EvoScriptController.GetFeedingOrder(POP_FEEDING_CONTAINER);
            if (populationContainerIndex != -1)
            {
                if (FoodContainers.ContainsKey(populationContainerIndex))
                {
                    FoodContainers[populationContainerIndex].Clear();
                }
                else
                {
                    FoodContainers.Add(1, new PopulationFoodContainer(this));
                }
            }
            else
            {
                throw new Exception("Species must be able to feed population");
            }

            // Restores the default record (no species index, starvation, no prey) so an earlier
            // extinction's details don't leak into the next one.
            _extinctionInfo.Player = player;
            _extinctionInfo.SpeciesIndex = -1;
            _extinctionInfo.ExtinctionType = ExtinctionType.Starvation;
            _extinctionInfo.PreyPlayer = null;
            _extinctionInfo.PreySpecies = null;
        }

        // Traits
        private List<Card> _traits = new List<Card>();
        public List<Card> Traits => _traits;

        private List<bool> _isTraitFaceDown = new List<bool>();

        // Food containers
        private Dictionary<int, SpeciesFoodContainer> _foodContainers;
        public Dictionary<int, SpeciesFoodContainer> FoodContainers => _foodContainers;

        // Extinction
        private SpeciesExtinctionInfo _extinctionInfo;
        public SpeciesExtinctionInfo ExtinctionInfo => _extinctionInfo;
        #endregion ISpecies implementation

        // Extinction
        private List<SpeciesExtinctionInfo> _extinctionList = new List<SpeciesExtinctionInfo>(); // Required for onSpeciesExtinct main thread event

        // Misc
        private EvoApi _evoApi;
        /// <summary>
        /// Set by the Horns path of UpdatePopulation and cleared on the first read by
        /// RecentlyLostPopulationToHorns.
        /// </summary>
        private bool _recentlyLostPopulationToHorns;

        /// <summary>
        /// Scratch list reused by every query that asks EvoApi.CarnivoreTargets for attack targets;
        /// each caller clears it first.
        /// </summary>
        private List<AttackInfo> _attackInfo = new List<AttackInfo>();
        List<CardDealingInfo> _extinctionCardInfo = new List<CardDealingInfo>();

        public Species(EvoApi evoApi)
        {
            _evoApi = evoApi;
            // Pre-fills three null slots with matching face-down flags so slot indexes 0 to 2 are
            // always valid and a null entry means an empty slot.
            _traits = new List<Card>(3);
            _isTraitFaceDown = new List<bool>(3);
            for (int i = 0; i < 3; i++)
            {
                _traits.Add(null);
                _isTraitFaceDown.Add(false);
            }

            _foodContainers = new Dictionary<int, SpeciesFoodContainer>();

            _extinctionInfo = new SpeciesExtinctionInfo();
            _extinctionList.Add(_extinctionInfo);
            // The extinction record points back at this species so event handlers can tell which
            // species died out.
            _extinctionInfo.Species = this;
        }

        /// <summary>
        /// Spreads val food units over the containers in ascending key order, one unit at a time,
        /// and fills each container before moving on. The loop reads keys 1 through Count, so the
        /// keys are expected to run without gaps from 1. Example: container 1 has room for 1 and
        /// container 2 has room for 3; val 3 puts 1 unit on container 1 and 2 on container 2. The
        /// returned info maps each container to the units it received.
        /// </summary>
        public SpeciesFeedingInfo AddFood(int val, FoodType foodType, FoodSourceType foodSource, FeedingType feedingType)
        {
            // Checked up front so food is never partly added and then rejected: the whole amount
            // must fit in the species' total free room.
            if (GetCurrentFoodCapacity() < val)
            {
                throw new Exception("Can't eat that much food");
            }
            // The food type only decides whether feeding is allowed; the containers store plain
            // counts with no type.
            if (!IsCorrectFoodType(foodType))
            {
                throw new Exception("Species can't eat give food type");
            }
            Dictionary<FoodContainer, int> fedContainers = new Dictionary<FoodContainer, int>();
            for (int i = 1; i <= FoodContainers.Keys.Count; i++)
            {
                int foodAdded = 0;
                while (!FoodContainers[i].IsFull() && val > 0)
                {
                    FoodContainers[i].AddFood(1);
                    val--;
                    foodAdded++;

                    if (!fedContainers.ContainsKey(FoodContainers[i]))
                    {
                        fedContainers[FoodContainers[i]] = (1);
                    }
                    else
                    {
                        fedContainers[FoodContainers[i]] = fedContainers[FoodContainers[i]] + 1;
                    }
                }
            }
            return new SpeciesFeedingInfo(this, foodType, foodSource, feedingType, fedContainers);
        }

        /// <summary>
        /// Empties the population container, then refills through AddFood with the food type the
        /// species can eat, tagged as setup feeding. Because AddFood fills by key order, the units
        /// land on whichever containers come first.
        /// </summary>
        public void SetFoodOnPopulation(int val)
        {
            int foodContainerIndex = Evo.EvoManager.Instance.EvoScriptController.GetFeedingOrder(POP_FEEDING_CONTAINER);
            FoodContainers[foodContainerIndex].Clear();
            FoodType foodType = !IsCarnivore() ? FoodType.plantfood : FoodType.meat;
            AddFood(val, foodType, FoodSourceType.WH, FeedingType.Setup);
        }

        /// <summary>
        /// Sets a trait container's food directly. It skips AddFood's species-wide capacity and
        /// food-type checks and raises no feeding info.
        /// </summary>
        public void SetFoodOnTrait(int val, string trait)
        {
            int foodContainerIndex = Evo.EvoManager.Instance.EvoScriptController.GetFeedingOrder(trait);
            if (foodContainerIndex == -1)
            {
                throw new Exception(trait + " is not a food container");
            }
            FoodContainers[foodContainerIndex].Clear();
            FoodContainers[foodContainerIndex].AddFood(val);
        }

        /// <summary>
        /// Throws if the name has no feeding order. The name must also be keyed in FoodContainers,
        /// because the indexer is used without a check.
        /// </summary>
        public void RemoveFood(int val, string foodContainerName)
        {
            int foodContainerIndex = Evo.EvoManager.Instance.EvoScriptController.GetFeedingOrder(foodContainerName);
            if (foodContainerIndex == -1)
            {
                throw new Exception(foodContainerName + " doesn't exist");
            }
            FoodContainers[foodContainerIndex].RemoveFood(val);
        }

        /// <summary>
        /// This throws an exception if the collected food is more than the food available on
        /// the population feeding container. Be sure to use GetFoodOnPopulation when calling
        /// this method
        /// </summary>
        public void RemoveFoodFromPopulation(int amount)
        {
            int foodContainerIndex = Evo.EvoManager.Instance.EvoScriptController.GetFeedingOrder(POP_FEEDING_CONTAINER);
            if (foodContainerIndex != -1)
            {
                // FoodContainer.RemoveFood reports failure by returning false, which is turned
                // into an exception here. If population has no feeding order, the call does
                // nothing.
                if (!FoodContainers[foodContainerIndex].RemoveFood(amount))
                {
                    throw new Exception("Collecting more food than the container has");
                }
            }
        }

        /// <summary>
        /// Removes every trait container and adds its food to the player's food bag. The trait
        /// cards stay in their slots.
        /// </summary>
        public void CollectFoodOnTraits()
        {
            for (int i = 0; i < _traits.Count; i++)
            {
                if (_traits[i] != null)
                {
                    RemoveFoodContainer(_traits[i].CardType);
                }
            }
        }

        /// <summary>
        /// Only carnivores are restricted, and only from plant food; every other species accepts
        /// any food type.
        /// </summary>
        public bool IsCorrectFoodType(FoodType foodType)
        {
            if (IsCarnivore() && foodType == FoodType.plantfood)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sums the maximum capacity of every container, mandatory or not, reading keys 1 through
        /// Count like AddFood.
        /// </summary>
        public int GetMaximumFoodCapacity()
        {
            var max = 0;
            for (int i = 1; i <= FoodContainers.Keys.Count; i++)
            {
                max += FoodContainers[i].GetMaximumCapacity();
            }
            return max;
        }

        /// <summary>
        /// Method used to figure out help in stats page to figure out how much food the species needs
        /// if the player wants to optimize for no extinction
        /// </summary>
        public int GetMaximumHunger()
        {
            var max = 0;
            for (int i = 1; i <= FoodContainers.Keys.Count; i++)
            {
                if (FoodContainers[i].IsMandatoryToFeed())
                {
                    max += FoodContainers[i].GetMaximumCapacity();
                }
            }
            return max;
        }

        /// <summary>
        /// A species can feed when Timid isn't holding it back and it still has free room in any
        /// container.
        /// </summary>
        public bool CanFeed()
        {
            if (CheckIfTimidActive())
            {
                return false;
            }

            return GetCurrentFoodCapacity() > 0 ? true : false;
        }

        // Timid trait
        private bool CheckIfTimidActive()
        {
            if (HasTrait("Timid"))
            {
                if (!IsCarnivore())
                {
                    for (int i = 0; i < _player.AllSpecies.Count; i++)
                    {
                        var species = _player.AllSpecies[i];
                        if (species != this)
                        {
                            if (!species.IsCarnivore() &&
                                species.HasAvailableFreeFood() &&
                                species.GetCurrentFoodCapacity() > 0 &&
                                !species.HasTrait("Timid"))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sums each container's current capacity, which AddFood compares against the food offered,
        /// so it is the room still free rather than the food held.
        /// </summary>
        public int GetCurrentFoodCapacity()
        {
            int current = 0;
            for (int i = 1; i <= FoodContainers.Keys.Count; i++)
            {
                current += FoodContainers[i].GetCurrentCapacity();
            }
            return current;
        }

        /// <summary>
        /// Method used to figure out help in stats page to figure out how much food the species needs
        /// if the player wants to optimize for no extinction
        /// </summary>
        public int GetHunger()
        {
            int current = 0;
            for (int i = 1; i <= FoodContainers.Keys.Count; i++)
            {
                if (FoodContainers[i].IsMandatoryToFeed())
                {
                    current += FoodContainers[i].GetCurrentCapacity();
                }
            }
            return current;
        }

        public bool IsHungry()
        {
            return GetHunger() > 0 ? true : false;
        }

        public bool IsCarnivore()
        {
            return HasTrait("Carnivore");
        }

        /// <summary>
        /// HasTrait ignores the face-down flag; this version counts Carnivore only when it is face
        /// up.
        /// </summary>
        public bool IsFaceUpCarnivore()
        {
            return HasFaceUpTrait("Carnivore");
        }

        /// <summary>
        /// Rejects a card type already on the species, a slot outside 0 to 2, and an occupied slot,
        /// in that order. If the card type has a feeding order, it gets a TraitFoodContainer under
        /// that key, and Dictionary.Add throws if the key is already taken.
        /// </summary>
        public void AddTrait(Card trait, int traitSlot, bool isFaceDown)
        {
            if (HasTrait(trait.CardType))
            {
                throw new Exception("This trait is already present on the species");
            }
            if (traitSlot < 0 || traitSlot > 2)
            {
                throw new Exception("There are only three trait slots");
            }
            if (_traits[traitSlot] != null)
            {
                throw new Exception("There is already a trait present on the given slot");
            }
            _traits[traitSlot] = trait;
            _isTraitFaceDown[traitSlot] = isFaceDown;

            var foodContainerOrder = Evo.EvoManager.Instance.EvoScriptController.GetFeedingOrder(trait.CardType);
            if (foodContainerOrder != -1)
            {
                FoodContainers.Add(foodContainerOrder, new TraitFoodContainer(
                    trait.CardType,
                    this,
                    Evo.EvoManager.Instance.EvoScriptController.IsFeedingMandatory(trait.CardType)));
            }
        }

        /// <summary>
        /// The trait's food goes to the player's food bag before the slot is emptied, and the
        /// face-down flag is cleared with it. Calling this on an empty slot throws.
        /// </summary>
        public Card RemoveTrait(int traitSlot)
        {
            if (_traits[traitSlot] != null)
            {
                var currTrait = _traits[traitSlot];
                RemoveFoodContainer(currTrait.CardType);
                _traits[traitSlot] = null;
                _isTraitFaceDown[traitSlot] = false;

                return currTrait;
            }
            throw new Exception("The species doesn't have the given trait");
        }

        public Card ReplaceTrait(Card newTrait, int traitSlot, bool isUndo)
        {
            if (_traits[traitSlot] == null)
            {
                throw new Exception("The species doesn't have a trait in the given position");
            }
            Card replacedTrait = RemoveTrait(traitSlot);
            AddTrait(newTrait, traitSlot, !isUndo); // !isUndo because undo automatically reveals all the traits which DiscardToEvolveWithReveal doesn't allow
            return replacedTrait;
        }

        /// <summary>
        /// Matches on card type in any slot, face up or face down.
        /// </summary>
        public bool HasTrait(string traitName)
        {
            for (int i = 0; i < _traits.Count; i++)
            {
                var trait = _traits[i];
                if (trait != null && trait.CardType == traitName)
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasFaceUpTrait(string traitName)
        {
            for (int i = 0; i < _traits.Count; i++)
            {
                var trait = _traits[i];
                if (trait != null && trait.CardType == traitName && !_isTraitFaceDown[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Despite its name, this returns the slot index of the matching face-down trait, or -1 if
        /// there is none. Reading CardType is safe because a set face-down flag always belongs to
        /// an occupied slot.
        /// </summary>
        public int HasFaceDownTrait(string traitName)
        {
            for (int i = 0; i < _isTraitFaceDown.Count; i++)
            {
                if (_isTraitFaceDown[i] && _traits[i].CardType.Equals(traitName))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Clears the face-down flag on every slot, including empty ones, where it is already
        /// false.
        /// </summary>
        public void RevealTraits()
        {
            for (int i = 0; i < _traits.Count; i++)
            {
                _isTraitFaceDown[i] = false;
            }
        }

        public int GetTotalTraits()
        {
            var traitCount = 0;
            for (int i = 0; i < _traits.Count; i++)
            {
                if (_traits[i] != null)
                {
                    traitCount++;
                }
            }

            return traitCount;
        }

        /// <summary>
        /// Unlike HasTrait, this throws when the trait is missing instead of reporting it.
        /// </summary>
        public int GetTraitSlot(string traitName)
        {
            for (int i = 0; i < _traits.Count; i++)
            {
                if (_traits[i] != null && _traits[i].CardType == traitName)
                {
                    return i;
                }
            }
            throw new Exception("Species doesn't have the given trait");
        }

        public int GetFoodOnPopulation()
        {
            int foodContainerIndex = Evo.EvoManager.Instance.EvoScriptController.GetFeedingOrder(POP_FEEDING_CONTAINER);
            if (foodContainerIndex == -1)
            {
                throw new Exception("Population has to be fed");
            }
            return FoodContainers[foodContainerIndex].GetFood();
        }

        /// <summary>
        /// Two outcomes differ: a name with no feeding order throws, while a name with a feeding
        /// order but no container on this species returns 0.
        /// </summary>
        public int GetFoodOnContainer(string foodContainerName)
        {
            int foodContainerIndex = Evo.EvoManager.Instance.EvoScriptController.GetFeedingOrder(foodContainerName);
            if (foodContainerIndex == -1)
            {
                throw new Exception(foodContainerName + " doesn't exist");
            }
            if (FoodContainers.ContainsKey(foodContainerIndex))
            {
                return FoodContainers[foodContainerIndex].GetFood();
            }
            return 0;
        }

        /// <summary>
        /// Only names with a feeding order own a container. Their food is added to the player's
        /// food bag before the container is dropped, so food moves there rather than being lost.
        /// </summary>
        private void RemoveFoodContainer(string cardType)
        {
            int foodContainerOrder = Evo.EvoManager.Instance.EvoScriptController.GetFeedingOrder(cardType);
            if (foodContainerOrder != -1)
            {
                _player.FoodBagScore += GetFoodOnContainer(cardType);
                FoodContainers.Remove(foodContainerOrder);
            }
        }

        /// <summary>
        /// True when free food is available; the check for food that costs hand cards runs only
        /// when there is no free food.
        /// </summary>
        public bool HasAvailableFood()
        {
            bool freeFoodAvailable = HasAvailableFreeFood();
            if (!freeFoodAvailable && HasAvailableIntelligenceFood())
            {
                return true;
            }
            return freeFoodAvailable;
        }

        // (If this species has intelligence)
        public bool HasAvailableIntelligenceFood()
        {
            if (HasTrait("Intelligence"))
            {
                if (IsCarnivore())
                {
                    _attackInfo.Clear();
                    _evoApi.CarnivoreTargets(this, _attackInfo);
                    for (int i = 0; i < _attackInfo.Count; i++)
                    {
                        var attackInfo = _attackInfo[i];
                        if (attackInfo.AttackScore > 0 && _player.CardsInHand.Count >= attackInfo.AttackScore)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    if (_player.CardsInHand.Count > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A carnivore has free food when some target has an attack score of 0; any other species
        /// has free food when the watering hole holds food.
        /// </summary>
        public bool HasAvailableFreeFood()
        {
            if (IsCarnivore())
            {
                _attackInfo.Clear();
                _evoApi.CarnivoreTargets(this, _attackInfo);
                for (int i = 0; i < _attackInfo.Count; i++)
                {
                    var attackInfo = _attackInfo[i];
                    if (attackInfo.AttackScore == 0)
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (_evoApi.WateringHole.GetFood() > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Feeding is forced only when the species is hungry on mandatory containers and food is
        /// free. For a carnivore, that means a target with score 0 that also can't be avoided by
        /// discarding for Horns.
        /// </summary>
        public bool HasToFeed()
        {
            if (!IsHungry())
            {
                return false;
            }
            if (IsCarnivore())
            {
                _attackInfo.Clear();
                _evoApi.CarnivoreTargets(this, _attackInfo);
                for (int i = 0; i < _attackInfo.Count; i++)
                {
                    var attackInfo = _attackInfo[i];
                    if (attackInfo.AttackScore == 0 && !attackInfo.CanDiscardForHorns)
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (_evoApi.WateringHole.GetFood() > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when every current target belongs to the given player, and also when there are no
        /// targets at all.
        /// </summary>
        public bool HasToAttackFriendlySpecies(IPlayer player)
        {
            _attackInfo.Clear();
            _evoApi.CarnivoreTargets(this, _attackInfo);
            for (int i = 0; i < _attackInfo.Count; i++)
            {
                var attackInfo = _attackInfo[i];
                if (!player.AllSpecies.Contains(attackInfo.Species))
                {
                    return false;
                }
            }
            return true;
        }

        public int GetRoundEndScores()
        {
            return GetFoodOnPopulation();
        }

        public int GetNumberOfActiveTraits()
        {
            var activeTraits = 0;
            for (int i = 0; i < _traits.Count; i++)
            {
                if (_traits[i] != null)
                {
                    activeTraits++;
                }
            }
            return activeTraits;
        }

        /// <summary>
        /// Returns null when this species is first in the player's list or the list is empty.
        /// Otherwise the species must be in the list, since its index minus one is read directly.
        /// </summary>
        public ISpecies GetSpeciesToLeft()
        {
            if (_player.AllSpecies.Count == 0)
            {
                return null;
            }

            if (_player.AllSpecies[0] == this)
            {
                return null;
            }

            var index = _player.AllSpecies.FindIndex(a => a == this);
            var toTheLeft = _player.AllSpecies[index - 1];

            return toTheLeft;
        }

        /// <summary>
        /// Mirrors GetSpeciesToLeft: null when this species is last or the list is empty, otherwise
        /// the next species in the list.
        /// </summary>
        public ISpecies GetSpeciesToRight()
        {
            if (_player.AllSpecies.Count == 0)
            {
                return null;
            }

            if (_player.AllSpecies[_player.AllSpecies.Count - 1] == this)
            {
                return null;
            }

            var index = _player.AllSpecies.FindIndex(a => a == this);
            var toTheRight = _player.AllSpecies[index + 1];

            return toTheRight;
        }

        /// <summary>
        /// Asks EvoAPI which player owns this species rather than trusting _player, which is set
        /// only by ResetSpecies.
        /// </summary>
        public bool IsAssignedToAPlayer()
        {
            return !(EvoManager.Instance.EvoAPI.GetPlayerWithSpecies(this) == null);
        }

        #region extinction

        /// <summary>
        /// Call this method only once when the species loses its last remaining population
        /// Do not call this for the subsequent rounds post extinction
        /// </summary>
        public void OnSpeciesExtinction(int speciesIndex, ExtinctionType extinctionType, IPlayer preyPlayer = null, ISpecies preySpecies = null)
        {
            _extinctionCardInfo.Clear();
            CollectFoodOnTraits();

            if (_evoApi.GiftCardsOnLostSpecies)
            {
                _evoApi.DealCards(_player, GetTotalTraits(), _extinctionCardInfo, true);
            }

            for (int i = 0; i < Traits.Count; i++)
            {
                if (Traits[i] != null)
                {
                    EvoManager.Instance.EvoAPI.DiscardCard(_player, Traits[i]);
                }
            }

            // The record is filled in only when someone listens, and it is passed through the
            // shared one-element list.
            if (_evoApi.onSpeciesExtinct != null)
            {
                _extinctionInfo.SpeciesIndex = speciesIndex;
                _extinctionInfo.ExtinctionType = extinctionType;
                _extinctionInfo.PreyPlayer = preyPlayer;
                _extinctionInfo.PreySpecies = preySpecies;
                _evoApi.onSpeciesExtinct.Invoke(_extinctionList);
            }

            // Deal events are raised only when cards were actually dealt above, which requires
            // GiftCardsOnLostSpecies.
            if (_evoApi.onDealCardToPlayer != null && _extinctionCardInfo.Count > 0)
            {
                _evoApi.onDealCardToPlayer.Invoke(_extinctionCardInfo, false, true, null);
            }

            if (_evoApi.mpOnDealtCards != null && _extinctionCardInfo.Count > 0)
            {
                _evoApi.mpOnDealtCards.Invoke(_extinctionCardInfo);
            }

            _player.FoodBagScore += GetFoodOnPopulation();
        }

        #endregion extinction

        #region population

        /// <summary>
        /// Maps a trait script name to a population change with events turned off. Only Fertile and
        /// Horns are accepted; any other name throws.
        /// </summary>
        public void UpdatePopulation(int value, string scriptName)
        {
            switch (scriptName)
            {
                case "Fertile":
                    UpdatePopulation(value, SpeciesStatChangeType.Fertile, false);
                    break;

                case "Horns":
                    // value is the new population, not the amount lost, so any positive result
                    // from Horns sets the flag.
                    if (value > 0)
                    {
                        _recentlyLostPopulationToHorns = true;
                    }

                    UpdatePopulation(value, SpeciesStatChangeType.Horns, false);
                    break;

                default:
                    throw new Exception("No other current traits modify population");
            }
        }

        /// <summary>
        /// Sets population to value and keeps the buff offset. Example: base 3, buffed 5, new value
        /// 4 gives buffed 6. The value must lie between 0 and MaximumPopulation.
        /// </summary>
        public void UpdatePopulation(int value, SpeciesStatChangeType changeType, bool callEvent = true, Card discardedCard = null)
        {
            int difPopulation = BuffedPopulation - _population;
            var popDiff = value - _population;
            if (value < 0 || value > EvoManager.Instance.EvoAPI.MaximumPopulation)
            {
                throw new Exception("Invalid Population value");
            }
            _population = value;

            // Reaching 0 removes the species from its player's list and returns at once, so no
            // event fires, no food is collected and the buffed value is left as it was.
            if (value == 0)
            {
                int thisSpeciesIndex = _player.AllSpecies.IndexOf(this);
                _player.AllSpecies.RemoveAt(thisSpeciesIndex);
                return;
            }

            if (popDiff > 0 && _evoApi != null && _evoApi.onAddPopulation != null && callEvent)
            {
                _evoApi.onAddPopulation(_player, this, popDiff, changeType, discardedCard);
            }
            else if (popDiff < 0)
            {
                // Population food can't exceed the new population. Example: 4 food on population
                // and the new value is 2, so 2 food moves to the player's food bag.
                int foodToCollect = GetFoodOnPopulation() - value;
                if (foodToCollect > 0)
                {
                    RemoveFoodFromPopulation(foodToCollect);
                    _player.FoodBagScore += foodToCollect;
                }

                if (_evoApi != null && _evoApi.onRemovePopulation != null && callEvent)
                {
                    _evoApi.onRemovePopulation(_player, this, popDiff, changeType);
                }
            }
            BuffedPopulation = _population + difPopulation;
        }

        public bool RecentlyLostPopulationToHorns()
        {
            if (_recentlyLostPopulationToHorns)
            {
                _recentlyLostPopulationToHorns = false;
                return true;
            }
            return false;
        }

        #endregion population

        #region bodysize

        public void UpdateBodySize(int value, string scriptName)
        {
            throw new Exception("No trait currently modifies bodysize");
        }

        public void UpdateBodySize(int value, SpeciesStatChangeType changeType, bool callEvent = true, Card discardedCard = null)
        {
            // Same offset rule as UpdatePopulation, but an out-of-range value is only logged, not
            // rejected, and a body size of 0 has no special handling.
            int difBodySize = BuffedBodySize - _bodysize;
            int bodySizeDif = value - _bodysize;
            if (value < 0 || value > EvoManager.Instance.EvoAPI.MaximumBodySize)
            {
                EvoLog.LogError("Invalid BodySize value");
            }
            _bodysize = value;

            if (bodySizeDif > 0 && callEvent && _evoApi != null && _evoApi.onAddBodySize != null && callEvent)
            {
                _evoApi.onAddBodySize(_player, this, bodySizeDif, changeType, discardedCard);
            }
            else if (bodySizeDif < 0 && callEvent && _evoApi != null && _evoApi.onRemoveBodySize != null)
            {
                _evoApi.onRemoveBodySize(_player, this, bodySizeDif, changeType);
            }
            BuffedBodySize = _bodysize + difBodySize;
        }

        #endregion bodysize
    }

    /// <summary>
    /// Base for containers attached to a species. It adds whether filling the container is
    /// required, which GetHunger and GetMaximumHunger count.
    /// </summary>
    public abstract class SpeciesFoodContainer : FoodContainer, IFeedable
    {
        public SpeciesFoodContainer(string name) : base(name) { }

        public abstract bool IsMandatoryToFeed();
    }

    #region trait

    /// <summary>
    /// Contains necessary info for undoing a trait play
    /// </summary>
    public class TraitAction
    {
        /// <summary>
        /// Captures enough of a trait play to reverse it: the target species, the option chosen,
        /// the played card and, for replacements, the displaced card, its slot and the food it
        /// held.
        /// </summary>
        public IPlayer player;
        public ISpecies species;
        public TraitPlayOptions selectedOption;
        public Card traitCard;
        public Card replacedCard; // For replace trait, traitslot etc
        public int traitSlot;
        public int foodOnReplacedTrait;
        public int SpeciesIndex; // For serializing/deserializing card actions
        public int TraitCardIndex; // For serialization/deserialization
        public int NewSpeciesDirection;


        /// <summary>
        /// The index fields are computed once here for serialization. SpeciesIndex is -1 if the
        /// species isn't in the player's list yet, as List.IndexOf returns.
        /// </summary>
        public TraitAction(IPlayer player, ISpecies species, int newSpeciesDirection , TraitPlayOptions selectedOption, Card traitCard)
        {
            this.player = player;
            this.species = species;
            this.selectedOption = selectedOption;
            this.traitCard = traitCard;
            SpeciesIndex = player.AllSpecies.IndexOf(species);
            TraitCardIndex = traitCard.Index;
            NewSpeciesDirection = newSpeciesDirection;
        }

        /// <summary>
        /// Replacement form: newCard is recorded as the played trait, and replacedCard, its slot
        /// and its food are kept so the swap can be reversed. The new species direction is fixed at
        /// -1.
        /// </summary>
        public TraitAction(IPlayer player, ISpecies species, TraitPlayOptions selectedOption,
            Card replacedCard, Card newCard, int replaceTraitSlot, int foodOnReplacedTrait = 0) : this(player, species, -1 , selectedOption, newCard)
        {
            this.replacedCard = replacedCard;
            this.traitSlot = replaceTraitSlot;
            this.foodOnReplacedTrait = foodOnReplacedTrait;
        }

        /// <summary>
        /// Form for a play on a single slot, where oldCard is recorded as the trait card together
        /// with its slot.
        /// </summary>
        public TraitAction(IPlayer player, ISpecies species, TraitPlayOptions selectedOption,
            Card oldCard, int traitSlot) : this(player, species, -1 ,selectedOption, oldCard)
        {
            this.traitSlot = traitSlot;
        }

        /// <summary>
        /// Used to update a face-down trait to its replaced self
        /// </summary>
        /// <param name="newTrait"></param>
        public void UpdateTraitActionOnReplaceTraitFromThisRound(Card newTrait)
        {
            traitCard = newTrait;
            TraitCardIndex = traitCard.Index;
        }

        /// <summary>
        /// Recomputes SpeciesIndex after the player's species list changes, since the stored index
        /// goes stale when species are added or removed.
        /// </summary>
        public void UpdateSpeciesIndex(){
            if(species != null){
                SpeciesIndex = player.AllSpecies.IndexOf(species);
            }
        }
    }

    #endregion trait

    #region foodcontainer

    /// <summary>
    /// Food store for one trait, named after the trait's card type. Mandatory containers count
    /// toward the species' hunger.
    /// </summary>
    public class TraitFoodContainer : SpeciesFoodContainer
    {
        bool isMandatory;
        ISpecies species;

        public TraitFoodContainer(string name, ISpecies species, bool isMandatory = false) : base(name)
        {
            this.species = species;
            this.isMandatory = isMandatory;
        }

        public override bool IsMandatoryToFeed()
        {
            return isMandatory;
        }

        /// <summary>
        /// Capacity isn't stored; the script controller computes it on every call from the trait
        /// name and a FEEDINGCAPACITY tag that carries this species.
        /// </summary>
        public override int GetMaximumCapacity()
        {
            return EvoManager.Instance.EvoScriptController.
                GetTraitFoodCapacity(name, new EvoTagParamBase("FEEDINGCAPACITY", species));
        }
    }

    #endregion foodcontainer
}
