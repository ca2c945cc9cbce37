/*
 * Names the five kinds of play space item that can be dropped.
 */
namespace Evo.PlaySpace
{
    public enum DroppableType
    {
        Bodysize,
        DiscardObject,
        NewSpeciesMarker,
        Population,
        Trait
    }
}
