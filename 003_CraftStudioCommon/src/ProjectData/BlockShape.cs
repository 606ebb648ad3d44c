/*
 * Byte codes for block shapes, set explicitly so each stays fixed. None uses 0xFF, outside the
 * 0x00 to 0x0B range of the other members.
 */
namespace CraftStudioCommon.ProjectData
{
    public enum BlockShape : byte
    {
        Cube = 0x00,

        Pane = 0x01,

        Stairs = 0x02,
        Slope = 0x03,

        InvertedSlope = 0x04,

        HorizontalSlab = 0x05,
        VerticalSlab = 0x06,

        Post = 0x07,

        InvertedStairs = 0x08,

        StairsCorner = 0x09,
        SlopeCorner = 0x0A,

        PaneCorner = 0x0B,

        None = 0xFF
    }
}
