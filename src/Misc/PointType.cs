/// <summary>
/// Scoring point categories: traits, population, plant and meat.
/// </summary>
public enum PointType
{
    Trait,
    Population,
    Plant,
    Meat
}
