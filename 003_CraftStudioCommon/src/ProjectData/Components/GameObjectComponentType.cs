/*
 * Byte codes for the eight component kinds, numbered 0 to 7 in declaration order.
 */
namespace CraftStudioCommon.ProjectData.Components
{
    public enum GameObjectComponentType : byte
    {
        Transform,
        Camera,
        ModelRenderer,
        MapRenderer,
        ScriptedBehavior,
        Physics,
        TextRenderer,
        NetworkSync
    };
}
