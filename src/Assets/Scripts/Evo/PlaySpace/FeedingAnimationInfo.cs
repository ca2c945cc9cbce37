using System.Collections.Generic;
using Core.API;
using UnityEngine;

namespace Evo.PlaySpace
{
    /// <summary>
    /// Data for one feeding animation: what is eaten, where it comes from, where it goes, and the
    /// attack outcome to show.
    /// </summary>
    public class FeedingAnimationInfo
    {
        /// <summary>
        /// The feeding type.
        /// </summary>
        public FeedingType FeedingType;
        
        /// <summary>
        /// The food type.
        /// </summary>
        public FoodType FoodType;
        
        /// <summary>
        /// The source of the food.
        /// </summary>
        public FoodSourceType FoodSourceType;
        
        /// <summary>
        /// An alternate trait slot that will be used instead of the first best slot.
        /// </summary>
        public int FeedingTraitSlot;
        
        public Vector3 Destination;
        
        /// <summary>
        /// The amount that is left after the animation is done.
        /// </summary>
        public int NextAmount;

        /// <summary>
        /// True if this attack resulted in the attacker losing population as a consequence of using Horns in this
        /// round without the prey species going extinct.
        /// </summary>
        public bool AttackerLostPopulationToHorns;

        /// <summary>
        /// Does the prey species go extinct as a result of this attack?
        /// </summary>
        public bool IsPreyExtinct;

        /// <summary>
        /// True if this feeding info was an intelligent feeding attack.
        /// </summary>
        public bool WasAnIntelligentAttack;

        /// <summary>
        /// The prey badge for attack animations.
        /// </summary>
        public PSSpecies PreyBadge;
        
        /// <summary>
        /// The only constructor always overwrites this with the caller's dictionary.
        /// </summary>
        public Dictionary<string, int> FoodContainersToAdd = new Dictionary<string, int>();
        /// <summary>
        /// Not set by the constructor, so it always starts empty.
        /// </summary>
        public Queue<string> NextFoodContainerQueue = new Queue<string>();

        public FeedingAnimationInfo( Dictionary<string, int> foodContainersToAdd, FeedingType feedingType,
            FoodType foodType, FoodSourceType sourceType, int feedingTraitSlot, Vector3 destination, int amounts,
            bool attackerLostPopulationToHorns, bool isPreyExtinct, bool intelligentAttack,
            PSSpecies preyBadge)
        {
            // Keeps the caller's dictionary by reference, so later changes to it show here; a null
            // argument leaves this null.
            FoodContainersToAdd = foodContainersToAdd;
            FeedingType = feedingType;
            FoodType = foodType;
            FoodSourceType = sourceType;
            FeedingTraitSlot = feedingTraitSlot;
            Destination = destination;
            NextAmount = amounts;
            AttackerLostPopulationToHorns = attackerLostPopulationToHorns;
            IsPreyExtinct = isPreyExtinct;
            PreyBadge = preyBadge;
            WasAnIntelligentAttack = intelligentAttack;
        }
    }
}
