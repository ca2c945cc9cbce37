using System;

namespace Evo.PlaySpace
{
    /// <summary>
    /// A species as the game history log shows it: its traits (as Core.API.CardType values), population and body size.
    /// </summary>
    [Serializable]
    public class SpeciesSnapshot
    {
        public int[] Traits;
        public int Population;
        public int BodySize;

        public SpeciesSnapshot(int traitCount)
        {
            Traits = new int[traitCount];
        }
    }
}
