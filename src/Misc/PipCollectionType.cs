/// <summary>
/// Kinds of pip collection, from individual pips to game-end tallies.
/// </summary>
public enum PipCollectionType
{
    Individual,
    RoundEndFood,
    GameEndPopulation,
    GameEndTraits
}
