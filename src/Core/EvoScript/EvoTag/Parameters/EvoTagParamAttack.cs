using System.Collections.Generic;
using Core.API;

namespace Core.EvoScript
{
    public class EvoTagParamAttack : EvoTagParamBase
    {
        public ISpecies attacker;
        /// <summary>
        /// Script names whose defense buff is active for this attack. BUFF adds each name at most
        /// once and NEGATE removes it.
        /// </summary>
        public List<string> ActiveDefensiveTraits = new List<string>();

        /// <summary>
        /// Parameters for Attack tags.
        /// </summary>
        /// <param name="tagName">Name of the tag, for e.g. "defense" or "attack"</param>
        /// <param name="species">Target species of the attack</param>
        /// <param name="attacker">Species which attacks on the target</param>
        public EvoTagParamAttack(string tagName, ISpecies species, ISpecies attacker) : base(tagName, species)
        {
            this.attacker = attacker;
        }
    }
}
