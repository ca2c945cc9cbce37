namespace Evo.CardDB
{
    /// <summary>
    /// Background colour of one half of a card face.
    /// </summary>
    public enum BackgroundColors
    {
        Red,
        Tan,
        Green,
        Yellow
    }

    /// <summary>
    /// Border drawn around a card face.
    /// </summary>
    public enum BorderType
    {
        Plain,
        Leafy
    }
}
