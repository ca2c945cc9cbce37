namespace Core.EvoScript
{
    /// <summary>
    /// Keeps the tags of the loaded scripts and invokes them by name.
    /// </summary>
    public interface IEvoTagManager
    {
    }
}
