namespace EvoSequence
{
    /// <summary>
    /// Kind of scripted sequence; its name is the Resources folder of the sequence assets.
    /// None (0) means no sequence is selected.
    /// </summary>
    public enum SequenceType
    {
        None = 0,
        /// <summary>
        /// Tutorial is 1, so it is never the default value.
        /// </summary>
        Tutorial
    }
}
