/*
 * Runs a single named invocation from a script. Three reserved names switch the game phase through
 * EvoAPI, and any other name goes to the script controller's InvokeTag with the same parameters,
 * so one tag can chain into another.
 */
using Evo;

namespace Core.EvoScript
{
    public class InvocationInstruction : BaseInstruction
    {
        /// <summary>
        /// Instruction class for evo-dsl invoke statements.
        /// </summary>
        /// <param name="tagName">Current tag name</param>
        public InvocationInstruction(string tagName) : base(tagName)
        {

        }

        public override void Process(IEvoTagParam tagParam, string tagName, string scriptName)
        {
            base.Process(tagParam, tagName, scriptName);

            // FOODCARD, FEEDING and TRAITPLAY are never looked up as tags; every other name is
            // passed on with the caller's parameters unchanged.
            if (statement != "FOODCARD" && statement != "FEEDING" && statement != "TRAITPLAY" )
                EvoManager.Instance.EvoScriptController.InvokeTag(statement, tagParam);
            else
                NewPhaseInvoke();
        }

        private void NewPhaseInvoke()
        {
            switch (statement)
            {
                case "FOODCARD":
                    EvoManager.Instance.EvoAPI.ChangeActivePhase(API.Phase.FOOD_CARD);
                    break;
                case "TRAITPLAY":
                    EvoManager.Instance.EvoAPI.ChangeActivePhase(API.Phase.TRAIT_PLAY);
                    break;
                case "FEEDING":
                    EvoManager.Instance.EvoAPI.ChangeActivePhase(API.Phase.FEEDING);
                    break;
                default:
                    throw new System.Exception("Code should never reach here");
            }
        }
            
    }
}
