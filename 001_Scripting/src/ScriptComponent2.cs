/*
 * Binds a game object to a Lua script asset and runs that script's Awake, Start and Update
 * functions. The constructor looks the script up by id, asks the Lua-side constructor registered
 * for this type to build an instance table, and stores that table as the component's Lua table. It
 * then writes each declared script property into the table and caches the three lifecycle
 * functions. Each lifecycle method calls its cached function with the instance table as the only
 * argument, and logs Lua errors to standard error instead of rethrowing them.
 */
using System;
using System.Collections.Generic;

using CraftStudioCommon;
using CraftStudioCommon.ProjectData;

using NLua;
using NLua.Exceptions;

sealed class ScriptComponent2 : ScriptComponent
{
    /// <summary>
    /// These stay null when no script is assigned, when the id is unknown, or when the script
    /// defines no such function, and the matching lifecycle method then does nothing.
    /// </summary>
    LuaFunction awakeFunction;
    LuaFunction startFunction;
    LuaFunction updateFunction;

    CraftStudioCommon.ProjectData.Components.ScriptedBehavior component;

    public ScriptComponent2(GameObject node, CraftStudioCommon.ProjectData.Components.ScriptedBehavior component)
        : base(node, null)
    {
        this.component = component;
        // ushort.MaxValue marks a component with no script, which leaves the cached functions
        // null.
        if (component.ScriptId != ushort.MaxValue)
        {
            LuaTable script;
            if (!this.GetGameObject().GetWorld().GetScriptApi().LuaAssets.TryGetValue(component.ScriptId, out script))
            {
                Console.WriteLine("Cannot bind to node {0}, invalid script id {1}", node.Name, component.ScriptId);
                return;
            }
            // The Lua constructor gets (null, this component, the game object's Lua object, the
            // script table); its first return value is used, and `as` makes anything other than a
            // table null.
            var newEntity = this.GetGameObject().GetWorld().GetScriptApi().LuaComponentNews[typeof(ScriptComponent2)].Call(new object[] { null, this, this.GetGameObject().GetLuaObject(), script })[0] as LuaTable;

            // This must come before InitializeScriptProperties, which writes into the table
            // returned by GetLuaTable.
            SetLuaTable(newEntity);
            // Initialize the script properties.  Important: ScriptProperties is an ordered List, not a dictionary,
            // so the order of initialization is defined and deterministic.
            InitializeScriptProperties(((CraftStudioCommon.ProjectData.Script)script[CraftStudioCommon.ProjectData.Script.Key.ScriptProperties]).ScriptProperties);
            awakeFunction = (script[ScriptComponent.AwakeKey] as LuaFunction);
            startFunction = (script[ScriptComponent.StartKey] as LuaFunction);
            updateFunction = (script[ScriptComponent.UpdateKey] as LuaFunction);
        }
    }

    public ushort GetScriptId()
    {
        return this.component.ScriptId;
    }

    /// <summary>
    /// For each declared property, uses this component's stored value with the same Id if one
    /// exists, else the property's default, and writes it into the instance table under
    /// PropertyName. For example, a Number property "speed" with default 2 and no stored value sets
    /// speed = 2. An unsupported type throws and aborts the constructor.
    /// </summary>
    private void InitializeScriptProperties(List<ScriptProperty> scriptProperties)
    {
        ScriptPropertyValue propertyValue;
        bool useDefault;
        foreach (var prop in scriptProperties)
        {
            useDefault = !this.component.ScriptPropertyValuesById.TryGetValue(prop.Id, out propertyValue);
            switch (prop.PropertyType)
            {
                case ScriptProperty.ScriptPropertyType.Boolean:
                    this.GetLuaTable()[prop.PropertyName] = useDefault ? prop.DefaultValue.BooleanValue : propertyValue.BooleanValue;
                    break;
                case ScriptProperty.ScriptPropertyType.Number:
                    this.GetLuaTable()[prop.PropertyName] = useDefault ? prop.DefaultValue.NumberValue : propertyValue.NumberValue;
                    break;
                case ScriptProperty.ScriptPropertyType.String:
                    this.GetLuaTable()[prop.PropertyName] = useDefault ? prop.DefaultValue.StringValue : propertyValue.StringValue;
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }

    public override void Awake()
    {
        if (awakeFunction != null)
        {
            try
            {
                awakeFunction.Call(this.GetLuaTable());
            }
            catch (LuaScriptException e)
            {
                // The script's fully qualified asset name is looked up by script id so the log
                // identifies which script failed.
                Console.Error.WriteLine(string.Format("Error executing script {0} in node '{1}'", this.GetGameObject().GetWorld().GetHost().GamePackage.AssetFQNames[this.GetScriptId()], this.GetGameObject().Name));
                Console.Error.WriteLine(e.Source + e.Message);
                // An exception thrown by an API method the script called is only named in e.
                if (e.InnerException != null)
                    Console.Error.WriteLine(e.InnerException);
            }
        }
    }

    public override void Start()
    {
        if (startFunction != null)
        {
            try
            {
                startFunction.Call(this.GetLuaTable());
            }
            catch (LuaScriptException e)
            {
                Console.Error.WriteLine(string.Format("Error executing script {0} in node '{1}'", this.GetGameObject().GetWorld().GetHost().GamePackage.AssetFQNames[this.GetScriptId()], this.GetGameObject().Name));
                Console.Error.WriteLine(e.Source + e.Message);
                // An exception thrown by an API method the script called is only named in e.
                if (e.InnerException != null)
                    Console.Error.WriteLine(e.InnerException);
            }
        }
    }

    /// <summary>
    /// deltaT is not passed to Lua; the update function receives only the instance table.
    /// </summary>
    public override void Update(float deltaT)
    {
        if (updateFunction != null)
        {
            try
            {
                updateFunction.Call(this.GetLuaTable());
            }
            catch (LuaScriptException e)
            {
                Console.Error.WriteLine(string.Format("Error executing script {0} in node '{1}'", this.GetGameObject().GetWorld().GetHost().GamePackage.AssetFQNames[this.GetScriptId()], this.GetGameObject().Name));
                Console.Error.WriteLine(e.Source + e.Message);
                // An exception thrown by an API method the script called is only named in e.
                if (e.InnerException != null)
                    Console.Error.WriteLine(e.InnerException);
            }
        }
    }

    public override void OnRelease()
    {
        // Dropping the function references means later lifecycle calls do nothing.
        this.awakeFunction = null;
        this.startFunction = null;
        this.updateFunction = null;
        // The base release runs only when an instance table exists, so components whose script was
        // missing or unknown skip it.
        if (this.GetLuaTable() != null)
        {
            base.OnRelease();
        }
    }
}
