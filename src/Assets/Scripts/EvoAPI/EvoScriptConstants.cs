/*
 * Holds the regex patterns and tag names the EvoScript parser uses. The property and food-movement
 * patterns are assembled during static initialization from the card types and feeding order of the
 * controller registered on EvoManager, so those must be loaded before this class is first used,
 * and the patterns stay fixed afterwards.
 */
using System;
using System.Collections.Generic;
using Evo;
using UnityEngine;

namespace Core.EvoScript
{
    public static class EvoScriptConstants
    {
        /// <summary>
        /// Matches a tag header such as "[ATTACK]"; the closing bracket is optional in the pattern.
        /// </summary>
        public static string tagPattern = "^\\[[a-zA-Z]+\\]?$";
        public static string invokePattern = "^\\[\\[[a-zA-Z]+\\]\\]$";

        private static string GetConditions()
        {
            return GetIfValues() + "\\s*(<|>|=|<=|>=)\\s*" + GetIfValues() + "\\s*";
        }

        private static string GetIfValues()
        {
            // An operand is either an optionally owner-prefixed property with an optional +/-
            // offset, like "species has bodysize + 1", or a plain number.
            return "((attacker|species|speciesl|speciesr|WH)(\\s*has\\s*)?)?((" + GetValidProperties() + ")(\\s*(\\+|-)\\s*[0-9]+\\s*)?|[0-9]+)";
        }

        private static string GetValidProperties()
        {
            string validProperties = "bodysize|population|food|defense|attack|buffedbodysize";
            Dictionary<int, Core.EvoScript.FeedingOrder> dict = EvoManager.Instance.EvoScriptController.GetFeedingOrderDictionary();

            // Only feeding-order entries that are also card types are appended, read as keys 1
            // through Count.
            for (int i = 1; i <= dict.Keys.Count; i++)
            {
                if (EvoManager.Instance.EvoScriptController.cardTypes.Contains(dict[i].name))
                {
                    validProperties = validProperties + "|" + dict[i].name;
                }
            }

            return validProperties;
        }

        private static string GetValidFoodContainers()
        {
            string validFoodContainers = "WH|FB|foodsource";
            Dictionary<int, Core.EvoScript.FeedingOrder> dict = EvoManager.Instance.EvoScriptController.GetFeedingOrderDictionary();

            for (int i = 1; i <= dict.Keys.Count; i++)
            {
                if (EvoManager.Instance.EvoScriptController.cardTypes.Contains(dict[i].name))
                {
                    validFoodContainers = validFoodContainers + "|" + dict[i].name;
                }
            }

            return validFoodContainers;
        }

        public static string ifPatternProperty = "^If\\s*" + GetConditions() + "\\s*$";

        /// <summary>
        /// Allows at most one space on each side of '=', so "If species=Omnivore" matches but wider
        /// spacing does not.
        /// </summary>
        public static string ifPatternSpecies = "^If\\s*species\\s?=\\s?(Carnivore|Omnivore)$";

        /// <summary>
        /// Example match: "1 plantfood from WH to species"; the amount may also be a braced
        /// property such as "{population}".
        /// </summary>
        public static string addremovePattern = "^([0-9]+|\\{(" + GetValidProperties() + ")\\})\\s*(plantfood|meatfood|foodtype)(\\s+from\\s+)?(" + GetValidFoodContainers() + ")(\\s+to\\s+(species|speciesl|speciesr))?\\s*$";

        public static string TAG_DEFENSE = "DEFENSE";
        public static string TAG_ATTACK = "ATTACK";
        public static string TAG_LATEDEFENSE = "LATEDEFENSE";
        public static string TAG_ONATTACKED = "ONATTACKED";
        public static string TAG_SUPPORTDEFENSE = "SUPPORTDEFENSE";
        public static string TAG_ONCARNIATTACK = "ONCARNIATTACK";
        public static string TAG_ONDISCARD = "ONDISCARD";

        public static string PROPERTY_DEFENSE = "defense";
    }
}
