using System.Collections.Generic;
using API.Model;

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
