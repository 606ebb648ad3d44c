/*
 * Six cube faces with fixed byte values 0 to 5.
 */
namespace CraftStudioCommon.ProjectData
{
    public enum BlockFace : byte
    {
        Front = 0,
        Right = 1,
        Back = 2,
        Left = 3,
        Top = 4,
        Bottom = 5,
    };
}
