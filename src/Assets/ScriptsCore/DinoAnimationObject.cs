/// <summary>
/// Parts whose animations end a dino meeple move; the values index DinoMeeple's completion flags.
/// </summary>
public enum DinoAnimationObject
{
    Dino = 0,
    Beacon = 1,
    Hide = 2
}
