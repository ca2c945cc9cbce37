/// <summary>
/// Climate of the play space; the value indexes BiomeSelector.BiomeDataSets and names "Biomes/Biome_&lt;name&gt;".
/// </summary>
public enum Biome
{
    Desert,
    Pastoral,
    Jungle
}
