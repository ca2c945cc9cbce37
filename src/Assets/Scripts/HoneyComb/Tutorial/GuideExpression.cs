namespace EvoSequence
{
    /// <summary>
    /// Face of the sequence guide; SequenceGuide maps each one to a sprite.
    /// </summary>
    public enum GuideExpression
    {
        Flight01,
        Concentrate01,
        Excited01
    }
}
