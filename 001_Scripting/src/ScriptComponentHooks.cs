using Microsoft.Xna.Framework;

using NLua;

using CraftStudio.Render;

abstract partial class ScriptComponent
{
    /// <summary>
    /// Lua names of a behaviour's Awake, Start and Update functions in its script table.
    /// </summary>
    public const string AwakeKey = "Awake";
    public const string StartKey = "Start";
    public const string UpdateKey = "Update";

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    public LuaTable GetLuaTable()
    {
        return this.luaTable;
    }

    protected void SetLuaTable(LuaTable value)
    {
        this.luaTable = value;
    }

    /// <summary>
    /// Awake: runs once the component and its object exist, before any Start.
    /// </summary>
    public virtual void Awake()
    {
    }

    /// <summary>
    /// Start: runs after every object loaded with this one is awake, or, for a component added at
    /// run time, at the beginning of the next frame's update. Where its object's components are
    /// updated after it was added in the same frame, it gets that Update before its Start.
    /// </summary>
    public virtual void Start()
    {
    }

    /// <summary>
    /// Runs when the component is removed or its object destroyed. The Lua table no longer leads
    /// back to this component.
    /// </summary>
    public virtual void OnRelease()
    {
        this.luaTable["original"] = null;
        this.luaTable = null;
    }

    /// <summary>
    /// Returns true if this component is drawn in the given view-projection.
    /// </summary>
    public virtual bool IsInView(Matrix viewProjection)
    {
        return this is IRenderable;
    }
}
