/*
 * Four byte-sized facings; Default shares 0 with North, so they compare equal.
 */
namespace CraftStudioCommon.ProjectData
{
    public enum BlockOrientation : byte
    {
        North = 0,
        East = 1,
        South = 2,
        West = 3,
        Default = 0        
    };
}
