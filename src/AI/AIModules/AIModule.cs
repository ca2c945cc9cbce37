/// <summary>
/// Enumerates the board elements that can be chosen as a highlight target.
/// </summary>
public enum ObjectToHighlight
{
    Cards,
    Badges,
    Pips,
    Trait,
    PopulationGem
};
