/*
 * Categories of render target, with Unknown as the default zero value.
 */
namespace BlendModes
{
    public enum ObjectType
    {
        Unknown,
        UIDefault,
        UIDefaultFont,
        SpriteDefault,
        MeshDefault,
        ParticleDefault
    }
}
