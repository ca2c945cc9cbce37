/*
 * Executes one parsed action statement of a trait script against the species named by an
 * invocation's parameters. The constructor strips filler words so each action can read its
 * arguments by position in keyWords. Process then dispatches on the ActionType given at
 * construction. ADD and FEED move food from the watering hole, fat tissue or FB source onto a
 * species and record the result on feeding parameters, and REMOVE takes food out of the watering
 * hole. INCREASE, DECREASE, BUFF and DEBUFF rewrite a species property through BaseInstruction's
 * getters and setters, and NEGATE lowers an attacked species' defense when a named trait is
 * present. FEED also invokes a feeding tag built from the food type and source, so one action can
 * chain into further tags.
 */
using Evo;
using Core.API;
using System.Collections.Generic;
using UnityEngine;

namespace Core.EvoScript
{
    public class ActionInstruction : BaseInstruction
    {
        /// <summary>
        /// Fixed at construction; NONE makes Process do nothing after the empty base call.
        /// </summary>
        public ActionType type;
        
        public ActionInstruction(ActionType type, string actionStatement) : base(actionStatement)
        {
            this.type = type;
            // Splitting on single spaces and dropping has, from, to and on leaves only positional
            // arguments: a statement that splits into 2 plantfood from WH to speciesl gives
            // keyWords 2, plantfood, WH, speciesl. Repeated spaces produce empty strings, which
            // are kept and shift every later position.
            string[] words = actionStatement.Split(' ');
            keyWords = new List<string>();
            foreach (string word in words)
            {
                if(word != "has" && word != "from" && word != "to" && word != "on" )
                {
                    keyWords.Add(word);
                }
            }
        }

