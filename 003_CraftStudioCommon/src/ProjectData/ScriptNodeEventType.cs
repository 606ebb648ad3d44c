/*
 * Four event kinds: Awake is explicitly 0, and the rest follow as 1 to 3.
 */
namespace CraftStudioCommon.ProjectData
{
    public enum ScriptNodeEventType : byte
    {
        Awake = 0,
        Start,
        Update,
        Message
    }
}
