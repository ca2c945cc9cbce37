/*
 * Parameterless callback signature that signals an animation has finished.
 */
namespace Animations
{
    public delegate void OnAnimationComplete();
}
