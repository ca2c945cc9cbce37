/*
 * Parameters for population tags collect one SpeciesStatChangeInfo per population change.
 * BaseInstruction.SetValueForSpecies appends an entry each time it applies an in-range population
 * value while these parameters are in use.
 */
using System.Collections.Generic;
using Core.API;

namespace Core.EvoScript
{
    public class EvoTagParamPopulation : EvoTagParamBase
    {
        public List<SpeciesStatChangeInfo> GroupStateChangeInfo;

        /// <summary>
        /// Parameters for Population tags.
        /// </summary>
        /// <param name="tagName">Name of the tag, for e.g. "population"</param>
        public EvoTagParamPopulation(string tagName) : base(tagName)
        {
            // Starts empty so entries can be appended as instructions run.
            GroupStateChangeInfo = new List<SpeciesStatChangeInfo>();
        }
    }

    [System.Serializable]
    public class SpeciesStatChangeInfo
    {
        public IPlayer Player;
        public ISpecies Species;
        public int Amount;
        public SpeciesStatChangeType ChangeType;

        public SpeciesStatChangeInfo(IPlayer player, ISpecies species, int amount, SpeciesStatChangeType changeType)
        {
            Player = player;
            Species = species;
            Amount = amount;
            ChangeType = changeType;
        }
    }
}
