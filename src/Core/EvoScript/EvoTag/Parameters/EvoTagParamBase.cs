/*
 * Holds the tag name and target species that every tag parameter type shares; species stays
 * settable so instructions and EvoTagManager can retarget it and restore it during invocation.
 */
using Core.API;

namespace Core.EvoScript
{
    public class EvoTagParamBase : IEvoTagParam
    {
        public string _tagName;

        public ISpecies _species;

        public EvoTagParamBase(string tagName, ISpecies species)
        {
            this.tagName = tagName;
            this.species = species;
        }

        public EvoTagParamBase(string tagName)
        {
            this.tagName = tagName;
        }

        public string tagName{ get { return _tagName; } set { _tagName = value; } }

        public ISpecies species { get { return _species; } set { _species = value; } }
    }
}
