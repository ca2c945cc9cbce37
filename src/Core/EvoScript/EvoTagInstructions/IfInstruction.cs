/*
 * Evaluates one If condition from a trait script and runs its attached action or invocation only
 * when the condition holds. The constructor finds the comparison operator and splits the statement
 * into left and right text around it. Process then either checks the parameters' species against
 * Carnivore or Omnivore, or turns both sides into integers through GetValueFromText and compares
 * them with CheckCondition. Values come from literal integers, watering-hole food or species
 * properties read through BaseInstruction, optionally shifted by one added or subtracted constant.
 */
using UnityEngine;
using Evo;

using System.Collections.Generic;
using System.Text.RegularExpressions;
using Core.API;
using System;
using System.Linq;

namespace Core.EvoScript
{
    public class IfInstruction : BaseInstruction
    {
        public InstructionType doType;
        BaseInstruction doInstruction;
        string lhs, rhs, condition;

        public IfInstruction(string ifStatement, BaseInstruction doPart) : base(ifStatement)
        {
            // A nested If is only logged, so doInstruction stays null for it, and doType does too.
            if (doPart is IfInstruction)
            {
                EvoLogger.EvoLog.LogError("You can't have an If instruction as a do part of another If instruction");
            }
            else if (doPart is InvocationInstruction)
            {
                doType = InstructionType.INVOCATION;
                doInstruction = doPart;
            }
            else if (doPart is ActionInstruction)
            {
                doType = InstructionType.ACTION;
                doInstruction = doPart;
            }

            List<string> words = new List<string>(ifStatement.Split(' '));
            foreach (string word in words)
            {
                // The first whole-word operator wins, so the operator has to stand between spaces
                // to be found. Without one, condition stays null and the Regex.Split below throws.
                if (word == "=" || word == ">" || word == "<" || word == ">=" || word == "<=")
                {
                    condition = word;
                    break;
                }
            }
            // Splits on the operator text: with condition >, the statement If WH food > 0 gives If
            // WH food and 0 (each with spaces). Empty and duplicate pieces are dropped before the
            // first two pieces become lhs and rhs.
            List<string> exprComponenets = new List<string>(Regex.Split(ifStatement, condition));
            exprComponenets = exprComponenets.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();
            lhs = exprComponenets[0];
            rhs = exprComponenets[1];
        }

        public override void Process(IEvoTagParam tagParam, string tagName, string scriptName) 
        {
            // Statements matching the species pattern are treated as a diet check; all others are
            // treated as a numeric comparison.
            if (Regex.IsMatch(statement, EvoScriptConstants.ifPatternSpecies))
                ProcessSpeciesCondition(tagParam, tagName, scriptName);
            else
                ProcessPropertyCondition(tagParam, tagName, scriptName);

        }

        private void ProcessPropertyCondition(IEvoTagParam tagParam, string tagName, string scriptName)
        {
            // Removes the first If and has words and the empty strings left by extra spaces, so If
            // WH food becomes WH, food.
            List<string> lhsList = new List<string>(lhs.Split(' '));
            lhsList.Remove("If");
            lhsList.Remove("has");
            lhsList = lhsList.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();

            List<string> rhsList = new List<string>(rhs.Split(' '));
            rhsList.Remove("If");
            rhsList.Remove("has");
            rhsList = rhsList.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();

            int val1 = GetValueFromText(lhsList, tagParam);
            int val2 = GetValueFromText(rhsList, tagParam);

            if (CheckCondition(val1, val2, condition))
            {                
                doInstruction.Process(tagParam, tagName, scriptName);
            }
        }

        /// <summary>
        /// Only the food property of the watering hole is read here. int.MinValue is a sentinel
        /// telling the caller to look the value up on a species, and unknown container names throw.
        /// </summary>
        private int GetFoodContainerValues(string foodContainerName, string propertyName)
        {
            if (propertyName != "food")
                return int.MinValue;
            switch (foodContainerName)
            {
                case "WH":
                    return EvoManager.Instance.EvoAPI.WateringHole.GetFood();
                case "species":
                    return int.MinValue;
                case "speciesl":
                    return int.MinValue;
                case "speciesr":
                    return int.MinValue;
                case "attacker":
                    return int.MinValue;
                default:
                    throw new System.Exception(foodContainerName + " is not a valid for If statements");
            }
        }

