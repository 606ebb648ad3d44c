/*
 * Runs one loaded scene, owning the node tree, script API, controls, cameras, renderer, an
 * optional physics world and the network server and client. Update is the frame loop: controls, a
 * pending scene switch, network messages, a rebuild of the node list from the tree, starting
 * queued components whose objects are listed, updating every node and the script API, then
 * applying queued removals and deletions, stepping physics and updating the renderer. Deletions
 * and removals requested mid-frame are only queued, so nothing leaves the tree while it is
 * iterated. LoadScene clears the old scene first and awakes all new objects before starting any.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using BulletXNA.BulletCollision;
using BulletXNA.BulletDynamics;
using BulletXNA.LinearMath;
using CraftStudioCommon.ProjectData;
using CraftStudio.Render;
using CraftStudioRuntime.InGame.Scripting;

/// <summary>
/// Holds all the code that should run when in game
/// </summary>
internal sealed partial class GameWorld
{
    public readonly TextureCache<ushort> Textures;

    #region Network Stuff

    public NetServer Server;
    public NetClient Client;

    /// <summary>
    /// Server-side player id counter; each connection takes the next value, and StopServer resets
    /// it to zero.
    /// </summary>
    private uint _nextPlayerId;
    /// <summary>
    /// Maps network ids to sync components so incoming object messages can be routed; filled by
    /// RegisterRemoteObject.
    /// </summary>
    private Dictionary<uint, NetworkSyncComponent> _networkSyncsById;
    private Dictionary<uint, NetPlayer> _netPlayers;

    #endregion

    /// <summary>
    /// Rebuilt from the scene tree early in each Update and returned by GetObjects, so it reflects
    /// the tree as of that rebuild.
    /// </summary>
    private List<GameObject> _nodesToUpdate;
    /// <summary>
    /// Components waiting for Start; Update starts each one only once its object is in the current
    /// node list.
    /// </summary>
    private List<ScriptComponent> _queuedForStart;
    /// <summary>
    /// Sets, so queuing the same node or component twice still processes it once.
    /// </summary>
    private HashSet<GameObject> _queuedForDeletion;
    private HashSet<ScriptComponent> _queuedForRemoval;

    private GameHost _gameHost;
    private NodeTree<GameObject> _nodeTree;
    private ScriptAPI _scriptAPI;
    private ControlManager _controlManager;
    private List<CameraComponent> _cameraComponents;
    private Renderer _renderer;

    #region Physics stuff

    private DiscreteDynamicsWorld _dynamicsWorld;
    private IBroadphaseInterface _broadPhaseInterface;
    private Vector3 _gravity;

    #endregion

    public GameWorld(GameHost in_gameHost)
    {
        _gameHost = in_gameHost;
        _controlManager = new ControlManager(this);
        _gravity = new Vector3(0, -10, 0);
        _scriptAPI = new ScriptAPI(this);
        _renderer = new Renderer(GetHost(), GetHost().Content);

        // The renderer must already exist here, because WorldRenderable's base constructor takes
        // GetRenderer().
        GetRenderer().Renderable = new WorldRenderable(this);

        Textures = new TextureCache<ushort>(GetHost().GraphicsDevice);

        _cameraComponents = new List<CameraComponent>();

        _nodesToUpdate = new List<GameObject>();
        _queuedForStart = new List<ScriptComponent>();
        _queuedForDeletion = new HashSet<GameObject>();
        _queuedForRemoval = new HashSet<ScriptComponent>();

        _nextPlayerId = 0;
        _netPlayers = new Dictionary<uint, NetPlayer>();
        _networkSyncsById = new Dictionary<uint, NetworkSyncComponent>();
    }

    public GameHost GetHost()
    {
        return _gameHost;
    }

    public NodeTree<GameObject> GetSceneTree()
    {
        return _nodeTree;
    }

    public ScriptAPI GetScriptApi()
    {
        return _scriptAPI;
    }

    public ControlManager GetControlManager()
    {
        return _controlManager;
    }

    public List<CameraComponent> GetCameraComponents()
    {
        return _cameraComponents;
    }

    public Renderer GetRenderer()
    {
        return _renderer;
    }

    public DiscreteDynamicsWorld GetPhysicsWorld()
    {
        return _dynamicsWorld;
    }

    public IBroadphaseInterface GetBroadphase()
    {
        return _broadPhaseInterface;
    }

    public Vector3 GetGravity()
    {
        return _gravity;
    }

    public Dictionary<uint, NetPlayer> GetPlayers()
    {
        return _netPlayers;
    }

    public ReadOnlyCollection<GameObject> GetObjects()
    {
        return _nodesToUpdate.AsReadOnly();
    }

    public void QueueForStart(ScriptComponent component)
    {
        _queuedForStart.Add(component);
    }

    public void QueueForDeletion(GameObject node)
    {
        // Suspending at once stops the node and its subtree from updating; the actual deletion
        // waits until the end of Update.
        node.Suspend();

        _queuedForDeletion.Add(node);
    }

    public void QueueForRemoval(ScriptComponent component)
    {
        _queuedForRemoval.Add(component);
        // A component removed before it started is dropped from the start queue, so Start never
        // runs on it.
        _queuedForStart.Remove(component);
    }

    public void ShutdownNetwork()
    {
        StopClient();
        StopServer();
    }

    public void LoadScene(ushort in_sceneId)
    {
        SceneLoadContext context = new SceneLoadContext();
        context.World = this;

        // Clearing first releases every old node and empties all queues before the new tree is
        // built.
        ClearScene();

        Scene loadedScene;
        // A missing scene id throws ContentException after the old scene has already been cleared.
        if (!GetHost().GamePackage.TryGetAsset<Scene>(in_sceneId, out loadedScene))
            throw new ContentException(String.Format("Can't find the scene with the id {0}", in_sceneId));

        _nodeTree = new NodeTree<GameObject>(loadedScene.NodeTree.NextNodeId);

        context.LoadedObjects = new List<GameObject>();

        // Walking the saved tree calls context.CreateGameObject on each scene node; LoadedObjects
        // is then treated as the set of new objects.
        loadedScene.NodeTree.Walk(new Action<SceneNode>(context.CreateGameObject));

        // Every loaded object is awakened before any is started, so Start code runs after all of
        // the scene's Awake calls.
        foreach (GameObject gameObject in context.LoadedObjects)
        {
            gameObject.AwakeComponents();
        }

        // Components an Awake added to a loaded object start with it below.
        _queuedForStart.RemoveAll(component => context.LoadedObjects.Contains(component.GetGameObject()));

        foreach (GameObject gameObject in context.LoadedObjects)
        {
            gameObject.StartComponents();
        }

        GetHost().ResetElapsedTime();
    }

    private void ClearScene()
    {
        if (GetSceneTree() != null)
        {
            // Release runs on every node before the tree is cleared, so each component gets
            // OnRelease.
            GetSceneTree().Walk(gameObject => gameObject.Release());
            GetSceneTree().Clear();
        }

        GetCameraComponents().Clear();
        GetRenderer().Cameras.Clear();

        _nodesToUpdate.Clear();
        _queuedForStart.Clear();
        _queuedForDeletion.Clear();
        _queuedForRemoval.Clear();

        // Physics is dropped with the scene; CreatePhysics builds a new world on demand.
        _dynamicsWorld = null;
        _broadPhaseInterface = null;

        // Forces a full Lua collection and then a full .NET collection so the released scene's
        // objects are reclaimed before the next scene loads.
        GetScriptApi().Lua.State.GarbageCollector(KeraLua.LuaGC.Collect, 0);
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
    }

    public void CreatePhysics()
    {
        // Only one physics world per scene: later calls return early until ClearScene nulls it.
        if (GetPhysicsWorld() != null)
        {
            return;
        }

        var cc = new DefaultCollisionConfiguration();

        var dispatcher = new CollisionDispatcher(cc);

        IndexedVector3 worldAabbMin = new IndexedVector3(-1000, -1000, -1000);

        // Negating the minimum gives a cube from -1000 to 1000 on each axis as the broadphase
        // bounds.
        IndexedVector3 worldAabbMax = -worldAabbMin;

        _broadPhaseInterface = new AxisSweep3Internal(ref worldAabbMin, ref worldAabbMax, ushort.MaxValue - 1, ushort.MaxValue, 16384, null, false);

        _dynamicsWorld = new DiscreteDynamicsWorld(dispatcher, GetBroadphase(), null, cc);

        // Applies the stored gravity, so a SetGravity made before physics existed still takes
        // effect.
        GetPhysicsWorld().SetGravity(GetGravity());
    }

    public void Update(float dt)
    {
        GetControlManager().UpdateControls(dt);

        // ushort.MaxValue means no switch is pending; when a script has set another id, the load
        // runs here at the start of the frame and the request is then reset.
        if (GetScriptApi().SceneIdToLoad != ushort.MaxValue)
        {
            LoadScene(GetScriptApi().SceneIdToLoad);
            GetScriptApi().Reset();
            GetHost().ResetElapsedTime();
        }

        ProcessNetworkMessages();

        _nodesToUpdate.Clear();
        // Snapshot of the tree for this frame; nodes created later in the frame join at the next
        // rebuild.
        GetSceneTree().Walk(new Action<GameObject>(AddNodeToUpdate));

        int i = 0;
        // Manual index loop: started components are removed in place, and i advances only past
        // those whose object is not yet listed, which stay queued. Example: queue [A on unlisted
        // X, B on listed Y] skips A, starts B, and leaves [A].
        while (i < _queuedForStart.Count)
        {
            ScriptComponent component = _queuedForStart[i];

            if (!GetObjects().Contains(component.GetGameObject()))
            {
                i++;
            }
            else
            {
                component.Start();
                _queuedForStart.RemoveAt(i);
            }
        }

        foreach (GameObject node in GetObjects())
        {
            node.UpdateComponents(dt);
        }

        GetScriptApi().Update(dt);

        // Removals and deletions run only after all node and script updates, so nothing is torn
        // down mid-iteration.
        foreach (ScriptComponent component in _queuedForRemoval)
        {
            RemoveComponent(component);
        }

        _queuedForRemoval.Clear();

        foreach (GameObject node in _queuedForDeletion)
        {
            // A child queued with its parent is already gone with the parent.
            if (node.GetWorld() != null)
                DeleteNode(node);
        }

        _queuedForDeletion.Clear();

        if (GetPhysicsWorld() != null)
        {
            // Steps physics by a fixed 1/60 second with at most one substep, regardless of dt.
            GetPhysicsWorld().StepSimulation(1f / 60f, 1);
        }

        GetRenderer().Update(dt);
    }

    private void DeleteNode(GameObject in_gameObject)
    {
        // Recurses on the first child until none remain, which relies on the tree's DeleteNode
        // removing each deleted child from its parent's Children.
        while (in_gameObject.Children.Count > 0)
        {
            DeleteNode(in_gameObject.Children[0]);
        }

        // Release first, then remove the node from the tree and from this frame's node list.
        in_gameObject.Release();
        GetSceneTree().DeleteNode(in_gameObject.NodeId);
        _nodesToUpdate.Remove(in_gameObject);
    }

    private void RemoveComponent(ScriptComponent component)
    {
        // The component gets OnRelease before it leaves its object's list.
        component.OnRelease();
        component.GetGameObject().RemoveComponent(component);
    }

    public void Draw()
    {
        GetRenderer().Draw();
    }

    internal void SetGravity(Vector3 in_gravity)
    {
        _gravity = in_gravity;

        if (GetPhysicsWorld() != null)
        {
            GetPhysicsWorld().SetGravity(in_gravity);
        }
    }

    private void AddNodeToUpdate(GameObject node)
    {
        _nodesToUpdate.Add(node);
    }

    #region Network

    private void ProcessNetworkMessages()
    {
        NetIncomingMessage im;

        // The null check runs before every read, so the loop stops if Server becomes null.
        while (Server != null && (im = Server.ReadMessage()) != null)
        {
            // The sender's NetPlayer is kept in the connection's Tag, set on connect; it is null
            // for messages without a connection.
            NetPlayer player = im.SenderConnection != null ? (NetPlayer)im.SenderConnection.Tag : null;

            switch (im.MessageType)
            {
                case NetIncomingMessageType.StatusChanged:
                    NetConnectionStatus status = (NetConnectionStatus)im.ReadByte();
                    switch (status)
                    {
                        case NetConnectionStatus.Connected:
                            // Ids increase from 0 and are not reused until StopServer resets the
                            // counter.
                            uint playerId = _nextPlayerId++;
                            player = new NetPlayer(playerId, im.SenderConnection, string.Empty, false);
                            GetPlayers()[playerId] = player;
                            im.SenderConnection.Tag = player;
                            GetScriptApi().NotifyNetworkServerPlayerJoined(player);
                            break;
                        case NetConnectionStatus.Disconnected:
                            // A disconnect from a connection that never got a player is ignored,
                            // and its reason is not read.
                            if (player != null)
                            {
                                string reason = im.ReadString();
                                GetPlayers().Remove(player.PlayerId);
                                GetScriptApi().NotifyNetworkServerPlayerLeft(player, reason);
                            }
                            break;
                    }
                    break;
                case NetIncomingMessageType.Data:
                    {
                        // An empty message has no type and is dropped.
                        if (im.LengthBytes == 0)
                            break;
                        // The first byte is the message type; only object messages are handled,
                        // and others are dropped after that byte.
                        NetMessageType messageType = (NetMessageType)im.ReadByte();
                        if (messageType == NetMessageType.GameObjectMessage)
                        {
                            OnNetworkMessage(im, player.PlayerId, true);
                        }
                        break;
                    }
                case NetIncomingMessageType.ConnectionLatencyUpdated:
                    if (player != null)
                    {
                        float latency = im.ReadSingle();
                        GetScriptApi().NotifyNetworkServerPlayerLatencyUpdated(player, latency);
                    }
                    break;
            }

            if (Server != null)
            {
                Server.Recycle(im);
            }
        }

        // Held in a local so the loop stops once a disconnect nulls it; Recycle is then skipped
        // because StopClient has already shut the client down.
        NetClient client = Client;
        while (client != null && (im = client.ReadMessage()) != null)
        {
            switch (im.MessageType)
            {
                case NetIncomingMessageType.StatusChanged:
                    NetConnectionStatus status = (NetConnectionStatus)im.ReadByte();
                    switch (status)
                    {
                        case NetConnectionStatus.Connected:
                            GetScriptApi().NotifyNetworkConnected();
                            break;
                        case NetConnectionStatus.Disconnected:
                            string reason = im.ReadString();
                            StopClient();
                            client = null;
                            GetScriptApi().NotifyNetworkDisconnected(reason);
                            break;
                    }
                    break;
                case NetIncomingMessageType.Data:
                    {
                        // An empty message has no type and is dropped.
                        if (im.LengthBytes == 0)
                            break;
                        NetMessageType messageType = (NetMessageType)im.ReadByte();
                        if (messageType == NetMessageType.GameObjectMessage)
                        {
                            // The client passes sender 0 and false, where the server passes the
                            // player's id and true.
                            OnNetworkMessage(im, 0, false);
                        }
                        break;
                    }
                case NetIncomingMessageType.ConnectionLatencyUpdated:
                    float latency = im.ReadSingle();
                    GetScriptApi().NotifyNetworkLatencyUpdated(latency);
                    break;
            }

            if (client != null)
            {
                client.Recycle(im);
            }
        }
    }

    private void OnNetworkMessage(NetIncomingMessage im, uint sender, bool isServer)
    {
        uint gameObjectId;
        string name;
        var values = GetScriptApi().NewTable();
        // A message with an unknown value type, or cut short, is dropped.
        try
        {
            // Message layout: object id as uint32, then the message name, then the value table.
            gameObjectId = im.ReadUInt32();
            name = im.ReadString();
            ReadRemoteMessageTable(im, values);
        }
        catch (Exception e) when (e is NotSupportedException || e is NetException)
        {
            return;
        }

        NetworkSyncComponent networkSync;
        // Messages for an id that no sync component has registered are dropped.
        if (_networkSyncsById.TryGetValue(gameObjectId, out networkSync))
        {
            GetScriptApi().GameObjectRemoteSendMessage(networkSync.GetGameObject(), name, values, sender, isServer);
        }
    }

    /// <summary>
    /// Reads nested tables without recursion. Each table starts with a byte entry count, and each
    /// entry is a key flag byte, a double or string key, a type byte and a value. A nested table
    /// pushes its parent and the parent's remaining count; when a count reaches zero the parent
    /// resumes. Example: count 2, a=1, then b=table of count 1 {c=true}: after b the stack holds
    /// (root,0); c is read, the child's count hits 0, root resumes at 0 and the loop ends.
    /// </summary>
    private void ReadRemoteMessageTable(NetIncomingMessage im, NLua.LuaTable values)
    {
        var pending = new Stack<KeyValuePair<NLua.LuaTable, int>>();
        NLua.LuaTable current = values;
        // A byte count limits each table level to 255 entries.
        int remaining = im.ReadByte();

        while (true)
        {
            if (remaining == 0)
            {
                if (pending.Count == 0)
                {
                    break;
                }

                KeyValuePair<NLua.LuaTable, int> parent = pending.Pop();
                current = parent.Key;
                remaining = parent.Value;
                continue;
            }

            // Decremented before the value is read, so the count pushed for a nested table already
            // excludes that entry.
            remaining--;

            bool isNumberKey = im.ReadByte() != 0;

            object key;
            if (isNumberKey)
            {
                key = im.ReadDouble();
            }
            else
            {
                key = im.ReadString();
            }

            var valueType = (ScriptAPI.BackupType)im.ReadByte();
            switch (valueType)
            {
                case ScriptAPI.BackupType.String:
                    current[key] = im.ReadString();
                    break;
                case ScriptAPI.BackupType.Number:
                    current[key] = im.ReadDouble();
                    break;
                case ScriptAPI.BackupType.Bool:
                    current[key] = im.ReadBoolean();
                    break;
                case ScriptAPI.BackupType.Table:
                    {
                        NLua.LuaTable table = GetScriptApi().NewTable();
                        current[key] = table;
                        pending.Push(new KeyValuePair<NLua.LuaTable, int>(current, remaining));
                        current = table;
                        remaining = im.ReadByte();
                        break;
                    }
                default:
                    throw new NotSupportedException();
            }
        }
    }

    internal void RegisterRemoteObject(NetworkSyncComponent networkSync, uint gameObjectId)
    {
        // Overwrites any earlier registration for the same id.
        networkSync.NetworkId = gameObjectId;
        _networkSyncsById[gameObjectId] = networkSync;
    }

    internal void UnregisterRemoteObject(uint gameObjectId)
    {
        _networkSyncsById.Remove(gameObjectId);
    }

    internal void StopClient()
    {
        if (Client != null)
        {
            Client.Shutdown(string.Empty);
            Client = null;
        }
    }

    internal void StopServer()
    {
        if (Server != null)
        {
            Server.Shutdown(string.Empty);
            Server = null;
            // Stopping the server forgets all players and restarts ids at 0.
            GetPlayers().Clear();
            _nextPlayerId = 0;
        }
    }

    #endregion

    private sealed partial class SceneLoadContext
    {
        /// <summary>
        /// Collects the objects created while walking the saved scene, so LoadScene awakes and
        /// starts exactly those.
        /// </summary>
        public List<GameObject> LoadedObjects;
        public GameWorld World;
    }
}
