using Core.EvoScript;

namespace Core.API
{
    public class PopulationFoodContainer : SpeciesFoodContainer
    {
        /// <summary>
        /// Held so that capacity is read fresh on each call and follows later population changes.
        /// </summary>
        private ISpecies species;

        public PopulationFoodContainer(ISpecies species) : base("Population")
        {
            this.species = species;
        }

        public override int GetMaximumCapacity() // capacity for population food container is equal to the population of the species
        {
            // A population of zero gives zero capacity.
            return species.Population;
        }

        public override bool IsMandatoryToFeed()
        {
            // if a species exists, the population must be fed
            return true;
        }
    }
}
