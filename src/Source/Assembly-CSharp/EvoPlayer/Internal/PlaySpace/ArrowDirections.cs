namespace Evo.PlaySpace
{
    /// <summary>
    /// Which side arrows a trait card shows (see CardView.SetCardType).
    /// </summary>
    public enum ArrowDirections
    {
        /// <summary>
        /// None is 0, the value an unset field holds.
        /// </summary>
        None,
        Left,
        Right,
        Both
    }
}
