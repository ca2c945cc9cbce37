/*
 * Script action verbs, with NONE as the final value.
 */
namespace Core.EvoScript
{
    public enum ActionType
    {
        ADD,
        REMOVE,
        INCREASE,
        DECREASE,
        BUFF,
        DEBUFF,
        NEGATE,
        FEED,
        NONE
    }
}
