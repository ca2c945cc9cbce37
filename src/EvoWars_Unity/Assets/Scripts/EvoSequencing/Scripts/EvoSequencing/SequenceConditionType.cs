/*
 * Names the kinds an ISequenceCondition can be; None is explicitly zero, so a field of this type
 * that is never set reads as None.
 */
namespace EvoSequence
{
    /// <summary>
    /// Kind of an ISequenceCondition.
    /// </summary>
    public enum SequenceConditionType
    {
        None = 0,
        SpeciesMaximum,
        SpeciesMinimum,
        BodySizeMaximum,
        BodySizeMinimum,
        PopulationMaximum,
        PopulationMinimum,
        PopulationTotal,
        FoodMaximum,
        FoodMinimum,
        FullyFed,
        FoodCard,
        CardsRemaining,
        SpeciesRecipe,
        Traits,
        Undo
    }
}
