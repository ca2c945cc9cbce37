/*
 * Represents one bracketed tag of an EvoScript with its instruction lines: the constructor
 * validates the header, strips the brackets and parses each line into an EvoInstruction. OnInvoked
 * later runs all instructions in order, but only when the invoking species owns the trait named by
 * scriptName. Attack parameters get extra role checks, and GetFoodCapacity serves tags that hold a
 * single capacity line.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Core.EvoScript;
using Core.API;
using Evo;

namespace Core.EvoScript
{
    public class EvoTag : IEvoTag, ITag
    {

        protected string name;
        public string Name { get { return name; } }
        protected List<EvoInstruction> instructions;
        public string scriptName;

        public EvoTag(string tagName, List<string> instructionsText, string scriptName)
        {
            name = tagName;
            instructions = new List<EvoInstruction>();
            // Instructions are parsed before scriptName is assigned; EvoInstruction reads only the
            // tag's name during construction.
            CheckValidTagChunk(instructionsText);

            this.scriptName = scriptName;
        }

        private bool CheckValidTagChunk(List<string> instructionsText)
        {
            if (instructionsText != null && instructionsText.Count == 0)
            {
                throw new UnityException(name + "Doesn't contain any instructions");
            }

            if (!Regex.IsMatch(name, EvoScriptConstants.tagPattern))
            {
                throw new UnityException("A tag is not correctly defined");
            }

            // "[ATTACK]" becomes "ATTACK"; this runs before the instructions are built, so they
            // report and pass the bare name.
            name = name.Substring(1, name.IndexOf(']') - 1);

            for (int i = 0; i < instructionsText.Count; ++i)
            {
                instructions.Add(new EvoInstruction(this, instructionsText[i]));
            }

            return false;
        }

        public void OnInvoked(IEvoTagParam parameters)
        {
            if (parameters == null)
                throw new System.NullReferenceException();

            // Attack parameters are gated by the tag's role; all others require the species itself
            // to hold this trait.
            if (parameters is EvoTagParamAttack)
            {

                EvoTagParamAttack paramAttack = (EvoTagParamAttack)parameters;
                // Check for attack requirements for Attack and Defense tag
                if (IsValidParamAttackCall(paramAttack))
                {
                    for (int i = 0; i < instructions.Count; ++i)
                    {
                        instructions[i].ProcessInstruction(parameters, scriptName);
                    }

                }
            }
            else
            {
                if (parameters.species.HasTrait(scriptName))
                {
                    for (int i = 0; i < instructions.Count; ++i)
                    {
                        instructions[i].ProcessInstruction(parameters, scriptName);
                    }
                }
            }
        }

        /// <summary>
        /// Defensive tags run only when the defending species owns this trait, and ATTACK only when
        /// the attacker does; any other tag name never runs with attack parameters.
        /// </summary>
        private bool IsValidParamAttackCall(EvoTagParamAttack paramAttack)
        {
            // Current Species needs to have the respective defense trait to call [DEFENSE]
            if (name == EvoScriptConstants.TAG_DEFENSE ||
                name == EvoScriptConstants.TAG_LATEDEFENSE ||
                name == EvoScriptConstants.TAG_SUPPORTDEFENSE ||
                name == EvoScriptConstants.TAG_ONATTACKED)
            {
                if (paramAttack.species.HasTrait(scriptName))
                {
                    return true;
                }
            }

            // Current Species needs to be the attacker to call [ATTACK]
            if (name == EvoScriptConstants.TAG_ATTACK && paramAttack.attacker.HasTrait(scriptName))
            {
                return true;
            }

            return false;
        }

        public int GetFoodCapacity(IEvoTagParam tagParams)
        {
            // Exactly one instruction is allowed; since empty tags are rejected at construction,
            // the exception covers two or more.
            if (instructions.Count == 1)
            {
                return instructions[0].GetCapacity(tagParams);
            }
            else
            {
                throw new System.Exception("Can't have more than one instructions for a FEEDINGCAPACITY tag");
            }
        }
    }

}
