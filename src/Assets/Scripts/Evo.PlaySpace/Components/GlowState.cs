/*
 * Glow levels of a badge hot spot, chosen by HotSpotGlow.UpdateGlowState.
 */
namespace Evo.PlaySpace
{
    public enum GlowState
    {
        None,
        Available,
        Selected,
        Action
    }
}