        private void ProcessSpeciesCondition(IEvoTagParam tagParam, string tagName, string scriptName)
        {
            // Strips all whitespace so the right side compares as a bare word such as Carnivore.
            string rhsString = Regex.Replace(rhs, @"\s+", string.Empty);
            if (CheckCondition(tagParam, rhsString))
            {
                doInstruction.Process(tagParam, tagName, scriptName);
            }
        }

        ///<summary>
        /// Gets the value from the given text, can be an integer or a property of any food container
        /// <para>In case the text is actual int value this will try to apply the operation if any.</para>
        /// <para>In case the text is a variable for a food container e.g. "speciesl buffedpopulation" 
        /// this function will will fetch the value and apply the operation.</para>
        /// </summary>
        /// <param name="s"> Words which represent either int value or a variable +- constant_int.e.g. species population + 1</param>    
        /// <param name="tagParam"></param>
        public int GetValueFromText(List<string> s, IEvoTagParam tagParam)
        {
            // A single word must be an integer. If it is not, the error is logged and execution
            // falls through to the throw at the end.
            int value = -1;
            if (s.Count == 1)
            {
                if (!int.TryParse(s[0], out value))
                {
                    EvoLogger.EvoLog.LogError("There is only one word wshich is not an integer");
                }
                else
                {
                    return value;
                }
            }
            else if (s.Count == 2)
            {
                string foodContainerName = s[0];
                string propertyAndOperator = s[1];
                // The operator must be attached to the property without spaces to keep exactly two
                // words: population+1 splits into population and 1. The sign comes from whether
                // the original text contains a minus, so population-2 subtracts 2. Extra operators
                // are logged, but only the first two pieces are used.
                string[] operators = propertyAndOperator.Split(new char[] { '+', '-' });
                if (operators.Length > 2)
                {
                    EvoLogger.EvoLog.LogError("You can't do more than one operation");
                }
                value = GetFoodContainerValues(foodContainerName, operators[0]);
                if (value == int.MinValue)
                {
                    // If the named species resolves to null, for example a missing neighbour, the
                    // value stays int.MinValue.
                    ISpecies species = GetSpeciesFromText(tagParam, foodContainerName);
                    if (species != null)
                    {
                        value = GetValueFromProperty(tagParam, species, operators[0]);
                    }
                }
                if (operators.Length == 2)
                {
                    int incOrDec;
                    // A constant that does not parse leaves incOrDec at 0, so the value is
                    // unchanged.
                    int.TryParse(operators[1], out incOrDec);
                    value += propertyAndOperator.IndexOf('-') >= 0 ? -incOrDec : incOrDec;
                }
                return value;
            }
            throw new System.Exception("This should never display");
        }

        /// <summary>
        /// Carnivore means the species has the Carnivore trait, and Omnivore means it lacks it. Any
        /// other word throws.
        /// </summary>
        public bool CheckCondition(IEvoTagParam param, string speciesType)
        {
            if (!speciesType.Equals("Carnivore") &&
                !speciesType.Equals("Omnivore"))
            {
                throw new System.Exception("Species type can only be Carnivore or Omnivore");
            }

            if (param.species.HasTrait("Carnivore") && speciesType == "Carnivore")
                return true;
            else if (!param.species.HasTrait("Carnivore") && speciesType == "Omnivore")
                return true;
            return false;
        }

        /// <summary>
        /// &lt;= and &gt;= are composed from &lt; or &gt; and ==. An unknown operator is logged and
        /// then throws.
        /// </summary>
        public bool CheckCondition(int val1, int val2, string condition)
        {
            switch (condition)
            {
                case ">":
                    return val1 > val2;
                case "<":
                    return val1 < val2;
                case "=":
                    return val1 == val2;
                case "<=":
                    return val1 < val2 || val1 == val2;
                case ">=":
                    return val1 > val2 || val1 == val2;
                default:
                    EvoLogger.EvoLog.LogError("Code should never reach here");
                    break;
            }
            throw new UnityException("This should never display");
        }

        /// <summary>
        /// Only WH is accepted; any other source throws.
        /// </summary>
        private int GetValueForFoodSource(string foodSource)
        {
            if (foodSource == "WH")
            {
                return EvoManager.Instance.EvoAPI.WateringHole.GetFood();
            }
            else
            {
                throw new System.Exception("This should never display. Incorrect food source");
            }
        }

    }
}