        public override void Process(IEvoTagParam parameters, string tagName, string scriptName)
        {
            // BaseInstruction.Process has an empty body, so only the dispatch below has any
            // effect.
            base.Process(parameters, tagName, scriptName);
            if (type != ActionType.NONE)
            {
                switch (type)
                {
                    case ActionType.ADD:
                        ProcessADD(parameters, tagName, scriptName);
                        break;
                    case ActionType.REMOVE:
                        ProcessREMOVE(parameters, tagName, scriptName);
                        break;
                    case ActionType.INCREASE:
                        ProcessINCREASE(parameters, tagName, scriptName);
                        break;
                    case ActionType.DECREASE:
                        ProcessDECREASE(parameters, tagName, scriptName);
                        break;
                    case ActionType.BUFF:
                        ProcessBUFF(parameters, tagName, scriptName);
                        break;
                    case ActionType.DEBUFF:
                        ProcessDEBUFF(parameters, tagName, scriptName);
                        break;
                    case ActionType.NEGATE:
                        ProcessNEGATE(parameters);
                        break;
                    case ActionType.FEED:
                        // FEED shares ADD's food logic; the flag only adds the follow-up feeding
                        // tag invocation once food was actually taken.
                        ProcessADD(parameters, tagName, scriptName, true);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the amount from keyWords[0], the food type from [1], the source from [2] and an
        /// optional target from [3], defaulting to the parameters' own species. Unknown food types,
        /// sources or script names throw before the species is checked, so this only runs inside
        /// one of the six scripts GetFeedingTypeFromText accepts.
        /// </summary>
        private void ProcessADD(IEvoTagParam parameters, string tagName, string scriptName, bool isFeeding = false)
        {
            string lhsString = string.Empty;
            if (keyWords.Count < 4)
                lhsString = "species";
            else
                lhsString = keyWords[3];
            string foodTypeString = keyWords[1];
            string foodSourceTypeString = keyWords[2];
            ISpecies speciesToIncreaseOn = GetSpeciesFromText(parameters, lhsString);
            FoodType foodType = GetFoodTypeFromText(foodTypeString);
            FoodSourceType foodSourceType = GetFoodSourceTypeFromText(foodSourceTypeString);
            FeedingType feedingType = GetFeedingTypeFromText(scriptName);
            SpeciesFeedingInfo feedingInfo = null;
            if (speciesToIncreaseOn != null)
            {
                // The amount is either a literal integer or a property of the target, such as
                // population, read before any capping.
                int val1 = GetValue(parameters, speciesToIncreaseOn, keyWords[0]);
                bool allowedToFeed = false;
                //Hungry mode
                if (speciesToIncreaseOn.CanFeed() && speciesToIncreaseOn.IsCorrectFoodType(foodType))
                {
                    if (foodSourceType == FoodSourceType.WH)
                    {
                        // Watering-hole feeding is capped first by the remaining capacity and then
                        // by the food in the hole: asking for 3 with capacity 2 and 1 food left
                        // takes 1. With an empty hole nothing is fed and allowedToFeed stays
                        // false.
                        val1 = Mathf.Min(val1, speciesToIncreaseOn.GetCurrentFoodCapacity());
                        int wateringHoleFoodAmount = EvoManager.Instance.EvoAPI.WateringHole.GetFood();
                        if (wateringHoleFoodAmount > 0)
                        {
                            val1 = Mathf.Min(val1, wateringHoleFoodAmount);
                            // The tag event fires before the food moves, and it passes the species
                            // that is about to eat.
                            if (EvoManager.Instance.EvoAPI.onTagTriggered != null)
                                EvoManager.Instance.EvoAPI.onTagTriggered(tagName, scriptName, speciesToIncreaseOn);
                            EvoManager.Instance.EvoAPI.WateringHole.RemoveFood(val1);
                            feedingInfo = speciesToIncreaseOn.AddFood(val1, foodType, foodSourceType, feedingType);
                            allowedToFeed = true;
                        }
                    }
                    else if (foodSourceType == FoodSourceType.FatTissue)
                    {
                        // Fat-tissue feeding is capped by hunger and skipped when that leaves 0.
                        // The same amount is credited as food and then taken out of the species'
                        // FatTissue container.
                        val1 = Mathf.Min(val1, speciesToIncreaseOn.GetHunger());
                        if (val1 > 0)
                        {
                            if (EvoManager.Instance.EvoAPI.onTagTriggered != null)
                                EvoManager.Instance.EvoAPI.onTagTriggered(tagName, scriptName, speciesToIncreaseOn);
                            feedingInfo = speciesToIncreaseOn.AddFood(val1, foodType, foodSourceType, feedingType);
                            speciesToIncreaseOn.RemoveFood(val1, "FatTissue");
                            allowedToFeed = true;
                        }
                    }
                    else if(foodSourceType == FoodSourceType.FB)
                    {
                        // FB feeding needs a living population but, unlike the other sources, goes
                        // ahead even when the capped amount is 0.
                        if ((speciesToIncreaseOn.Population > 0 ))
                        {
                            val1 = Mathf.Min(val1, speciesToIncreaseOn.GetCurrentFoodCapacity());
                            if (EvoManager.Instance.EvoAPI.onTagTriggered != null)
                                EvoManager.Instance.EvoAPI.onTagTriggered(tagName, scriptName, speciesToIncreaseOn);
                            feedingInfo = speciesToIncreaseOn.AddFood(val1, foodType, foodSourceType, feedingType);
                            allowedToFeed = true;
                        }
                    }
                }
                // The parameters type is checked only after a target species was found. From then
                // on, any non-feeding parameters throw, whether or not food was eaten.
                if (parameters is EvoTagParamFeeding)
                {
                    if (allowedToFeed)
                    {
                        EvoTagParamFeeding evoTagParamFeeding = (EvoTagParamFeeding)parameters;
                        evoTagParamFeeding.GroupFeedingInfo.SpeciesFeedingInfoList.Add(feedingInfo);
                        // Retargets the parameters to the species that ate.
                        // EvoTagManager.InvokeTag puts the original species back before each tag
                        // it runs with feeding parameters.
                        evoTagParamFeeding.species = speciesToIncreaseOn;
                        if (isFeeding)
                        {
                            // For example, meatfood from FB invokes the tag MEATFEEDINGFB.
                            string feedingTagName = GetFeedingTagFromFoodTypeAndSource(foodType, foodSourceType);
                            EvoManager.Instance.EvoScriptController.InvokeTag(feedingTagName, evoTagParamFeeding);
                        }
                    }
                }
                else
                {
                    throw new System.Exception("A non feeding parameters is passed for ADD/FEED instruction");
                }
            }
        }

        /// <summary>
        /// Drops the last four characters of the enum name and upper-cases the rest: plantfood and
        /// WH give PLANT + FEEDING + WH = PLANTFEEDINGWH.
        /// </summary>
        public static string GetFeedingTagFromFoodTypeAndSource(FoodType type, FoodSourceType sourceType)
        {
            string feedingType = type.ToString().Substring(0, type.ToString().Length - 4);
            feedingType = feedingType.ToUpper();
            feedingType += "FEEDING";
            feedingType += sourceType.ToString();

            return feedingType;
        }
        /// <summary>
        /// Matching is exact and case-sensitive; anything other than plantfood or meatfood throws.
        /// </summary>
        private FoodType GetFoodTypeFromText(string foodType)
        {
            switch (foodType)
            {
                case "plantfood":
                    return FoodType.plantfood;
                case "meatfood":
                    return FoodType.meatfood;
                default:
                    throw new System.Exception("Food can be either plant or meats");
            }
        }

        /// <summary>
        /// Accepts exactly WH, FB or FatTissue, case-sensitive; any other text throws.
        /// </summary>
        private FoodSourceType GetFoodSourceTypeFromText(string foodSourceType)
        {
            switch (foodSourceType)
            {
                case "WH":
                    return FoodSourceType.WH;
                case "FB":
                    return FoodSourceType.FB;
                case "FatTissue":
                    return FoodSourceType.FatTissue;
                default:
                    throw new System.Exception("Currently there are only these two sources of food");
            }
        }

        /// <summary>
        /// The feeding type comes from the running script's name, not from the statement, so ADD
        /// and FEED only work inside the six scripts listed here.
        /// </summary>
        private FeedingType GetFeedingTypeFromText(string scriptName)
        {
            switch (scriptName)
            {
                case "Scavenger":
                    return FeedingType.Scavenger;
                case "LongNeck":
                    return FeedingType.LongNeck;
                case "CoOperation":
                    return FeedingType.CoOperation;
                case "Foraging":
                    return FeedingType.Foraging;
                case "Intelligence":
                    return FeedingType.Intelligence;
                case "FatTissue":
                    return FeedingType.FatTissue;
                default:
                    throw new System.Exception("No other cards currently give feeding abilities");
            }
        }

        

        /// <summary>
        /// The amount must be a literal integer, because GetValueFromWH throws otherwise. Removal
        /// is capped by the food in the hole: removing 2 with 1 left takes 1. An empty hole or a
        /// non-positive amount does nothing.
        /// </summary>
        private void ProcessREMOVE(IEvoTagParam parameters, string tagName, string scriptName)
        {
            string lhsString = string.Empty;
            if (keyWords.Count < 4)
                lhsString = "species";
            else
                lhsString = keyWords[3];
            string foodTypeString = keyWords[1];
            string foodSourceTypeString = keyWords[2];
            //can only trample from WH
            int remainingFood = GetValueFromWH(parameters, keyWords[0]);
            if (remainingFood > 0)
            {
                int curTotalFoodInWH = EvoManager.Instance.EvoAPI.WateringHole.GetFood();
                int foodEaten = Mathf.Min(curTotalFoodInWH, remainingFood);
                if (foodEaten > 0)
                {
                    Dictionary<FoodContainer, int> foodOut = new Dictionary<FoodContainer, int>();
                    // The record names the parameters' species as the feeder, with the removed
                    // amount keyed to a Trampling container, and files it as plant food from the
                    // watering hole.
                    foodOut[new TraitFoodContainer("Trampling", parameters.species, false)] = foodEaten;
                    SpeciesFeedingInfo tramplingFeedingInfo = new SpeciesFeedingInfo(parameters.species, FoodType.plantfood, FoodSourceType.WH, FeedingType.Trampling, foodOut);
                    if (parameters is EvoTagParamFeeding)
                    {
                        EvoTagParamFeeding evoTagParamFeeding = parameters as EvoTagParamFeeding;
                        evoTagParamFeeding.GroupFeedingInfo.SpeciesFeedingInfoList.Add(tramplingFeedingInfo);
                    }
                    // The food leaves the hole even with non-feeding parameters; only the record
                    // is skipped for them.
                    EvoManager.Instance.EvoAPI.WateringHole.RemoveFood(foodEaten);
                }
            }
        }

        /// <summary>
        /// Reads the amount from keyWords[0], the property from [1] and an optional target from
        /// [2], defaulting to species. The new value is the old value plus the amount, with no cap
        /// here. SetValueForSpecies ignores body size and population values outside their range and
        /// stores the other properties as given.
        /// </summary>
        private void ProcessINCREASE(IEvoTagParam parameters, string tagName, string scriptName)
        {
            string lhsString = string.Empty;
            if (keyWords.Count < 3)
                lhsString = "species";
            else
                lhsString = keyWords[2];
            ISpecies speciesToIncreaseOn = GetSpeciesFromText(parameters, lhsString);
            if (speciesToIncreaseOn != null)
            {
                int val = GetValue(parameters, speciesToIncreaseOn, keyWords[0]);
                string propertyName = keyWords[1];
                int oldValue = GetValueFromProperty(parameters, speciesToIncreaseOn, propertyName);
                SetPropertyValue(parameters, lhsString, propertyName, (oldValue + val), tagName, scriptName);
            }
        }

        private void ProcessDECREASE(IEvoTagParam parameters, string tagName, string scriptName)
        {
            string lhsString = string.Empty;
            if (keyWords.Count < 3)
                lhsString = "species";
            else
                lhsString = keyWords[2];
            ISpecies speciesToIncreaseOn = GetSpeciesFromText(parameters, lhsString);
            if (speciesToIncreaseOn != null)
            {
                int val = GetValue(parameters, speciesToIncreaseOn, keyWords[0]);
                string propertyName = keyWords[1];
                int oldValue = GetValueFromProperty(parameters, speciesToIncreaseOn, propertyName);
                // Floors at zero: decreasing 1 by 3 stores 0 instead of -2.
                int newValue = Mathf.Max(0, oldValue - val);
                SetPropertyValue(parameters, lhsString, propertyName, newValue, tagName, scriptName);
            }
        }

        private void ProcessBUFF(IEvoTagParam parameters, string tagName, string scriptName)
        {
            string lhsString = string.Empty;
            if (keyWords.Count < 3)
                lhsString = "species";
            else
                lhsString = keyWords[2];
            ISpecies speciesToIncreaseOn = GetSpeciesFromText(parameters, lhsString);
            if (speciesToIncreaseOn != null)
            {
                int val = GetValue(parameters, speciesToIncreaseOn, keyWords[0]);
                string propertyName = keyWords[1];
                // Non-defense properties are redirected to their buffed counterpart, so population
                // becomes {buffedpopulation}. GetValueFromProperty and SetPropertyValue strip the
                // braces again.
                if (propertyName != EvoScriptConstants.PROPERTY_DEFENSE)
                    propertyName = "{buffed" + propertyName + "}";
                // A +1 defense buff registers this script as an active defensive trait, once only.
                // The explicit cast throws for parameters that are not attack parameters. Other
                // defense amounts skip this bookkeeping.
                if(propertyName == EvoScriptConstants.PROPERTY_DEFENSE && val == 1)
                {
                    EvoTagParamAttack paramAttack = (EvoTagParamAttack)parameters;
                    if(GetTraitIndex(paramAttack, scriptName) == -1)
                    {
                        paramAttack.ActiveDefensiveTraits.Add(scriptName);
                    }
                }
                int oldValue = GetValueFromProperty(parameters, speciesToIncreaseOn, propertyName);
                SetPropertyValue(parameters, lhsString, propertyName, (oldValue + val), tagName, scriptName);
            }
        }

        private void ProcessDEBUFF(IEvoTagParam parameters, string tagName, string scriptName)
        {
            string lhsString = string.Empty;
            if (keyWords.Count < 3)
                lhsString = "species";
            else
                lhsString = keyWords[2];
            ISpecies speciesToIncreaseOn = GetSpeciesFromText(parameters, lhsString);
            if (speciesToIncreaseOn != null)
            {
                int val = GetValue(parameters, speciesToIncreaseOn, keyWords[0]);
                string propertyName = keyWords[1];
                // Unlike BUFF, a defense debuff leaves ActiveDefensiveTraits unchanged.
                if (propertyName != "defense")
                    propertyName = "{buffed" + propertyName + "}";
                int oldValue = GetValueFromProperty(parameters, speciesToIncreaseOn, propertyName);
                // Floored at zero like DECREASE.
                int newValue = Mathf.Max(0, oldValue - val);
                SetPropertyValue(parameters, lhsString, propertyName, newValue, tagName, scriptName);
            }
        }

        /// <summary>
        /// Expects exactly one keyword, the trait name, together with attack parameters; breaking
        /// either rule throws.
        /// </summary>
        private void ProcessNEGATE(IEvoTagParam parameters)
        {
            if (keyWords.Count != 1)
                throw new System.Exception("NEGATE needs to define a trait");
            if (parameters is EvoTagParamAttack)
            {
                EvoTagParamAttack paramAttack = (EvoTagParamAttack)parameters;
                // For ordinary traits the attacked species itself must hold the trait. Its defense
                // then drops by 1 and the trait's first entry leaves the active list.
                if (keyWords[0] != "WarningCall")
                {
                    if (paramAttack.species.HasTrait(keyWords[0]))
                    {
                        paramAttack.species.Defense -= 1;
                        RemoveTraitFromList(paramAttack, keyWords[0]);
                    }
                }
                else
                {
                    // WarningCall is checked on the neighbours instead: the left one first, and
                    // the right one only if the left did not match. Defense therefore drops by at
                    // most 1, even when both neighbours have it.
                    bool negated = false;
                    if (paramAttack.species.GetSpeciesToLeft() != null && paramAttack.species.GetSpeciesToLeft().HasTrait(keyWords[0]))
                    {
                        paramAttack.species.Defense--;
                        RemoveTraitFromList(paramAttack, keyWords[0]);
                        negated = true;
                    }
                    if (paramAttack.species.GetSpeciesToRight() != null && !negated)
                    {
                        if (paramAttack.species.GetSpeciesToRight().HasTrait(keyWords[0]))
                        {
                            paramAttack.species.Defense -= 1;
                            RemoveTraitFromList(paramAttack, keyWords[0]);
                        }
                    }
                }
            }
            else
            {
                throw new System.Exception("NEGATE tag requires an object of EvoTagParamAttack");
            }
        }

        /// <summary>
        /// Linear search that returns the first matching index, or -1 when the name is absent.
        /// </summary>
        private int GetTraitIndex(EvoTagParamAttack paramAttack, string scriptName)
        {
            for (int i = 0; i < paramAttack.ActiveDefensiveTraits.Count; i++)
            {
                if (paramAttack.ActiveDefensiveTraits[i].Equals(scriptName))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Removes only the first occurrence; names not in the list are ignored.
        /// </summary>
        private void RemoveTraitFromList(EvoTagParamAttack paramAttack, string scriptName)
        {
            int traitIndex = GetTraitIndex(paramAttack, scriptName);
            if (traitIndex > -1)
            {
                paramAttack.ActiveDefensiveTraits.RemoveAt(traitIndex);
            }
        }
    }
}
