namespace EvoNews
{
    /// <summary>
    /// Type of an Evo News line; picks the component that shows it.
    /// </summary>
    public enum EvoNewsLineType
    {
        Announcement = 0,
        Async
    }
}
