/*
 * Gives each scene-tree node a set of script components, grouped by their exact runtime type,
 * along with its own Lua table and a cached transform. The world drives a node through
 * AwakeComponents, StartComponents and then UpdateComponents each frame. These iterate over
 * snapshots, so components added during a call are not visited. Suspend stops updates for the node
 * and its whole subtree. GetRenderables feeds the renderer, ChunkChanged forwards map edits to
 * matching map renderers, and Release tears everything down, after which GetWorld returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using CraftStudioCommon.ProjectData;
using CraftStudio.Render;

/// <summary>
/// A node in the game's node tree that supports components
/// </summary>
internal sealed class GameObject : Node<GameObject>
{
    /// <summary>
    /// Maps the component names used from Lua to their component classes; GetComponentsByName looks
    /// names up here, so a name missing from this table throws KeyNotFoundException there.
    /// </summary>
    public static Dictionary<string, Type> ComponentTypesByName = new Dictionary<string, Type>()
    {
        { "Transform", typeof(TransformComponent) },
        { "Camera", typeof(CameraComponent) },
        { "ModelRenderer", typeof(ModelComponent) },
        { "MapRenderer", typeof(MapComponent) },
        { "TextRenderer", typeof(TextComponent) },
        { "ScriptedBehavior", typeof(ScriptComponent2) },
        { "Physics", typeof(PhysicsComponent) },
        { "NetworkSync", typeof(NetworkSyncComponent) }
    };

    /// <summary>
    /// Keyed by each component's exact runtime type, not a base type, so a lookup by a base class
    /// finds only components whose type is that class itself.
    /// </summary>
    private Dictionary<Type, List<ScriptComponent>> _components;
    private GameWorld _gameWorld;
    private NLua.LuaTable _luaTable;
    /// <summary>
    /// Set by AddComponent whenever a TransformComponent is added; if several are added, the last
    /// one wins.
    /// </summary>
    private TransformComponent _transformComponent;
    /// <summary>
    /// Set only by Suspend and never cleared here; while true, UpdateComponents returns without
    /// calling any component.
    /// </summary>
    private bool _isSuspended;

    public override GameObject Clone(NodeTree<GameObject> nodeTree, ushort parentId)
    {
        // Nodes of this type cannot be cloned through the node tree; this always throws.
        throw new NotSupportedException();
    }

    public GameWorld GetWorld()
    {
        return _gameWorld;
    }

    public NLua.LuaTable GetLuaObject()
    {
        return _luaTable;
    }

    public TransformComponent GetPrimaryComponent()
    {
        return _transformComponent;
    }

    public bool IsSuspended()
    {
        return _isSuspended;
    }

    public GameObject(GameWorld in_gameWorld, ushort in_id, ushort in_parentId, string in_name) : base(in_gameWorld.GetSceneTree(), in_id, in_parentId, in_name)
    {
        this._gameWorld = in_gameWorld;

        _components = new Dictionary<Type, List<ScriptComponent>>();

        // The base constructor has already run, so id, parent and name are set when the script API
        // builds the Lua table; the world passed in must already have its script API.
        _luaTable = GetWorld().GetScriptApi().SetupLuaGameObject(this);
    }

    /// <summary>
    /// Adds a new component to the node
    /// </summary>
    /// <param name="inComponent">The component to add</param>
    public void AddComponent(ScriptComponent inComponent)
    {
        var type = inComponent.GetType();

        List<ScriptComponent> components;
        // The first component of a type creates that type's list and later ones append, so
        // components of one type stay in insertion order.
        if (!_components.TryGetValue(type, out components))
        {
            components = new List<ScriptComponent>();
            _components[type] = components;
        }

        components.Add(inComponent);

        // Exact type comparison: only a component whose runtime type is TransformComponent itself
        // becomes the primary component.
        if (type == typeof(TransformComponent))
        {
            _transformComponent = (TransformComponent)inComponent;
        }
    }

    /// <summary>
    /// Removes a component from the node
    /// </summary>
    /// <param name="inComponent">The component to remove</param>
    public void RemoveComponent(ScriptComponent inComponent)
    {
        var type = inComponent.GetType();

        List<ScriptComponent> components;
        // Removing a component that was never added does nothing, and a list emptied here stays in
        // the dictionary.
        if (_components.TryGetValue(type, out components))
        {
            components.Remove(inComponent);
        }
    }

    /// <summary>
    /// Returns the first component that matches the type, or null when there is none
    /// </summary>
    /// <typeparam name="T">The type of the component that should be retrieved</typeparam>
    public T GetComponent<T>() where T : ScriptComponent
    {
        IList<ScriptComponent> components = GetComponentsByType(typeof(T));
        // Example: GetComponent<ModelComponent>() on a node with two model renderers returns the
        // one added first; with none it returns null.
        return components.Count > 0 ? (T)components[0] : null;
    }

    /// <summary>
    /// Returns all the components that match the type from this node
    /// </summary>
    /// <returns>All components that match the specified type</returns>
    public IList<ScriptComponent> GetComponentsByType(Type inType)
    {
        List<ScriptComponent> components;
        _components.TryGetValue(inType, out components);
        
        // A missing type yields a fresh empty list, so callers can iterate without a null check,
        // but adding to that list does not add to the node.
        return components ?? new List<ScriptComponent>();
    }

    /// <summary>
    /// Returns all the components of the type with that name (as Lua names it) from this node
    /// </summary>
    /// <returns>All components that match the specified type</returns>
    public IList<ScriptComponent> GetComponentsByName(string name)
    {
        return GetComponentsByType(ComponentTypesByName[name]);
    }

    /// <summary>
    /// Awake, Start and Update go through copies of the lists: a script may add a component to this object.
    /// </summary>
    public void AwakeComponents()
    {
        // ToList on both levels snapshots the dictionary and each list, so a component added
        // during Awake is not awakened in this pass and no enumeration is invalidated.
        foreach (List<ScriptComponent> components in _components.Values.ToList())
        {
            foreach (ScriptComponent component in components.ToList())
            {
                component.Awake();
            }
        }
    }

    /// <summary>
    /// Calls each components Start method in an undefined order
    /// </summary>
    public void StartComponents()
    {
        foreach (List<ScriptComponent> components in _components.Values.ToList())
        {
            foreach (ScriptComponent component in components.ToList())
            {
                component.Start();
            }
        }
    }

    /// <summary>
    /// Calls each components Update method in an undefined order
    /// </summary>
    public void UpdateComponents(float dt)
    {
        if (IsSuspended())
        {
            return;
        }

        foreach (List<ScriptComponent> components in _components.Values.ToList())
        {
            foreach (ScriptComponent component in components.ToList())
            {
                component.Update(dt);
            }
        }
    }

    /// <summary>
    /// Returns the components that are in view of the frustum
    /// </summary>
    public List<IRenderable> GetRenderables(Matrix frustum)
    {
        List<IRenderable> renderables = new List<IRenderable>();
        // Iterates the live collections; every component the frustum test accepts must implement
        // IRenderable or the cast throws.
        foreach (List<ScriptComponent> components in _components.Values)
        {
            foreach (ScriptComponent component in components)
            {
                if (component.IsInView(frustum))
                    renderables.Add((IRenderable)component);
            }
        }
        return renderables;
    }

    /// <summary>
    /// Has this object's map renderers that show the given map rebuild the given chunk.
    /// </summary>
    public void ChunkChanged(CraftStudioCommon.ProjectData.Map map, CraftStudioCommon.IntVector3 chunk)
    {
        foreach (MapComponent component in GetComponentsByType(typeof(MapComponent)))
        {
            // Compares by reference, so only renderers holding this exact map instance mark the
            // chunk.
            if (component.GetMap() == map)
                component.GetMapRenderer().MarkChunkDirty(chunk);
        }
    }

    public void Suspend()
    {
        _isSuspended = true;

        // Recursion marks every descendant, so queuing a parent for deletion also freezes its
        // children's updates at once.
        foreach (GameObject child in Children)
        {
            child.Suspend();
        }
    }

    /// <summary>
    /// Releases each component in an undefined order and clears the node's references
    /// </summary>
    public void Release()
    {
        // OnRelease runs on every component before the dictionary is cleared.
        foreach (List<ScriptComponent> components in _components.Values)
        {
            foreach (ScriptComponent component in components)
            {
                component.OnRelease();
            }
        }

        _components.Clear();

        // These must run before _luaTable is nulled, since GetLuaObject reads that field.
        GetLuaObject()[StringDecoder.Decode(-1440551524)] = null;
        GetLuaObject()[StringDecoder.Decode(-1440550926)] = null;

        _luaTable = null;

        // A null world marks the node as released; GameWorld.Update checks GetWorld for this to
        // skip children already deleted with their parent.
        _gameWorld = null;
        _transformComponent = null;
    }
}
