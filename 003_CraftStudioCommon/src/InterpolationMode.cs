/*
 * Lists three interpolation modes, numbered from zero in declaration order.
 */
namespace CraftStudioCommon
{
    public enum InterpolationMode
    {
        Constant,
        Linear,
        Smooth
    };
}
