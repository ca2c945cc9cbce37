/// <summary>
/// Which look of a species avatar SpeciesAvatarManager hands out.
/// </summary>
public enum AvatarType
{
    /// <summary>
    /// Members take the numbers 0 to 4 in order, and Unity saves enum fields by that number.
    /// </summary>
    Omnivore,
    Carnivore,
    Outline,
    Grey,
    Portrait
}
