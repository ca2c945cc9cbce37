// Stand-in for UnityEngine.Rendering enums the game sets on renderers.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
