namespace Core.EvoScript
{
    /// <summary>
    /// Discard tag parameters. discardedCards is stored exactly as given, with no range check.
    /// </summary>
    public class EvoTagParamDiscard : EvoTagParamBase
    {
        public int discardedCards;
        /// <summary>
        /// Parameters for Discard tags.
        /// </summary>
        /// <param name="tagName">Name of the tag</param>
        /// <param name="species">Target species to discard</param>
        /// <param name="discardedCards">Number of cards to discard</param>
        public EvoTagParamDiscard(string tagName, Core.API.ISpecies species, int discardedCards) : base(tagName, species)
        {
            this.discardedCards = discardedCards;
        }
    }
}
