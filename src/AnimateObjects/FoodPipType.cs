namespace Evo.PlaySpace
{
    /// <summary>
    /// Look of a food pip. Meat pips are 0 and plant pips 1 (TraitAnimator casts from the food type).
    /// </summary>
    public enum FoodPipType
    {
        Red = 0,
        Green = 1,
        Silver = 2,
        Bronze = 3,

        Bug = Red,
        Plant = Green,
        HERBIVORE = Red,    // food held by a carnivore (an eaten herbivore)
        SCAVENGER = Green   // food held by a non-carnivore
    }
}
