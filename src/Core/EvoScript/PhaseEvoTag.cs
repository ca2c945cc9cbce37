/*
 * Holds one named tag of a phase script, which may contain only [[Name]] invocations. The
 * constructor turns each instruction line into an InvocationInstruction, and OnInvoked runs them
 * in order with the caller's parameters. A phase tag can therefore change the game phase or chain
 * into other tags.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Core.API;

namespace Core.EvoScript
{
    public class PhaseEvoTag
    {
        protected string name;
        protected List<InvocationInstruction> instructions;
        string scriptName;

        /// <summary>
        /// PhaseEvoTag for Phase scripts. 
        /// </summary>
        /// <param name="tagName">Name of the tag.</param>
        /// <param name="instructionsText">List of instructions. This should only be of invocations. We can't have Do/If statements in a phase script.</param> 
        public PhaseEvoTag(string tagName, List<string> instructionsText, string scriptName)
        {
            name = tagName;
            this.scriptName = scriptName;
            instructions = new List<InvocationInstruction>();
            CheckValidTagChunk(instructionsText);
        }

        public string Name { get { return name; } }

        private void CheckValidTagChunk(List<string> text)
        {
            if (text.Count > 0)
            {
                for (int i = 0; i < text.Count; i++)
                {
                    InvocationInstruction instruction = CheckValidInvoke(text[i]);
                    instructions.Add(instruction);
                }
            }
        }

        public InvocationInstruction CheckValidInvoke(string str)
        {
            // The pattern needs a double-bracketed run of letters somewhere in the line; any other
            // line is logged and yields null.
            if (!Regex.IsMatch(str, @"\[\[[a-zA-Z]+\]\]"))
            {
                EvoLogger.EvoLog.LogError("There can't be any instructions other than invocation");
                return null;
            }
            // Takes the text between the two leading brackets and the first closing bracket:
            // [[FEEDING]] yields FEEDING.
            return new InvocationInstruction(str.Substring(2, (str.IndexOf(']') - 2)));
        }

        public void OnInvoked(IEvoTagParam parameters)
        {
            // Runs in list order and passes this tag's name and the owning script's name along for
            // tag events.
            for (int i = 0; i < instructions.Count; i++)
            {
                instructions[i].Process(parameters, this.Name, scriptName);
            }
		}
    }
}
