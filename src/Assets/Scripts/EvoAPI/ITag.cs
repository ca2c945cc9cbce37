namespace Core.EvoScript
{
    /// <summary>
    /// Something that can be invoked by its tag name.
    /// </summary>
    public interface ITag
    {
    }
}
