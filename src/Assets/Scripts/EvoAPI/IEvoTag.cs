namespace Core.EvoScript
{
    /// <summary>
    /// A tag of an EvoScript: a named block of instructions.
    /// </summary>
    public interface IEvoTag
    {
    }
}
