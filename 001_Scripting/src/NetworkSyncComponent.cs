/*
 * Exposes network sync to Lua as networkSync. On release it takes the object out of the world's
 * remote objects, but only if a network id was assigned.
 */
using NLua;

using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using CraftStudio.Render.Map;
using CraftStudio.Render.Model;


sealed class NetworkSyncComponent : ScriptComponent
{
    /// <summary>
    /// uint.MaxValue means no id has been assigned, and OnRelease then skips unregistering.
    /// </summary>
    public uint NetworkId = uint.MaxValue;

    public NetworkSyncComponent(GameObject gameObject, CraftStudioCommon.ProjectData.Components.NetworkSync networkSync)
        : base(gameObject)
    {
        this.gameObject.GetLuaObject()["networkSync"] = this.luaTable;
    }

    public override void Update(float deltaTime)
    {
    }

    public override void OnRelease()
    {
        // Messages for this network id no longer reach the object.
        if (this.NetworkId != uint.MaxValue)
        {
            this.gameObject.GetWorld().UnregisterRemoteObject(this.NetworkId);
        }
        base.OnRelease();
    }
}
