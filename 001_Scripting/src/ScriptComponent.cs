/*
 * Base of all script components. Each one holds its game object and a Lua table, either made by
 * the world's script API or passed in by the caller. Subclasses supply the per-frame Update.
 */
using System;
using System.Collections.Generic;

using NLua;

using CraftStudioCommon.ProjectData.Components;

abstract partial class ScriptComponent
{
    protected GameObject gameObject;
    protected LuaTable luaTable;

    /// <summary>
    /// Maps each project-data component type to the runtime class that runs it; for example,
    /// Physics maps to PhysicsComponent.
    /// </summary>
    public static Dictionary<Type, Type> componentTypeMap = new Dictionary<Type, Type> {

        { typeof(Transform)                 , typeof(TransformComponent)       },
        { typeof(Camera)                    , typeof(CameraComponent)          },
        { typeof(ModelRenderer)             , typeof(ModelComponent)           },
        { typeof(MapRenderer)               , typeof(MapComponent)             },
        { typeof(TextRenderer)              , typeof(TextComponent)            },
        { typeof(ScriptedBehavior)          , typeof(ScriptComponent2)         },
        { typeof(Physics)                   , typeof(PhysicsComponent)         },
        { typeof(NetworkSync)               , typeof(NetworkSyncComponent)     },

    };


    public ScriptComponent(GameObject gameObject)
    {
        this.gameObject = gameObject;
        // The table is ready when a subclass constructor's body runs, so subclasses can store it
        // on the object's Lua object at once.
        this.luaTable = this.gameObject.GetWorld().GetScriptApi().SetupLuaComponent(this);
    }

    public ScriptComponent(GameObject gameObject, LuaTable luaTable)
    {
        this.gameObject = gameObject;
        this.luaTable = luaTable;
    }

    public abstract void Update(float deltaTime);
}
