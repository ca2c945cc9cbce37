namespace EvoSequence
{
    /// <summary>
    /// Raised by the SequenceController when a sequence advances, completes or fails.
    /// </summary>
    public delegate void OnSequenceAdvancement();
}
