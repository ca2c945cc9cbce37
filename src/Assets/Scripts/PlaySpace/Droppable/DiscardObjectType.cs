/*
 * Tells a food card discard apart from the two intelligence discard cases.
 */
namespace Evo.PlaySpace
{
    public enum DiscardObjectType
    {
        FoodCard,
        OmnivoreIntelligence,
        CarnivoreIntelligence
    }
}
