/*
 * Five byte-coded transform kinds, numbered 0 to 4 in declaration order.
 */
namespace CraftStudioCommon
{
    public enum TransformMode : byte
    {
        Position,
        Orientation,
        BlockSize,
        PivotOffset,
        Scale
    };
}
