namespace Evo.PlaySpace
{
    /// <summary>
    /// Seat of a player around the play space; the local player always sits at the bottom.
    /// </summary>
    public enum PlayerPosInPlaySpace
    {
        Bottom,
        Left,
        Top,
        Right,
        Local = Bottom
    }
}
