namespace Evo.PlaySpace
{
    /// <summary>
    /// A droppable that belongs to a species badge.
    /// </summary>
    public interface IBadgeDroppableTraits
    {
        PSSpecies GetAttachedBadge();
    }
}
