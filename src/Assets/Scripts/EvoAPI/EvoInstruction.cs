/*
 * Parses one line of an EvoScript tag into an instruction object and runs it later: the
 * constructor classifies the text as a conditional, an action, a tag invocation or a feeding
 * capacity, keeps the matching BaseInstruction, and ProcessInstruction or GetCapacity delegate to
 * it. Validation is regex based; the conditional and add/remove patterns come from
 * EvoScriptConstants, whose food-related alternatives depend on the controller's card types and
 * feeding order. Each instruction keeps a reference to its owning tag so it can pass the tag name
 * when processed.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Evo;
using EvoLogger;
using UnityEngine;

namespace Core.EvoScript
{
    public class EvoInstruction
    {
        private EvoTag attachedTag;
        private BaseInstruction instruction;

        public EvoInstruction(EvoTag attachedTag, string instructionText)
        {
            this.attachedTag = attachedTag;

            instruction = CheckValidInstruction(instructionText);

            // Unrecognised text is only logged; the stored instruction stays null.
            if (instruction == null)
            {
                EvoLog.LogError("An instruction is not clearly defined : " + this.attachedTag.Name + " " + instructionText);
            }
        }

        public void ProcessInstruction(IEvoTagParam param, string scriptName)
        {
            // Passes the owning tag's bare name, which EvoTag strips of brackets before creating
            // its instructions.
            instruction.Process(param, attachedTag.Name, scriptName);
        }

        public int GetCapacity(IEvoTagParam param)
        {
            // Only meaningful for a feeding-capacity line; any other instruction kind makes this
            // cast throw InvalidCastException.
            FeedingInstruction feedingInstruction = (FeedingInstruction)instruction;
            return feedingInstruction.FeedingCapacity(param);
        }

        public BaseInstruction CheckValidInstruction(string str)
        {
            /***************************************************************************
             * Instructions should be of the following format : "instruction instruction"
             *  To check the validity of an instruction we check each individual instrution
             * ( a sub section quoted and separated by a space on either side )
             ***************************************************************************/

            BaseInstruction instruction;

            // Check if we e valid If        
            instruction = CheckValidIf(str);
            // Order matters: the invocation pattern is not anchored, so an If line ending in
            // [[TAG]] would otherwise be taken as a bare invocation; If is tried first and the
            // first match wins.
            if (instruction is IfInstruction) { return instruction; }

            // Check if its a valid action
            instruction = CheckValidAction(str);
            if (instruction is ActionInstruction) { return instruction; }

            // Check if its a valid invocation
            instruction = CheckValidInvoke(str);
            if (instruction is InvocationInstruction) { return instruction; }

            // Check for valid feed action
            instruction = CheckValidFeedingInstruction(str);
            if (instruction is FeedingInstruction) { return instruction; }

            return null;
        }

        public IfInstruction CheckValidIf(string str)
        {
            /***************************************************************************
             * 
             * Check if the instruction is an if statement
             * An IF statement should be of the following pattern : If A <,<=,=,>,>=> B (action/invocation)
             ***************************************************************************/

            IfInstruction instruction = null;

            // The condition ends at the first comma and the body starts two characters later,
            // assuming one space after the comma: "If bodysize > 2, ADD 1 plantfood WH" gives
            // condition "If bodysize > 2" and body "ADD 1 plantfood WH".
            int index = str.IndexOf(",");

            if (index != -1)
            {
                string condition = str.Substring(0, index);
                string actionOrInvoke = str.Substring(index + 2);

                // Property comparisons are tried first, then the diet form "If species =
                // Carnivore"; both branches wrap the same action-or-invocation body.
                string pattern = EvoScriptConstants.ifPatternProperty;
                // If it matches the preceeding pattern
                if (Regex.IsMatch(condition, pattern))
                {
                    BaseInstruction temp = CheckValidAction(actionOrInvoke);
                    BaseInstruction tempInv = CheckValidInvoke(actionOrInvoke);
                    // An action is preferred over an invocation; if the body is neither, the whole
                    // If is rejected with null.
                    if (temp is ActionInstruction)
                    {
                        instruction = new IfInstruction(condition, temp);
                    }
                    else
                    {
                        if (tempInv is InvocationInstruction)
                        {
                            instruction = new IfInstruction(condition, tempInv);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    return instruction;
                }
                else if (Regex.IsMatch(condition, EvoScriptConstants.ifPatternSpecies))
                {
                    BaseInstruction temp = CheckValidAction(actionOrInvoke);
                    BaseInstruction tempInv = CheckValidInvoke(actionOrInvoke);
                    if (temp is ActionInstruction)
                    {
                        instruction = new IfInstruction(condition, temp);
                    }
                    else
                    {
                        if (tempInv is InvocationInstruction)
                        {
                            instruction = new IfInstruction(condition, tempInv);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    return instruction;
                }
            }
            else
            {
                return null;
            }

            return null;
        }

        public ActionInstruction CheckValidAction(string str)
        {
            /***************************************************************************
             * 
             * Check if the instruction is an action
             * An action statement should be of the following pattern : Verb Statement
             ***************************************************************************/

            ActionInstruction instruction = null;
            // Splits off only the first word as the verb; the remainder, spaces included, is the
            // statement checked by the verb-specific pattern.
            string[] parts = str.Split(new char[] { ' ' }, 2);
            string pattern = "^(BUFF|DEBUFF|ADD|REMOVE|INCREASE|DECREASE|FEED|NEGATE)$";
            if (Regex.IsMatch(parts[0], pattern))
            {
                return CheckValidActionStatement(parts[0], parts[1]);
            }

            return instruction;
        }

        public ActionInstruction CheckValidActionStatement(string actionWord, string statement)
        {
            ActionType type = ActionType.NONE;
            // Maps the verb to ActionType by exact, case-sensitive enum name, leaving NONE if no
            // member matches.
            foreach (ActionType actionType in Enum.GetValues(typeof(ActionType)))
            {
                if (actionType.ToString().Equals(actionWord))
                {
                    type = actionType;
                    break;
                }
            }
            // ADD, REMOVE and FEED share the food-movement pattern, NEGATE takes a trait name, and
            // BUFF, DEBUFF, INCREASE and DECREASE fall to the numeric stat pattern.
            switch (actionWord) //find verb first
            {
                case "NEGATE":
                    return CheckValidNegate(type, statement);
                case "ADD":
                    return CheckValidAddRemove(type, statement);
                case "REMOVE":
                    return CheckValidAddRemove(type, statement);
                case "FEED":
                    return CheckValidAddRemove(type, statement);
                default:
                    return CheckDefaultAction(type, statement);
            }
        }

        public ActionInstruction CheckValidNegate(ActionType type, string str)
        {
            // Only these two traits can be negated.
            string pattern = "^(Climbing|WarningCall)$";
            if (Regex.IsMatch(str, pattern))
            {
                return new ActionInstruction(type, str);
            }
            return null;
        }

        public ActionInstruction CheckValidAddRemove(ActionType type, string str)
        {
            string pattern = EvoScriptConstants.addremovePattern;
            if (Regex.IsMatch(str, pattern))
            {
                return new ActionInstruction(type, str);
            }

            return null;
        }

        public ActionInstruction CheckDefaultAction(ActionType type, string str)
        {
            // Accepts an amount (digits, {bodysize} or {population}), a stat, an optional "on" and
            // a target: "1 bodysize on species" and "{population} attack attacker" both match.
            string pattern = "^(([0-9]+)|(\\{(bodysize|population)\\}))\\s+(bodysize|population|defense|attack)(\\s+on)?\\s+(species|speciesl|speciesr|attacker|prey)\\s*$";
            if (Regex.IsMatch(str, pattern))
            {
                return new ActionInstruction(type, str);
            }
            return null;
        }

        /// <summary>
        /// Builds a pipe-prefixed alternation of feeding-order entries that are also card types,
        /// reading keys 1 through Count, which matches the consecutive numbering LoadFeedingOrder
        /// assigns.
        /// </summary>
        public string GetValidFoodContainers()
        {
            Dictionary<int, FeedingOrder> dict = EvoManager.Instance.EvoScriptController.GetFeedingOrderDictionary();
            string valids = string.Empty;

            for (int i = 1; i <= dict.Keys.Count; i++)
            {
                if (EvoManager.Instance.EvoScriptController.cardTypes.Contains(dict[i].name))
                {
                    valids = valids + "|" + dict[i].name;
                }
            }

            return valids;
        }

        public InvocationInstruction CheckValidInvoke(string str)
        {
            /***************************************************************************
             * 
             * Check if the instruction is an invocation
             * An invocation statment should be of the following pattern : [[TAG]] 
             ***************************************************************************/

            string pattern = "\\[\\[[a-zA-Z]+\\]\\]";
            if (Regex.IsMatch(str, pattern))
            {
                // Takes the text between the leading "[[" and the first ']', so "[[CLIMB]]" yields
                // "CLIMB"; this relies on the string starting with the brackets, since the regex
                // match may sit anywhere.
                return new InvocationInstruction(str.Substring(2, str.IndexOf(']') - 2));
            }

            return null;
        }

        public FeedingInstruction CheckValidFeedingInstruction(string str)
        {
            /***************************************************************************
            * 
            * Check if the instruction is a feeding capacity
            * A feeding capacity statement should be of the following pattern : number or {property}
            ***************************************************************************/

            string pattern = "^(([0-9]+)|(\\{(bodysize|population)\\}))\\s*$";
            // The whole line must be a bare amount such as "3" or "{bodysize}", with only trailing
            // whitespace allowed.
            if (Regex.IsMatch(str, pattern))
            {
                return new FeedingInstruction(str);
            }

            return null;
        }

    }
}
