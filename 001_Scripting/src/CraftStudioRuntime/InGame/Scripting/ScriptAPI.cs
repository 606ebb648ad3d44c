/*
 * Builds the Lua scripting layer of a game on NLua: the constructor creates the Lua state,
 * SetupAPI loads helper Lua files and binds public methods of this class under TX and other global
 * tables, every package asset gets a Lua table, and then each script asset's code runs. A Lua-side
 * object is a table whose original field holds the C# object; most bound methods read original,
 * release their handle on the table and act on the object. The package's ScriptAPIVersion picks
 * which Lua names exist and which methods they call. Update forwards typed text, the Notify
 * methods raise network callbacks, and WriteRemoteMessageTable and GameObjectRemoteSendMessage
 * carry script messages across the network.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BulletXNA;
using BulletXNA.BulletCollision;
using BulletXNA.BulletDynamics;
using BulletXNA.LinearMath;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using CraftStudioCommon.Runtime;
using CraftStudioCommon.Xna;
using Lidgren.Network;
using NLua;
using NLua.Exceptions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using NuclearWinter;
using Camera = CraftStudioCommon.ProjectData.Components.Camera;

namespace CraftStudioRuntime.InGame.Scripting
{
    /// <summary>
    /// One instance owns one Lua state and the lookup tables that tie C# objects to their Lua
    /// tables; every bound method runs on that instance, since RegisterFunction binds each one with
    /// this as its target.
    /// </summary>
    class ScriptAPI
    {
        /// <summary>
        /// Lidgren peers only connect when their app identifiers match, so servers and clients
        /// started by this runtime share this string.
        /// </summary>
        const string RuntimeAppIdentifier = "CraftStudioRuntime";

        /// <summary>
        /// Lua constructors for the math types, fetched by SetupAPI once the Lua files that define
        /// them have run; CreateLuaVector3, CreateLuaQuaternion and CreateLuaRay call them to build
        /// Lua values from XNA structs.
        /// </summary>
        private LuaFunction                                 mLuaVector3New;
        private LuaFunction                                 mLuaQuaternionNew;
        private LuaFunction                                 mLuaPlaneNew;
        private LuaFunction                                 mLuaRayNew;
        /// <summary>
        /// The Lua new function of each asset class, captured before SetupAssetsAPI rebinds the Lua
        /// name new; MakeLuaAsset and SoundCreateInstance call these to wrap a C# object in a Lua
        /// table.
        /// </summary>
        private Dictionary<Type, LuaFunction>               maLuaAssetNews;
        /// <summary>
        /// The Lua TX.GameObject.new, called by SetupLuaGameObject to wrap a GameObject.
        /// </summary>
        private LuaFunction                                 mLuaGameObjectNew;
        /// <summary>
        /// A compiled chunk that returns an empty table; NewTable calls it for every plain table
        /// this class hands to Lua.
        /// </summary>
        private LuaFunction                                 mLuaNewTable;

        /// <summary>
        /// Which side a network message handler listens to; SetupAPI exposes the values as
        /// networkMessageSide, and GameObjectRemoteSendMessage compares them with the direction a
        /// message travelled.
        /// </summary>
        public enum NetworkMessageTarget
        {
            Players,
            Server,
            Any
        }
        /// <summary>
        /// The value tags WriteRemoteMessageTable writes and the receiver reads back.
        /// </summary>
        public enum BackupType : byte
        {
            String = 0,
            Number = 1,
            Bool = 2,
            Table = 3
        }
        /// <summary>
        /// Handlers are keyed by the Lua function itself, each with the one side it listens to. A
        /// Lua table, since a function fetched twice gives two LuaFunction handles of one function.
        /// </summary>
        private LuaTable                                    maNetworkMessageHandlers;
        /// <summary>
        /// Callbacks registered from Lua. Each field holds at most one function, and its setter
        /// disposes the function it replaces; a null field means nothing is called when the event
        /// happens.
        /// </summary>
        private LuaFunction                                 mInputTextEnteredCallback;
        private LuaFunction                                 mNetworkConnectedCallback;
        private LuaFunction                                 mNetworkDisconnectedCallback;
        private LuaFunction                                 mNetworkLatencyUpdatedCallback;
        private LuaFunction                                 mNetworkServerPlayerJoinedCallback;
        private LuaFunction                                 mNetworkServerPlayerLeftCallback;
        private LuaFunction                                 mNetworkServerPlayerLatencyUpdatedCallback;

        /// <summary>
        /// Decoded sound data per Sound asset id, filled in the constructor only for sounds that
        /// carry RawData; SoundPlay and SoundCreateInstance index it directly.
        /// </summary>
        private Dictionary<ushort, SoundEffect>             maSoundEffectsByAssetId;

        /// <summary>
        /// Order matters here: the Lua state and the table chunk come first, SetupAPI then fills
        /// the constructor maps, and only after that can assets be wrapped and scripts run.
        /// </summary>
        public ScriptAPI ( GameWorld _gameInstance )
        {
            GameInstance = _gameInstance;
            // Each ScriptAPI owns its own Lua state; every Lua table and function it hands out
            // belongs to this state.
            Lua = new Lua ();
            // NLua passes strings as ASCII unless told otherwise; typed and shown text is UTF-8.
            Lua.State.Encoding = System.Text.Encoding.UTF8;
            // Loaded before maNetworkMessageHandlers is created, because NewTable calls this
            // chunk.
            mLuaNewTable = Lua.LoadString ( "return {}", "NewTable" );
            maNetworkMessageHandlers = NewTable ();
            maLuaAssetNews = new Dictionary<Type, LuaFunction> ();
            LuaComponentNews = new Dictionary<Type, LuaFunction> ();
            maSoundEffectsByAssetId = new Dictionary<ushort, SoundEffect> ();

            // SetupAPI must precede the asset loop below: MakeLuaAsset looks up maLuaAssetNews,
            // which SetupAssetsAPI fills, and an asset type missing there would throw
            // KeyNotFoundException.
            SetupAPI ();

            LuaAssets = new Dictionary<ushort, LuaTable> ();
            // Script assets are set aside and run only after this loop, so that by the time any
            // script's top-level code runs, every asset in the package already has its entry in
            // LuaAssets.
            List<Script> aScripts = new List<Script> ();
            foreach ( Asset asset in GameInstance.GetHost ().GamePackage.Assets.Values )
            {
                // Every asset, scripts and sounds included, gets a Lua table keyed by its id.
                LuaAssets [ asset.Id ] = MakeLuaAsset ( asset );
                Script script = asset as Script;
                if ( script != null )
                {
                    aScripts.Add ( script );
                }
                else
                {
                    Sound sound = asset as Sound;
                    if ( sound != null && sound.RawData != null )
                    {
                        // The raw bytes are decoded once into a SoundEffect and the stream is
                        // disposed after FromStream returns. A sound with null RawData gets no
                        // entry, so playing it later fails the dictionary lookup.
                        using ( MemoryStream stream = new MemoryStream( sound.RawData ) )
                            maSoundEffectsByAssetId [ asset.Id ] = SoundEffect.FromStream ( stream );
                    }
                }
            }
            foreach ( Script script in aScripts )
            {
                // While a script's chunk runs, the global asset names that script's own Lua table.
                Lua [ "asset" ] = LuaAssets [ script.Id ];
                try
                {
                    string str;

                    // Visual scripts are turned into Lua source for the package's API version;
                    // text scripts run as written.
                    if ( script.IsVisual )
                        str = script.SerializeToLua ( GameInstance.GetHost ().GamePackage.ScriptAPIVersion );
                    else
                        str = script.Content;

                    // The chunk name appears in Lua error messages and tracebacks raised by this
                    // script.
                    Lua.DoString ( str, String.Format ( "asset-{0:D5}-chunk", GameInstance.GetHost ().GamePackage.AssetFQNames [ script.Id ], script.Id ) );
                }
                catch ( LuaScriptException exception )
                {
                    // A script whose chunk raises a Lua error is logged and skipped; the loop goes
                    // on with the next script, so one broken script does not keep the others from
                    // loading.
                    Console.Error.WriteLine ( string.Format ( "Scripts - Could not load script {0} (id: {1})", GameInstance.GetHost ().GamePackage.AssetFQNames [ script.Id ], script.Id ) );
                    Console.Error.WriteLine ( exception );
                    // An exception thrown by an API method the chunk called is only named here.
                    if ( exception.InnerException != null )
                        Console.Error.WriteLine ( exception.InnerException );
                }
                catch ( Exception exception )
                {
                    // Any other exception is logged the same way and loading continues with the
                    // next script.
                    Console.Error.WriteLine ( String.Format ( "Could not compile script {0} (id: {1})", GameInstance.GetHost ().GamePackage.AssetFQNames [ script.Id ], script.Id ) );
                    Console.Error.WriteLine ( exception );
                }
            }
            // Cleared once all scripts have run, so the global asset names no script afterwards.
            Lua [ "asset" ] = null;

            // Starts with no scene load requested.
            Reset ();
        }

        #region Properties
        
        /// <summary>
        /// The game world this API acts on; every scene, input, network and package lookup goes
        /// through it.
        /// </summary>
        public GameWorld                                    GameInstance { get; private set; }

        /// <summary>
        /// The Lua state created in the constructor and used for every registration, chunk and
        /// table in this class.
        /// </summary>
        public Lua                                          Lua { get; private set; }

        /// <summary>
        /// Lua table for each asset id: package assets from the constructor, plus copies loaded at
        /// run time by MapLoadFromPackage; Destroy removes only those copies.
        /// </summary>
        public Dictionary<ushort, LuaTable>                 LuaAssets { get; private set; }

        /// <summary>
        /// Id of a scene requested by LoadScene, or ushort.MaxValue when none is pending.
        /// </summary>
        public ushort                                       SceneIdToLoad { get; private set; }

        /// <summary>
        /// Lua constructor per runtime component type, filled by SetupComponentsAPI and used by
        /// SetupLuaComponent; a type without an entry cannot be wrapped.
        /// </summary>
        public Dictionary<Type, LuaFunction>                LuaComponentNews { get; private set; }

        #endregion

        /// <summary>
        /// A new empty Lua table; NLua has no call that returns one, so a chunk returning {} is kept
        /// for it.
        /// </summary>
        public LuaTable NewTable ()
        {
            // Call returns every value the chunk returns as an object array; the chunk returns
            // exactly one value, a fresh table, so element 0 is it.
            return (LuaTable) mLuaNewTable.Call () [ 0 ];
        }

        private LuaTable MakeLuaAsset ( Asset _asset )
        {
            // The Lua new takes an ignored first parameter so it also works as a method call; null
            // fills it and the asset goes in as original. An asset type with no entry in
            // maLuaAssetNews throws KeyNotFoundException.
            return maLuaAssetNews [ _asset.GetType () ].Call ( null, _asset ) [ 0 ] as LuaTable;
        }

        /// <summary>
        /// Bound as GetPathInPackage on the asset classes. The name comes from AssetFQNames by the
        /// asset's id, so only ids listed there resolve; the indexer throws for any other.
        /// </summary>
        public string GetAssetPathInPackage ( LuaTable _luaAsset )
        {
            Asset asset = (Asset) _luaAsset [ "original" ];
            // Releases only this C# handle on the table, after original has been read.
            _luaAsset.Dispose ();
            return GameInstance.GetHost ().GamePackage.AssetFQNames [ asset.Id ];
        }

        /// <summary>
        /// Passes each character typed since the input manager last gathered text, in order, to the
        /// OnTextEntered callback as a one-character string; with no callback the characters are
        /// dropped.
        /// </summary>
        public void Update ( float _fElapsedTime )
        {
            foreach ( char enteredChar in GameInstance.GetHost ().InputMgr.EnteredText )
            {
                if ( mInputTextEnteredCallback != null )
                    mInputTextEnteredCallback.Call ( enteredChar.ToString () );
            }
        }

        /// <summary>
        /// ushort.MaxValue is the value LoadScene replaces with a real scene id.
        /// </summary>
        public void Reset ()
        {
            SceneIdToLoad = ushort.MaxValue;
        }

        /// <summary>
        /// Builds the global Lua API in a fixed order: TX functions and constants, the helper and
        /// math Lua files, then the asset, game object and component classes, and last the version
        /// 5 files. Later steps use names earlier ones define, so the order cannot be shuffled
        /// freely.
        /// </summary>
        private void SetupAPI ()
        {
            // Lua files are read from the Scripting folder under the content root in the runtime
            // directory.
            string strRootPath = Path.Combine ( GameInstance.GetHost ().RuntimeDirectory, GameInstance.GetHost ().Content.RootDirectory, "Scripting" );

            // Methods are found by name through reflection; a name with no public method of that
            // name makes GetMethod return null.
            Type type = this.GetType ();

            #region Constants

            // TX is the root table; most bound functions are registered directly on it.
            Lua.NewTable ( "TX" );

            // Options and TX are the same table, so every function put on TX is reachable through
            // Options as well.
            Lua [ "Options" ] = Lua [ "TX" ];
            // Each RegisterFunction binds a public method of this instance to a dotted Lua name;
            // NLua converts the Lua arguments to the method's parameter types when the function is
            // called.
            Lua.RegisterFunction ( "TX.SetFullScreen", this, type.GetMethod ( "ScreenSetFullScreen" ) );
            Lua.RegisterFunction ( "TX.Exit", this, type.GetMethod ( "Exit" ) );
            Lua.RegisterFunction ( "TX.LoadScene", this, type.GetMethod ( "LoadScene" ) );
            Lua.RegisterFunction ( "TX.AppendScene", this, type.GetMethod ( "AppendScene" ) );
            Lua.RegisterFunction ( "TX.Instantiate", this, type.GetMethod ( "Instantiate" ) );
            Lua.RegisterFunction ( "TX.Destroy", this, type.GetMethod ( "Destroy" ) );
            Lua.RegisterFunction ( "TX.CreateGameObject", this, type.GetMethod ( "CreateGameObject" ) );
            Lua.RegisterFunction ( "TX.FindGameObject", this, type.GetMethod ( "FindGameObject" ) );
            Lua.RegisterFunction ( "TX.FindAsset", this, type.GetMethod ( "FindAsset" ) );

            // The private helper files run first; the asset and component templates below call
            // Class, and the version 5 setup calls swizzle, so those names must exist by the time
            // they run.
            Lua.DoFile ( Path.Combine ( strRootPath, Path.Combine ( "private", "KeepOnTop.lua" ) ) );
            Lua.DoFile ( Path.Combine ( strRootPath, Path.Combine ( "private", "AppendFunction.lua" ) ) );
            Lua.DoFile ( Path.Combine ( strRootPath, Path.Combine ( "private", "Inheritance.lua" ) ) );
            Lua.DoFile ( Path.Combine ( strRootPath, Path.Combine ( "private", "Swizzling.lua" ) ) );
            Lua.DoFile ( Path.Combine ( strRootPath, Path.Combine ( "private", "LuaScriptBehavior.lua" ) ) );
            Lua.DoFile ( Path.Combine ( strRootPath, Path.Combine ( "private", "PairsRecursive.lua" ) ) );
            // The math files must run before the GetFunction calls below that cache Vector3.New,
            // Quaternion.New, Plane.New and Ray.New.
            Lua.DoFile ( Path.Combine ( strRootPath, "Math.lua" ) );
            Lua.DoFile ( Path.Combine ( strRootPath, "Vector3.lua" ) );
            Lua.DoFile ( Path.Combine ( strRootPath, "Quaternion.lua" ) );
            Lua.DoFile ( Path.Combine ( strRootPath, "Plane.lua" ) );
            Lua.DoFile ( Path.Combine ( strRootPath, "Ray.lua" ) );

            // Packages older than API version 3 also see these former global names, each bound to
            // the same value as its current name.
            if ( GameInstance.GetHost ().GamePackage.ScriptAPIVersion < 3 )
            {
                Lua [ "isKindOf" ] = Lua [ "TXLuaObject_isKindOf" ];
                Lua [ "GetParentClass" ] = Lua [ "TXLuaObject_GetParentClass" ];
                Lua [ "Quat" ] = Lua [ "Quaternion" ];
                Lua [ "vec3" ] = Lua [ "Vector3" ];
            }

            mLuaVector3New = Lua.GetFunction ( "Vector3.New" );
            mLuaQuaternionNew = Lua.GetFunction ( "Quaternion.New" );
            mLuaPlaneNew = Lua.GetFunction ( "Plane.New" );
            mLuaRayNew = Lua.GetFunction ( "Ray.New" );
            // The ray tests return the hit distance, and NLua hands their out parameters back to
            // Lua as extra return values.
            Lua.RegisterFunction ( "TX.RayIntersectsModelRenderer", this, type.GetMethod ( "RayIntersectsModelRenderer" ) );
            Lua.RegisterFunction ( "TX.RayIntersectsMapRenderer", this, type.GetMethod ( "RayIntersectsMapRenderer" ) );
            Lua.RegisterFunction ( "TX.RayIntersectsTextRenderer", this, type.GetMethod ( "RayIntersectsTextRenderer" ) );

            // Because TX and Options are one table, this new field is reachable both as TX.Options
            // and as Options.Options.
            Lua.NewTable ( "TX.Options" );
            Lua.RegisterFunction ( "TX.Options.GetKeyNames", this, type.GetMethod ( "OptionsGetKeyNames" ) );
            Lua.RegisterFunction ( "TX.Options.GetKey", this, type.GetMethod ( "OptionsGetKey" ) );
            Lua.RegisterFunction ( "TX.Options.GetAxisNames", this, type.GetMethod ( "OptionsGetAxisNames" ) );
            Lua.RegisterFunction ( "TX.Options.GetAxis", this, type.GetMethod ( "OptionsGetAxis" ) );

            // TX.Key must exist before the loop below writes into it.
            Lua.DoString ( @"
                TX.Key = {}
            " );
            // Copies every XNA key name into TX.Key with its enum value, so TX.Key.Space holds
            // what OptionsGetKey returns for the name Space.
            Lua.DoString ( @"
                for _, strKeyName in pairs(TX.Options.GetKeyNames()) do
                    TX.Key[strKeyName] = TX.Options.GetKey(strKeyName)
                end
            " );

            Lua.DoString ( @"
                TX.Axes = {}
            " );
            // Fills TX.Axes with one entry per axis control of the package, each holding the
            // control's Name as OptionsGetAxis gives it.
            Lua.DoString ( @"
                for _, strAxisName in pairs(TX.Options.GetAxisNames()) do
                    TX.Axes[strAxisName] = TX.Options.GetAxis(strAxisName)
                end
            " );

            // The Screen, Input, Audio and Physics tables are created, while their functions are
            // registered directly on TX, such as TX.GetSize and TX.IsButtonDown.
            Lua.NewTable ( "TX.Screen" );
            Lua.RegisterFunction ( "TX.GetSize", this, type.GetMethod ( "ScreenGetSize" ) );
            Lua.RegisterFunction ( "TX.SetSize", this, type.GetMethod ( "ScreenSetSize" ) );
            Lua.RegisterFunction ( "TX.SetResizable", this, type.GetMethod ( "ScreenSetResizable" ) );

            Lua.NewTable ( "TX.Input" );
            Lua.RegisterFunction ( "TX.GetAxis", this, type.GetMethod ( "InputGetAxis" ) );
            Lua.RegisterFunction ( "TX.IsButtonDown", this, type.GetMethod ( "InputIsButtonDown" ) );
            Lua.RegisterFunction ( "TX.WasButtonJustPressed", this, type.GetMethod ( "InputWasButtonJustPressed" ) );
            Lua.RegisterFunction ( "TX.WasButtonJustReleased", this, type.GetMethod ( "InputWasButtonJustReleased" ) );
            Lua.RegisterFunction ( "TX.SetMouseVisible", this, type.GetMethod ( "InputSetMouseVisible" ) );
            Lua.RegisterFunction ( "TX.LockMouse", this, type.GetMethod ( "InputLockMouse" ) );
            Lua.RegisterFunction ( "TX.UnlockMouse", this, type.GetMethod ( "InputUnlockMouse" ) );
            Lua.RegisterFunction ( "TX.GetMousePosition", this, type.GetMethod ( "InputGetMousePosition" ) );
            Lua.RegisterFunction ( "TX.GetMouseDelta", this, type.GetMethod ( "InputGetMouseDelta" ) );
            Lua.RegisterFunction ( "TX.OnTextEntered", this, type.GetMethod ( "InputOnTextEntered" ) );

            Lua.NewTable ( "TX.Audio" );
            Lua.RegisterFunction ( "TX.SetMasterVolume", this, type.GetMethod ( "AudioSetMasterVolume" ) );
            Lua.RegisterFunction ( "TX.GetMasterVolume", this, type.GetMethod ( "AudioGetMasterVolume" ) );

            Lua.NewTable ( "TX.Physics" );
            Lua.RegisterFunction ( "TX.SetGravity", this, type.GetMethod ( "CSPhysicsSetGravity" ) );

            Lua.NewTable ( "TX.Network" );
            Lua.NewTable ( "TX.Network.Server" );
            // Lua scripts see the same port that NetworkServerStart and NetworkConnect use when
            // none is given.
            Lua [ "TX.Network.DefaultPort" ] = 4233;
            Lua.RegisterFunction ( "TX.NetworkServerStart", this, type.GetMethod ( "NetworkServerStart" ) );
            Lua.RegisterFunction ( "TX.NetworkServerStop", this, type.GetMethod ( "NetworkServerStop" ) );
            Lua.RegisterFunction ( "TX.NetworkConnect", this, type.GetMethod ( "NetworkConnect" ) );
            Lua.RegisterFunction ( "TX.NetworkOnLatencyUpdated", this, type.GetMethod ( "NetworkOnLatencyUpdated" ) );
            Lua.RegisterFunction ( "TX.NetworkDisconnect", this, type.GetMethod ( "NetworkDisconnect" ) );
            Lua.RegisterFunction ( "TX.NetworkOnDisconnected", this, type.GetMethod ( "NetworkOnDisconnected" ) );
            Lua.RegisterFunction ( "TX.NetworkServerOnPlayerJoined", this, type.GetMethod ( "NetworkServerOnPlayerJoined" ) );
            Lua.RegisterFunction ( "TX.NetworkServerOnPlayerLatencyUpdated", this, type.GetMethod ( "NetworkServerOnPlayerLatencyUpdated" ));
            Lua.RegisterFunction ( "TX.NetworkServerDisconnectPlayer", this, type.GetMethod ( "NetworkServerDisconnectPlayer" ) );
            Lua.RegisterFunction ( "TX.NetworkServerOnPlayerLeft", this, type.GetMethod ( "NetworkServerOnPlayerLeft" ) );
            Lua.RegisterFunction ( "TX.NetworkRegisterMessageHandler", this, type.GetMethod ( "NetworkRegisterMessageHandler" ) );

            // The values for the side argument of NetworkRegisterMessageHandler.
            Lua.NewTable ( "networkMessageSide" );
            Lua [ "networkMessageSide.players" ] = NetworkMessageTarget.Players;
            Lua [ "networkMessageSide.server" ] = NetworkMessageTarget.Server;
            Lua [ "networkMessageSide.any" ] = NetworkMessageTarget.Any;
            
            // Delivery choices for the NetworkSync send methods; those methods default to
            // ReliableOrdered when no method is passed.
            Lua.NewTable ( "NetDeliveryMethod" );
            Lua [ "NetDeliveryMethod.ReliableSequenced" ] = NetDeliveryMethod.ReliableSequenced;
            Lua [ "NetDeliveryMethod.UnreliableSequenced" ] = NetDeliveryMethod.UnreliableSequenced;
            Lua [ "NetDeliveryMethod.Unreliable" ] = NetDeliveryMethod.Unreliable;

            #endregion

            #region Assets API

            // Must run before the constructor wraps package assets, since it fills maLuaAssetNews.
            SetupAssetsAPI ();

            #endregion

            #region Game Object API

            // Fills mLuaGameObjectNew, which SetupLuaGameObject needs.
            SetupGameObjectAPI ();

            #endregion

            #region Components API

            // Fills LuaComponentNews, which SetupLuaComponent needs.
            SetupComponentsAPI ();

            #endregion

            // Vector2.lua and Color.lua are loaded only for API version 5 and above, and Color.lua
            // must define TX.Color before swizzle runs on it.
            if ( GameInstance.GetHost ().GamePackage.ScriptAPIVersion >= 5 )
            {
                Lua.DoFile ( Path.Combine ( strRootPath, "Vector2.lua" ) );
                Lua.DoFile ( Path.Combine ( strRootPath, "Color.lua" ) );
                Lua.DoString ( @"
                    swizzle(TX.Color, 4)
                " );
            }
        }

        /// <summary>
        /// Every asset type's Lua class uses the same template. Its new function wraps the asset
        /// given to it in a new instance of the class, holding it under original. Once captured
        /// for C#, the Lua name new loads a fresh copy of a package asset for scripts.
        /// </summary>
        private void SetupAssetsAPI ()
        {
            // Used to look up by name the methods bound below.
            Type type = this.GetType ();

            // Template for one asset class; braces are doubled because the text passes through
            // String.Format. With TX.Sprite it defines TX.Sprite as a Class, a new that stores
            // original, and a default instance named TX.Sprite_default.
            string strAssetLuaString = @"
                {0} = Class:new ()
                function {0}.new ( _, original )
                    return Class.new ( {0}, {{ original = original }} )
                end
                {0}_default = {0}:new ()
            ";

            Lua.DoString ( String.Format ( strAssetLuaString, "TX.Sprite" ) );
            // The Lua constructor is captured first; the next line then rebinds the Lua name new,
            // so C# keeps wrapping assets with the template while scripts get the load-by-name
            // behavior.
            maLuaAssetNews [ typeof ( Sprite ) ] = Lua.GetFunction ( "TX.Sprite.new" );
            // Every asset class that gets this rebinding uses the same MapLoadFromPackage, which
            // loads whatever asset the name points to, whichever class it was called on.
            Lua.RegisterFunction ( "TX.Sprite.new", this, type.GetMethod ( "MapLoadFromPackage" ) );
            Lua.RegisterFunction ( "TX.Sprite.GetPathInPackage", this, type.GetMethod ( "GetAssetPathInPackage" ) );

            Lua.DoString ( String.Format ( strAssetLuaString, "TX.Model" ) );
            maLuaAssetNews [ typeof ( Model ) ] = Lua.GetFunction ( "TX.Model.new" );
            Lua.RegisterFunction ( "TX.Model.new", this, type.GetMethod ( "MapLoadFromPackage" ) );
            Lua.RegisterFunction ( "TX.Model.GetPathInPackage", this, type.GetMethod ( "GetAssetPathInPackage" ) );

            Lua.DoString ( String.Format ( strAssetLuaString, "TX.ModelAnimation" ) );
            maLuaAssetNews [ typeof ( ModelAnimation ) ] = Lua.GetFunction ( "TX.ModelAnimation.new" );
            Lua.RegisterFunction ( "TX.ModelAnimation.new", this, type.GetMethod ( "MapLoadFromPackage" ) );
            Lua.RegisterFunction ( "TX.ModelAnimation.GetPathInPackage", this, type.GetMethod ( "GetAssetPathInPackage" ) );

            Lua.DoString ( String.Format ( strAssetLuaString, "TX.Map" ) );
            maLuaAssetNews [ typeof ( Map ) ] = Lua.GetFunction ( "TX.Map.new" );
            Lua.RegisterFunction ( "TX.Map.new", this, type.GetMethod ( "MapLoadFromPackage" ) );
            Lua.RegisterFunction ( "TX.Map.GetPathInPackage", this, type.GetMethod ( "GetAssetPathInPackage" ) );
            // Block coordinates taken by these functions are relative to Map.InitialBlockPosition,
            // which each method adds back.
            Lua.RegisterFunction ( "TX.Map.GetBlockIDAt", this, type.GetMethod ( "MapGetBlockIDAt" ) );
            Lua.RegisterFunction ( "TX.Map.GetBlockOrientationAt", this, type.GetMethod ( "MapGetBlockOrientationAt" ) );
            Lua.RegisterFunction ( "TX.Map.SetBlockAt", this, type.GetMethod ( "MapSetBlockAt" ) );
            Lua.RegisterFunction ( "TX.Map.LoadFromPackage", this, type.GetMethod ( "MapLoadFromPackage" ) );

            // One field per BlockOrientation member, so scripts can pass enum values that NLua
            // hands to MapSetBlockAt.
            Lua.NewTable ( "BlockOrientation" );
            Type blockOrientationType = typeof ( BlockOrientation );
            foreach ( string blockOrientationName in Enum.GetNames ( blockOrientationType ) )
                Lua [ "BlockOrientation." + blockOrientationName ] = Enum.Parse ( blockOrientationType, blockOrientationName );
            // NoneId is stored as a byte beside the enum members.
            Lua [ "BlockOrientation.NoneId" ] = (Byte) 0xFF;

            Lua.DoString ( String.Format ( strAssetLuaString, "TX.TileSet" ) );
            maLuaAssetNews [ typeof ( TileSet ) ] = Lua.GetFunction ( "TX.TileSet.new" );
            Lua.RegisterFunction ( "TX.TileSet.new", this, type.GetMethod ( "MapLoadFromPackage" ) );
            Lua.RegisterFunction ( "TX.TileSet.GetPathInPackage", this, type.GetMethod ( "GetAssetPathInPackage" ) );
            Lua.RegisterFunction ( "TX.TileSet.GetBlockTypeShape", this, type.GetMethod ( "TileSetGetBlockTypeShape" ) );
            Lua.RegisterFunction ( "TX.TileSet.GetTileSize", this, type.GetMethod ( "TileSetGetTileSize" ) );

            // One field per BlockShape member, matching what TileSetGetBlockTypeShape returns.
            Lua.NewTable ( "BlockShape" );
            Type blockShapeType = typeof ( BlockShape );
            foreach ( string blockShapeName in Enum.GetNames ( blockShapeType ) )
                Lua [ "BlockShape." + blockShapeName ] = Enum.Parse ( blockShapeType, blockShapeName );

            Lua.DoString ( String.Format ( strAssetLuaString, "TX.Scene" ) );
            maLuaAssetNews [ typeof ( Scene ) ] = Lua.GetFunction ( "TX.Scene.new" );
            Lua.RegisterFunction ( "TX.Scene.new", this, type.GetMethod ( "MapLoadFromPackage" ) );
            Lua.RegisterFunction ( "TX.Scene.GetPathInPackage", this, type.GetMethod ( "GetAssetPathInPackage" ) );

            Lua.DoString ( String.Format ( strAssetLuaString, "TX.Script" ) );
            maLuaAssetNews [ typeof ( Script ) ] = Lua.GetFunction ( "TX.Script.new" );
            Lua.RegisterFunction ( "TX.Script.new", this, type.GetMethod ( "MapLoadFromPackage" ) );
            Lua.RegisterFunction ( "TX.Script.GetPathInPackage", this, type.GetMethod ( "GetAssetPathInPackage" ) );

            Lua.DoString ( String.Format ( strAssetLuaString, "TX.Document" ) );
            maLuaAssetNews [ typeof ( Document ) ] = Lua.GetFunction ( "TX.Document.new" );
            Lua.RegisterFunction ( "TX.Document.new", this, type.GetMethod ( "MapLoadFromPackage" ) );
            Lua.RegisterFunction ( "TX.Document.GetPathInPackage", this, type.GetMethod ( "GetAssetPathInPackage" ) );
            // TX.Text names the same class table as TX.Document.
            Lua [ "TX.Text" ] = Lua [ "TX.Document" ];

            Lua.DoString ( String.Format ( strAssetLuaString, "TX.Sound" ) );
            // Runs after the TX.Sound template, since TX.Sound.Instance is a field of that table.
            Lua.DoString ( String.Format ( strAssetLuaString, "TX.Sound.Instance" ) );
            maLuaAssetNews [ typeof ( Sound ) ] = Lua.GetFunction ( "TX.Sound.new" );
            // Sound instances are not package assets; this entry only serves SoundCreateInstance
            // to wrap a SoundEffectInstance.
            maLuaAssetNews [ typeof ( SoundEffectInstance ) ] = Lua.GetFunction ( "TX.Sound.Instance.new" );
            Lua.RegisterFunction ( "TX.Sound.new", this, type.GetMethod ( "MapLoadFromPackage" ) );
            Lua.RegisterFunction ( "TX.Sound.GetPathInPackage", this, type.GetMethod ( "GetAssetPathInPackage" ) );
            Lua.RegisterFunction ( "TX.Sound.Play", this, type.GetMethod ( "SoundPlay" ) );
            Lua.RegisterFunction ( "TX.Sound.CreateInstance", this, type.GetMethod ( "SoundCreateInstance" ) );
            Lua.RegisterFunction ( "TX.Sound.Instance.Play", this, type.GetMethod ( "SoundInstancePlay" ) );
            Lua.RegisterFunction ( "TX.Sound.Instance.Stop", this, type.GetMethod ( "SoundInstanceStop" ) );
            Lua.RegisterFunction ( "TX.Sound.Instance.Pause", this, type.GetMethod ( "SoundInstancePause" ) );
            Lua.RegisterFunction ( "TX.Sound.Instance.Resume", this, type.GetMethod ( "SoundInstanceResume" ) );
            Lua.RegisterFunction ( "TX.Sound.Instance.SetVolume", this, type.GetMethod ( "SoundInstanceSetVolume" ) );
            Lua.RegisterFunction ( "TX.Sound.Instance.GetVolume", this, type.GetMethod ( "SoundInstanceGetVolume" ) );
            Lua.RegisterFunction ( "TX.Sound.Instance.SetPitch", this, type.GetMethod ( "SoundInstanceSetPitch" ) );
            Lua.RegisterFunction ( "TX.Sound.Instance.GetPitch", this, type.GetMethod ( "SoundInstanceGetPitch" ) );
            Lua.RegisterFunction ( "TX.Sound.Instance.SetPan", this, type.GetMethod ( "SoundInstanceSetPan" ) );
            Lua.RegisterFunction ( "TX.Sound.Instance.GetPan", this, type.GetMethod ( "SoundInstanceGetPan" ) );
            Lua.RegisterFunction ( "TX.Sound.Instance.SetLoop", this, type.GetMethod ( "SoundInstanceSetLoop" ) );
            Lua.RegisterFunction ( "TX.Sound.Instance.GetLoop", this, type.GetMethod ( "SoundInstanceGetLoop" ) );
            Lua.RegisterFunction ( "TX.Sound.Instance.GetState", this, type.GetMethod ( "SoundInstanceGetState" ) );

            // The values SoundInstanceGetState returns.
            Lua.NewTable ( "SoundState" );
            Lua [ "SoundState.Playing" ] = SoundState.Playing;
            Lua [ "SoundState.Paused" ] = SoundState.Paused;
            Lua [ "SoundState.Stopped" ] = SoundState.Stopped;

            // Fonts get only the template: TX.Font.new stays the Lua constructor, with no
            // load-by-name rebinding and no GetPathInPackage.
            Lua.DoString ( String.Format ( strAssetLuaString, "TX.Font" ) );
            maLuaAssetNews [ typeof ( Font ) ] = Lua.GetFunction ( "TX.Font.new" );
        }

        /// <summary>
        /// The GameObject new function wraps the object as the asset constructors do.
        /// </summary>
        private void SetupGameObjectAPI ()
        {
            Type type = this.GetType ();

            // Same shape as the asset template: a Class whose new stores the C# GameObject as
            // original.
            Lua.DoString ( @"
                TX.GameObject = Class:new ()
                function TX.GameObject.new ( _, original )
                    return Class.new ( TX.GameObject, { original = original } )
                end
            " );
            mLuaGameObjectNew = Lua.GetFunction ( "TX.GameObject.new" );
            Lua.RegisterFunction ( "TX.GameObject.GetName", this, type.GetMethod ( "GameObjectGetName" ) );
            Lua.RegisterFunction ( "TX.GameObject.SetName", this, type.GetMethod ( "GameObjectSetName" ) );
            Lua.RegisterFunction ( "TX.GameObject.CreateComponent", this, type.GetMethod ( "GameObjectCreateComponent" ) );
            Lua.RegisterFunction ( "TX.GameObject.CreateScriptedBehavior", this, type.GetMethod ( "GameObjectCreateScriptedBehavior" ) );
            Lua.RegisterFunction ( "TX.GameObject.GetComponent", this, type.GetMethod ( "GameObjectGetComponent" ) );
            // From API version 4, GetScriptedBehavior takes a script asset; older packages keep it
            // taking a script name and reach the asset-based lookup as GetScriptedComponent.
            if ( GameInstance.GetHost ().GamePackage.ScriptAPIVersion >= 4 )
                Lua.RegisterFunction ( "TX.GameObject.GetScriptedBehavior", this, type.GetMethod ( "GameObjectGetScriptedBehavior" ) );
            else
            {
                Lua.RegisterFunction ( "TX.GameObject.GetScriptedBehavior", this, type.GetMethod ( "GameObjectGetScriptedBehaviorByScriptName" ) );
                Lua.RegisterFunction ( "TX.GameObject.GetScriptedComponent", this, type.GetMethod ( "GameObjectGetScriptedBehavior" ) );
            }
            // Lookup by script name stays available under its own name for every version.
            Lua.RegisterFunction ( "TX.GameObject.GetScriptedBehaviorByScriptName", this, type.GetMethod ( "GameObjectGetScriptedBehaviorByScriptName" ) );
            Lua.RegisterFunction ( "TX.GameObject.SendMessage", this, type.GetMethod ( "GameObjectSendMessage" ) );
            Lua.RegisterFunction ( "TX.GameObject.SetParent", this, type.GetMethod ( "GameObjectSetParent" ) );
            Lua.RegisterFunction ( "TX.GameObject.GetParent", this, type.GetMethod ( "GameObjectGetParent" ) );
            Lua.RegisterFunction ( "TX.GameObject.FindChild", this, type.GetMethod ( "GameObjectFindChild" ) );
            Lua.RegisterFunction ( "TX.GameObject.GetChildren", this, type.GetMethod ( "GameObjectGetChildren" ) );
            // Registered on TX rather than on the GameObject class, since it needs no object.
            Lua.RegisterFunction ( "TX.GetRootGameObjects", this, type.GetMethod ( "GetRootGameObjects" ) );
        }

        /// <summary>
        /// Defines one Lua class per runtime component type and binds its methods. Each class's new
        /// stores the component as original and the owner's Lua object as gameObject, and is
        /// recorded in LuaComponentNews for SetupLuaComponent.
        /// </summary>
        private void SetupComponentsAPI ()
        {
            Type type = this.GetType ();

            #region Transform

            // TX.Component and the component classes under it are plain tables whose instances are
            // made with Class.new, unlike the asset classes built from Class:new ().
            Lua.DoString ( @"
                TX.Component = {}
                TX.Component.Transform = {}
                function TX.Component.Transform.new ( _, original, gameObject )
                    return Class.new ( TX.Component.Transform, { original = original, gameObject = gameObject } )
                end
            " );
            // Keyed by the runtime type, as SetupLuaComponent looks it up with GetType.
            LuaComponentNews [ typeof ( TransformComponent ) ] = Lua.GetFunction ( "TX.Component.Transform.new" );

            // Below API version 1 the transform setters and movers bind to the methods whose names
            // end in XYZ, which take three numbers; from version 1 on the suffix is empty and the
            // plain methods, which take vectors, are used.
            string strXYZSuffix = ( GameInstance.GetHost ().GamePackage.ScriptAPIVersion < 1 ) ? "XYZ" : string.Empty;
            // Below API version 2, Rotate and RotateLocal take Euler angles; from version 2 they
            // take quaternions and the Euler forms get their own names. Version 0 binds Rotate to
            // TransformRotateEulerAnglesXYZ, version 1 to TransformRotateEulerAngles, and version
            // 2 to TransformRotate.
            bool bOnlyRegisterOldMethods = GameInstance.GetHost ().GamePackage.ScriptAPIVersion < 2;

            Lua.RegisterFunction ( "TX.Component.Transform.GetPosition", this, type.GetMethod ( "TransformGetPosition" ) );
            Lua.RegisterFunction ( "TX.Component.Transform.SetPosition", this, type.GetMethod ( "TransformSetPosition" + strXYZSuffix ) );
            Lua.RegisterFunction ( "TX.Component.Transform.GetLocalPosition", this, type.GetMethod ( "TransformGetLocalPosition" ) );
            Lua.RegisterFunction ( "TX.Component.Transform.SetLocalPosition", this, type.GetMethod ( "TransformSetLocalPosition" + strXYZSuffix ) );
            Lua.RegisterFunction ( "TX.Component.Transform.GetEulerAngles", this, type.GetMethod ( "TransformGetEulerAngles" ) );
            Lua.RegisterFunction ( "TX.Component.Transform.SetEulerAngles", this, type.GetMethod ( "TransformSetEulerAngles" ) );
            Lua.RegisterFunction ( "TX.Component.Transform.GetLocalEulerAngles", this, type.GetMethod ( "TransformGetLocalEulerAngles" ) );
            Lua.RegisterFunction ( "TX.Component.Transform.SetLocalEulerAngles", this, type.GetMethod ( "TransformSetLocalEulerAngles" ) );
            Lua.RegisterFunction ( "TX.Component.Transform.GetOrientation", this, type.GetMethod ( "TransformGetOrientation" ) );
            Lua.RegisterFunction ( "TX.Component.Transform.SetOrientation", this, type.GetMethod ( "TransformSetOrientation" ) );
            Lua.RegisterFunction ( "TX.Component.Transform.GetLocalOrientation", this, type.GetMethod ( "TransformGetLocalOrientation" ) );
            Lua.RegisterFunction ( "TX.Component.Transform.SetLocalOrientation", this, type.GetMethod ( "TransformSetLocalOrientation" ) );
            Lua.RegisterFunction ( "TX.Component.Transform.GetLocalScale", this, type.GetMethod ( "TransformGetLocalScale" ) );
            // Unlike the position setters and movers, SetLocalScale is always the vector form,
            // whatever the version.
            Lua.RegisterFunction ( "TX.Component.Transform.SetLocalScale", this, type.GetMethod ( "TransformSetLocalScale" ) );
            Lua.RegisterFunction ( "TX.Component.Transform.Move", this, type.GetMethod ( "TransformMove" + strXYZSuffix ) );
            Lua.RegisterFunction ( "TX.Component.Transform.MoveOriented", this, type.GetMethod ( "TransformMoveOriented" + strXYZSuffix ) );
            Lua.RegisterFunction ( "TX.Component.Transform.MoveLocal", this, type.GetMethod ( "TransformMoveLocal" + strXYZSuffix ) );
            if ( bOnlyRegisterOldMethods )
            {
                Lua.RegisterFunction ( "TX.Component.Transform.Rotate", this, type.GetMethod ( "TransformRotateEulerAngles" + strXYZSuffix ) );
                Lua.RegisterFunction ( "TX.Component.Transform.RotateLocal", this, type.GetMethod ( "TransformRotateLocalEulerAngles" + strXYZSuffix ) );
            }
            else
            {
                Lua.RegisterFunction ( "TX.Component.Transform.RotateEulerAngles", this, type.GetMethod ( "TransformRotateEulerAngles" ) );
                Lua.RegisterFunction ( "TX.Component.Transform.RotateLocalEulerAngles", this, type.GetMethod ( "TransformRotateLocalEulerAngles" ) );
                Lua.RegisterFunction ( "TX.Component.Transform.Rotate", this, type.GetMethod ( "TransformRotate" ) );
                Lua.RegisterFunction ( "TX.Component.Transform.RotateLocal", this, type.GetMethod ( "TransformRotateLocal" ) );
            }
            // LookAt has one form for all versions.
            Lua.RegisterFunction ( "TX.Component.Transform.LookAt", this, type.GetMethod ( "TransformLookAt" ) );

            #endregion

            #region Camera

            Lua.DoString ( @"
                TX.Component.Camera = {}
                function TX.Component.Camera.new ( _, original, gameObject )
                    return Class.new ( TX.Component.Camera, { original = original, gameObject = gameObject } )
                end
            " );
            LuaComponentNews [ typeof ( CameraComponent ) ] = Lua.GetFunction ( "TX.Component.Camera.new" );

            Lua.RegisterFunction ( "TX.Component.Camera.SetProjectionMode", this, type.GetMethod ( "CameraSetProjectionMode" ) );
            Lua.RegisterFunction ( "TX.Component.Camera.GetProjectionMode", this, type.GetMethod ( "CameraGetProjectionMode" ) );
            Lua.RegisterFunction ( "TX.Component.Camera.SetFOV", this, type.GetMethod ( "CameraSetFOV" ) );
            Lua.RegisterFunction ( "TX.Component.Camera.GetFOV", this, type.GetMethod ( "CameraGetFOV" ) );
            Lua.RegisterFunction ( "TX.Component.Camera.SetOrthographicScale", this, type.GetMethod ( "CameraSetOrthographicScale" ) );
            Lua.RegisterFunction ( "TX.Component.Camera.GetOrthographicScale", this, type.GetMethod ( "CameraGetOrthographicScale" ) );
            Lua.RegisterFunction ( "TX.Component.Camera.SetRenderViewportPosition", this, type.GetMethod ( "CameraSetRenderViewportPosition" ) );
            Lua.RegisterFunction ( "TX.Component.Camera.GetRenderViewportPosition", this, type.GetMethod ( "CameraGetRenderViewportPosition" ) );
            Lua.RegisterFunction ( "TX.Component.Camera.SetRenderViewportSize", this, type.GetMethod ( "CameraSetRenderViewportSize" ) );
            Lua.RegisterFunction ( "TX.Component.Camera.GetRenderViewportSize", this, type.GetMethod ( "CameraGetRenderViewportSize" ) );
            Lua.RegisterFunction ( "TX.Component.Camera.CreateRay", this, type.GetMethod ( "CameraCreateRay" ) );

            // The values CameraSetProjectionMode takes and CameraGetProjectionMode returns.
            Lua.NewTable ( "ProjectionMode" );
            Lua [ "ProjectionMode.Perspective" ] = Camera.CameraProjectionMode.Perspective;
            Lua [ "ProjectionMode.Orthographic" ] = Camera.CameraProjectionMode.Orthographic;

            #endregion

            #region Model Renderer

            // Model renderer class; GetModel and GetAnimation return entries of LuaAssets rather
            // than new tables.
            Lua.DoString ( @"
                TX.Component.ModelRenderer = {}
                function TX.Component.ModelRenderer.new ( _, original, gameObject )
                    return Class.new ( TX.Component.ModelRenderer, { original = original, gameObject = gameObject } )
                end
            " );
            LuaComponentNews [ typeof ( ModelComponent ) ] = Lua.GetFunction ( "TX.Component.ModelRenderer.new" );

            Lua.RegisterFunction ( "TX.Component.ModelRenderer.GetModel", this, type.GetMethod ( "ModelRendererGetModel" ) );
            Lua.RegisterFunction ( "TX.Component.ModelRenderer.GetBlockTransform", this, type.GetMethod ( "ModelRendererGetBlockTransform" ) );
            Lua.RegisterFunction ( "TX.Component.ModelRenderer.SetModel", this, type.GetMethod ( "ModelRendererSetModel" ) );
            Lua.RegisterFunction ( "TX.Component.ModelRenderer.GetAnimation", this, type.GetMethod ( "ModelRendererGetAnimation" ) );
            Lua.RegisterFunction ( "TX.Component.ModelRenderer.SetAnimation", this, type.GetMethod ( "ModelRendererSetAnimation" ) );
            Lua.RegisterFunction ( "TX.Component.ModelRenderer.StartAnimationPlayback", this, type.GetMethod ( "ModelRendererStartAnimationPlayback" ) );
            Lua.RegisterFunction ( "TX.Component.ModelRenderer.StopAnimationPlayback", this, type.GetMethod ( "ModelRendererStopAnimationPlayback" ) );
            Lua.RegisterFunction ( "TX.Component.ModelRenderer.GetAnimationTime", this, type.GetMethod ( "ModelRendererGetAnimationTime" ) );
            Lua.RegisterFunction ( "TX.Component.ModelRenderer.SetAnimationTime", this, type.GetMethod ( "ModelRendererSetAnimationTime" ) );
            Lua.RegisterFunction ( "TX.Component.ModelRenderer.GetAnimationDuration", this, type.GetMethod ( "ModelRendererGetAnimationDuration" ) );
            Lua.RegisterFunction ( "TX.Component.ModelRenderer.IsAnimationPlaying", this, type.GetMethod ( "ModelRendererIsAnimationPlaying" ) );
            Lua.RegisterFunction ( "TX.Component.ModelRenderer.GetOpacity", this, type.GetMethod ( "ModelRendererGetOpacity" ) );
            Lua.RegisterFunction ( "TX.Component.ModelRenderer.SetOpacity", this, type.GetMethod ( "ModelRendererSetOpacity" ) );

            #endregion

            #region Map Renderer

            // Map renderer class; GetMap and GetTileSet also return entries of LuaAssets.
            Lua.DoString ( @"
                TX.Component.MapRenderer = {}
                function TX.Component.MapRenderer.new ( _, original, gameObject )
                    return Class.new ( TX.Component.MapRenderer, { original = original, gameObject = gameObject } )
                end
            " );
            LuaComponentNews [ typeof ( MapComponent ) ] = Lua.GetFunction ( "TX.Component.MapRenderer.new" );

            Lua.RegisterFunction ( "TX.Component.MapRenderer.GetMap", this, type.GetMethod ( "MapRendererGetMap" ) );
            Lua.RegisterFunction ( "TX.Component.MapRenderer.SetMap", this, type.GetMethod ( "MapRendererSetMap" ) );
            Lua.RegisterFunction ( "TX.Component.MapRenderer.GetTileSet", this, type.GetMethod ( "MapRendererGetTileSet" ) );
            Lua.RegisterFunction ( "TX.Component.MapRenderer.SetTileSet", this, type.GetMethod ( "MapRendererSetTileSet" ) );
            Lua.RegisterFunction ( "TX.Component.MapRenderer.GetOpacity", this, type.GetMethod ( "MapRendererGetOpacity" ) );
            Lua.RegisterFunction ( "TX.Component.MapRenderer.SetOpacity", this, type.GetMethod ( "MapRendererSetOpacity" ) );

            #endregion

            #region Text Renderer

            Lua.DoString ( @"
                TX.Component.TextRenderer = {}
                function TX.Component.TextRenderer.new ( _, original, gameObject )
                    return Class.new ( TX.Component.TextRenderer, { original = original, gameObject = gameObject } )
                end
            " );
            LuaComponentNews [ typeof ( TextComponent ) ] = Lua.GetFunction ( "TX.Component.TextRenderer.new" );

            Lua.RegisterFunction ( "TX.Component.TextRenderer.GetFont", this, type.GetMethod ( "TextRendererGetFont" ) );
            Lua.RegisterFunction ( "TX.Component.TextRenderer.SetFont", this, type.GetMethod ( "TextRendererSetFont" ) );
            Lua.RegisterFunction ( "TX.Component.TextRenderer.GetText", this, type.GetMethod ( "TextRendererGetText" ) );
            Lua.RegisterFunction ( "TX.Component.TextRenderer.SetText", this, type.GetMethod ( "TextRendererSetText" ) );
            Lua.RegisterFunction ( "TX.Component.TextRenderer.GetAlignment", this, type.GetMethod ( "TextRendererGetAlignment" ) );
            Lua.RegisterFunction ( "TX.Component.TextRenderer.SetAlignment", this, type.GetMethod ( "TextRendererSetAlignment" ) );
            Lua.RegisterFunction ( "TX.Component.TextRenderer.GetOpacity", this, type.GetMethod ( "TextRendererGetOpacity" ) );
            Lua.RegisterFunction ( "TX.Component.TextRenderer.SetOpacity", this, type.GetMethod ( "TextRendererSetOpacity" ) );
            // The Lua name GetLargestTextWidth calls TextRendererGetTextWidth.
            Lua.RegisterFunction ( "TX.Component.TextRenderer.GetLargestTextWidth", this, type.GetMethod ( "TextRendererGetTextWidth" ) );

            // The Lua name Centered holds TextAlignment.Center.
            Lua.NewTable ( "Alignment" );
            Lua [ "Alignment.Left" ] = TextAlignment.Left;
            Lua [ "Alignment.Centered" ] = TextAlignment.Center;
            Lua [ "Alignment.Right" ] = TextAlignment.Right;

            #endregion

            #region Script

            // Scripted behaviors are not built with Class.new; their new hands original,
            // gameObject and script on to LuaScriptBehavior.new.
            Lua.DoString ( @"
                TX.Component.Script = {}
                function TX.Component.Script.new ( _, original, gameObject, script )
                    return LuaScriptBehavior.new ( original, gameObject, script )
                end
            " );
            // Keyed by ScriptComponent2, the type that GameObjectCreateScriptedBehavior creates.
            LuaComponentNews [ typeof ( ScriptComponent2 ) ] = Lua.GetFunction ( "TX.Component.Script.new" );

            #endregion
            
            #region Physics

            Lua.DoString ( @"
                TX.Component.Physics = {}
                function TX.Component.Physics.new ( _, original, gameObject )
                    return Class.new ( TX.Component.Physics, { original = original, gameObject = gameObject } )
                end
            " );
            LuaComponentNews [ typeof ( PhysicsComponent ) ] = Lua.GetFunction ( "TX.Component.Physics.new" );

            Lua.RegisterFunction ( "TX.Component.Physics.SetBodyType", this, type.GetMethod ( "PhysicsSetBodyType" ) );

            // Values for SetBodyType.
            Lua.NewTable ( "BodyType" );
            Lua [ "BodyType.Dynamic" ] = CraftStudioCommon.ProjectData.Components.Physics.RigidBodyType.Dynamic;
            Lua [ "BodyType.Static" ] = CraftStudioCommon.ProjectData.Components.Physics.RigidBodyType.Static;
            Lua [ "BodyType.Kinematic" ] = CraftStudioCommon.ProjectData.Components.Physics.RigidBodyType.Kinematic;

            Lua.RegisterFunction ( "TX.Component.Physics.FreezePosition", this, type.GetMethod ( "PhysicsSetFreezePosition" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.FreezeRotation", this, type.GetMethod ( "PhysicsSetFreezeRotation" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.SetMass", this, type.GetMethod ( "PhysicsSetMass" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.SetupAsBox", this, type.GetMethod ( "PhysicsSetupAsBox" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.SetupAsSphere", this, type.GetMethod ( "PhysicsSetupAsSphere" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.SetupAsCapsule", this, type.GetMethod ( "PhysicsSetupAsCapsule" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.SetupAsMap", this, type.GetMethod ( "PhysicsSetupAsMap" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.ApplyForce", this, type.GetMethod ( "PhysicsApplyForce" ) );
            // AddForce is a second Lua name for PhysicsApplyForce.
            Lua.RegisterFunction ( "TX.Component.Physics.AddForce", this, type.GetMethod ( "PhysicsApplyForce" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.ApplyImpulse", this, type.GetMethod ( "PhysicsApplyImpulse" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.ApplyTorque", this, type.GetMethod ( "PhysicsApplyTorque" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.ApplyTorqueImpulse", this, type.GetMethod ( "PhysicsApplyTorqueImpulse" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.GetLinearVelocity", this, type.GetMethod ( "PhysicsGetLinearVelocity" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.SetLinearVelocity", this, type.GetMethod ( "PhysicsSetLinearVelocity" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.GetAngularVelocity", this, type.GetMethod ( "PhysicsGetAngularVelocity" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.SetAngularVelocity", this, type.GetMethod ( "PhysicsSetAngularVelocity" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.WarpPosition", this, type.GetMethod ( "PhysicsWarpPosition" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.Teleport", this, type.GetMethod ( "PhysicsTeleport" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.OffsetPosition", this, type.GetMethod ( "PhysicsOffsetPosition" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.OffsetPositionOriented", this, type.GetMethod ( "PhysicsOffsetPositionOriented" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.WarpEulerAngles", this, type.GetMethod ( "PhysicsWarpEulerAngles" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.WarpOrientation", this, type.GetMethod ( "PhysicsWarpOrientation" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.OffsetEulerAngles", this, type.GetMethod ( "PhysicsOffsetEulerAngles" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.OffsetOrientation", this, type.GetMethod ( "PhysicsOffsetOrientation" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.SetFriction", this, type.GetMethod ( "PhysicsSetFriction" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.GetFriction", this, type.GetMethod ( "PhysicsGetFriction" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.SetAnisotropicFriction", this, type.GetMethod ( "PhysicsSetAnisotropicFriction" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.GetAnisotropicFriction", this, type.GetMethod ( "PhysicsGetAnisotropicFriction" ) );
            Lua.RegisterFunction ( "TX.Component.Physics.CreateHingeJoint", this, type.GetMethod ( "PhysicsCreateHingeJoint" ) );

            #endregion

            #region Network Sync Component

            // NetworkSync class; its methods register an object for network messages and send
            // messages to it.
            Lua.DoString ( @"
                TX.Component.NetworkSync = {}
                function TX.Component.NetworkSync.new ( _, original, gameObject )
                    return Class.new ( TX.Component.NetworkSync, { original = original, gameObject = gameObject } )
                end
            " );
            LuaComponentNews [ typeof ( NetworkSyncComponent ) ] = Lua.GetFunction ( "TX.Component.NetworkSync.new" );

            Lua.RegisterFunction ( "TX.Component.NetworkSync.Setup", this, type.GetMethod ( "NetworkSyncSetup" ) );
            Lua.RegisterFunction ( "TX.Component.NetworkSync.SendMessageToPlayers", this, type.GetMethod ( "NetworkSyncSendMessageToPlayers" ) );
            Lua.RegisterFunction ( "TX.Component.NetworkSync.SendMessageToServer", this, type.GetMethod ( "NetworkSyncSendMessageToServer" ) );
            
            #endregion
        }

        /// <summary>
        /// Wraps a GameObject in a new Lua TX.GameObject table; null fills the ignored first
        /// parameter of new.
        /// </summary>
        internal LuaTable SetupLuaGameObject ( GameObject _obj )
        {
            return mLuaGameObjectNew.Call ( null, _obj ) [ 0 ] as LuaTable;
        }

        internal LuaTable SetupLuaComponent ( ScriptComponent _component )
        {
            Type type = _component.GetType ();
            // The constructor is picked by the component's exact runtime type and gets the owner's
            // Lua object, so the table's gameObject field points to it.
            return LuaComponentNews [ type ].Call ( null, _component, _component.GetGameObject ().GetLuaObject () ) [ 0 ] as LuaTable;
        }

        /// <summary>
        /// Lua numbers arrive as long when they are whole and as double otherwise, so each field is
        /// unboxed as one of those before it is narrowed to float; a missing field or a value that
        /// is not a number throws. The table handle is released here.
        /// </summary>
        internal Vector3 UnpackLuaVector3 ( LuaTable _vLua )
        {
            Vector3 res = new Vector3 ( UnpackLuaNumber ( _vLua [ "x" ] ), UnpackLuaNumber ( _vLua [ "y" ] ), UnpackLuaNumber ( _vLua [ "z" ] ) );
            _vLua.Dispose ();
            return res;
        }

        /// <summary>
        /// Builds a Lua Vector3 through the cached Vector3.New; the caller owns the returned
        /// handle.
        /// </summary>
        internal LuaTable CreateLuaVector3 ( Vector3 _v )
        {
            return (LuaTable) mLuaVector3New.Call ( null, _v.X, _v.Y, _v.Z ) [ 0 ];
        }

        internal Quaternion UnpackLuaQuaternion ( LuaTable _qLua )
        {
            // Same unpacking as UnpackLuaVector3 with a fourth field w; the table handle is
            // released afterwards.
            Quaternion res = new Quaternion ( UnpackLuaNumber ( _qLua [ "x" ] ), UnpackLuaNumber ( _qLua [ "y" ] ), UnpackLuaNumber ( _qLua [ "z" ] ), UnpackLuaNumber ( _qLua [ "w" ] ) );
            _qLua.Dispose ();
            return res;
        }

        static float UnpackLuaNumber ( object _value )
        {
            // A whole Lua number such as 3 arrives as long and becomes 3f; 2.5 arrives as double
            // and becomes 2.5f. Any other value fails the cast to double and throws.
            return _value is long ? (long) _value : (float) (double) _value;
        }

        internal LuaTable CreateLuaQuaternion ( Quaternion _q )
        {
            // Passes X, Y, Z and W to the cached Quaternion.New.
            return (LuaTable) mLuaQuaternionNew.Call ( null, _q.X, _q.Y, _q.Z, _q.W ) [ 0 ];
        }
        
        internal LuaTable CreateLuaRay ( Ray _r )
        {
            // The two vectors are built first and passed to Ray.New; their C# handles are released
            // once Ray.New has returned.
            LuaTable posLua = CreateLuaVector3 ( _r.Position );
            LuaTable dirLua = CreateLuaVector3 ( _r.Direction );
            LuaTable res = (LuaTable) mLuaRayNew.Call ( null, posLua, dirLua ) [ 0 ];
            posLua.Dispose ();
            dirLua.Dispose ();
            return res;
        }

        #region Scene API

        /// <summary>
        /// Only records the request in SceneIdToLoad; the scene itself is not loaded here.
        /// </summary>
        public void LoadScene ( LuaTable _sceneToLoad )
        {
            Scene sceneToLoad = (Scene) _sceneToLoad [ "original" ];
            _sceneToLoad.Dispose ();
            SceneIdToLoad = sceneToLoad.Id;
        }

        /// <summary>
        /// Copies every node of a scene asset into the running scene under an optional parent,
        /// giving each copy a fresh node id and cloned components. Returns the copy's Lua object
        /// when the scene has one root, otherwise nil.
        /// </summary>
        public LuaTable AppendScene ( LuaTable _sceneToInstantiate, LuaTable _parentGameObject = null )
        {
            Scene sceneToInstantiate = (Scene) _sceneToInstantiate [ "original" ];
            _sceneToInstantiate.Dispose ();

            // ushort.MaxValue is the parent id of a root node, as GameObjectGetParent and
            // GameObjectSetParent also treat it.
            ushort iParentId = ushort.MaxValue;
            if ( _parentGameObject != null )
            {
                iParentId = ( (GameObject) _parentGameObject [ "original" ] ).NodeId;
                _parentGameObject.Dispose ();
            }

            Dictionary<ushort, ushort> aNewNodeParentIdByOldNodeId = new Dictionary<ushort, ushort> ();
            // Nodes that were roots in the scene have parent id ushort.MaxValue; mapping that id to
            // iParentId puts them under the given parent, or keeps them at root level when no
            // parent was given.
            aNewNodeParentIdByOldNodeId [ ushort.MaxValue ] = iParentId;

            List<GameObject> aNewNodes = new List<GameObject> ();

            // Each scene node looks up its parent's new id in the map, so the walk must reach a
            // parent before its children; otherwise the indexer throws KeyNotFoundException.
            sceneToInstantiate.NodeTree.Walk (
                    delegate ( SceneNode _node )
                    {
                        GameObject newNode = new GameObject ( GameInstance, GameInstance.GetSceneTree ().GenerateNextNodeId (), aNewNodeParentIdByOldNodeId [ _node.ParentNodeId ], _node.Name );
                        // Recorded so this node's children find their new parent id.
                        aNewNodeParentIdByOldNodeId [ _node.NodeId ] = newNode.NodeId;
                        aNewNodes.Add ( newNode );
                        // Added to the scene tree at once, before any of its components is awoken.
                        GameInstance.GetSceneTree ().AddNode ( newNode );

                        foreach ( CraftStudioCommon.ProjectData.Components.Component component in _node.AllComponents )
                        {
                            // Each component's data is cloned and given to the runtime type that
                            // componentTypeMap names for it, as CreateComponent builds one.
                            Type loadedComponentType = ScriptComponent.componentTypeMap [ component.GetType () ];
                            // The runtime type must have a constructor taking the game object and
                            // the component's data type; each copy gets a clone of the scene's
                            // component data rather than the scene's own object.
                            ScriptComponent newComponent = (ScriptComponent) loadedComponentType.GetConstructor ( new Type [ 2 ] { typeof ( GameObject ), component.GetType () } ).Invoke ( new object [ 2 ] { newNode, component.Clone () } );
                            newNode.AddComponent ( newComponent );
                            // Queued so the game starts the component later.
                            GameInstance.QueueForStart ( newComponent );
                        }
                    }
            );

            // Components are awoken only after the whole copy is in the scene tree, so an Awake
            // can reach any other copied node.
            foreach ( GameObject obj in aNewNodes )
            {
                obj.AwakeComponents ();
            }
            
            // aNewNodes[0] is the first node created, which is the single root when there is one;
            // with several roots there is no single object to return.
            if ( sceneToInstantiate.NodeTree.RootNodes.Count == 1 )
                return aNewNodes [ 0 ].GetLuaObject ();

            return null;
        }

        /// <summary>
        /// Like AppendScene, but first creates a game object named _strName with a default
        /// Transform and puts every root of the scene under it; that object is returned whatever
        /// the number of roots.
        /// </summary>
        public LuaTable Instantiate ( string _strName, LuaTable _sceneToInstantiate, LuaTable _parentGameObject = null )
        {
            Scene sceneToInstantiate = (Scene) _sceneToInstantiate [ "original" ];
            _sceneToInstantiate.Dispose ();

            ushort iParentId = ushort.MaxValue;
            if ( _parentGameObject != null )
            {
                iParentId = ( (GameObject) _parentGameObject [ "original" ] ).NodeId;
                _parentGameObject.Dispose ();
            }

            // The wrapper takes the given parent, or root level when none was given.
            GameObject rootNodeInstance = new GameObject ( GameInstance, GameInstance.GetSceneTree ().GenerateNextNodeId (), iParentId, _strName );
            rootNodeInstance.AddComponent ( new TransformComponent ( rootNodeInstance, new CraftStudioCommon.ProjectData.Components.Transform () ) );
            GameInstance.GetSceneTree ().AddNode ( rootNodeInstance );

            Dictionary<ushort, ushort> aNewNodeParentIdByOldNodeId = new Dictionary<ushort, ushort> ();
            // The scene's root nodes, whose parent id is ushort.MaxValue, get the new wrapper object as
            // their parent.
            aNewNodeParentIdByOldNodeId [ ushort.MaxValue ] = rootNodeInstance.NodeId;

            List<GameObject> aNewNodes = new List<GameObject> ();
            // Listed first so its Transform is awoken with the rest.
            aNewNodes.Add ( rootNodeInstance );

            sceneToInstantiate.NodeTree.Walk (
                    delegate ( SceneNode _node )
                    {
                        GameObject newNode = new GameObject ( GameInstance, GameInstance.GetSceneTree ().GenerateNextNodeId (), aNewNodeParentIdByOldNodeId [ _node.ParentNodeId ], _node.Name );
                        aNewNodeParentIdByOldNodeId [ _node.NodeId ] = newNode.NodeId;
                        aNewNodes.Add ( newNode );
                        GameInstance.GetSceneTree ().AddNode ( newNode );

                        foreach ( CraftStudioCommon.ProjectData.Components.Component component in _node.AllComponents )
                        {
                            // Each component's data is cloned and given to the runtime type that
                            // componentTypeMap names for it, as CreateComponent builds one.
                            Type loadedComponentType = ScriptComponent.componentTypeMap [ component.GetType () ];
                            ScriptComponent newComponent = (ScriptComponent) loadedComponentType.GetConstructor ( new Type [ 2 ] { typeof ( GameObject ), component.GetType () } ).Invoke ( new object [ 2 ] { newNode, component.Clone () } );
                            newNode.AddComponent ( newComponent );
                            GameInstance.QueueForStart ( newComponent );
                        }
                    }
            );

            foreach ( GameObject node in aNewNodes )
            {
                node.AwakeComponents ();
            }

            return rootNodeInstance.GetLuaObject ();
        }

        /// <summary>
        /// What gets destroyed depends on the type behind original. A game object is queued
        /// for deletion, a component for removal, and an asset is dropped from LuaAssets.
        /// Transforms cannot be destroyed, and neither can package assets. Only assets created at
        /// runtime can be dropped, such as maps from MapLoadFromPackage, which get a fresh id
        /// outside the package. A table with any other original is only released.
        /// </summary>
        public void Destroy ( LuaTable _obj )
        {
            // A nil argument throws ContentException.
            if ( _obj == null )
                throw new ContentException ( "Given object should not be null." );

            // The type behind original is tried as GameObject, then ScriptComponent, then Asset;
            // the first match decides what happens.
            GameObject go = _obj [ "original" ] as GameObject;
            if ( go != null )
            {
                GameInstance.QueueForDeletion ( go );
            }
            else
            {
                ScriptComponent comp = _obj [ "original" ] as ScriptComponent;
                if ( comp != null )
                {
                    // Removing a Transform is refused with ContentException.
                    if ( comp is TransformComponent )
                        throw new ContentException ( "Components of type Transform cannot be destroyed." );
                    GameInstance.QueueForRemoval ( comp );
                }
                else
                {
                    Asset asset = _obj [ "original" ] as Asset;
                    if ( asset != null )
                    {
                        // An id present in the package's asset list is refused; only ids outside
                        // it can be dropped.
                        if ( GameInstance.GetHost ().GamePackage.Assets.ContainsKey ( asset.Id ) )
                            throw new ContentException ( "Asset is in package and cannot be destroyed." );
                        LuaAssets.Remove ( asset.Id );
                    }
                }
            }

            // Reached only when no branch threw.
            _obj.Dispose ();
        }

        /// <summary>
        /// Builds a new object with a default Transform, under the given parent or at root level,
        /// and returns its Lua object.
        /// </summary>
        public LuaTable CreateGameObject ( string _strName, LuaTable _parentGameObject = null )
        {
            ushort parentId = ushort.MaxValue;
            if ( _parentGameObject != null )
            {
                parentId = ( (GameObject) _parentGameObject [ "original" ] ).NodeId;
                _parentGameObject.Dispose ();
            }

            GameObject gameObject = new GameObject ( GameInstance, GameInstance.GetSceneTree ().GenerateNextNodeId (), parentId, _strName );
            TransformComponent comp = new TransformComponent ( gameObject, new CraftStudioCommon.ProjectData.Components.Transform () );
            gameObject.AddComponent ( comp );
            // The Transform is queued for start before the object joins the scene tree, and
            // AwakeComponents runs only after AddNode.
            GameInstance.QueueForStart ( comp );
            GameInstance.GetSceneTree ().AddNode ( gameObject );
            gameObject.AwakeComponents ();
            return gameObject.GetLuaObject ();
        }

        public LuaTable FindGameObject ( string _strName )
        {
            // Returns the first node whose name matches exactly, in the enumeration order of
            // NodesById; with several objects of one name, that order decides which is returned.
            GameObject goFound = GameInstance.GetSceneTree ().NodesById.Values.FirstOrDefault ( node => node.Name == _strName );
            if ( goFound != null )
                return goFound.GetLuaObject ();

            return null;
        }

        /// <summary>
        /// First throws when no asset has that name, and that is turned into nil. The name must
        /// match the fully qualified name exactly; a non-empty type name must also match the
        /// asset's class name, such as Map.
        /// </summary>
        public LuaTable FindAsset ( string _strAssetFQName, string _strAssetTypeName = "" )
        {
            KeyValuePair<ushort, string> assetIdAndName;
            try
            {
                // Type names are compared with the asset's class name, for example Map or Sound;
                // an empty type name matches any asset.
                assetIdAndName = GameInstance.GetHost ().GamePackage.AssetFQNames.First ( x => x.Value == _strAssetFQName && ( _strAssetTypeName == "" || GameInstance.GetHost ().GamePackage.Assets [ x.Key ].GetType ().Name == _strAssetTypeName ) );
            }
            catch
            {
                return null;
            }

            // The same table is returned on every call for that asset.
            return LuaAssets [ assetIdAndName.Key ];
        }

        #endregion

        #region Application API

        /// <summary>
        /// Asks the host to exit.
        /// </summary>
        public void Exit ()
        {
            GameInstance.GetHost ().Exit ();
        }

        #endregion

        #region Ray Tests

        /// <summary>
        /// Tests a world-space ray against one model renderer. The ray is moved into the renderer
        /// object's local space by the inverse of its world matrix, so the model is tested in its
        /// own coordinates; on a hit the distance is returned and the normal goes out as a Lua
        /// Vector3.
        /// </summary>
        public float? RayIntersectsModelRenderer ( LuaTable _luaRay, LuaTable _luaModelRenderer, out LuaTable _vLuaNormal )
        {
            // position and direction are Lua Vector3 tables inside the ray; each handle is
            // released by UnpackLuaVector3.
            Vector3 position = UnpackLuaVector3 ( (LuaTable) _luaRay [ "position" ] );
            Vector3 direction = UnpackLuaVector3 ( (LuaTable) _luaRay [ "direction" ] );
            _luaRay.Dispose ();

            ModelComponent modelRenderer = (ModelComponent) _luaModelRenderer [ "original" ];
            _luaModelRenderer.Dispose ();

            // The world matrix comes from the owner's primary component.
            Matrix compInverseGlobalMatrix = Matrix.Invert ( modelRenderer.GetGameObject ().GetPrimaryComponent ().GetWorldMatrix () );
            // The origin is transformed as a point, with translation, and the direction with
            // TransformNormal, which leaves translation out.
            Ray ray = new Ray (
                Vector3.Transform ( position, compInverseGlobalMatrix ),
                Vector3.TransformNormal ( direction, compInverseGlobalMatrix )
            );

            float fDistance;
            Vector3 normal;
            // Distance and normal are returned as the hit test gives them for the local-space ray;
            // the normal is not transformed back to world space.
            if ( modelRenderer.Renderer.RayHitTest ( ray, out fDistance, out normal ) )
            {
                _vLuaNormal = CreateLuaVector3 ( normal );
                return fDistance;
            }
            // A miss gives nil for both results.
            _vLuaNormal = null;
            return null;
        }

        /// <summary>
        /// Map version of the ray test: on a hit it also returns the hit block position and the
        /// adjacent block position the map renderer reports, both as plain x, y, z tables.
        /// </summary>
        public float? RayIntersectsMapRenderer ( LuaTable _luaRay, LuaTable _luaMapRenderer, out LuaTable _vLuaNormal, out LuaTable _vHitBlockLocation, out LuaTable _vAdjacentBlockLocation )
        {
            Vector3 position = UnpackLuaVector3 ( (LuaTable) _luaRay [ "position" ] );
            Vector3 direction = UnpackLuaVector3 ( (LuaTable) _luaRay [ "direction" ] );
            _luaRay.Dispose ();

            MapComponent mapRenderer = (MapComponent) _luaMapRenderer [ "original" ];
            _luaMapRenderer.Dispose ();

            // Initialized because RayIntersects takes these by ref.
            float fDistance = 0;
            Vector3 normal = Vector3.Zero;
            Matrix compInverseGlobalMatrix = Matrix.Invert ( mapRenderer.GetGameObject ().GetPrimaryComponent ().GetWorldMatrix () );
            Ray ray = new Ray (
                Vector3.Transform ( position, compInverseGlobalMatrix ),
                Vector3.TransformNormal ( direction, compInverseGlobalMatrix )
            );
            IntVector3 hitBlockPosition = default ( IntVector3 ), adjacentBlockPosition = default ( IntVector3 );
            if ( mapRenderer.GetMapRenderer ().RayIntersects ( ray, ref hitBlockPosition, ref adjacentBlockPosition, ref fDistance, ref normal ) )
            {
                _vLuaNormal = CreateLuaVector3 ( normal );

                // Shifted by Map.InitialBlockPosition so scripts get the same coordinates that
                // MapGetBlockIDAt and MapSetBlockAt take; those methods add the offset back.
                hitBlockPosition -= Map.InitialBlockPosition;
                adjacentBlockPosition -= Map.InitialBlockPosition;
                // Plain tables with integer fields, not Lua Vector3 instances.
                _vHitBlockLocation = NewTable ();
                _vHitBlockLocation [ "x" ] = hitBlockPosition.X;
                _vHitBlockLocation [ "y" ] = hitBlockPosition.Y;
                _vHitBlockLocation [ "z" ] = hitBlockPosition.Z;
                _vAdjacentBlockLocation = NewTable ();
                _vAdjacentBlockLocation [ "x" ] = adjacentBlockPosition.X;
                _vAdjacentBlockLocation [ "y" ] = adjacentBlockPosition.Y;
                _vAdjacentBlockLocation [ "z" ] = adjacentBlockPosition.Z;

                return fDistance;
            }
            else
            {
                // A miss gives nil for all four results.
                _vLuaNormal = null;
                _vHitBlockLocation = null;
                _vAdjacentBlockLocation = null;

                return null;
            }
        }

        /// <summary>
        /// Same local-space test as RayIntersectsModelRenderer, against a text renderer.
        /// </summary>
        public float? RayIntersectsTextRenderer ( LuaTable _luaRay, LuaTable _luaTextRenderer, out LuaTable _vLuaNormal )
        {
            Vector3 position = UnpackLuaVector3 ( (LuaTable) _luaRay [ "position" ] );
            Vector3 direction = UnpackLuaVector3 ( (LuaTable) _luaRay [ "direction" ] );
            _luaRay.Dispose ();

            TextComponent textRenderer = (TextComponent) _luaTextRenderer [ "original" ];
            _luaTextRenderer.Dispose ();

            Matrix compInverseGlobalMatrix = Matrix.Invert ( textRenderer.GetGameObject ().GetPrimaryComponent ().GetWorldMatrix () );
            Ray ray = new Ray (
                Vector3.Transform ( position, compInverseGlobalMatrix ),
                Vector3.TransformNormal ( direction, compInverseGlobalMatrix )
            );

            float fDistance;
            Vector3 normal;
            if ( textRenderer.GetTextRenderer ().RayHitTest ( ray, out fDistance, out normal ) )
            {
                _vLuaNormal = CreateLuaVector3 ( normal );
                return fDistance;
            }
            _vLuaNormal = null;
            return null;
        }

        #endregion

        #region Screen API

        /// <summary>
        /// Graphics device manager changes take effect only once ApplyChanges is called.
        /// </summary>
        public void ScreenSetFullScreen ( bool _bFull )
        {
            GameInstance.GetHost ().Graphics.IsFullScreen = _bFull;
            GameInstance.GetHost ().Graphics.ApplyChanges ();
        }

        /// <summary>
        /// Reads the current back buffer size, so after ScreenSetSize it reports the applied size.
        /// </summary>
        public LuaTable ScreenGetSize ()
        {
            LuaTable res = NewTable ();
            res [ "x" ] = GameInstance.GetHost ().GraphicsDevice.PresentationParameters.BackBufferWidth;
            res [ "y" ] = GameInstance.GetHost ().GraphicsDevice.PresentationParameters.BackBufferHeight;
            return res;
        }

        /// <summary>
        /// Sets the preferred back buffer size and applies it at once.
        /// </summary>
        public void ScreenSetSize ( int _iX, int _iY )
        {
            GameInstance.GetHost ().Graphics.PreferredBackBufferWidth = _iX;
            GameInstance.GetHost ().Graphics.PreferredBackBufferHeight = _iY;
            GameInstance.GetHost ().Graphics.ApplyChanges ();
        }

        /// <summary>
        /// Lets the player resize the window, or stops it.
        /// </summary>
        public void ScreenSetResizable ( bool _bResizable )
        {
            GameInstance.GetHost ().Window.AllowUserResizing = _bResizable;
        }

        #endregion

        #region Input API

        /// <summary>
        /// Looks the axis up by name in the control manager's states; an unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        public float InputGetAxis ( string _strAxisName )
        {
            return GameInstance.GetControlManager ().GetAxisStates () [ _strAxisName ].AxisValue;
        }

        /// <summary>
        /// Same lookup for buttons; IsDown, IsPressed and IsReleased come straight from the control
        /// manager's button state, and an unknown name throws.
        /// </summary>
        public bool InputIsButtonDown ( string _strButtonName )
        {
            return GameInstance.GetControlManager ().GetButtonStates () [ _strButtonName ].IsDown;
        }

        public bool InputWasButtonJustPressed ( string _strButtonName )
        {
            return GameInstance.GetControlManager ().GetButtonStates () [ _strButtonName ].IsPressed;
        }

        public bool InputWasButtonJustReleased ( string _strButtonName )
        {
            return GameInstance.GetControlManager ().GetButtonStates () [ _strButtonName ].IsReleased;
        }

        /// <summary>
        /// While the mouse is captured the call does nothing, so a locked mouse keeps its
        /// visibility.
        /// </summary>
        public void InputSetMouseVisible ( bool _bVisible )
        {
            if ( !GameInstance.GetHost ().InputMgr.IsMouseCaptured )
                GameInstance.GetHost ().IsMouseVisible = _bVisible;
        }

        /// <summary>
        /// Captures the mouse only when it is not already captured, so a second call does nothing.
        /// </summary>
        public void InputLockMouse ()
        {
            if ( !GameInstance.GetHost ().InputMgr.IsMouseCaptured )
                GameInstance.GetHost ().InputMgr.CaptureMouse ();
        }

        /// <summary>
        /// Releases only a captured mouse.
        /// </summary>
        public void InputUnlockMouse ()
        {
            if ( GameInstance.GetHost ().InputMgr.IsMouseCaptured )
                GameInstance.GetHost ().InputMgr.ReleaseMouse ();
        }

        /// <summary>
        /// Current mouse coordinates as read by the input manager, in a plain table.
        /// </summary>
        public LuaTable InputGetMousePosition ()
        {
            LuaTable vResult = NewTable ();
            vResult [ "x" ] = GameInstance.GetHost ().InputMgr.MouseState.X;
            vResult [ "y" ] = GameInstance.GetHost ().InputMgr.MouseState.Y;
            return vResult;
        }

        /// <summary>
        /// Difference between the current and previous mouse states: a previous X of 100 and a
        /// current X of 130 give x = 30.
        /// </summary>
        public LuaTable InputGetMouseDelta ()
        {
            LuaTable vResult = NewTable ();
            vResult [ "x" ] = GameInstance.GetHost ().InputMgr.MouseState.X - GameInstance.GetHost ().InputMgr.PreviousMouseState.X;
            vResult [ "y" ] = GameInstance.GetHost ().InputMgr.MouseState.Y - GameInstance.GetHost ().InputMgr.PreviousMouseState.Y;
            return vResult;
        }

        /// <summary>
        /// Replaces the callback Update calls for typed characters, disposing the previous one
        /// first.
        /// </summary>
        public void InputOnTextEntered ( LuaFunction _callback )
        {
            if ( mInputTextEnteredCallback != null )
                mInputTextEnteredCallback.Dispose ();

            mInputTextEnteredCallback = _callback;
        }

        #endregion

        #region Options API

        /// <summary>
        /// The names of XNA's keys, as a Lua array; SetupAPI fills TX.Key from them.
        /// </summary>
        public LuaTable OptionsGetKeyNames ()
        {
            // Indices start at 1 to form a Lua sequence.
            LuaTable names = NewTable ();
            int idx = 1;
            // Keys.Space, for example, contributes the name Space.
            foreach ( string strKeyName in Enum.GetNames ( typeof ( Microsoft.Xna.Framework.Input.Keys ) ) )
            {
                names [ idx ] = strKeyName;
                ++idx;
            }

            return names;
        }

        public Microsoft.Xna.Framework.Input.Keys OptionsGetKey ( string _strKeyName )
        {
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            // not a key.
            return (Microsoft.Xna.Framework.Input.Keys) Enum.Parse ( typeof ( Microsoft.Xna.Framework.Input.Keys ), _strKeyName );
        }

        /// <summary>
        /// The names of the package's axis controls, as a Lua array; SetupAPI fills TX.Axes from
        /// them.
        /// </summary>
        public LuaTable OptionsGetAxisNames ()
        {
            LuaTable names = NewTable ();
            int idx = 1;
            foreach ( KeyValuePair<string, GameControl> entry in GameInstance.GetHost ().GamePackage.Controls )
            {
                // Controls of other types are left out.
                if ( entry.Value.Type == GameControl.ControlType.Axis )
                {
                    names [ idx ] = entry.Key;
                    ++idx;
                }
            }

            return names;
        }

        /// <summary>
        /// The name of the package's axis control of that name: what TX.GetAxis takes.
        /// </summary>
        public string OptionsGetAxis ( string _strAxisName )
        {
            // An unknown name throws KeyNotFoundException.
            return GameInstance.GetHost ().GamePackage.Controls [ _strAxisName ].Name;
        }

        #endregion

        #region Audio API

        public void AudioSetMasterVolume ( float _fVolume )
        {
            // SoundEffect.MasterVolume is static, so it scales every sound effect played, not one
            // sound.
            SoundEffect.MasterVolume = _fVolume;
        }

        public float AudioGetMasterVolume ()
        {
            return SoundEffect.MasterVolume;
        }

        #endregion

        #region Network API

        /// <summary>
        /// Stops the current server; NetworkServerStart and NetworkServerStop both go through here.
        /// </summary>
        private void ResetServer ()
        {
            GameInstance.StopServer ();
        }

        /// <summary>
        /// Drops the pending connected callback and stops the client; the disconnected and latency
        /// callbacks stay registered.
        /// </summary>
        private void ResetClient ()
        {
            if ( mNetworkConnectedCallback != null )
            {
                mNetworkConnectedCallback.Dispose ();
                mNetworkConnectedCallback = null;
            }

            GameInstance.StopClient ();
        }

        /// <summary>
        /// Stops any running server first, then starts a new one on the given port.
        /// </summary>
        public void NetworkServerStart ( int _iPort = 4233 )
        {
            ResetServer ();

            NetPeerConfiguration config = new NetPeerConfiguration ( RuntimeAppIdentifier );
            config.Port = _iPort;
            // Int32.MaxValue puts no practical cap on the number of connections.
            config.MaximumConnections = Int32.MaxValue;
            // Lidgren does not deliver latency updates unless this message type is enabled.
            config.EnableMessageType ( NetIncomingMessageType.ConnectionLatencyUpdated );
            // Stored on the game world, where NetworkSyncSendMessageToPlayers checks for it.
            GameInstance.Server = new NetServer ( config );
            GameInstance.Server.Start ();
        }

        public void NetworkServerStop ()
        {
            ResetServer ();
        }

        /// <summary>
        /// Stops any client first, then starts a new one and connects; _callback is kept in
        /// mNetworkConnectedCallback for NotifyNetworkConnected.
        /// </summary>
        public void NetworkConnect ( string _strHost, int _iPort = 4233, LuaFunction _callback = null )
        {
            ResetClient ();

            // Stored after ResetClient, which would otherwise dispose it.
            mNetworkConnectedCallback = _callback;

            NetPeerConfiguration config = new NetPeerConfiguration ( RuntimeAppIdentifier );
            config.EnableMessageType ( NetIncomingMessageType.ConnectionLatencyUpdated );
            GameInstance.Client = new NetClient ( config );
            GameInstance.Client.Start ();
            try
            {
                GameInstance.Client.Connect ( _strHost, _iPort );
            }
            catch ( Exception exc )
            {
                // If Connect throws, the client is torn down, which also discards the connected
                // callback, and the exception message is reported through the disconnected
                // callback.
                ResetClient ();
                NotifyNetworkDisconnected ( exc.Message );
            }
        }

        /// <summary>
        /// Calls the connected callback, if any, with no arguments; it is not cleared afterwards.
        /// </summary>
        internal void NotifyNetworkConnected ()
        {
            if ( mNetworkConnectedCallback != null )
            {
                mNetworkConnectedCallback.Call ();
            }
        }

        public void NetworkOnLatencyUpdated ( LuaFunction _callback )
        {
            if ( mNetworkLatencyUpdatedCallback != null )
                mNetworkLatencyUpdatedCallback.Dispose ();

            mNetworkLatencyUpdatedCallback = _callback;
        }

        /// <summary>
        /// Passes the latency value to Lua unchanged.
        /// </summary>
        internal void NotifyNetworkLatencyUpdated ( float _fLatency )
        {
            if ( mNetworkLatencyUpdatedCallback != null )
                mNetworkLatencyUpdatedCallback.Call ( _fLatency );
        }

        /// <summary>
        /// Same teardown as a failed connect, without calling the disconnected callback.
        /// </summary>
        public void NetworkDisconnect ()
        {
            ResetClient ();
        }

        public void NetworkOnDisconnected ( LuaFunction _callback )
        {
            if ( mNetworkDisconnectedCallback != null )
                mNetworkDisconnectedCallback.Dispose ();

            mNetworkDisconnectedCallback = _callback;
        }

        /// <summary>
        /// Also called by NetworkConnect when Connect throws, with the exception message as reason.
        /// </summary>
        internal void NotifyNetworkDisconnected ( string _strReason )
        {
            if ( mNetworkDisconnectedCallback != null )
                mNetworkDisconnectedCallback.Call ( _strReason );
        }

        /// <summary>
        /// Same replace-and-dispose pattern as the other callback setters.
        /// </summary>
        public void NetworkServerOnPlayerJoined ( LuaFunction _callback )
        {
            if ( mNetworkServerPlayerJoinedCallback != null )
                mNetworkServerPlayerJoinedCallback.Dispose ();

            mNetworkServerPlayerJoinedCallback = _callback;
        }

        /// <summary>
        /// The joined callback receives a new table holding the player's id, name and address.
        /// </summary>
        internal void NotifyNetworkServerPlayerJoined ( NetPlayer _player )
        {
            if ( mNetworkServerPlayerJoinedCallback != null )
            {
                // A fresh table per join; the address is the remote IP address as text, without
                // the port.
                LuaTable playerLua = NewTable ();
                playerLua [ "id" ] = _player.PlayerId;
                playerLua [ "name" ] = _player.Name;
                playerLua [ "address" ] = _player.Connection.RemoteEndPoint.Address.ToString ();

                mNetworkServerPlayerJoinedCallback.Call ( playerLua );
            }
        }

        public void NetworkServerOnPlayerLatencyUpdated ( LuaFunction _callback )
        {
            if ( mNetworkServerPlayerLatencyUpdatedCallback != null )
                mNetworkServerPlayerLatencyUpdatedCallback.Dispose ();

            mNetworkServerPlayerLatencyUpdatedCallback = _callback;
        }

        /// <summary>
        /// The callback gets the player id and the latency.
        /// </summary>
        internal void NotifyNetworkServerPlayerLatencyUpdated ( NetPlayer _player, float _fLatency )
        {
            if ( mNetworkServerPlayerLatencyUpdatedCallback != null )
                mNetworkServerPlayerLatencyUpdatedCallback.Call ( _player.PlayerId, _fLatency );
        }

        /// <summary>
        /// Disconnects a connected player with a reason text; an unknown or already removed id
        /// throws ContentException.
        /// </summary>
        public void NetworkServerDisconnectPlayer ( uint _uiPlayerId, string _strReason = "" )
        {
            NetPlayer player;
            if ( GameInstance.GetPlayers ().TryGetValue ( _uiPlayerId, out player ) )
            {
                player.Connection.Disconnect ( _strReason );
            }
            else
                throw new ContentException ( String.Format ( "This player does not exists or is already diconnected (id: {0}).", _uiPlayerId ) );
        }

        public void NetworkServerOnPlayerLeft ( LuaFunction _callback )
        {
            if ( mNetworkServerPlayerLeftCallback != null )
                mNetworkServerPlayerLeftCallback.Dispose ();

            mNetworkServerPlayerLeftCallback = _callback;
        }

        /// <summary>
        /// The callback gets the player id and the reason text.
        /// </summary>
        internal void NotifyNetworkServerPlayerLeft ( NetPlayer _player, string _strReason )
        {
            if ( mNetworkServerPlayerLeftCallback != null )
                mNetworkServerPlayerLeftCallback.Call ( _player.PlayerId, _strReason );
        }

        /// <summary>
        /// Marks a Lua function as a network message handler for one side;
        /// GameObjectRemoteSendMessage only calls methods that are marked.
        /// </summary>
        public void NetworkRegisterMessageHandler ( LuaFunction _function, NetworkMessageTarget _side )
        {
            // The presence check ignores the side, so a function can be registered once only; a
            // second call with another side also throws.
            if ( maNetworkMessageHandlers [ _function ] != null )
            {
                throw new InvalidOperationException ( "This message handler was already registered for this side." );
            }

            // The enum value is stored in the Lua table and cast back when a message arrives.
            maNetworkMessageHandlers [ _function ] = _side;
        }

        #endregion

        #region Maps API

        /// <summary>
        /// Loads a new copy of the package asset with the given fully qualified name under a new
        /// asset id, wraps it and records it in LuaAssets. Returns nil when no asset has that name.
        /// </summary>
        public LuaTable MapLoadFromPackage ( string _strAssetFQName )
        {
            KeyValuePair<ushort, string> assetIdAndName;
            try
            {
                // First throws when nothing matches, which the catch turns into nil.
                assetIdAndName = GameInstance.GetHost ().GamePackage.AssetFQNames.First ( x => x.Value == _strAssetFQName );
            }
            catch
            {
                return null;
            }

            // The asset's own type decides what is loaded, so the class on which new was called
            // plays no part.
            Type assetType = GameInstance.GetHost ().GamePackage.Assets [ assetIdAndName.Key ].GetType ();
            ProjectEntryType entryTypeFromType = Asset.AssetTypeMap [ assetType ];
            // The asset folder sits beside the package file, which GameHost loads from Game.
            string strAssetPathInPackage = Path.Combine ( "Game", GamePackage.AssetDirectoryName, GamePackage.GetPathForAsset ( assetIdAndName.Key, entryTypeFromType ) );
            // The copy gets a new id from GetNextAssetId and is read from the asset file under
            // Game, not taken from the asset already in memory.
            Asset assetLoaded = Asset.LoadFromFile ( GameInstance.GetHost ().GamePackage.GetNextAssetId (), entryTypeFromType, strAssetPathInPackage );

            LuaTable luaAssetLoaded = MakeLuaAsset ( assetLoaded );
            // Recorded so the renderer getters can find the copy's table by id.
            LuaAssets [ assetLoaded.Id ] = luaAssetLoaded;

            return luaAssetLoaded;
        }

        public int MapGetBlockIDAt ( LuaTable _self, int _x, int _y, int _z )
        {
            Map map = (Map) _self [ "original" ];
            _self.Dispose ();

            // Script coordinates are relative to Map.InitialBlockPosition: the script position (0,
            // 0, 0) is the map's block at InitialBlockPosition itself.
            return map.GetBlockIDAt ( Map.InitialBlockPosition + new IntVector3 ( _x, _y, _z ) );
        }

        public BlockOrientation MapGetBlockOrientationAt ( LuaTable _self, int _x, int _y, int _z )
        {
            Map map = (Map) _self [ "original" ];
            _self.Dispose ();

            return map.GetBlockOrientationAt ( Map.InitialBlockPosition + new IntVector3 ( _x, _y, _z ) );
        }

        /// <summary>
        /// Sets one block, then tells every object in the scene which map and chunk changed.
        /// </summary>
        public void MapSetBlockAt ( LuaTable _self, int _x, int _y, int _z, byte _uiType, BlockOrientation _orientation = 0 )
        {
            Map map = (Map) _self [ "original" ];
            _self.Dispose ();

            // Same coordinate shift as MapGetBlockIDAt.
            IntVector3 p = Map.InitialBlockPosition + new IntVector3 ( _x, _y, _z );
            map.SetBlockAt ( p, _uiType, _orientation );

            // Chunk coordinates use Math.Floor so negative block positions land in the lower
            // chunk: p.X = -1 gives chunk -1, where integer division would give 0.
            IntVector3 cp = new IntVector3 (
                (int) Math.Floor ( ( (float) p.X / MapChunk.ChunkWidth ) ),
                (int) Math.Floor ( ( (float) p.Y / MapChunk.ChunkHeight ) ),
                (int) Math.Floor ( ( (float) p.Z / MapChunk.ChunkDepth ) )
            );
            // Every game object in the scene tree is visited, whatever map it shows.
            GameInstance.GetSceneTree ().Walk ( delegate ( GameObject node ) { node.ChunkChanged ( map, cp ); } );
        }

        #endregion

        #region TileSets API

        public BlockShape TileSetGetBlockTypeShape ( LuaTable _self, int _iBlockType )
        {
            TileSet tileSet = (TileSet) _self [ "original" ];
            _self.Dispose ();

            // _iBlockType indexes BlockTypes directly; an index outside it throws.
            return tileSet.BlockTypes [ _iBlockType ].Shape;
        }

        public int TileSetGetTileSize ( LuaTable _self )
        {
            TileSet tileSet = (TileSet) _self [ "original" ];
            _self.Dispose ();

            return tileSet.TileSize;
        }

        #endregion

        #region Sound API

        /// <summary>
        /// Plays the sound's SoundEffect without keeping a handle; XNA takes volume from 0 to 1 and
        /// pitch and pan from -1 to 1, so the defaults play at full volume, normal pitch, centered.
        /// </summary>
        public void SoundPlay ( LuaTable _self, float _fVolume = 1.0f, float _fPitch = 0.0f, float _fPan = 0.0f )
        {
            Sound sound = (Sound) _self [ "original" ];
            _self.Dispose ();

            // A sound loaded without RawData has no entry, and the lookup throws
            // KeyNotFoundException.
            SoundEffect soundEffect = maSoundEffectsByAssetId [ sound.Id ];
            soundEffect.Play ( _fVolume, _fPitch, _fPan );
        }

        /// <summary>
        /// Creates an instance of the sound that can be stopped, paused and tuned, wrapped in
        /// TX.Sound.Instance; it is not added to LuaAssets.
        /// </summary>
        public LuaTable SoundCreateInstance ( LuaTable _self )
        {
            Sound sound = (Sound) _self [ "original" ];
            _self.Dispose ();

            SoundEffect soundEffectWithInstances = maSoundEffectsByAssetId [ sound.Id ];

            SoundEffectInstance newInstance = soundEffectWithInstances.CreateInstance ();
            LuaFunction ctor = maLuaAssetNews [ typeof ( SoundEffectInstance ) ];
            // The captured Lua constructor wraps the instance as original; null fills its ignored
            // first parameter.
            return ctor.Call ( null, newInstance ) [ 0 ] as LuaTable;
        }

        public void SoundInstancePlay ( LuaTable _self )
        {
            // Each instance method reads the SoundEffectInstance from original, releases the table
            // handle, then forwards to XNA.
            SoundEffectInstance unpackedSound = (SoundEffectInstance) _self [ "original" ];
            _self.Dispose ();

            unpackedSound.Play ();
        }

        public void SoundInstanceStop ( LuaTable _self )
        {
            SoundEffectInstance unpackedSound = (SoundEffectInstance) _self [ "original" ];
            _self.Dispose ();

            unpackedSound.Stop ();
        }

        public void SoundInstancePause ( LuaTable _self )
        {
            SoundEffectInstance unpackedSound = (SoundEffectInstance) _self [ "original" ];
            _self.Dispose ();

            unpackedSound.Pause ();
        }

        public void SoundInstanceResume ( LuaTable _self )
        {
            SoundEffectInstance unpackedSound = (SoundEffectInstance) _self [ "original" ];
            _self.Dispose ();

            unpackedSound.Resume ();
        }

        public void SoundInstanceSetVolume ( LuaTable _self, float _fVolume )
        {
            SoundEffectInstance unpackedSound = (SoundEffectInstance) _self [ "original" ];
            _self.Dispose ();

            // Volume ranges from 0 to 1 in XNA.
            unpackedSound.Volume = _fVolume;
        }

        public float SoundInstanceGetVolume ( LuaTable _self )
        {
            SoundEffectInstance unpackedSound = (SoundEffectInstance) _self [ "original" ];
            _self.Dispose ();

            return unpackedSound.Volume;
        }

        public void SoundInstanceSetPitch ( LuaTable _self, float _fPitch )
        {
            SoundEffectInstance unpackedSound = (SoundEffectInstance) _self [ "original" ];
            _self.Dispose ();

            // Pitch ranges from -1 to 1 in XNA, an octave down to an octave up.
            unpackedSound.Pitch = _fPitch;
        }

        public float SoundInstanceGetPitch ( LuaTable _self )
        {
            SoundEffectInstance unpackedSound = (SoundEffectInstance) _self [ "original" ];
            _self.Dispose ();

            return unpackedSound.Pitch;
        }

        public void SoundInstanceSetPan ( LuaTable _self, float _fPan )
        {
            SoundEffectInstance unpackedSound = (SoundEffectInstance) _self [ "original" ];
            _self.Dispose ();

            // Pan ranges from -1, full left, to 1, full right.
            unpackedSound.Pan = _fPan;
        }

        public float SoundInstanceGetPan ( LuaTable _self )
        {
            SoundEffectInstance unpackedSound = (SoundEffectInstance) _self [ "original" ];
            _self.Dispose ();

            return unpackedSound.Pan;
        }

        public void SoundInstanceSetLoop ( LuaTable _self, bool _bLoop )
        {
            SoundEffectInstance unpackedSound = (SoundEffectInstance) _self [ "original" ];
            _self.Dispose ();

            unpackedSound.IsLooped = _bLoop;
        }

        public bool SoundInstanceGetLoop ( LuaTable _self )
        {
            SoundEffectInstance unpackedSound = (SoundEffectInstance) _self [ "original" ];
            _self.Dispose ();

            return unpackedSound.IsLooped;
        }

        public SoundState SoundInstanceGetState ( LuaTable _self )
        {
            SoundEffectInstance unpackedSound = (SoundEffectInstance) _self [ "original" ];
            _self.Dispose ();

            // One of the values exposed in the SoundState table.
            return unpackedSound.State;
        }

        #endregion

        #region GameObject API

        public string GameObjectGetName ( LuaTable _self )
        {
            GameObject o = (GameObject) _self [ "original" ];
            _self.Dispose ();
            return o.Name;
        }

        public void GameObjectSetName ( LuaTable _self, string _strName )
        {
            GameObject o = (GameObject) _self [ "original" ];
            _self.Dispose ();

            // The table is released before the check, so a rejected name still frees it.
            if ( string.IsNullOrEmpty ( _strName ) )
                throw new ContentException ( "Object name cannot be null or empty." );

            o.Name = _strName;
        }

        /// <summary>
        /// Adds a built-in component of the named type, built with default data from its
        /// parameterless constructor, and returns its Lua table.
        /// </summary>
        public LuaTable GameObjectCreateComponent ( LuaTable _self, string _strTypeName )
        {
            GameObject o = (GameObject) _self [ "original" ];
            _self.Dispose ();

            CraftStudioCommon.ProjectData.Components.GameObjectComponentType typeName;
            // The name must match a GameObjectComponentType member; Enum.TryParse is
            // case-sensitive here.
            if ( !Enum.TryParse ( _strTypeName, out typeName ) )
            {
                throw new ContentException ( "Given component type does not exists." );
            }

            switch ( typeName )
            {
            case CraftStudioCommon.ProjectData.Components.GameObjectComponentType.Transform:
                throw new ContentException ( "You cannot create a Transform component, you should use GetComponent instead." );
            case CraftStudioCommon.ProjectData.Components.GameObjectComponentType.ScriptedBehavior:
                throw new ContentException ( "You cannot create a scripted behavior with the CreateComponent method, you should use CreateScriptedBehavior instead." );
            }

            // ComponentTypeMap gives the data type for the enum value, and componentTypeMap then
            // gives the runtime type for that data type.
            Type unloadedComponentType = CraftStudioCommon.ProjectData.Components.Component.ComponentTypeMap [ typeName ];

            //we create unloaded component (because the asset isn't loaded)
            CraftStudioCommon.ProjectData.Components.Component unloadedComponent = (CraftStudioCommon.ProjectData.Components.Component) unloadedComponentType.GetConstructor ( Type.EmptyTypes ).Invoke ( null );

            //we get the loaded type for this component
            Type loadedComponentType = ScriptComponent.componentTypeMap [ unloadedComponentType ];

            //we create the loaded component (the asset is unpacked here)
            ScriptComponent loadedComponent = (ScriptComponent) loadedComponentType.GetConstructor ( new Type [ 2 ] { typeof ( GameObject ), unloadedComponentType } ).Invoke ( new object [ 2 ] { o, unloadedComponent } );

            o.AddComponent ( loadedComponent );

            // Awake runs before the component is added to the game.
            loadedComponent.Awake ();
            GameInstance.QueueForStart ( loadedComponent );

            // Returned right away, before the queued start has run.
            return loadedComponent.GetLuaTable ();
        }

        /// <summary>
        /// Attaches a scripted behavior for the given script asset. Property values are written
        /// into the behavior's Lua table before Awake, so its Awake already sees them;
        /// entries with non-string keys are ignored.
        /// </summary>
        public LuaTable GameObjectCreateScriptedBehavior ( LuaTable _self, LuaTable _script, LuaTable _propertyValues = null )
        {
            GameObject o = (GameObject) _self [ "original" ];
            _self.Dispose ();
            CraftStudioCommon.ProjectData.Script scriptingAsset = (CraftStudioCommon.ProjectData.Script) _script [ "original" ];
            _script.Dispose ();

            ScriptedBehavior scriptingComp = new ScriptedBehavior ();
            scriptingComp.ScriptId = scriptingAsset.Id;

            // ScriptComponent2 is the runtime type the scripted-behavior lookups below search for.
            ScriptComponent loadedScriptComponent = new ScriptComponent2 ( o, scriptingComp );

            o.AddComponent ( loadedScriptComponent );

            // apply the properties values
            if ( _propertyValues != null )
            {
                foreach ( KeyValuePair<object, object> entry in Lua.GetTableDict ( _propertyValues ) )
                {
                    string strPropertyName = entry.Key as string;
                    if ( strPropertyName != null )
                    {
                        // Each string key becomes a field of the behavior's Lua table, holding the
                        // value as given.
                        loadedScriptComponent.GetLuaTable () [ strPropertyName ] = entry.Value;
                    }
                }
            }

            loadedScriptComponent.Awake ();
            // Queued for start after Awake, as for built-in components.
            GameInstance.QueueForStart ( loadedScriptComponent );

            return loadedScriptComponent.GetLuaTable ();
        }

        /// <summary>
        /// Returns the first component the object lists under that name, or nil when it has none.
        /// </summary>
        public LuaTable GameObjectGetComponent ( LuaTable _self, string _strTypeName )
        {
            GameObject o = (GameObject) _self [ "original" ];
            _self.Dispose ();

            IList<ScriptComponent> aComponents = o.GetComponentsByName ( _strTypeName );
            if ( aComponents.Count <= 0 )
                return null;

            return aComponents [ 0 ].GetLuaTable ();
        }

        /// <summary>
        /// Returns the first scripted behavior whose script id equals the given script asset's id,
        /// or nil.
        /// </summary>
        public LuaTable GameObjectGetScriptedBehavior ( LuaTable _self, LuaTable _script )
        {
            GameObject o = (GameObject) _self [ "original" ];
            _self.Dispose ();
            CraftStudioCommon.ProjectData.Script scriptingAsset = (CraftStudioCommon.ProjectData.Script) _script [ "original" ];
            _script.Dispose ();

            foreach ( ScriptComponent baseComponent in o.GetComponentsByType ( typeof ( ScriptComponent2 ) ) )
            {
                ScriptComponent2 component = baseComponent as ScriptComponent2;
                if ( component.GetScriptId () == scriptingAsset.Id )
                    return baseComponent.GetLuaTable ();
            }
            return null;
        }

        public LuaTable GameObjectGetScriptedBehaviorByScriptName ( LuaTable _self, string _strScriptName )
        {
            GameObject o = (GameObject) _self [ "original" ];
            _self.Dispose ();

            foreach ( ScriptComponent baseComponent in o.GetComponentsByType ( typeof ( ScriptComponent2 ) ) )
            {
                ScriptComponent2 component = baseComponent as ScriptComponent2;
                // Compared with the script's fully qualified name by exact string equality.
                if ( GameInstance.GetHost ().GamePackage.AssetFQNames [ component.GetScriptId () ] == _strScriptName )
                    return baseComponent.GetLuaTable ();
            }
            return null;
        }

        /// <summary>
        /// Moves an object under another parent, or to root level when _newParent is nil. By
        /// default the world transform is kept; with _bKeepLocal the local values stay and the
        /// object moves with its new parent.
        /// </summary>
        public void GameObjectSetParent ( LuaTable _self, LuaTable _newParent, bool _bKeepLocal = false )
        {
            GameObject go = (GameObject) _self [ "original" ];
            _self.Dispose ();
            GameObject parent = null;
            if ( _newParent != null )
            {
                parent = (GameObject) _newParent [ "original" ];
                _newParent.Dispose ();
            }

            // Neither the object nor the new parent may be suspended; the messages treat a
            // suspended object as destroyed.
            if ( go.IsSuspended () == true )
                throw new ContentException ( "You can't set the parent of a destroyed object." );
            if ( parent != null && parent.IsSuspended () == true )
                throw new ContentException ( "The parent GameObject is destroyed." );

            // The world matrix is read before the tree changes, while it still reflects the old
            // parent.
            Matrix saveMatrix = Matrix.Identity;
            if ( !_bKeepLocal )
            {
                saveMatrix = go.GetPrimaryComponent ().GetWorldMatrix ();
            }
            // we update the scene tree...
            if ( go.ParentNodeId != ushort.MaxValue )
            {
                // The object leaves its old parent's child list, or the root list when it was at
                // root level.
                GameObject previousParent = GameInstance.GetSceneTree ().NodesById [ go.ParentNodeId ];
                previousParent.Children.Remove ( go );
            }
            else
            {
                GameInstance.GetSceneTree ().RootNodes.Remove ( go );
            }
            // ... and the node tree ...
            if ( parent != null )
            {
                // The parent id and the new parent's child list are updated together, keeping them
                // in step.
                go.ParentNodeId = parent.NodeId;
                parent.Children.Add ( go );
            }
            else
            {
                go.ParentNodeId = ushort.MaxValue;
                GameInstance.GetSceneTree ().RootNodes.Add ( go );
            }

            // finally the transform.
            if ( !_bKeepLocal )
            {
                // Writing the saved world matrix back recomputes the local transform for the new
                // parent. An object at world x = 5 under a parent at x = 2 has local x = 3; moved
                // to root level it gets local x = 5 and stays put, while with _bKeepLocal it keeps
                // local x = 3 and ends up at world x = 3.
                go.GetPrimaryComponent ().SetWorldMatrix ( saveMatrix );
            }
        }

        public LuaTable GameObjectGetParent ( LuaTable _self )
        {
            GameObject go = (GameObject) _self [ "original" ];
            _self.Dispose ();

            // Root objects have no parent and give nil.
            if ( go.ParentNodeId == ushort.MaxValue )
                return null;

            GameObject goParent = GameInstance.GetSceneTree ().NodesById [ go.ParentNodeId ];
            return goParent.GetLuaObject ();
        }

        /// <summary>
        /// Searches direct children by exact name, or the whole subtree when _bRecursive is true.
        /// </summary>
        public LuaTable GameObjectFindChild ( LuaTable _self, string _strName, bool _bRecursive = false )
        {
            GameObject go = (GameObject) _self [ "original" ];
            _self.Dispose ();

            GameObject res = GameObjectFindChildRecurse ( go, _strName, _bRecursive );
            if ( res == null )
                return null;

            return res.GetLuaObject ();
        }

        public GameObject GameObjectFindChildRecurse ( GameObject _obj, string _strName, bool _bRecursive = false )
        {
            foreach ( GameObject child in _obj.Children )
            {
                // A direct child matches by name alone, suspended or not; a match found deeper is
                // returned only when it is not suspended.
                if ( child.Name == _strName )
                    return child;
                else if ( _bRecursive )
                {
                    // Children are searched depth-first in list order, so the first match found
                    // wins.
                    GameObject res = GameObjectFindChildRecurse ( child, _strName, true );
                    if ( res != null && res.IsSuspended () == false )
                        return res;
                }
            }
            return null;
        }

        public LuaTable GameObjectGetChildren ( LuaTable _self )
        {
            GameObject go = (GameObject) _self [ "original" ];
            _self.Dispose ();

            LuaTable children = NewTable ();
            // Lua arrays start at 1; suspended children are skipped without leaving gaps.
            int idx = 1;
            foreach ( GameObject child in go.Children )
            {
                if ( child.IsSuspended () == false )
                {
                    children [ idx ] = child.GetLuaObject ();
                    ++idx;
                }
            }

            return children;
        }

        /// <summary>
        /// Same as GameObjectGetChildren, over the root objects of the scene.
        /// </summary>
        public LuaTable GetRootGameObjects ()
        {
            LuaTable roots = NewTable ();
            int idx = 1;
            foreach ( GameObject child in GameInstance.GetSceneTree ().RootNodes )
            {
                if ( child.IsSuspended () == false )
                {
                    roots [ idx ] = child.GetLuaObject ();
                    ++idx;
                }
            }

            return roots;
        }

        /// <summary>
        /// Calls the named method on every scripted behavior of the object that defines it, with
        /// the behavior's table as self and _args as the single argument.
        /// </summary>
        public void GameObjectSendMessage ( LuaTable _self, string _strMethodName, LuaTable _args = null )
        {
            GameObject go = (GameObject) _self [ "original" ];
            _self.Dispose ();

            foreach ( ScriptComponent comp in go.GetComponentsByType ( typeof ( ScriptComponent2 ) ) )
            {
                LuaTable scriptInstance = comp.GetLuaTable ();
                // A missing field gives null and is skipped; a field holding something other than
                // a function fails this cast.
                LuaFunction scriptMethod = (LuaFunction) scriptInstance [ _strMethodName ];
                if ( scriptMethod != null )
                    scriptMethod.Call ( scriptInstance, _args );
            }

            // Released once, after every behavior has been called.
            if ( _args != null )
                _args.Dispose ();
        }

        /// <summary>
        /// Delivers a message received over the network to the scripted behaviors of _obj. A method
        /// is called only if it was registered with NetworkRegisterMessageHandler for a matching
        /// side, and it gets self, the arguments and the sender's player id.
        /// </summary>
        public void GameObjectRemoteSendMessage ( GameObject _obj, string _strMethodName, LuaTable _args, uint _uiSenderPlayerId, bool _bSentToServer )
        {
            foreach ( ScriptComponent comp in _obj.GetComponentsByType ( typeof ( ScriptComponent2 ) ) )
            {
                LuaTable scriptInstance = comp.GetLuaTable ();
                LuaFunction scriptMethod = (LuaFunction) scriptInstance [ _strMethodName ];
                if ( scriptMethod != null )
                {
                    // By the test below, a handler registered for players runs only for messages
                    // sent to players, a server one only for messages sent to the server, and an
                    // any handler for both.
                    if ( maNetworkMessageHandlers [ scriptMethod ] != null )
                    {
                        // The side was stored as an enum value and is cast back here.
                        NetworkMessageTarget side = (NetworkMessageTarget) maNetworkMessageHandlers [ scriptMethod ];
                        // Notify when:
                        // - this method is listening for "any" message
                        // - or this method listens on the side the message is sent to
                        if ( side == NetworkMessageTarget.Any || side == ( _bSentToServer ? NetworkMessageTarget.Server : NetworkMessageTarget.Players ) )
                            scriptMethod.Call ( scriptInstance, _args, _uiSenderPlayerId );
                    }
                }
            }

            // Released after all behaviors have been tried.
            if ( _args != null )
                _args.Dispose ();
        }

        #endregion

        #region Component API

        #region Transform Component

        /// <summary>
        /// Sets the world position from a Lua Vector3.
        /// </summary>
        public void TransformSetPosition ( LuaTable _self, LuaTable _vLuaPos )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            component.SetWorldPosition ( UnpackLuaVector3 ( _vLuaPos ) );
        }

        public void TransformSetPositionXYZ ( LuaTable _self, float _x, float _y, float _z )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            component.SetWorldPosition ( new Vector3 ( _x, _y, _z ) );
        }

        /// <summary>
        /// Sets the position relative to the parent.
        /// </summary>
        public void TransformSetLocalPosition ( LuaTable _self, LuaTable _vLuaPos )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            component.Position = UnpackLuaVector3 ( _vLuaPos );
        }

        public void TransformSetLocalPositionXYZ ( LuaTable _self, float _x, float _y, float _z )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            component.Position = new Vector3 ( _x, _y, _z );
        }

        /// <summary>
        /// Euler angles are in degrees and map as pitch = x, yaw = y, roll = z; (0, 90, 0), for
        /// example, turns the object 90 degrees about the Y axis.
        /// </summary>
        public void TransformSetEulerAngles ( LuaTable _self, LuaTable _vLuaEulerAngles )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Vector3 euler = UnpackLuaVector3 ( _vLuaEulerAngles );
            component.SetWorldOrientation ( Quaternion.CreateFromYawPitchRoll ( MathHelper.ToRadians ( euler.Y ), MathHelper.ToRadians ( euler.X ), MathHelper.ToRadians ( euler.Z ) ) );
        }

        public void TransformSetEulerAnglesXYZ ( LuaTable _self, float _x, float _y, float _z )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            component.SetWorldOrientation ( Quaternion.CreateFromYawPitchRoll ( MathHelper.ToRadians ( _y ), MathHelper.ToRadians ( _x ), MathHelper.ToRadians ( _z ) ) );
        }

        /// <summary>
        /// Same conversion, applied to the local orientation.
        /// </summary>
        public void TransformSetLocalEulerAngles ( LuaTable _self, LuaTable _vLuaEulerAngles )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Vector3 euler = UnpackLuaVector3 ( _vLuaEulerAngles );
            component.Orientation = Quaternion.CreateFromYawPitchRoll ( MathHelper.ToRadians ( euler.Y ), MathHelper.ToRadians ( euler.X ), MathHelper.ToRadians ( euler.Z ) );
        }

        public void TransformSetLocalEulerAnglesXYZ ( LuaTable _self, float _x, float _y, float _z )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            component.Orientation = Quaternion.CreateFromYawPitchRoll ( MathHelper.ToRadians ( _y ), MathHelper.ToRadians ( _x ), MathHelper.ToRadians ( _z ) );
        }

        /// <summary>
        /// The quaternion is applied as the world orientation.
        /// </summary>
        public void TransformSetOrientation ( LuaTable _self, LuaTable _qLuaOrientation )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Quaternion orientation = UnpackLuaQuaternion ( _qLuaOrientation );
            component.SetWorldOrientation ( orientation );
        }

        public void TransformSetLocalOrientation ( LuaTable _self, LuaTable _qLuaOrientation )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Quaternion orientation = UnpackLuaQuaternion ( _qLuaOrientation );
            component.Orientation = orientation;
        }

        public void TransformSetLocalScale ( LuaTable _self, LuaTable _vLuaScale )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            component.Scale = UnpackLuaVector3 ( _vLuaScale );
        }

        public void TransformSetLocalScaleXYZ ( LuaTable _self, float _x, float _y, float _z )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            component.Scale = new Vector3 ( _x, _y, _z );
        }

        /// <summary>
        /// Returns a new Lua Vector3; changing it does not move the object.
        /// </summary>
        public LuaTable TransformGetPosition ( LuaTable _self )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Vector3 pos = component.GetWorldPosition ();

            return CreateLuaVector3 ( pos );
        }

        public LuaTable TransformGetLocalPosition ( LuaTable _self )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            return CreateLuaVector3 ( component.Position );
        }

        /// <summary>
        /// World orientation turned into Euler angles by ToEulerAngles.
        /// </summary>
        public LuaTable TransformGetEulerAngles ( LuaTable _self )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Vector3 euler = component.GetWorldOrientation ().ToEulerAngles ();
            return CreateLuaVector3 ( euler );
        }

        public LuaTable TransformGetLocalEulerAngles ( LuaTable _self )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Vector3 euler = component.Orientation.ToEulerAngles ();
            return CreateLuaVector3 ( euler );
        }

        public LuaTable TransformGetOrientation ( LuaTable _self )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Quaternion orientation = component.GetWorldOrientation ();

            return CreateLuaQuaternion ( orientation );
        }

        public LuaTable TransformGetLocalOrientation ( LuaTable _self )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Quaternion orientation = component.Orientation;

            return CreateLuaQuaternion ( orientation );
        }

        public LuaTable TransformGetLocalScale ( LuaTable _self )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            return CreateLuaVector3 ( component.Scale );
        }

        #region Components.Transform RELATIVE methods

        /// <summary>
        /// Adds the offset to the world position, ignoring orientation.
        /// </summary>
        public void TransformMove ( LuaTable _self, LuaTable _vLuaOffset )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Vector3 pos = component.GetWorldPosition ();
            pos = pos + UnpackLuaVector3 ( _vLuaOffset );
            component.SetWorldPosition ( pos );
        }

        public void TransformMoveXYZ ( LuaTable _self, float _x, float _y, float _z )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Vector3 pos = component.GetWorldPosition ();
            pos = pos + new Vector3 ( _x, _y, _z );
            component.SetWorldPosition ( pos );
        }

        /// <summary>
        /// The offset is rotated by the local orientation and added to the local position. With a
        /// 90 degree yaw, an offset of (0, 0, -1) becomes (-1, 0, 0).
        /// </summary>
        public void TransformMoveOriented ( LuaTable _self, LuaTable _vLuaOffset )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Quaternion orientation = component.Orientation;
            Vector3 offset = Vector3.Transform ( UnpackLuaVector3 ( _vLuaOffset ), orientation );
            component.Position = component.Position + offset;
        }

        public void TransformMoveOrientedXYZ ( LuaTable _self, float _x, float _y, float _z )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Quaternion orientation = component.Orientation;
            Vector3 offset = Vector3.Transform ( new Vector3 ( _x, _y, _z ), orientation );
            component.Position = component.Position + offset;
        }

        /// <summary>
        /// Adds the offset to the local position as given, in the parent's space.
        /// </summary>
        public void TransformMoveLocal ( LuaTable _self, LuaTable _vLuaOffset )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Vector3 offset = UnpackLuaVector3 ( _vLuaOffset );
            component.Position = component.Position + offset;
        }

        public void TransformMoveLocalXYZ ( LuaTable _self, float _x, float _y, float _z )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Vector3 offset = new Vector3 ( _x, _y, _z );
            component.Position = component.Position + offset;
        }

        /// <summary>
        /// The rotation built from the angles is multiplied on the left of the world orientation;
        /// the local variants multiply on the right of the local orientation instead.
        /// </summary>
        public void TransformRotateEulerAngles ( LuaTable _self, LuaTable _vLuaEulerAngles )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Vector3 euler = UnpackLuaVector3 ( _vLuaEulerAngles );
            Quaternion curOrientation = component.GetWorldOrientation ();
            curOrientation = Quaternion.CreateFromYawPitchRoll ( MathHelper.ToRadians ( euler.Y ), MathHelper.ToRadians ( euler.X ), MathHelper.ToRadians ( euler.Z ) ) * curOrientation;
            component.SetWorldOrientation ( curOrientation );
        }

        public void TransformRotateEulerAnglesXYZ ( LuaTable _self, float _x, float _y, float _z )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Quaternion curOrientation = component.GetWorldOrientation ();
            curOrientation = Quaternion.CreateFromYawPitchRoll ( MathHelper.ToRadians ( _y ), MathHelper.ToRadians ( _x ), MathHelper.ToRadians ( _z ) ) * curOrientation;
            component.SetWorldOrientation ( curOrientation );
        }

        /// <summary>
        /// Multiplies the local orientation on the right by the rotation from the angles.
        /// </summary>
        public void TransformRotateLocalEulerAngles ( LuaTable _self, LuaTable _vLuaEulerAngles )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Vector3 euler = UnpackLuaVector3 ( _vLuaEulerAngles );
            component.Orientation *= Quaternion.CreateFromYawPitchRoll ( MathHelper.ToRadians ( euler.Y ), MathHelper.ToRadians ( euler.X ), MathHelper.ToRadians ( euler.Z ) );
        }

        public void TransformRotateLocalEulerAnglesXYZ ( LuaTable _self, float _x, float _y, float _z )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            component.Orientation *= Quaternion.CreateFromYawPitchRoll ( MathHelper.ToRadians ( _y ), MathHelper.ToRadians ( _x ), MathHelper.ToRadians ( _z ) );
        }

        /// <summary>
        /// Quaternion form of TransformRotateEulerAngles.
        /// </summary>
        public void TransformRotate ( LuaTable _self, LuaTable _qLuaOrientation )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Quaternion orientation = UnpackLuaQuaternion ( _qLuaOrientation );
            Quaternion curOrientation = component.GetWorldOrientation ();
            curOrientation = orientation * curOrientation;
            component.SetWorldOrientation ( curOrientation );
        }

        /// <summary>
        /// Quaternion form of TransformRotateLocalEulerAngles.
        /// </summary>
        public void TransformRotateLocal ( LuaTable _self, LuaTable _qLuaOrientation )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            Quaternion orientation = UnpackLuaQuaternion ( _qLuaOrientation );
            component.Orientation *= orientation;
        }

        /// <summary>
        /// Turns the object so that its forward axis, -Z, points at the target, with no roll.
        /// </summary>
        public void TransformLookAt ( LuaTable _self, LuaTable _vLuaTarget )
        {
            TransformComponent component = (TransformComponent) _self [ "original" ];
            _self.Dispose ();

            // Direction from the object to the target in world space.
            Vector3 direction = UnpackLuaVector3 ( _vLuaTarget ) - component.GetWorldPosition ();
            // A target straight along -Z gives yaw 0; one along +X gives atan2(-1, 0), a yaw of
            // -90 degrees, which turns -Z onto +X.
            float fYaw = (float) Math.Atan2 ( -direction.X, -direction.Z );
            // Pitch is the angle above or below the horizontal plane: a target at (0, 1, -1) from
            // the object gives 45 degrees.
            float fPitch = (float) Math.Atan2 ( direction.Y, Math.Sqrt ( direction.X * direction.X + direction.Z * direction.Z ) );
            component.SetWorldOrientation ( Quaternion.CreateFromYawPitchRoll ( fYaw, fPitch, 0 ) );
        }

        #endregion

        #endregion

        #region Camera Component

        /// <summary>
        /// The two projection mode enums are converted by a plain cast, so their members must keep
        /// the same numeric values.
        /// </summary>
        public void CameraSetProjectionMode ( LuaTable _self, CraftStudioCommon.ProjectData.Components.Camera.CameraProjectionMode _projectionMode )
        {
            CameraComponent component = (CameraComponent) _self [ "original" ];
            _self.Dispose ();

            component.GetCamera ().ProjectionMode = (CraftStudio.Render.Camera.ProjectionMode) _projectionMode;
        }

        public CraftStudioCommon.ProjectData.Components.Camera.CameraProjectionMode CameraGetProjectionMode ( LuaTable _self )
        {
            CameraComponent component = (CameraComponent) _self [ "original" ];
            _self.Dispose ();

            return (CraftStudioCommon.ProjectData.Components.Camera.CameraProjectionMode) component.GetCamera ().ProjectionMode;
        }

        /// <summary>
        /// Scripts give degrees and the camera stores radians: 60 becomes about 1.047.
        /// </summary>
        public void CameraSetFOV ( LuaTable _self, float _fFOV )
        {
            CameraComponent component = (CameraComponent) _self [ "original" ];
            _self.Dispose ();

            component.GetCamera ().FOV = MathHelper.ToRadians ( _fFOV );
        }

        public float CameraGetFOV ( LuaTable _self )
        {
            CameraComponent component = (CameraComponent) _self [ "original" ];
            _self.Dispose ();

            // Converted back to degrees for scripts.
            return MathHelper.ToDegrees ( component.GetCamera ().FOV );
        }

        public void CameraSetOrthographicScale ( LuaTable _self, float _fOrthographicScale )
        {
            CameraComponent component = (CameraComponent) _self [ "original" ];
            _self.Dispose ();

            component.GetCamera ().OrthographicScale = _fOrthographicScale;
        }

        public float CameraGetOrthographicScale ( LuaTable _self )
        {
            CameraComponent component = (CameraComponent) _self [ "original" ];
            _self.Dispose ();

            return component.GetCamera ().OrthographicScale;
        }

        /// <summary>
        /// Stored as given; no range check is made here.
        /// </summary>
        public void CameraSetRenderViewportPosition ( LuaTable _self, float _fX, float _fY )
        {
            CameraComponent component = (CameraComponent) _self [ "original" ];
            _self.Dispose ();

            component.ViewportPosition = new Vector2 ( _fX, _fY );
        }

        /// <summary>
        /// Returns a plain table with x and y fields.
        /// </summary>
        public LuaTable CameraGetRenderViewportPosition ( LuaTable _self )
        {
            CameraComponent component = (CameraComponent) _self [ "original" ];
            _self.Dispose ();

            LuaTable res = NewTable ();
            res [ "x" ] = component.ViewportPosition.X;
            res [ "y" ] = component.ViewportPosition.Y;
            return res;
        }

        public void CameraSetRenderViewportSize ( LuaTable _self, float _fWidth, float _fHeight )
        {
            CameraComponent component = (CameraComponent) _self [ "original" ];
            _self.Dispose ();

            component.ViewportSize = new Vector2 ( _fWidth, _fHeight );
        }

        public LuaTable CameraGetRenderViewportSize ( LuaTable _self )
        {
            CameraComponent component = (CameraComponent) _self [ "original" ];
            _self.Dispose ();

            LuaTable res = NewTable ();
            res [ "x" ] = component.ViewportSize.X;
            res [ "y" ] = component.ViewportSize.Y;
            return res;
        }

        /// <summary>
        /// Builds the ray through a screen point for this camera and returns it as a Lua Ray.
        /// </summary>
        public LuaTable CameraCreateRay ( LuaTable _self, LuaTable _position )
        {
            CameraComponent component = (CameraComponent) _self [ "original" ];
            _self.Dispose ();

            Ray ray = component.GetCamera ().ComputeScreenRay ( new Point ( (int) Convert.ToDouble ( _position [ "x" ] ), (int) Convert.ToDouble ( _position [ "y" ] ) ) );
            _position.Dispose ();

            return CreateLuaRay ( ray );
        }

        #endregion

        #region Component.Model Renderer

        /// <summary>
        /// A nil animation clears it; otherwise the animation asset inside the table is set.
        /// </summary>
        public void ModelRendererSetAnimation ( LuaTable _self, LuaTable _anim )
        {
            ModelComponent component = (ModelComponent) _self [ "original" ];
            _self.Dispose ();
            
            if ( _anim != null )
            {
                ModelAnimation animation = (ModelAnimation) _anim [ "original" ];
                _anim.Dispose ();
                component.SetAnimation ( animation );
            }
            else
            {
                component.SetAnimation ( null );
            }
        }

        /// <summary>
        /// Returns nil without an animation; otherwise the animation's table from LuaAssets.
        /// </summary>
        public LuaTable ModelRendererGetAnimation ( LuaTable _self )
        {
            ModelComponent component = (ModelComponent) _self [ "original" ];
            _self.Dispose ();

            ModelAnimation anim = component.GetAnimation ();
            if ( anim == null )
                return null;

            return LuaAssets [ anim.Id ];
        }

        /// <summary>
        /// Loops by default.
        /// </summary>
        public void ModelRendererStartAnimationPlayback ( LuaTable _self, bool _bLoop = true )
        {
            ModelComponent component = (ModelComponent) _self [ "original" ];
            _self.Dispose ();

            component.StartAnimationPlayback ( _bLoop );
        }

        public void ModelRendererStopAnimationPlayback ( LuaTable _self )
        {
            ModelComponent component = (ModelComponent) _self [ "original" ];
            _self.Dispose ();

            component.StopAnimationPlayback ();
        }

        public float ModelRendererGetAnimationTime ( LuaTable _self )
        {
            ModelComponent component = (ModelComponent) _self [ "original" ];
            _self.Dispose ();

            return component.GetAnimationTime ();
        }

        public void ModelRendererSetAnimationTime ( LuaTable _self, float _fTime )
        {
            ModelComponent component = (ModelComponent) _self [ "original" ];
            _self.Dispose ();

            component.SetAnimationTime ( _fTime );
        }

        public float ModelRendererGetAnimationDuration ( LuaTable _self )
        {
            ModelComponent component = (ModelComponent) _self [ "original" ];
            _self.Dispose ();

            return component.GetAnimationDuration ();
        }

        public bool ModelRendererIsAnimationPlaying ( LuaTable _self )
        {
            ModelComponent component = (ModelComponent) _self [ "original" ];
            _self.Dispose ();

            return component.IsAnimationPlaying ();
        }

        /// <summary>
        /// Opacity is read from and written to the renderer directly.
        /// </summary>
        public float ModelRendererGetOpacity ( LuaTable _self )
        {
            ModelComponent component = (ModelComponent) _self [ "original" ];
            _self.Dispose ();

            return component.Renderer.Opacity;
        }

        public void ModelRendererSetOpacity ( LuaTable _self, float _fOpacity )
        {
            ModelComponent component = (ModelComponent) _self [ "original" ];
            _self.Dispose ();

            component.Renderer.Opacity = _fOpacity;
        }

        /// <summary>
        /// nil when no model is set.
        /// </summary>
        public LuaTable ModelRendererGetModel ( LuaTable _self )
        {
            ModelComponent component = (ModelComponent) _self [ "original" ];
            _self.Dispose ();

            if ( component.GetModel () == null )
                return null;

            return LuaAssets [ component.GetModel ().Id ];
        }

        /// <summary>
        /// Finds the first model block with the given name and returns a table with position and
        /// orientation fields in world space, or nil when no block has that name.
        /// </summary>
        public LuaTable ModelRendererGetBlockTransform ( LuaTable _self, string _strBlockName )
        {
            ModelComponent component = (ModelComponent) _self [ "original" ];
            _self.Dispose ();

            ModelNode node = component.Renderer.ModelNodeTree.NodesById.Values.FirstOrDefault ( _node => _node.Name == _strBlockName );
            if ( node == null )
                return null;

            TransformComponent ownerTransform = component.GetGameObject ().GetPrimaryComponent ();

            Quaternion ownerOrientation = ownerTransform.GetWorldOrientation ();
            // The block's center in model space is carried into world space by the owner's world
            // matrix.
            Vector3 worldPos = Vector3.Transform ( node.GetGlobalBlockCenterPosition (), ownerTransform.GetWorldMatrix () );
            // The block's orientation within the model is composed with the owner's world
            // orientation.
            Quaternion worldOrientation = ownerOrientation * node.GetGlobalOrientation ();

            LuaTable res = NewTable ();
            LuaTable pos = CreateLuaVector3 ( worldPos );
            // The C# handle on each value is released once it is stored; the result table keeps
            // the value.
            res [ "position" ] = pos;
            pos.Dispose ();
            LuaTable orientation = CreateLuaQuaternion ( worldOrientation );
            res [ "orientation" ] = orientation;
            orientation.Dispose ();

            return res;
        }

        /// <summary>
        /// Sets or clears the model. By default the animation is also cleared and playback
        /// restarted with looping; clearing the model always clears the animation.
        /// </summary>
        public void ModelRendererSetModel ( LuaTable _self, LuaTable _model, bool _bClearAnimation = true )
        {
            ModelComponent component = (ModelComponent) _self [ "original" ];
            _self.Dispose ();

            if ( _model != null )
            {
                Model model = (Model) _model [ "original" ];
                _model.Dispose ();
                component.SetModel ( model );
            }
            else
            {
                component.SetModel ( null );
                // With no model, the animation is cleared whatever _bClearAnimation says.
                _bClearAnimation = true;
            }

            if ( _bClearAnimation )
            {
                component.SetAnimation ( null );
                component.StartAnimationPlayback ( true );
            }
        }

        #endregion

        #region Component.MapRenderer

        public LuaTable MapRendererGetMap ( LuaTable _self )
        {
            MapComponent component = (MapComponent) _self [ "original" ];
            _self.Dispose ();

            // The map's id must have an entry in LuaAssets; package maps and copies from
            // MapLoadFromPackage both do.
            return LuaAssets [ component.GetMap ().Id ];
        }

        /// <summary>
        /// Sets the map and, by default, also the tileset the map names, looked up among the
        /// package's assets.
        /// </summary>
        public void MapRendererSetMap ( LuaTable _self, LuaTable _map, bool _bReplaceTileSet = true )
        {
            MapComponent component = (MapComponent) _self [ "original" ];
            _self.Dispose ();

            Map map = (Map) _map [ "original" ];
            _map.Dispose ();
            component.SetMap ( map );
            if ( _bReplaceTileSet )
            {
                TileSet tileSet;
                // A TileSetId that is not a tileset of the package throws ContentException, after
                // the map has already been set.
                if ( !GameInstance.GetHost ().GamePackage.TryGetAsset<TileSet> ( map.TileSetId, out tileSet ) )
                    throw new ContentException ( string.Format ( "No tileset found with id: {0}", map.TileSetId ) );

                component.SetTileSet ( tileSet );
            }
        }

        public LuaTable MapRendererGetTileSet ( LuaTable _self )
        {
            MapComponent component = (MapComponent) _self [ "original" ];
            _self.Dispose ();

            return LuaAssets [ component.GetTileSet ().Id ];
        }

        /// <summary>
        /// Sets the tileset without changing the map.
        /// </summary>
        public void MapRendererSetTileSet ( LuaTable _self, LuaTable _tileSet )
        {
            MapComponent component = (MapComponent) _self [ "original" ];
            _self.Dispose ();

            TileSet tileSet = (TileSet) _tileSet [ "original" ];
            _tileSet.Dispose ();
            component.SetTileSet ( tileSet );
        }

        public float MapRendererGetOpacity ( LuaTable _self )
        {
            MapComponent component = (MapComponent) _self [ "original" ];
            _self.Dispose ();

            return component.GetMapRenderer ().Opacity;
        }

        public void MapRendererSetOpacity ( LuaTable _self, float _fOpacity )
        {
            MapComponent component = (MapComponent) _self [ "original" ];
            _self.Dispose ();

            component.GetMapRenderer ().Opacity = _fOpacity;
        }

        #endregion

        #region Components.TextRenderer

        public LuaTable TextRendererGetFont ( LuaTable _self )
        {
            TextComponent component = (TextComponent) _self [ "original" ];
            _self.Dispose ();

            if ( component.GetFont () == null )
                return null;

            return LuaAssets [ component.GetFont ().Id ];
        }

        /// <summary>
        /// Sets the font from a font asset table.
        /// </summary>
        public void TextRendererSetFont ( LuaTable _self, LuaTable _font )
        {
            TextComponent component = (TextComponent) _self [ "original" ];
            _self.Dispose ();

            Font font = (Font) _font [ "original" ];
            _font.Dispose ();
            component.SetFont ( font );
        }

        public string TextRendererGetText ( LuaTable _self )
        {
            TextComponent component = (TextComponent) _self [ "original" ];
            _self.Dispose ();

            return component.GetTextRenderer ().Text;
        }

        public void TextRendererSetText ( LuaTable _self, string _strText )
        {
            TextComponent component = (TextComponent) _self [ "original" ];
            _self.Dispose ();

            component.GetTextRenderer ().Text = _strText;
        }

        public TextAlignment TextRendererGetAlignment ( LuaTable _self )
        {
            TextComponent component = (TextComponent) _self [ "original" ];
            _self.Dispose ();

            return component.GetTextRenderer ().Alignment;
        }

        public void TextRendererSetAlignment ( LuaTable _self, TextAlignment _alignment )
        {
            TextComponent component = (TextComponent) _self [ "original" ];
            _self.Dispose ();

            component.GetTextRenderer ().Alignment = _alignment;
        }

        public float TextRendererGetOpacity ( LuaTable _self )
        {
            TextComponent component = (TextComponent) _self [ "original" ];
            _self.Dispose ();

            return component.GetTextRenderer ().Opacity;
        }

        public void TextRendererSetOpacity ( LuaTable _self, float _fOpacity )
        {
            TextComponent component = (TextComponent) _self [ "original" ];
            _self.Dispose ();

            component.GetTextRenderer ().Opacity = _fOpacity;
        }

        public float TextRendererGetTextWidth ( LuaTable _self, string _strText = null )
        {
            TextComponent component = (TextComponent) _self [ "original" ];
            _self.Dispose ();

            // The measured width is multiplied by 0.0625, so a width of 160 gives 10; a nil text
            // is passed on as null.
            return component.GetTextRenderer ().GetTextWidth ( _strText ) * 0.0625f;
        }

        #endregion

        #region Components.Physics

        /// <summary>
        /// Sets the gravity for the whole physics world.
        /// </summary>
        public void CSPhysicsSetGravity ( LuaTable _luaGravity )
        {
            GameInstance.SetGravity ( UnpackLuaVector3 ( _luaGravity ) );
        }

        /// <summary>
        /// Takes one of the values in the BodyType table.
        /// </summary>
        public void PhysicsSetBodyType ( LuaTable _self, CraftStudioCommon.ProjectData.Components.Physics.RigidBodyType _bodyType )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            component.SetBodyType ( _bodyType );
        }

        /// <summary>
        /// Each flag freezes movement along one axis.
        /// </summary>
        public void PhysicsSetFreezePosition ( LuaTable _self, bool _bFreezeX, bool _bFreezeY, bool _bFreezeZ )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            component.SetFreezePosition ( _bFreezeX, _bFreezeY, _bFreezeZ );
        }

        public void PhysicsSetFreezeRotation ( LuaTable _self, bool _bFreezeX, bool _bFreezeY, bool _bFreezeZ )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            component.SetFreezeRotation ( _bFreezeX, _bFreezeY, _bFreezeZ );
        }

        public void PhysicsSetMass ( LuaTable _self, float _fMass )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            component.SetMass ( _fMass );
        }

        /// <summary>
        /// The box collider takes its size as a Lua Vector3; the sphere and capsule take plain
        /// numbers.
        /// </summary>
        public void PhysicsSetupAsBox ( LuaTable _self, LuaTable _luaSize )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            component.SetBoxCollider ( UnpackLuaVector3 ( _luaSize ) );
        }

        public void PhysicsSetupAsSphere ( LuaTable _self, float _fRadius )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            component.SetSphereCollider ( _fRadius );
        }

        public void PhysicsSetupAsCapsule ( LuaTable _self, float _fRadius, float _fHeight )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            component.SetCapsuleCollider ( _fRadius, _fHeight );
        }

        /// <summary>
        /// An explicit tileset takes precedence; otherwise the map's own tileset must exist in the
        /// game package.
        /// </summary>
        public void PhysicsSetupAsMap ( LuaTable _self, LuaTable _map, LuaTable _tileSet = null )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            Map map = (Map) _map [ "original" ];
            _map.Dispose ();
            // Stays null until one of the branches below supplies a tileset.
            TileSet tileset = null;
            if ( _tileSet != null )
            {
                tileset = (TileSet) _tileSet [ "original" ];
                _tileSet.Dispose ();
            }
            else if ( !GameInstance.GetHost ().GamePackage.TryGetAsset<TileSet> ( map.TileSetId, out tileset ) )
            {
                throw new ContentException ( string.Format ( "No tileset found with id: {0}", map.TileSetId ) );
            }
            component.SetMapCollider ( map, tileset );
        }

        /// <summary>
        /// Applies a force to the body, at _luaOffset from its center when given, else through the
        /// center.
        /// </summary>
        public void PhysicsApplyForce ( LuaTable _self, LuaTable _luaForce, LuaTable _luaOffset = null )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            IndexedVector3 force = new IndexedVector3 ( UnpackLuaVector3 ( _luaForce ) );
            if ( _luaOffset != null )
            {
                IndexedVector3 offset = new IndexedVector3 ( UnpackLuaVector3 ( _luaOffset ) );
                component.GetRigidBody ().ApplyForce ( ref force, ref offset );
            }
            else
                component.GetRigidBody ().ApplyCentralForce ( ref force );
            // Activate wakes the body, since Bullet does not move a body that has gone to sleep.
            component.GetRigidBody ().Activate ();
        }

        /// <summary>
        /// Same as PhysicsApplyForce, as an instant impulse.
        /// </summary>
        public void PhysicsApplyImpulse ( LuaTable _self, LuaTable _luaImpulse, LuaTable _luaOffset = null )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            IndexedVector3 impulse = new IndexedVector3 ( UnpackLuaVector3 ( _luaImpulse ) );
            if ( _luaOffset != null )
            {
                IndexedVector3 offset = new IndexedVector3 ( UnpackLuaVector3 ( _luaOffset ) );
                component.GetRigidBody ().ApplyImpulse ( ref impulse, ref offset );
            }
            else
                component.GetRigidBody ().ApplyCentralImpulse ( ref impulse );
            component.GetRigidBody ().Activate ();
        }

        /// <summary>
        /// Torque and torque impulse act about the body's center and also wake it.
        /// </summary>
        public void PhysicsApplyTorque ( LuaTable _self, LuaTable _luaTorque )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            IndexedVector3 torque = new IndexedVector3 ( UnpackLuaVector3 ( _luaTorque ) );
            component.GetRigidBody ().ApplyTorque ( ref torque );
            component.GetRigidBody ().Activate ();
        }

        public void PhysicsApplyTorqueImpulse ( LuaTable _self, LuaTable _luaImpulse )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            IndexedVector3 impulse = new IndexedVector3 ( UnpackLuaVector3 ( _luaImpulse ) );
            component.GetRigidBody ().ApplyTorqueImpulse ( ref impulse );
            component.GetRigidBody ().Activate ();
        }

        /// <summary>
        /// Current linear velocity as a new Lua Vector3.
        /// </summary>
        public LuaTable PhysicsGetLinearVelocity ( LuaTable _self )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            return CreateLuaVector3 ( component.GetRigidBody ().GetLinearVelocity () );
        }

        /// <summary>
        /// Replaces the velocity and wakes the body.
        /// </summary>
        public void PhysicsSetLinearVelocity ( LuaTable _self, LuaTable _luaVelocity )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            component.GetRigidBody ().SetLinearVelocity ( UnpackLuaVector3 ( _luaVelocity ) );
            component.GetRigidBody ().Activate ();
        }

        public LuaTable PhysicsGetAngularVelocity ( LuaTable _self )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            return CreateLuaVector3 ( component.GetRigidBody ().GetAngularVelocity () );
        }

        public void PhysicsSetAngularVelocity ( LuaTable _self, LuaTable _luaVelocity )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            component.GetRigidBody ().SetAngularVelocity ( UnpackLuaVector3 ( _luaVelocity ) );
            component.GetRigidBody ().Activate ();
        }

        /// <summary>
        /// Moves the object's transform to the world position, then calls SyncTransformToBody so
        /// the rigid body follows the transform.
        /// </summary>
        public void PhysicsWarpPosition ( LuaTable _self, LuaTable _luaPosition )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            component.GetGameObject ().GetPrimaryComponent ().SetWorldPosition ( UnpackLuaVector3 ( _luaPosition ) );
            component.SyncTransformToBody ();
        }

        /// <summary>
        /// Puts the body at the position at once, as the physics component's Teleport does.
        /// </summary>
        public void PhysicsTeleport ( LuaTable _self, LuaTable _luaPosition )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            component.Teleport ( UnpackLuaVector3 ( _luaPosition ) );
        }

        /// <summary>
        /// Offsets the world position, then syncs the body.
        /// </summary>
        public void PhysicsOffsetPosition ( LuaTable _self, LuaTable _luaOffset )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            component.GetGameObject ().GetPrimaryComponent ().SetWorldPosition ( component.GetGameObject ().GetPrimaryComponent ().GetWorldPosition () + UnpackLuaVector3 ( _luaOffset ) );
            component.SyncTransformToBody ();
        }

        /// <summary>
        /// The offset is rotated by the world orientation here, while TransformMoveOriented uses
        /// the local orientation.
        /// </summary>
        public void PhysicsOffsetPositionOriented ( LuaTable _self, LuaTable _luaOffset )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            component.GetGameObject ().GetPrimaryComponent ().SetWorldPosition ( component.GetGameObject ().GetPrimaryComponent ().GetWorldPosition () + Vector3.Transform ( UnpackLuaVector3 ( _luaOffset ), component.GetGameObject ().GetPrimaryComponent ().GetWorldOrientation () ) );
            component.SyncTransformToBody ();
        }

        /// <summary>
        /// Euler angles in degrees, mapped as in TransformSetEulerAngles, then the body is synced.
        /// </summary>
        public void PhysicsWarpEulerAngles ( LuaTable _self, LuaTable _luaAngles )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            Vector3 euler = UnpackLuaVector3 ( _luaAngles );
            component.GetGameObject ().GetPrimaryComponent ().SetWorldOrientation ( Quaternion.CreateFromYawPitchRoll ( MathHelper.ToRadians ( euler.Y ), MathHelper.ToRadians ( euler.X ), MathHelper.ToRadians ( euler.Z ) ) );
            component.SyncTransformToBody ();
        }

        public void PhysicsWarpOrientation ( LuaTable _self, LuaTable _luaQuaternion )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            component.GetGameObject ().GetPrimaryComponent ().SetWorldOrientation ( UnpackLuaQuaternion ( _luaQuaternion ) );
            component.SyncTransformToBody ();
        }

        /// <summary>
        /// Multiplies the world orientation on the left, as TransformRotateEulerAngles does, then
        /// syncs the body.
        /// </summary>
        public void PhysicsOffsetEulerAngles ( LuaTable _self, LuaTable _luaAngles )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            Vector3 euler = UnpackLuaVector3 ( _luaAngles );
            Quaternion curOrientation = component.GetGameObject ().GetPrimaryComponent ().GetWorldOrientation ();
            curOrientation = Quaternion.CreateFromYawPitchRoll ( MathHelper.ToRadians ( euler.Y ), MathHelper.ToRadians ( euler.X ), MathHelper.ToRadians ( euler.Z ) ) * curOrientation;
            component.GetGameObject ().GetPrimaryComponent ().SetWorldOrientation ( curOrientation );
            component.SyncTransformToBody ();
        }

        public void PhysicsOffsetOrientation ( LuaTable _self, LuaTable _luaQuaternion )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            Quaternion orientation = component.GetGameObject ().GetPrimaryComponent ().GetWorldOrientation ();
            orientation = UnpackLuaQuaternion ( _luaQuaternion ) * orientation;
            component.GetGameObject ().GetPrimaryComponent ().SetWorldOrientation ( orientation );
            component.SyncTransformToBody ();
        }

        /// <summary>
        /// Sets friction and wakes the body.
        /// </summary>
        public void PhysicsSetFriction ( LuaTable _self, float _fFriction )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            component.GetRigidBody ().SetFriction ( _fFriction );
            component.GetRigidBody ().Activate ();
        }

        public float PhysicsGetFriction ( LuaTable _self )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            return component.GetRigidBody ().GetFriction ();
        }

        /// <summary>
        /// Per-axis friction from a Lua Vector3.
        /// </summary>
        public void PhysicsSetAnisotropicFriction ( LuaTable _self, LuaTable _luaFriction )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            IndexedVector3 friction = new IndexedVector3 ( UnpackLuaVector3 ( _luaFriction ) );
            component.GetRigidBody ().SetAnisotropicFriction ( ref friction );
            component.GetRigidBody ().Activate ();
        }

        public LuaTable PhysicsGetAnisotropicFriction ( LuaTable _self )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();

            return CreateLuaVector3 ( component.GetRigidBody ().GetAnisotropicFriction () );
        }

        /// <summary>
        /// Joins two physics bodies with a hinge, each with its own anchor point and axis given as
        /// Lua Vector3 tables.
        /// </summary>
        public void PhysicsCreateHingeJoint ( LuaTable _self, LuaTable _other, LuaTable _anchorSelf, LuaTable _anchorOther, LuaTable _axisSelf, LuaTable _axisOther )
        {
            PhysicsComponent component = (PhysicsComponent) _self [ "original" ];
            _self.Dispose ();
            PhysicsComponent other = (PhysicsComponent) _other [ "original" ];
            _other.Dispose ();

            IndexedVector3 selfAnchor = new IndexedVector3 ( UnpackLuaVector3 ( _anchorSelf ) );
            IndexedVector3 otherAnchor = new IndexedVector3 ( UnpackLuaVector3 ( _anchorOther ) );
            IndexedVector3 selfAxis = new IndexedVector3 ( UnpackLuaVector3 ( _axisSelf ) );
            IndexedVector3 otherAxis = new IndexedVector3 ( UnpackLuaVector3 ( _axisOther ) );

            // The constraint is added to the physics world and not returned, so scripts cannot
            // reach it afterwards.
            GameInstance.GetPhysicsWorld ().AddConstraint ( new HingeConstraint ( component.GetRigidBody (), other.GetRigidBody (), ref selfAnchor, ref otherAnchor, ref selfAxis, ref otherAxis ) );
        }

        #endregion

        #region Component.NetworkSync

        /// <summary>
        /// Registers the component with the game under the network id _id, which messages name to
        /// reach it.
        /// </summary>
        public void NetworkSyncSetup ( LuaTable _self, uint _id )
        {
            NetworkSyncComponent component = (NetworkSyncComponent) _self [ "original" ];
            _self.Dispose ();

            // uint.MaxValue marks a component that has not been registered yet.
            if ( component.NetworkId != uint.MaxValue )
            {
                throw new InvalidOperationException ( "A NetworkSync component can only be registered once." );
            }

            GameInstance.RegisterRemoteObject ( component, _id );
        }

        /// <summary>
        /// Writes the message header and arguments: the message type byte, the sync id, the method
        /// name, then the argument table, or a single zero count when there are none.
        /// </summary>
        void PrepareRemoteMessage ( NetOutgoingMessage _msg, uint _uiSyncId, string _strMethodName, LuaTable _args )
        {
            // Lidgren writes a string with a length prefix, so the method name needs no
            // terminator.
            _msg.Write ( (byte) NetMessageType.GameObjectMessage );
            _msg.Write ( _uiSyncId );
            _msg.Write ( _strMethodName );
            // A call with method Hit and args {hp = 5} writes the type byte, the id, Hit, then
            // count 1, key tag 0, hp, value tag 1 and 5.0 as a double.
            if ( _args != null )
            {
                WriteRemoteMessageTable ( _msg, _args );
                _args.Dispose ();
            }
            else
                _msg.Write ( (byte) 0 );
        }

        /// <summary>
        /// Writes a Lua table depth-first. It writes a count byte, then each entry as a key tag (1
        /// for a number, 0 for a string), the key itself, a value tag and the value. Value tags are
        /// 0 for a string, 1 for a number sent as a double, 2 for a bool and 3 for a nested table
        /// written the same way. Lua numbers reach C# as long or double and are sent as double, so
        /// array indices travel as number keys with tag 1.
        /// </summary>
        void WriteRemoteMessageTable ( NetOutgoingMessage _msg, LuaTable _table )
        {
            // The entry count takes a single byte, so a table must stay within 255 entries; a
            // larger one throws ContentException before anything is sent.
            if ( _table.Keys.Count > byte.MaxValue )
                throw new ContentException ( string.Format ( "Not transmittable table: {0} entries (at most {1})", _table.Keys.Count, byte.MaxValue ) );
            // For an array such as {10, 20} the count is 2 and the keys 1.0 and 2.0 go out as
            // number keys.
            _msg.Write ( (byte) _table.Keys.Count );
            foreach ( KeyValuePair<object, object> entry in Lua.GetTableDict ( _table ) )
            {
                // Whole Lua numbers arrive as long and others as double; either is written as a
                // double with tag 1.
                bool bNumberKey = entry.Key is double || entry.Key is long;
                _msg.Write ( (byte) ( bNumberKey ? 1 : 0 ) );
                if ( bNumberKey )
                {
                    _msg.Write ( Convert.ToDouble ( entry.Key ) );
                }
                else
                {
                    // Any other key is cast to string; a key that is not a string, such as a table
                    // or a boolean, fails this cast and throws.
                    _msg.Write ( (string) entry.Key );
                }

                // Value types are tried in order: string, number, bool, nested table.
                string strValue = entry.Value as string;
                if ( strValue != null )
                {
                    _msg.Write ( (byte) BackupType.String );
                    _msg.Write ( strValue );
                }
                else if ( entry.Value is double || entry.Value is long )
                {
                    _msg.Write ( (byte) BackupType.Number );
                    _msg.Write ( Convert.ToDouble ( entry.Value ) );
                }
                else if ( entry.Value is bool )
                {
                    _msg.Write ( (byte) BackupType.Bool );
                    _msg.Write ( (bool) entry.Value );
                }
                else if ( entry.Value is LuaTable )
                {
                    // The nested table is written right after its tag, with its own count checked
                    // the same way.
                    _msg.Write ( (byte) BackupType.Table );
                    WriteRemoteMessageTable ( _msg, (LuaTable) entry.Value );
                }
                else
                    throw new ContentException ( string.Format ( "Not transmittable type: {0} (key '{1}')", entry.Value.GetType (), entry.Key ) );
            }
        }

        /// <summary>
        /// Sends a message addressed to this component's network id to every connected player, or
        /// only to the player ids listed in _recipients.
        /// </summary>
        public void NetworkSyncSendMessageToPlayers ( LuaTable _self, string _strMethodName, LuaTable _args = null, LuaTable _recipients = null, NetDeliveryMethod _method = NetDeliveryMethod.ReliableOrdered, int _channel = 0 )
        {
            NetworkSyncComponent component = (NetworkSyncComponent) _self [ "original" ];
            _self.Dispose ();

            // The component must have been through NetworkSyncSetup first.
            if ( component.NetworkId == uint.MaxValue )
            {
                throw new InvalidOperationException ( "NetworkSync should be registered to send messages." );
            }

            // Only a running server may send to players.
            if ( GameInstance.Server == null )
            {
                throw new InvalidOperationException ( "This method should only be called if the client is the server." );
            }

            // The message is created from the server peer that sends it.
            NetOutgoingMessage msg = GameInstance.Server.CreateMessage ();
            PrepareRemoteMessage ( msg, component.NetworkId, _strMethodName, _args );
            if ( _args != null )
            {
                _args.Dispose ();
            }

            // By default every current server connection receives it.
            List<NetConnection> recipients = GameInstance.Server.Connections;
            if ( _recipients != null )
            {
                recipients = new List<NetConnection> ();
                // Recipient values are player ids; Convert.ToUInt32 takes 3 or 3.0 alike, and an
                // id with no connected player throws KeyNotFoundException before anything is sent.
                foreach ( object recipient in Lua.GetTableDict ( _recipients ).Values )
                    recipients.Add ( GameInstance.GetPlayers () [ Convert.ToUInt32 ( recipient ) ].Connection );
                _recipients.Dispose ();
            }
            // Sent with the given delivery method and channel, ReliableOrdered on channel 0 by
            // default.
            GameInstance.Server.SendMessage ( msg, recipients, _method, _channel );
        }

        /// <summary>
        /// Sends a message addressed to this component's network id to the server.
        /// </summary>
        public void NetworkSyncSendMessageToServer ( LuaTable _self, string _strMethodName, LuaTable _args = null, NetDeliveryMethod _method = NetDeliveryMethod.ReliableOrdered, int _channel = 0 )
        {
            NetworkSyncComponent component = (NetworkSyncComponent) _self [ "original" ];
            _self.Dispose ();

            if ( component.NetworkId == uint.MaxValue )
            {
                throw new InvalidOperationException ( "NetworkSync should be registered to send messages." );
            }

            // The client must exist and be connected.
            if ( GameInstance.Client == null || GameInstance.Client.ConnectionStatus != NetConnectionStatus.Connected )
            {
                throw new InvalidOperationException ( "This method should only be called if the client is connected to the network." );
            }

            NetOutgoingMessage msg = GameInstance.Client.CreateMessage ();
            PrepareRemoteMessage ( msg, component.NetworkId, _strMethodName, _args );
            if ( _args != null )
            {
                _args.Dispose ();
            }

            // Sent with the given delivery method and channel.
            GameInstance.Client.SendMessage ( msg, _method, _channel );
        }

        #endregion

        #endregion
    }
}
