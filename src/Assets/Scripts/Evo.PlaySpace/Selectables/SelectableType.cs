/*
 * Names the kinds of play space element that can be selected.
 */
namespace Evo.PlaySpace
{
    public enum SelectableType
    {
        Badge,
        BodySize,
        TraitSlot
    }
}
