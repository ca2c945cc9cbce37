/*
 * Collects an attack's target species, score, active defensive traits and two defence-related
 * flags.
 */
using System.Collections.Generic;

namespace Core.API
{
    public class AttackInfo
    {
        public ISpecies Species;
        public List<string> ActiveDefensiveTraits = new List<string>();
        public int AttackScore;
        public bool IsDefendedByBodySize;
        public bool CanDiscardForHorns;
    }
}
