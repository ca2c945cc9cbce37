/*
 * Three rendering approaches; Grab is the default zero value.
 */
namespace BlendModes
{
    public enum RenderMode
    {
        Grab,
        UnifiedGrab,
        Framebuffer
    }
}
