/*
 * Callback signature that receives an AnimationInstance before its initialization.
 */
namespace Animations
{
    public delegate void BeforeAnimationInitialization(AnimationInstance instance);
}
