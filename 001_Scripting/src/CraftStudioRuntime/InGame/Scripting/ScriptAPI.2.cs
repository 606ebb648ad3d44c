/*
 * Builds the Lua scripting environment for a running game and exposes engine operations to scripts
 * as registered host functions. The constructor runs SetupAPI, which defines the global tables and
 * fills the asset, game-object and component bindings. It then wraps every package asset in a Lua
 * table, decodes sound assets into playable effects, and finally executes each script asset's
 * source. Most exposed methods follow one pattern: take the engine object stored under "__object"
 * in the Lua table passed as self, dispose that table handle, then act on the object. Vectors and
 * quaternions cross the boundary as Lua tables with x, y, z (and w) fields, read by the Unpack
 * helpers and built through cached Lua constructors. Scene loading is deferred: LoadScene only
 * records SceneIdToLoad, and Reset sets it back to ushort.MaxValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LuaInterface;
using System.IO;
using CraftStudioCommon.Runtime;
using CraftStudioCommon.ProjectData;
using BulletXNA.LinearMath;
using BulletXNA.BulletDynamics;
using CraftStudioCommon.ProjectData.Components.Physics;
using Microsoft.Xna.Framework.Audio;
using CraftStudioCommon.Xna;
using Microsoft.Xna.Framework;
using CraftStudioCommon.ProjectData.Components;
using Microsoft.Xna.Framework.Input;
using NuclearWinter;
using BulletXNA.BulletCollision;

namespace CraftStudioRuntime.InGame.Scripting
{
    /// <summary>
    /// Passed as the target object to every Lua.RegisterFunction call, so all public methods below
    /// run against this instance's GameInstance and Lua state.
    /// </summary>
    class ScriptAPI
    {
        /// <summary>
        /// Parent id that means "no parent GameObject". AppendScene and Instantiate seed their id
        /// maps with it, so scene nodes at the top level attach to the chosen parent. SetParent and
        /// GetParent test it to tell root objects apart. It equals ushort.MaxValue, the same value
        /// Reset stores in SceneIdToLoad.
        /// </summary>
        private const ushort RootNodeId = ushort.MaxValue;

        public GameWorld GameInstance { get; private set; }
        /// <summary>
        /// The single Lua state that every binding, asset table and script in this class shares.
        /// </summary>
        public Lua Lua { get; private set; }
        /// <summary>
        /// Lua wrapper tables keyed by asset id. The constructor fills them for every package asset
        /// and MapLoadFromPackage adds runtime-loaded ones. Getters such as ModelRendererGetModel
        /// and FindAsset hand back these stored tables rather than building new ones, so a script
        /// receives the same table for an asset each time.
        /// </summary>
        public Dictionary<ushort, LuaTable> LuaAssets { get; private set; }
        
        /// <summary>
        /// Scene id requested by LoadScene. ushort.MaxValue means no load is pending. This class
        /// only writes it; reading and acting on it happen outside this class.
        /// </summary>
        public ushort SceneIdToLoad { get; private set; }
        /// <summary>
        /// Lua constructor per engine component wrapper type, filled in SetupComponentsAPI and read
        /// by SetupLuaComponent with the component's exact runtime type as key.
        /// </summary>
        public Dictionary<Type, LuaFunction> LuaComponentNews { get; private set; }

        /// <summary>
        /// Cached Lua-side constructors, fetched in SetupAPI right after the matching .lua files
        /// run and before the global tables are rebound. CreateLuaVector3, CreateLuaQuaternion and
        /// CreateLuaRay call them.
        /// </summary>
        private LuaFunction mLuaVector3New;
        private LuaFunction mLuaQuaternionNew;
        private LuaFunction mLuaPlaneNew;
        private LuaFunction mLuaRayNew;
        /// <summary>
        /// Lua constructor per CLR asset type, filled in SetupAssetsAPI. Besides asset classes it
        /// also holds an entry for SoundEffectInstance, which SoundCreateInstance uses to wrap
        /// sound instances.
        /// </summary>
        private Dictionary<Type, LuaFunction> maLuaAssetNews;
        /// <summary>
        /// Decoded audio per Sound asset id. Only package sounds whose RawData is non-null get an
        /// entry, and SoundPlay and SoundCreateInstance index it by the sound's id.
        /// </summary>
        private Dictionary<ushort, SoundEffect> maSoundEffectsByAssetId;

        /// <summary>
        /// Calls the Lua constructor registered for the asset's exact runtime type, passing the
        /// asset as its only argument, and returns the first result as a LuaTable. A type with no
        /// entry makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        private LuaTable MakeLuaAsset(Asset _asset)
        {
            var luaNew = maLuaAssetNews[_asset.GetType()];
            return luaNew.Call(null, _asset)[0] as LuaTable;
        }

        private LuaFunction mLuaGameObjectNew;

        /// <summary>
        /// The order of steps matters. SetupAPI must come first because it fills maLuaAssetNews,
        /// which MakeLuaAsset reads. Scripts run only after every asset has its table, so a
        /// script's top-level code can already use FindAsset or other lookups into LuaAssets.
        /// </summary>
        public ScriptAPI(GameWorld _gameInstance)
        {
            GameInstance = _gameInstance;
            Lua = new Lua();
            maLuaAssetNews = new Dictionary<Type, LuaFunction>();
            LuaComponentNews = new Dictionary<Type, LuaFunction>();
            maSoundEffectsByAssetId = new Dictionary<ushort, SoundEffect>();
            SetupAPI();

            // Created after SetupAPI, because nothing during setup adds to it; only the
            // constructor loop below and later Lua calls to MapLoadFromPackage do.
            LuaAssets = new Dictionary<ushort, LuaTable>();
            var Scripts = new List<Script>();

            // First pass: each asset gets its Lua table, scripts are collected for the second
            // pass, and sounds with raw data are decoded once here so that playback never decodes
            // again.
            foreach (var asset in GameInstance.Game().Package().Assets.Values)
            {
                LuaAssets[asset.Id] = MakeLuaAsset(asset);
                var script = asset as Script;
                if (script != null) Scripts.Add(script);
                else
                {
                    var sound = asset as Sound;
                    if (sound != null && sound.RawData != null)
                    {
                        // SoundEffect.FromStream reads the whole buffer while the stream is open;
                        // the using block disposes the stream as soon as the effect is built.
                        using (MemoryStream stream = new MemoryStream(sound.RawData))
                            maSoundEffectsByAssetId[asset.Id] = SoundEffect.FromStream(stream);
                    }
                }
            }

            // Second pass: scripts run in the enumeration order of the package's Assets
            // dictionary, one chunk each.
            foreach (var script in Scripts)
            {
                // The global CurrentLuaAsset points at this script's own asset table while its
                // chunk runs, so the script's top-level code can reach its asset.
                Lua["CurrentLuaAsset"] = LuaAssets[script.Id];
                try
                {
                    // Visual scripts have no Lua text of their own, so they are serialized to Lua
                    // for the package's ScriptAPIVersion. Text scripts run their Content as
                    // written.
                    string strContent = script.IsVisual
                        ? script.SerializeToLua(GameInstance.Game().Package().ScriptAPIVersion)
                        : script.Content;

                    // The chunk name combines the asset's fully qualified name and its id, so Lua
                    // error messages and stack traces point to the script that failed.
                    Lua.DoString(strContent,
                        string.Format("{0} (AssetId {1})", GameInstance.Game().Package().AssetFQNames[script.Id], script.Id));
                }
                catch (LuaScriptException e)
                {
                    // A failing script is reported on standard error and the loop moves on, so one
                    // bad script does not stop the rest from compiling. Both catch blocks report
                    // the same way.
                    Console.Error.WriteLine("Error compiling {0} (AssetId {1}):", GameInstance.Game().Package().AssetFQNames[script.Id],
                                            script.Id);
                    Console.Error.WriteLine(e);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Error compiling {0} (AssetId {1}):", GameInstance.Game().Package().AssetFQNames[script.Id],
                                            script.Id);
                    Console.Error.WriteLine(e);
                }
            }

            // Cleared once all scripts have run, so later code does not see the last compiled
            // script as the current one.
            Lua["CurrentLuaAsset"] = null;
            Reset();
        }

        /// <summary>
        /// Registered as the global GetAssetPathInPackage. It returns the fully qualified package
        /// name of the asset wrapped by the given table, looked up by the asset's id in
        /// AssetFQNames.
        /// </summary>
        public string GetAssetPathInPackage(LuaTable _luaAsset)
        {
            var asset = _luaAsset["__object"] as Asset;
            // Like every binding here, it disposes the incoming table handle as soon as the engine
            // object has been read out of it. Only the CLR reference is released; the table stays
            // alive on the Lua side.
            _luaAsset.Dispose();

            return GameInstance.Game().Package().AssetFQNames[asset.Id];
        }

        /// <summary>
        /// Clears any pending scene request. The constructor calls it last, so a new instance
        /// starts with no scene pending.
        /// </summary>
        public void Reset()
        {
            SceneIdToLoad = ushort.MaxValue;
        }

        /// <summary>
        /// Registers the global functions, runs the Lua library files, caches the value-type
        /// constructors, then adds the Screen, Input and Audio tables before delegating to the
        /// asset, game-object and component setups.
        /// </summary>
        private void SetupAPI()
        {
            // The Lua library files are read from a "Lua" folder inside the game content root,
            // under the game's base directory.
            string strLuaDir = System.IO.Path.Combine(GameInstance.Game().GetBaseDirectory(), GameInstance.Game().Content.RootDirectory,
                                               "Lua");

            var scriptAPIType = GetType();

            Lua.NewTable("API");
            Lua["API"] = Lua["API"];
            // Each binding pairs a Lua name with a public method of this class looked up by name
            // through reflection. The method must stay public and keep its name for GetMethod to
            // find it.
            Lua.RegisterFunction("GetAssetPathInPackage", this, scriptAPIType.GetMethod("GetAssetPathInPackage"));
            Lua.RegisterFunction("Exit", this, scriptAPIType.GetMethod("Exit"));
            Lua.RegisterFunction("LoadScene", this, scriptAPIType.GetMethod("LoadScene"));
            Lua.RegisterFunction("AppendScene", this, scriptAPIType.GetMethod("AppendScene"));
            Lua.RegisterFunction("Instantiate", this, scriptAPIType.GetMethod("Instantiate"));
            Lua.RegisterFunction("Destroy", this, scriptAPIType.GetMethod("Destroy"));
            Lua.RegisterFunction("CreateGameObject", this, scriptAPIType.GetMethod("CreateGameObject"));
            Lua.RegisterFunction("FindGameObject", this, scriptAPIType.GetMethod("FindGameObject"));
            Lua.RegisterFunction("FindAsset", this, scriptAPIType.GetMethod("FindAsset"));


            // Math.lua and the value-type files run in this order, before any constructor is
            // fetched below.
            Lua.DoFile(Path.Combine(strLuaDir, Path.Combine("API", "Math.lua")));
            Lua.DoFile(Path.Combine(strLuaDir, Path.Combine("API", "Vector3.lua")));
            Lua.DoFile(Path.Combine(strLuaDir, Path.Combine("API", "Quaternion.lua")));
            Lua.DoFile(Path.Combine(strLuaDir, Path.Combine("API", "Plane.lua")));
            Lua.DoFile(Path.Combine(strLuaDir, Path.Combine("API", "Ray.lua")));

            // Packages whose ScriptAPIVersion is below 3 also get the aliases Quat and vec3. They
            // are assigned before the global tables are rebound further down, so the aliases keep
            // referring to the tables the Lua files defined.
            if (GameInstance.Game().Package().ScriptAPIVersion < 3)
            {
                Lua["Quat"] = Lua["Quaternion"];
                Lua["vec3"] = Lua["Vector3"];
            }

            // These constructors must be fetched now, while Vector3, Quaternion, Plane and Ray
            // still hold the tables built by the library files. The cached functions keep working
            // after the globals are replaced.
            mLuaVector3New = Lua.GetFunction("Vector3.new");
            mLuaQuaternionNew = Lua.GetFunction("Quaternion.new");
            mLuaPlaneNew = Lua.GetFunction("Plane.new");
            mLuaRayNew = Lua.GetFunction("Ray.new");

            // The ray tests are global functions that take a Lua ray and a renderer table. They
            // return the hit distance and pass their out parameters back as additional results.
            Lua.RegisterFunction("RayIntersectsModelRenderer", this, scriptAPIType.GetMethod("RayIntersectsModelRenderer"));
            Lua.RegisterFunction("RayIntersectsMapRenderer", this, scriptAPIType.GetMethod("RayIntersectsMapRenderer"));

            // Rebinds the Vector3, Quaternion and Plane globals to fresh tables whose __index is
            // the table itself. Ray is not rebound, and the cached constructors above are not
            // affected by this step.
            Lua.DoString("Vector3 = {}; Vector3.__index = Vector3;");
            Lua.DoString("Quaternion = {}; Quaternion.__index = Quaternion;");
            Lua.DoString("Plane = {}; Plane.__index = Plane;");

            // Screen, Input and Audio are plain namespace tables whose fields are host functions,
            // called with a dot and no self argument.
            Lua.NewTable("Screen");
            Lua.RegisterFunction("Screen.SetFullScreen", this, scriptAPIType.GetMethod("ScreenSetFullScreen"));
            Lua.RegisterFunction("Screen.GetSize", this, scriptAPIType.GetMethod("ScreenGetSize"));
            Lua.RegisterFunction("Screen.SetSize", this, scriptAPIType.GetMethod("ScreenSetSize"));
            Lua.RegisterFunction("Screen.SetResizable", this, scriptAPIType.GetMethod("ScreenSetResizable"));

            Lua.NewTable("Input");
            Lua.RegisterFunction("Input.GetAxis", this, scriptAPIType.GetMethod("InputGetAxis"));
            Lua.RegisterFunction("Input.IsButtonDown", this, scriptAPIType.GetMethod("InputIsButtonDown"));
            Lua.RegisterFunction("Input.WasButtonJustPressed", this, scriptAPIType.GetMethod("InputWasButtonJustPressed"));
            Lua.RegisterFunction("Input.WasButtonJustReleased", this, scriptAPIType.GetMethod("InputWasButtonJustReleased"));
            Lua.RegisterFunction("Input.SetMouseVisible", this, scriptAPIType.GetMethod("InputSetMouseVisible"));
            Lua.RegisterFunction("Input.LockMouse", this, scriptAPIType.GetMethod("InputLockMouse"));
            Lua.RegisterFunction("Input.UnlockMouse", this, scriptAPIType.GetMethod("InputUnlockMouse"));
            Lua.RegisterFunction("Input.GetMousePosition", this, scriptAPIType.GetMethod("InputGetMousePosition"));
            Lua.RegisterFunction("Input.GetMouseDelta", this, scriptAPIType.GetMethod("InputGetMouseDelta"));

            Lua.NewTable("Audio");
            Lua.RegisterFunction("Audio.SetMasterVolume", this, scriptAPIType.GetMethod("AudioSetMasterVolume"));
            Lua.RegisterFunction("Audio.GetMasterVolume", this, scriptAPIType.GetMethod("AudioGetMasterVolume"));

            // Called in this order. SetupAssetsAPI fills maLuaAssetNews, which the constructor's
            // asset loop depends on once SetupAPI returns.
            SetupAssetsAPI();
            SetupGameObjectAPI();
            SetupComponentsAPI();
            
            // Vector2 exists only for packages with ScriptAPIVersion 5 or higher. Its library file
            // runs first, and then the global is rebound the same way as Vector3.
            if (GameInstance.Game().Package().ScriptAPIVersion >= 5)
            {
                Lua.DoFile(Path.Combine(strLuaDir, "API/Vector2.lua"));
                Lua.DoString("Vector2 = {}; Vector2.__index = Vector2;");
            }
        }

        /// <summary>
        /// For each asset kind it runs CSAssetNew with the kind's name, stores Name.new in
        /// maLuaAssetNews, and then registers Name.new again as MapLoadFromPackage. The store must
        /// come before the registration, because registering replaces that field. Afterwards,
        /// engine code builds tables with the stored Lua function, while a script calling
        /// Name.new(path) loads a fresh asset from the package.
        /// </summary>
        private void SetupAssetsAPI()
        {
            var scriptAPIType = GetType();
            // Format template that calls CSAssetNew with the asset kind's name as a quoted Lua
            // string.
            var luaAssetNew = "CSAssetNew(\"{0}\")";
        
            // Sprite
            Lua.DoString(string.Format(luaAssetNew, "Sprite"));
            maLuaAssetNews[typeof(Sprite)] = Lua.GetFunction("Sprite.new");
            Lua.RegisterFunction("Sprite.new", this, scriptAPIType.GetMethod("MapLoadFromPackage"));

            // Model
            Lua.DoString(string.Format(luaAssetNew, "Model"));
            maLuaAssetNews[typeof(Model)] = Lua.GetFunction("Model.new");
            Lua.RegisterFunction("Model.new", this, scriptAPIType.GetMethod("MapLoadFromPackage"));

            Lua.DoString(string.Format(luaAssetNew, "ModelAnimation"));
            maLuaAssetNews[typeof(ModelAnimation)] = Lua.GetFunction("ModelAnimation.new");
            Lua.RegisterFunction("ModelAnimation.new", this, scriptAPIType.GetMethod("MapLoadFromPackage"));

            // Map
            Lua.DoString(string.Format(luaAssetNew, "Map"));
            maLuaAssetNews[typeof(Map)] = Lua.GetFunction("Map.new");
            Lua.RegisterFunction("Map.new", this, scriptAPIType.GetMethod("MapLoadFromPackage"));
            Lua.RegisterFunction("Map.GetBlockIDAt", this, scriptAPIType.GetMethod("MapGetBlockIDAt"));
            Lua.RegisterFunction("Map.GetBlockOrientationAt", this, scriptAPIType.GetMethod("MapGetBlockOrientationAt"));
            Lua.RegisterFunction("Map.SetBlockAt", this, scriptAPIType.GetMethod("MapSetBlockAt"));
            Lua.NewTable("BlockOrientation");
            // Copies every BlockOrientation member into the BlockOrientation table by name.
            // Enum.Parse turns each name back into its enum value, so scripts can pass these
            // values straight to Map.SetBlockAt.
            foreach (string strName in Enum.GetNames(typeof(BlockOrientation)))
                Lua["BlockOrientation." + strName] = (BlockOrientation)Enum.Parse(typeof(BlockOrientation), strName);

            // TileSet
            Lua.DoString(string.Format(luaAssetNew, "TileSet"));
            maLuaAssetNews[typeof(TileSet)] = Lua.GetFunction("TileSet.new");
            Lua.RegisterFunction("TileSet.new", this, scriptAPIType.GetMethod("MapLoadFromPackage"));
            Lua.RegisterFunction("TileSet.GetBlockTypeShape", this, scriptAPIType.GetMethod("TileSetGetBlockTypeShape"));
            Lua.RegisterFunction("TileSet.GetTileSize", this, scriptAPIType.GetMethod("TileSetGetTileSize"));
            Lua.NewTable("BlockShape");
            foreach (string strName in Enum.GetNames(typeof(BlockShape)))
                Lua["BlockShape." + strName] = (BlockShape)Enum.Parse(typeof(BlockShape), strName);
            Lua.DoString(string.Format(luaAssetNew, "Scene"));
            maLuaAssetNews[typeof(Scene)] = Lua.GetFunction("Scene.new");
            Lua.RegisterFunction("Scene.new", this, scriptAPIType.GetMethod("MapLoadFromPackage"));

            // Script
            Lua.DoString(string.Format(luaAssetNew, "Script"));
            maLuaAssetNews[typeof(Script)] = Lua.GetFunction("Script.new");
            Lua.RegisterFunction("Script.new", this, scriptAPIType.GetMethod("MapLoadFromPackage"));

            // Document
            Lua.DoString(string.Format(luaAssetNew, "Document"));
            // Document assets are set up through CSAssetNew("Document"), but their constructor is
            // read from Text.new, and the script-facing loader is also registered as Text.new.
            maLuaAssetNews[typeof(Document)] = Lua.GetFunction("Text.new");
            Lua.RegisterFunction("Text.new", this, scriptAPIType.GetMethod("MapLoadFromPackage"));

            // Sound
            Lua.DoString(string.Format(luaAssetNew, "Sound"));
            Lua.DoString(string.Format(luaAssetNew, "SoundInstance"));
            // Sound gets an asset constructor, but SoundInstance is keyed by SoundEffectInstance,
            // a runtime object that is not an asset. Only Sound.new is redirected to
            // MapLoadFromPackage; SoundInstance.new keeps its Lua definition.
            maLuaAssetNews[typeof(Sound)] = Lua.GetFunction("Sound.new");
            maLuaAssetNews[typeof(SoundEffectInstance)] = Lua.GetFunction("SoundInstance.new");

            Lua.RegisterFunction("Sound.new", this, scriptAPIType.GetMethod("MapLoadFromPackage"));
            Lua.RegisterFunction("Sound.Play", this, scriptAPIType.GetMethod("SoundPlay"));
            Lua.RegisterFunction("Sound.CreateInstance", this, scriptAPIType.GetMethod("SoundCreateInstance"));
            Lua.RegisterFunction("SoundInstance.Play", this, scriptAPIType.GetMethod("SoundInstancePlay"));
            Lua.RegisterFunction("SoundInstance.Stop", this, scriptAPIType.GetMethod("SoundInstanceStop"));
            Lua.RegisterFunction("SoundInstance.Pause", this, scriptAPIType.GetMethod("SoundInstancePause"));
            Lua.RegisterFunction("SoundInstance.Resume", this, scriptAPIType.GetMethod("SoundInstanceResume"));
            Lua.RegisterFunction("SoundInstance.SetVolume", this, scriptAPIType.GetMethod("SoundInstanceSetVolume"));
            Lua.RegisterFunction("SoundInstance.GetVolume", this, scriptAPIType.GetMethod("SoundInstanceGetVolume"));
            Lua.RegisterFunction("SoundInstance.SetPitch", this, scriptAPIType.GetMethod("SoundInstanceSetPitch"));
            Lua.RegisterFunction("SoundInstance.GetPitch", this, scriptAPIType.GetMethod("SoundInstanceGetPitch"));
            Lua.RegisterFunction("SoundInstance.SetPan", this, scriptAPIType.GetMethod("SoundInstanceSetPan"));
            Lua.RegisterFunction("SoundInstance.GetPan", this, scriptAPIType.GetMethod("SoundInstanceGetPan"));
            Lua.RegisterFunction("SoundInstance.SetLoop", this, scriptAPIType.GetMethod("SoundInstanceSetLoop"));
            Lua.RegisterFunction("SoundInstance.GetLoop", this, scriptAPIType.GetMethod("SoundInstanceGetLoop"));
            Lua.RegisterFunction("SoundInstance.GetState", this, scriptAPIType.GetMethod("SoundInstanceGetState"));
            
            // Exposes the XNA SoundState values so scripts can compare them with the result of
            // SoundInstance.GetState.
            Lua.NewTable("SoundState");
            Lua["SoundState.Playing"] = SoundState.Playing;
            Lua["SoundState.Paused"] = SoundState.Paused;
            Lua["SoundState.Stopped"] = SoundState.Stopped;
        }

        /// <summary>
        /// Defines the GameObject table, caches its new field for SetupLuaGameObject, and binds the
        /// GameObject methods. Every method takes the GameObject table as its first (self)
        /// argument.
        /// </summary>
        private void SetupGameObjectAPI()
        {
            var scriptAPIType = GetType();
        
            Lua.DoString("GameObject = {}; GameObject.__index = GameObject;");
            this.mLuaGameObjectNew = Lua.GetFunction("GameObject.new");
            Lua.RegisterFunction("GameObject.GetName", this, scriptAPIType.GetMethod("GameObjectGetName"));
            Lua.RegisterFunction("GameObject.SetName", this, scriptAPIType.GetMethod("GameObjectSetName"));
            Lua.RegisterFunction("GameObject.CreateComponent", this, scriptAPIType.GetMethod("GameObjectCreateComponent"));
            Lua.RegisterFunction("GameObject.CreateScriptedBehavior", this,
                                 scriptAPIType.GetMethod("GameObjectCreateScriptedBehavior"));
            Lua.RegisterFunction("GameObject.GetComponent", this, scriptAPIType.GetMethod("GameObjectGetComponent"));
            Lua.RegisterFunction("GameObject.GetScriptedBehavior", this,
                                 scriptAPIType.GetMethod("GameObjectGetScriptedBehavior"));
            Lua.RegisterFunction("GameObject.GetScriptedBehaviorByScriptName", this,
                                 scriptAPIType.GetMethod("GameObjectGetScriptedBehaviorByScriptName"));
            Lua.RegisterFunction("GameObject.SetParent", this, scriptAPIType.GetMethod("GameObjectSetParent"));
            Lua.RegisterFunction("GameObject.GetParent", this, scriptAPIType.GetMethod("GameObjectGetParent"));

            // FindChild is bound for every version. Packages below version 4 also get
            // FindChildrenByName.
            if (GameInstance.Game().Package().ScriptAPIVersion >= 4)
                Lua.RegisterFunction("GameObject.FindChild", this, scriptAPIType.GetMethod("GameObjectFindChild"));
            else
            {
                Lua.RegisterFunction("GameObject.FindChildrenByName", this,
                                     scriptAPIType.GetMethod("GameObjectFindChildrenByName"));
                Lua.RegisterFunction("GameObject.FindChild", this, scriptAPIType.GetMethod("GameObjectFindChild"));
            }

            Lua.RegisterFunction("GameObject.GetChildren", this, scriptAPIType.GetMethod("GameObjectGetChildren"));

            // GetRootGameObjects is a global function, not a GameObject method, because it needs
            // no self object.
            Lua.RegisterFunction("GetRootGameObjects", this, scriptAPIType.GetMethod("GetRootGameObjects"));
            Lua.RegisterFunction("GameObject.SendMessage", this, scriptAPIType.GetMethod("GameObjectSendMessage"));
        }

        /// <summary>
        /// Defines one Lua table per component type, records its new function in LuaComponentNews,
        /// and binds that type's methods, with Transform bindings chosen by package version.
        /// </summary>
        private void SetupComponentsAPI()
        {
            var scriptAPIType = GetType();

            // Transform
            Lua.DoString("Transform = {}; Transform.__index = Transform;");
            LuaComponentNews[typeof(TransformComponent)] = Lua.GetFunction("Transform.new");
            // For packages below version 1 the listed Transform setters bind to methods whose
            // names end in "Depth". For example, Transform.SetPosition then looks up
            // "TransformSetPositionDepth". Later versions use the plain names.
            string SuffixDepth = GameInstance.Game().Package().ScriptAPIVersion < 1 ? "Depth" : string.Empty;
            // Below version 2, Rotate and RotateLocal take Euler angles. From version 2 on, those
            // names take quaternions, and the Euler-angle forms are bound as RotateEulerAngles and
            // RotateLocalEulerAngles.
            bool bBackwardCompat = GameInstance.Game().Package().ScriptAPIVersion < 2;

            Lua.RegisterFunction("Transform.SetPosition", this, scriptAPIType.GetMethod("TransformSetPosition" + SuffixDepth));
            Lua.RegisterFunction("Transform.SetLocalPosition", this, scriptAPIType.GetMethod("TransformSetLocalPosition" + SuffixDepth));
            Lua.RegisterFunction("Transform.SetOrientation", this, scriptAPIType.GetMethod("TransformSetOrientation" + SuffixDepth));
            Lua.RegisterFunction("Transform.SetLocalOrientation", this, scriptAPIType.GetMethod("TransformSetLocalOrientation" + SuffixDepth));
            Lua.RegisterFunction("Transform.SetLocalScale", this, scriptAPIType.GetMethod("TransformSetLocalScale"));
            Lua.RegisterFunction("Transform.SetEulerAngles", this, scriptAPIType.GetMethod("TransformSetEulerAngles"));
            Lua.RegisterFunction("Transform.SetLocalEulerAngles", this, scriptAPIType.GetMethod("TransformSetLocalEulerAngles" + SuffixDepth));

            Lua.RegisterFunction("Transform.GetPosition", this, scriptAPIType.GetMethod("TransformGetPosition"));
            Lua.RegisterFunction("Transform.GetLocalPosition", this, scriptAPIType.GetMethod("TransformGetLocalPosition"));
            Lua.RegisterFunction("Transform.GetEulerAngles", this, scriptAPIType.GetMethod("TransformGetEulerAngles"));
            Lua.RegisterFunction("Transform.GetLocalEulerAngles", this, scriptAPIType.GetMethod("TransformGetLocalEulerAngles"));
            Lua.RegisterFunction("Transform.GetOrientation", this, scriptAPIType.GetMethod("TransformGetOrientation"));
            Lua.RegisterFunction("Transform.GetLocalOrientation", this, scriptAPIType.GetMethod("TransformGetLocalOrientation"));
            Lua.RegisterFunction("Transform.GetLocalScale", this, scriptAPIType.GetMethod("TransformGetLocalScale"));
            Lua.RegisterFunction("Transform.Move", this, scriptAPIType.GetMethod("TransformMove" + SuffixDepth));
            Lua.RegisterFunction("Transform.MoveOriented", this, scriptAPIType.GetMethod("TransformMoveOriented" + SuffixDepth));
            Lua.RegisterFunction("Transform.MoveLocal", this, scriptAPIType.GetMethod("TransformMoveLocal" + SuffixDepth));
            if (bBackwardCompat)
            {
                Lua.RegisterFunction("Transform.Rotate", this, scriptAPIType.GetMethod("TransformRotateEulerAngles" + SuffixDepth));
                Lua.RegisterFunction("Transform.RotateLocal", this, scriptAPIType.GetMethod("TransformRotateLocalEulerAngles" + SuffixDepth));
            }
            else
            {
                // No suffix is needed in this branch: it only runs for version 2 and up, where
                // SuffixDepth is already empty.
                Lua.RegisterFunction("Transform.RotateEulerAngles", this, scriptAPIType.GetMethod("TransformRotateEulerAngles"));
                Lua.RegisterFunction("Transform.RotateLocalEulerAngles", this, scriptAPIType.GetMethod("TransformRotateLocalEulerAngles"));
                Lua.RegisterFunction("Transform.Rotate", this, scriptAPIType.GetMethod("TransformRotate"));
                Lua.RegisterFunction("Transform.RotateLocal", this, scriptAPIType.GetMethod("TransformRotateLocal"));
            }

            // Camera
            Lua.DoString("Camera = {}; Camera.__index = Camera;");
            LuaComponentNews[typeof(CameraComponent)] = Lua.GetFunction("Camera.new");
            Lua.RegisterFunction("Camera.SetProjectionMode", this, scriptAPIType.GetMethod("CameraSetProjectionMode"));
            Lua.RegisterFunction("Camera.SetFOV", this, scriptAPIType.GetMethod("CameraSetFOV"));
            Lua.RegisterFunction("Camera.SetOrthographicScale", this, scriptAPIType.GetMethod("CameraSetOrthographicScale"));
            Lua.RegisterFunction("Camera.SetRenderViewportPosition", this, scriptAPIType.GetMethod("CameraSetRenderViewportPosition"));
            Lua.RegisterFunction("Camera.SetRenderViewportSize", this, scriptAPIType.GetMethod("CameraSetRenderViewportSize"));
            Lua.RegisterFunction("Camera.CreateRay", this, scriptAPIType.GetMethod("CameraCreateRay"));
            // Nested constant table, so scripts write Camera.ProjectionMode.Perspective and pass
            // it to Camera.SetProjectionMode.
            Lua.NewTable("Camera.ProjectionMode");
            Lua["Camera.ProjectionMode.Perspective"] = Camera.CameraProjectionMode.Perspective;
            Lua["Camera.ProjectionMode.Orthographic"] = Camera.CameraProjectionMode.Orthographic;

            // ModelRenderer
            Lua.DoString("ModelRenderer = {}; ModelRenderer.__index = ModelRenderer;");
            LuaComponentNews[typeof(ModelComponent)] = Lua.GetFunction("ModelRenderer.new");
            Lua.RegisterFunction("ModelRenderer.SetAnimation", this, scriptAPIType.GetMethod("ModelRendererSetAnimation"));
            Lua.RegisterFunction("ModelRenderer.GetAnimation", this, scriptAPIType.GetMethod("ModelRendererGetAnimation"));
            Lua.RegisterFunction("ModelRenderer.StartAnimationPlayback", this, scriptAPIType.GetMethod("ModelRendererStartAnimationPlayback"));
            Lua.RegisterFunction("ModelRenderer.StopAnimationPlayback", this, scriptAPIType.GetMethod("ModelRendererStopAnimationPlayback"));
            Lua.RegisterFunction("ModelRenderer.GetAnimationTime", this, scriptAPIType.GetMethod("ModelRendererGetAnimationTime"));
            Lua.RegisterFunction("ModelRenderer.SetAnimationTime", this, scriptAPIType.GetMethod("ModelRendererSetAnimationTime"));
            Lua.RegisterFunction("ModelRenderer.GetAnimationDuration", this, scriptAPIType.GetMethod("ModelRendererGetAnimationDuration"));
            Lua.RegisterFunction("ModelRenderer.IsAnimationPlaying", this, scriptAPIType.GetMethod("ModelRendererIsAnimationPlaying"));
            Lua.RegisterFunction("ModelRenderer.GetOpacity", this, scriptAPIType.GetMethod("ModelRendererGetOpacity"));
            Lua.RegisterFunction("ModelRenderer.SetOpacity", this, scriptAPIType.GetMethod("ModelRendererSetOpacity"));
            Lua.RegisterFunction("ModelRenderer.GetModel", this, scriptAPIType.GetMethod("ModelRendererGetModel"));
            Lua.RegisterFunction("ModelRenderer.SetModel", this, scriptAPIType.GetMethod("ModelRendererSetModel"));
            Lua.RegisterFunction("ModelRenderer.GetBlockTransform", this, scriptAPIType.GetMethod("ModelRendererGetBlockTransform"));

            // MapRenderer
            Lua.DoString("MapRenderer = {}; MapRenderer.__index = MapRenderer;");
            LuaComponentNews[typeof(MapComponent)] = Lua.GetFunction("MapRenderer.new");
            Lua.RegisterFunction("MapRenderer.GetMap", this, scriptAPIType.GetMethod("MapRendererGetMap"));
            Lua.RegisterFunction("MapRenderer.SetMap", this, scriptAPIType.GetMethod("MapRendererSetMap"));
            Lua.RegisterFunction("MapRenderer.GetTileSet", this, scriptAPIType.GetMethod("MapRendererGetTileSet"));
            Lua.RegisterFunction("MapRenderer.SetTileSet", this, scriptAPIType.GetMethod("MapRendererSetTileSet"));
            Lua.RegisterFunction("MapRenderer.GetOpacity", this, scriptAPIType.GetMethod("MapRendererGetOpacity"));
            Lua.RegisterFunction("MapRenderer.SetOpacity", this, scriptAPIType.GetMethod("MapRendererSetOpacity"));

            // ScriptedBehavior
            Lua.DoString("ScriptedBehavior = {}; ScriptedBehavior.__index = ScriptedBehavior;");
            // ScriptedBehavior gets a constructor but no host methods here. Its behavior comes
            // from the script's own Lua table.
            LuaComponentNews[typeof(ScriptComponent)] = Lua.GetFunction("ScriptedBehavior.new");

            // Physics
            Lua.DoString("Physics = {}; Physics.__index = Physics;");
            LuaComponentNews[typeof(PhysicsComponent)] = Lua.GetFunction("Physics.new");
            // Gravity is world-wide, so it is bound as the global CSPhysicsSetGravity rather than
            // as a method taking a Physics self.
            Lua.RegisterFunction("CSPhysicsSetGravity", this, scriptAPIType.GetMethod("CSPhysicsSetGravity"));
            // Constants
            Lua.NewTable("RigidBodyType");
            // Enum values are stored directly, so Physics.SetBodyType receives the RigidBodyType
            // it expects.
            Lua["RigidBodyType.Dynamic"] = RigidBodyType.Dynamic;
            Lua["RigidBodyType.Kinematic"] = RigidBodyType.Kinematic;
            Lua["RigidBodyType.Static"] = RigidBodyType.Static;

            Lua.RegisterFunction("Physics.SetBodyType", this, scriptAPIType.GetMethod("PhysicsSetBodyType"));
            Lua.RegisterFunction("Physics.SetFreezePosition", this, scriptAPIType.GetMethod("PhysicsSetFreezePosition"));
            Lua.RegisterFunction("Physics.SetFreezeRotation", this, scriptAPIType.GetMethod("PhysicsSetFreezeRotation"));
            Lua.RegisterFunction("Physics.SetMass", this, scriptAPIType.GetMethod("PhysicsSetMass"));
            Lua.RegisterFunction("Physics.SetupAsBox", this, scriptAPIType.GetMethod("PhysicsSetupAsBox"));
            Lua.RegisterFunction("Physics.SetupAsSphere", this, scriptAPIType.GetMethod("PhysicsSetupAsSphere"));
            Lua.RegisterFunction("Physics.SetupAsCapsule", this, scriptAPIType.GetMethod("PhysicsSetupAsCapsule"));
            Lua.RegisterFunction("Physics.SetupAsMap", this, scriptAPIType.GetMethod("PhysicsSetupAsMap"));
            Lua.RegisterFunction("Physics.Teleport", this, scriptAPIType.GetMethod("PhysicsTeleport"));
            Lua.RegisterFunction("Physics.ApplyForce", this, scriptAPIType.GetMethod("PhysicsApplyForce"));
            Lua.RegisterFunction("Physics.ApplyImpulse", this, scriptAPIType.GetMethod("PhysicsApplyImpulse"));
            Lua.RegisterFunction("Physics.ApplyTorque", this, scriptAPIType.GetMethod("PhysicsApplyTorque"));
            Lua.RegisterFunction("Physics.ApplyTorqueImpulse", this, scriptAPIType.GetMethod("PhysicsApplyTorqueImpulse"));
            Lua.RegisterFunction("Physics.GetLinearVelocity", this, scriptAPIType.GetMethod("PhysicsGetLinearVelocity"));
            Lua.RegisterFunction("Physics.SetLinearVelocity", this, scriptAPIType.GetMethod("PhysicsSetLinearVelocity"));
            Lua.RegisterFunction("Physics.GetAngularVelocity", this, scriptAPIType.GetMethod("PhysicsGetAngularVelocity"));
            Lua.RegisterFunction("Physics.SetAngularVelocity", this, scriptAPIType.GetMethod("PhysicsSetAngularVelocity"));
            Lua.RegisterFunction("Physics.SetFriction", this, scriptAPIType.GetMethod("PhysicsSetFriction"));
            Lua.RegisterFunction("Physics.GetFriction", this, scriptAPIType.GetMethod("PhysicsGetFriction"));
            Lua.RegisterFunction("Physics.SetAnisotropicFriction", this, scriptAPIType.GetMethod("PhysicsSetAnisotropicFriction"));
            Lua.RegisterFunction("Physics.GetAnisotropicFriction", this, scriptAPIType.GetMethod("PhysicsGetAnisotropicFriction"));
            // Constraints
            Lua.RegisterFunction("Physics.CreateHingeJoint", this, scriptAPIType.GetMethod("PhysicsCreateHingeJoint"));
        }

        /// <summary>
        /// Builds a GameObject's Lua table by calling the cached GameObject.new with the engine
        /// object, and returns the first result.
        /// </summary>
        internal LuaTable SetupLuaGameObject(GameObject _obj)
        {
            return this.mLuaGameObjectNew.Call(null, _obj)[0] as LuaTable;
        }

        /// <summary>
        /// Looks up the constructor by the component's exact runtime type. It passes both the
        /// component and its GameObject's Lua table, so the new component table can reach its
        /// owner.
        /// </summary>
        internal LuaTable SetupLuaComponent(ComponentBase _component)
        {
            var componentType = _component.GetType();
            var luaNew = LuaComponentNews[componentType];
            return luaNew.Call(null, _component, _component.GetGameObject().LuaTable())[0] as LuaTable;
        }

        /// <summary>
        /// Lua numbers reach the CLR as boxed doubles. Each field is therefore unboxed as double
        /// and then narrowed to float; a direct float cast of a boxed double throws
        /// InvalidCastException, and a missing field (null) throws when unboxed. For example, {x=1,
        /// y=2.5, z=-3} becomes Vector3(1, 2.5, -3). The table handle is disposed here, so callers
        /// must not use it afterwards.
        /// </summary>
        internal Vector3 UnpackLuaVector3(LuaTable _vLua)
        {
            var v = new Vector3((float)(double)_vLua["x"], (float)(double)_vLua["y"], (float)(double)_vLua["z"]);
            _vLua.Dispose();
            return v;
        }

        /// <summary>
        /// Calls the cached Vector3.new with the three components. Values returned to Lua pass true
        /// for _bIsOrphaned; helpers that only store the table and then dispose it themselves pass
        /// false.
        /// </summary>
        internal LuaTable CreateLuaVector3(Vector3 _v, bool _bIsOrphaned = true)
        {
            var vNew = mLuaVector3New.Call(null, _v.X, _v.Y, _v.Z)[0] as LuaTable;
            vNew.IsOrphaned = _bIsOrphaned;
            return vNew;
        }

        /// <summary>
        /// Same unboxing rules as UnpackLuaVector3, reading x, y, z and w in XNA's component order,
        /// and it also disposes the table.
        /// </summary>
        internal Quaternion UnpackLuaQuaternion(LuaTable _qLua)
        {
            var q = new Quaternion((float)(double)_qLua["x"], (float)(double)_qLua["y"], (float)(double)_qLua["z"],
                                   (float)(double)_qLua["w"]);
            _qLua.Dispose();
            return q;
        }

        /// <summary>
        /// Calls the cached Quaternion.new with X, Y, Z and W, and sets the orphan flag the same
        /// way as CreateLuaVector3.
        /// </summary>
        internal LuaTable CreateLuaQuaternion(Quaternion _q, bool _bIsOrphaned = true)
        {
            var qNew = mLuaQuaternionNew.Call(null, _q.X, _q.Y, _q.Z, _q.W)[0] as LuaTable;
            qNew.IsOrphaned = _bIsOrphaned;
            return qNew;
        }

        /// <summary>
        /// Builds the position and direction as Lua vectors with the orphan flag off, passes them
        /// to Ray.new, and then disposes both handles, since only the ray table is returned.
        /// </summary>
        internal LuaTable CreateLuaRay(Ray _r, bool _bIsOrphaned = true)
        {
            var luaPosition = CreateLuaVector3(_r.Position, false);
            var luaDirection = CreateLuaVector3(_r.Direction, false);

            var luaNew = mLuaRayNew.Call(null, luaPosition, luaDirection)[0] as LuaTable;
            luaPosition.Dispose();
            luaDirection.Dispose();
            
            luaNew.IsOrphaned = _bIsOrphaned;

            return luaNew;
        }

        /// <summary>
        /// Only records the requested scene's id; no loading happens here. A table whose __object
        /// is not a Scene yields null, and reading its Id then throws.
        /// </summary>
        public void LoadScene(LuaTable _sceneToLoad)
        {
            var sceneToLoad = _sceneToLoad["__object"] as Scene;
            _sceneToLoad.Dispose();
            SceneIdToLoad = sceneToLoad.Id;
        }

        /// <summary>
        /// Copies a scene asset's node tree into the live scene, under the given GameObject or at
        /// the root. The dictionary maps each node id in the scene asset to its new live id. The
        /// tree walk must visit parents before their children, or the lookup of a child's parent id
        /// fails. Nothing is returned.
        /// </summary>
        public void AppendScene(LuaTable _sceneToInstantiate, LuaTable _parentGameObject = null)
        {
            // Unpack
            var sceneToInstantiate = _sceneToInstantiate["__object"] as Scene;
            _sceneToInstantiate.Dispose();
            
            // With no parent table, the copied top-level nodes become root objects.
            ushort hParentNodeId = RootNodeId;
            if (_parentGameObject != null)
            {
                hParentNodeId = (_parentGameObject["__object"] as GameObject).NodeId;
                _parentGameObject.Dispose();
            }

            // Instantiate contents of the scene...
            var nodeMappings = new Dictionary<ushort, ushort>();
            // The seed entry makes every top-level node of the scene asset (whose parent id is
            // RootNodeId) attach to the chosen parent. Example: parent 40 and asset nodes 0 (top
            // level) and 1 (child of 0); if the next ids are 57 and 58, node 0 becomes 57 under
            // 40, and node 1 becomes 58 under 57.
            nodeMappings[RootNodeId] = hParentNodeId;

            var cloned = new List<GameObject>();

            sceneToInstantiate.NodeTree.Walk(pNode =>
            {
                // Every copy gets a fresh live node id, so appending the same scene twice yields
                // distinct objects.
                var obj = new GameObject(GameInstance, GameInstance.SceneTree().GenerateNextNodeId(),
                    nodeMappings[pNode.ParentNodeId], pNode.Name);

                // Copy components
                foreach (var cProto in pNode.Components)
                {
                    var t = cProto.GetType();
                    // Finds the runtime wrapper type for the stored component's type and calls its
                    // (GameObject, component type) constructor. The wrapper receives the result of
                    // Clone() rather than the component stored in the scene asset.
                    var cl = (ComponentBase)ComponentBase.ComponentWrapperTypes[t].GetConstructor(new Type[] { typeof(GameObject), t }).Invoke(new object[] { obj, cProto.Clone() });
                    obj.AddComponent(cl);
                }

                GameInstance.SceneTree().AddNode(obj);
                // Recorded after AddNode so that this node's children, visited later in the walk,
                // can find their new parent id.
                nodeMappings[pNode.NodeId] = obj.NodeId;
                cloned.Add(obj);
            });

            // Setup cloned GameObjects
            foreach (var obj in cloned)
            {
                // Initialize runs only after the whole copied tree is in the scene tree with its
                // components, in the order the walk produced.
                obj.Initialize();
            }
        }
        
        /// <summary>
        /// Works like AppendScene, but first creates a wrapper GameObject named _strName with a
        /// default Transform under the given parent. The scene's top-level nodes are placed under
        /// this wrapper, whose Lua table is returned.
        /// </summary>
        public LuaTable Instantiate(string _strName, LuaTable _sceneToInstantiate, LuaTable _parentGameObject = null)
        {
            // Unpack
            var sceneToInstantiate = _sceneToInstantiate["__object"] as Scene;
            _sceneToInstantiate.Dispose();
            
            ushort hParentNodeId = RootNodeId;
            if (_parentGameObject != null)
            {
                hParentNodeId = (_parentGameObject["__object"] as GameObject).NodeId;
                _parentGameObject.Dispose();
            }
        
            // "standard" stuff for ease of use
            var go = new GameObject(GameInstance, GameInstance.SceneTree().GenerateNextNodeId(), hParentNodeId, _strName);
            // The wrapper needs a Transform, since the scene's own objects carry only the
            // components stored in the scene asset.
            go.AddComponent(new TransformComponent(go, new Transform()));
            GameInstance.SceneTree().AddNode(go);

            // Instantiate contents of the scene...
            var nodeMappings = new Dictionary<ushort, ushort>();
            // The seed maps the scene's top level to the wrapper rather than to the caller's
            // parent.
            nodeMappings[RootNodeId] = go.NodeId;
            
            var cloned = new List<GameObject>();
            // The wrapper goes first in the list, so it is initialized before any of its copied
            // descendants.
            cloned.Add(go);

            // Same copy loop as AppendScene, with the same parents-before-children requirement on
            // the walk.
            sceneToInstantiate.NodeTree.Walk(pNode =>
            {
                var obj = new GameObject(GameInstance, GameInstance.SceneTree().GenerateNextNodeId(),
    			    nodeMappings[pNode.ParentNodeId], pNode.Name);
                
                // Copy components
                foreach (var cProto in pNode.Components)
                {
                    var t = cProto.GetType();
                    var cl = (ComponentBase)ComponentBase.ComponentWrapperTypes[t].GetConstructor(new Type[] { typeof(GameObject), t }).Invoke(new object[] { obj, cProto.Clone() });
                    obj.AddComponent(cl);
                }
    
                GameInstance.SceneTree().AddNode(obj);
                nodeMappings[pNode.NodeId] = obj.NodeId;
                cloned.Add(obj);
            });
            
            // Setup cloned GameObjects
            foreach (var obj in cloned)
            {
                obj.Initialize();
            }
            
            // ... and return the root node
            return go.LuaTable();
        }
        
        /// <summary>
        /// Decides what to do from the type of the object under __object. A GameObject is queued
        /// for destruction, not removed at once. A component is removed unless it is a Transform.
        /// An asset is only dropped from LuaAssets. Any other object is ignored, and in every
        /// non-throwing case the handle is disposed at the end.
        /// </summary>
        public void Destroy(LuaTable _obj)
        {
            // A nil argument is rejected with an AssetMissingException, used here as the error
            // type reported to the script.
            if (_obj == null)
                throw new AssetMissingException("_obj cannot be nil");

            var go = _obj["__object"] as GameObject;
            if (go != null)
                GameInstance.QueueNodeDestroy(go);
            else
            {
                var comp = _obj["__object"] as ComponentBase;
                if (comp != null)
                {
                    // Every GameObject keeps its Transform, so removing one is refused.
                    if (comp is TransformComponent)
                        throw new AssetMissingException("A Transform cannot be destroyed");
            
                    GameInstance.RemoveComponent(comp);
                }
                else
                {
                    var asset = _obj["__object"] as Asset;
                    if (asset != null)
                    {
                        // Assets whose id is in the package's Assets cannot be dropped. Only
                        // assets from other sources, such as those loaded through
                        // MapLoadFromPackage with new ids, can be.
                        if (GameInstance.Game().Package().Assets.ContainsKey(asset.Id))
                            throw new AssetMissingException("Only assets assets that weren't loaded from the package can be destroyed!");

                        // Only the Lua table mapping is removed; the asset object itself is left
                        // untouched.
                        LuaAssets.Remove(asset.Id);
                    }
                }
            }
            
            _obj.Dispose();
        }

        /// <summary>
        /// Creates an empty GameObject with a default Transform, under the given parent or at the
        /// root, and returns its Lua table ready for use.
        /// </summary>
        public LuaTable CreateGameObject(string _strName, LuaTable _parentGameObject = null)
        {
            var parentNodeId = RootNodeId;
            if (_parentGameObject != null)
            {
                parentNodeId = (_parentGameObject["__object"] as GameObject).NodeId;
                _parentGameObject.Dispose();
            }

            var go = new GameObject(GameInstance, GameInstance.SceneTree().GenerateNextNodeId(), parentNodeId, _strName);
            var trans = new TransformComponent(go, new Transform());
            go.AddComponent(trans);
            // Unlike AppendScene, the transform is also registered with GameInstance directly, and
            // then the object is added and initialized at once.
            GameInstance.AddComponent(trans);

            GameInstance.SceneTree().AddNode(go);

            go.Initialize();

            return go.LuaTable();
        }

        /// <summary>
        /// Scans every live node and returns the first whose name matches exactly, or nil if none
        /// does. With duplicate names, which one wins depends on the enumeration order of the
        /// NodesById dictionary, which this code does not define.
        /// </summary>
        public LuaTable FindGameObject(string _strName)
        {
            var go = GameInstance.SceneTree().NodesById.Values.FirstOrDefault(pNode => pNode.Name == _strName);
            return go != null ? go.LuaTable() : null;
        }

        /// <summary>
        /// Finds an asset by its fully qualified name. An optional CLR type name narrows the match;
        /// for example, FindAsset("Folder/Name", "Model") ignores a same-named map. The empty
        /// default accepts any type.
        /// </summary>
        public LuaTable FindAsset(string _strAssetFQName, string _strAssetTypeName = "")
        {
            KeyValuePair<ushort, string> assetIdFQNamePair;

            try
            {
                // First throws when nothing matches. The catch below turns that, and any other
                // exception raised in the search, into a nil result.
                assetIdFQNamePair =
                    GameInstance.Game().Package().AssetFQNames.First(
                        pPair => (pPair.Value == _strAssetFQName) &&
                                 ((_strAssetTypeName == "") ||
                                  (GameInstance.Game().Package().Assets[pPair.Key].GetType().Name == _strAssetTypeName)));
            }
            catch
            {
                return null;
            }

            // Returns the table the constructor built, so repeated calls give the same Lua table.
            return LuaAssets[assetIdFQNamePair.Key];
        }

        public void Exit()
        {
            GameInstance.Game().Exit();
        }

        /// <summary>
        /// Moves the world ray into the model's space with the inverse world matrix and hit-tests
        /// the model there. It returns the distance, or nil on a miss, and passes the normal back
        /// through the out parameter as a second result.
        /// </summary>
        public float? RayIntersectsModelRenderer(LuaTable _luaRay, LuaTable _luaModelRenderer, out LuaTable _vLuaNormal)
        {
            var vRayPosition = UnpackLuaVector3((LuaTable)_luaRay["position"]);
            var vRayDirection = UnpackLuaVector3((LuaTable)_luaRay["direction"]);
            _luaRay.Dispose();
            var modelRenderer = _luaModelRenderer["__object"] as ModelComponent;
            _luaModelRenderer.Dispose();

            float distance;
            Vector3 normal;
            // Inverting the GameObject's world matrix lets the hit test work on untransformed
            // model geometry instead of transforming every block.
            var mRendererWorldMatrixInv = Matrix.Invert(modelRenderer.GetGameObject().LuaBehaviour().GetWorldMatrix());
            // The origin uses Vector3.Transform, which applies translation. The direction uses
            // TransformNormal, which ignores translation and applies only rotation and scale.
            var rayInModelSpace = new Ray(Vector3.Transform(vRayPosition, mRendererWorldMatrixInv), Vector3.TransformNormal(vRayDirection, mRendererWorldMatrixInv));

            // On a hit, the normal is returned as the hit test produced it for the model-space
            // ray; it is not transformed back to world space.
            if (modelRenderer.Renderer.RayHitTest(rayInModelSpace, out distance, out normal))
            {
                _vLuaNormal = CreateLuaVector3(normal, true);
                return distance;
            }

            _vLuaNormal = null;
            return null;
        }

        /// <summary>
        /// Same model-space ray test as RayIntersectsModelRenderer, applied to a map. Besides the
        /// distance and normal, it returns two plain {x, y, z} tables through out parameters: the
        /// block that was hit and the empty neighbor cell on the side the ray came from. All three
        /// are nil on a miss.
        /// </summary>
        public float? RayIntersectsMapRenderer(LuaTable _luaRay, LuaTable _luaMapRenderer, out LuaTable _vLuaNormal, out LuaTable _vHitBlockLocation, out LuaTable _vAdjacentBlockLocation)
        {
            var vRayPosition = UnpackLuaVector3((LuaTable)_luaRay["position"]);
            var vRayDirection = UnpackLuaVector3((LuaTable)_luaRay["direction"]);
            _luaRay.Dispose();
            var mapRenderer = _luaMapRenderer["__object"] as MapComponent;
            _luaMapRenderer.Dispose();

            float distance = 0f;
            Vector3 normal = Vector3.Zero;
            var mRendererWorldMatrixInv = Matrix.Invert(mapRenderer.GetGameObject().LuaBehaviour().GetWorldMatrix());
            var rayInModelSpace = new Ray(Vector3.Transform(vRayPosition, mRendererWorldMatrixInv), Vector3.TransformNormal(vRayDirection, mRendererWorldMatrixInv));
            // Both locations start at default values and are filled in by reference by the
            // renderable's intersection test.
            CraftStudioCommon.IntVector3 hitBlockLocation = default(CraftStudioCommon.IntVector3), adjacentBlockLocation = default(CraftStudioCommon.IntVector3);
            if (mapRenderer.GetRenderable().RayIntersects(rayInModelSpace, ref hitBlockLocation, ref adjacentBlockLocation,
                                              ref distance, ref normal))
            {
                _vLuaNormal = CreateLuaVector3(normal, true);
                // The renderable reports internal block coordinates. Subtracting
                // Map.InitialBlockPosition gives script coordinates, the inverse of the offset
                // that MapGetBlockIDAt and MapSetBlockAt add, so a hit location can be passed
                // straight back to those calls.
                hitBlockLocation -= Map.InitialBlockPosition;
                adjacentBlockLocation -= Map.InitialBlockPosition;

                // Block locations are plain Lua tables with integer fields, not Vector3 objects,
                // so Vector3 methods are not available on them.
                _vHitBlockLocation = Lua.NewTable();
                _vHitBlockLocation["x"] = hitBlockLocation.X;
                _vHitBlockLocation["y"] = hitBlockLocation.Y;
                _vHitBlockLocation["z"] = hitBlockLocation.Z;

                _vAdjacentBlockLocation = Lua.NewTable();
                _vAdjacentBlockLocation["x"] = adjacentBlockLocation.X;
                _vAdjacentBlockLocation["y"] = adjacentBlockLocation.Y;
                _vAdjacentBlockLocation["z"] = adjacentBlockLocation.Z;

                return distance;
            }

            _vLuaNormal = null;
            _vHitBlockLocation = null;
            _vAdjacentBlockLocation = null;

            return null;
        }

        /// <summary>
        /// ApplyChanges makes the mode switch take effect immediately instead of waiting for a
        /// later graphics reset.
        /// </summary>
        public void ScreenSetFullScreen(bool _bFull)
        {
            GameInstance.Game().Graphics.IsFullScreen = _bFull;
            GameInstance.Game().Graphics.ApplyChanges();
        }

        /// <summary>
        /// Reads the back buffer size from the device's presentation parameters, which reflects the
        /// size actually applied rather than the preferred size.
        /// </summary>
        public LuaTable ScreenGetSize()
        {
            var tTable = Lua.NewTable();
            tTable["x"] = GameInstance.Game().GraphicsDevice.PresentationParameters.BackBufferWidth;
            tTable["y"] = GameInstance.Game().GraphicsDevice.PresentationParameters.BackBufferHeight;
            return tTable;
        }

        /// <summary>
        /// Sets the preferred back buffer size, then applies it at once. ScreenGetSize shows the
        /// new size only after this apply.
        /// </summary>
        public void ScreenSetSize(int _iX, int _iY)
        {
            GameInstance.Game().Graphics.PreferredBackBufferWidth = _iX;
            GameInstance.Game().Graphics.PreferredBackBufferHeight = _iY;
            GameInstance.Game().Graphics.ApplyChanges();
        }

        public void ScreenSetResizable(bool _bResizable)
        {
            GameInstance.Game().Window.AllowUserResizing = _bResizable;
        }

        /// <summary>
        /// Reads the current value of a named input axis from the script host's axis collection.
        /// </summary>
        public float InputGetAxis(string _strAxisName)
        {
            return GameInstance.ScriptHost().GetAxes()[_strAxisName].Value;
        }

        /// <summary>
        /// The three button queries look up the same named button and differ only in which state
        /// they return: held now, pressed this frame, or released this frame.
        /// </summary>
        public bool InputIsButtonDown(string _strButtonName)
        {
            return GameInstance.ScriptHost().GetButtons()[_strButtonName].IsDown;
        }

        public bool InputWasButtonJustPressed(string _strButtonName)
        {
            return GameInstance.ScriptHost().GetButtons()[_strButtonName].WasJustPressed;
        }

        public bool InputWasButtonJustReleased(string _strButtonName)
        {
            return GameInstance.ScriptHost().GetButtons()[_strButtonName].WasJustReleased;
        }

        /// <summary>
        /// While the mouse is captured, visibility requests are ignored, and the capture keeps
        /// control of the cursor.
        /// </summary>
        public void InputSetMouseVisible(bool _bVisible)
        {
            if (GameInstance.Game().InputMgr.IsMouseCaptured == false)
                GameInstance.Game().IsMouseVisible = _bVisible;
        }

        /// <summary>
        /// Both lock calls check the capture state first, so repeated locks or unlocks are harmless
        /// no-ops.
        /// </summary>
        public void InputLockMouse()
        {
            if (GameInstance.Game().InputMgr.IsMouseCaptured == false)
                GameInstance.Game().InputMgr.CaptureMouse();
        }

        public void InputUnlockMouse()
        {
            if (GameInstance.Game().InputMgr.IsMouseCaptured)
                GameInstance.Game().InputMgr.ReleaseMouse();
        }

        /// <summary>
        /// Returns the cursor position from the input manager's current mouse state, as an {x, y}
        /// table.
        /// </summary>
        public LuaTable InputGetMousePosition()
        {
            var tTable = Lua.NewTable();
            tTable["x"] = GameInstance.Game().InputMgr.MouseState.X;
            tTable["y"] = GameInstance.Game().InputMgr.MouseState.Y;
            return tTable;
        }

        /// <summary>
        /// Motion since the previous input update, taken as current minus previous state. Example:
        /// previous X 100 and current X 112 give x = 12.
        /// </summary>
        public LuaTable InputGetMouseDelta()
        {
            var tTable = Lua.NewTable();
            tTable["x"] = GameInstance.Game().InputMgr.MouseState.X - GameInstance.Game().InputMgr.PreviousMouseState.X;
            tTable["y"] = GameInstance.Game().InputMgr.MouseState.Y - GameInstance.Game().InputMgr.PreviousMouseState.Y;
            return tTable;
        }

        /// <summary>
        /// SoundEffect.MasterVolume is a static XNA setting, so it scales every sound in the game,
        /// including instances that are already playing.
        /// </summary>
        public void AudioSetMasterVolume(float _fVolume)
        {
            SoundEffect.MasterVolume = _fVolume;
        }

        public float AudioGetMasterVolume()
        {
            return SoundEffect.MasterVolume;
        }

        /// <summary>
        /// Bound as the script-facing new of every asset kind. It finds the package asset id by
        /// fully qualified name alone and loads a fresh copy from the asset's file under a new id.
        /// The copy gets its own Lua table, stored in LuaAssets and returned. The loaded copy is
        /// separate from the package asset with that name, and an unknown name returns nil.
        /// </summary>
        public LuaTable MapLoadFromPackage(string _strAssetFQName)
        {
            ushort hAssetId;
            
            try
            {
                // The lookup ignores which asset table the call came through; the first name match
                // decides which asset is loaded.
                hAssetId =
                    GameInstance.Game().Package().AssetFQNames.First(
                        pPair => pPair.Value == _strAssetFQName).Key;
            }
            catch
            {
                return null;
            }
        
            // The asset's kind is needed both to build its file path and to pick the loader.
            var eType = Asset.AssetTypeMap[GameInstance.Game().Package().Assets[hAssetId].GetType()];
            var strPath = System.IO.Path.Combine(PackageResources.GAME_DIR, GamePackage.GetPathForAsset(hAssetId, eType));
            // GetNextAssetId gives the copy a new id, so it does not overwrite the package asset's
            // entry in LuaAssets.
            var asset = Asset.LoadFromFile(GameInstance.Game().Package().GetNextAssetId(), eType, strPath);
            var luaAsset = MakeLuaAsset(asset);
            LuaAssets[asset.Id] = luaAsset;
            return luaAsset;
		}

        /// <summary>
        /// Script coordinates are shifted by Map.InitialBlockPosition before the lookup, so (0, 0,
        /// 0) in a script is the map's initial block position.
        /// </summary>
        public int MapGetBlockIDAt(LuaTable _self, int _x, int _y, int _z)
        {
            var map = _self["__object"] as Map;
            _self.Dispose();

            return map.GetBlockIDAt(Map.InitialBlockPosition + new CraftStudioCommon.IntVector3(_x, _y, _z));
        }

        public BlockOrientation MapGetBlockOrientationAt(LuaTable _self, int _x, int _y, int _z)
        {
            var map = _self["__object"] as Map;
            _self.Dispose();

            return map.GetBlockOrientationAt(Map.InitialBlockPosition + new CraftStudioCommon.IntVector3(_x, _y, _z));
        }

        /// <summary>
        /// Writes one block in script coordinates, then tells every renderer that shows this same
        /// map object to rebuild the chunk containing the block.
        /// </summary>
        public void MapSetBlockAt(LuaTable _self, int _x, int _y, int _z, byte _uiType, BlockOrientation _orientation)
        {
            var map = _self["__object"] as Map;
            _self.Dispose();

            var blockLocation = Map.InitialBlockPosition + new CraftStudioCommon.IntVector3(_x, _y, _z);
            map.SetBlockAt(blockLocation, _uiType, _orientation);

            // The chunk index uses floor division, so negative coordinates fall into the chunk
            // below zero. For width W, X = -1 gives floor(-1 / W) = -1, while integer division
            // would give 0.
            var chunkIndex = new CraftStudioCommon.IntVector3((int)Math.Floor((float)blockLocation.X / MapChunk.ChunkWidth),
                                            (int)Math.Floor((float)blockLocation.Y / MapChunk.ChunkHeight),
                                            (int)Math.Floor((float)blockLocation.Z / MapChunk.ChunkDepth));
            // The whole scene tree is walked because the same map object can be shown by several
            // MapComponents.
            GameInstance.SceneTree().Walk(pNode =>
            {
                foreach (var comp in pNode.GetComponents(typeof(MapComponent)))
                {
                    var renderer = (MapComponent)comp;
                    // The comparison is by reference: a renderer showing a separately loaded copy
                    // of the same map asset is left unchanged.
                    if (renderer.GetMap() == map)
                    {
                        renderer.DynamicChunksToRefresh.Add(chunkIndex);
                        renderer.RefreshDynamicChunks();
                    }
                }
            });
        }

        public BlockShape TileSetGetBlockTypeShape(LuaTable _self, int _iBlockType)
        {
            var tileSet = _self["__object"] as TileSet;
            _self.Dispose();

            // The block type indexes the tileset's BlockTypes directly, so an id outside its range
            // is not caught here.
            return tileSet.BlockTypes[_iBlockType].Shape;
        }

        public int TileSetGetTileSize(LuaTable _self)
        {
            var tileSet = _self["__object"] as TileSet;
            _self.Dispose();
        
            return tileSet.TileSize;
        }

        /// <summary>
        /// Fire-and-forget playback of the decoded effect. The defaults follow XNA: volume 1, pitch
        /// 0 for normal speed, and pan 0 for centered.
        /// </summary>
        public void SoundPlay(LuaTable _self, float _fVolume = 1.0f, float _fPitch = 0.0f, float _fPan = 0.0f)
        {
            var sound = _self["__object"] as Sound;
            _self.Dispose();

            this.maSoundEffectsByAssetId[sound.Id].Play(_fVolume, _fPitch, _fPan);
        }

        /// <summary>
        /// Creates a controllable SoundEffectInstance from the decoded effect and wraps it with the
        /// SoundInstance constructor. The wrapper is not added to LuaAssets.
        /// </summary>
        public LuaTable SoundCreateInstance(LuaTable _self)
        {
            var sound = _self["__object"] as Sound;
            _self.Dispose();

            var buffer = this.maSoundEffectsByAssetId[sound.Id];
            var instance = buffer.CreateInstance();

            var luaNew = this.maLuaAssetNews[typeof(SoundEffectInstance)];
            var ret = luaNew.Call(null, instance)[0] as LuaTable;
            return ret;
        }

        /// <summary>
        /// Each SoundInstance binding below unwraps the SoundEffectInstance from self and forwards
        /// one XNA call or property.
        /// </summary>
        public void SoundInstancePlay(LuaTable _self)
        {
            var instance = _self["__object"] as SoundEffectInstance;
            _self.Dispose();

            instance.Play();
        }

        public void SoundInstanceStop(LuaTable _self)
        {
            var instance = _self["__object"] as SoundEffectInstance;
            _self.Dispose();

            instance.Stop();
        }

        public void SoundInstancePause(LuaTable _self)
        {
            var instance = _self["__object"] as SoundEffectInstance;
            _self.Dispose();

            instance.Pause();
        }

        public void SoundInstanceResume(LuaTable _self)
        {
            var instance = _self["__object"] as SoundEffectInstance;
            _self.Dispose();

            instance.Resume();
        }

        /// <summary>
        /// XNA expects volume from 0 to 1, pitch from -1 to 1 and pan from -1 to 1; these setters
        /// pass values through without clamping.
        /// </summary>
        public void SoundInstanceSetVolume(LuaTable _self, float _fVolume)
        {
            var instance = _self["__object"] as SoundEffectInstance;
            _self.Dispose();

            instance.Volume = _fVolume;
        }

        public float SoundInstanceGetVolume(LuaTable _self)
        {
            var instance = _self["__object"] as SoundEffectInstance;
            _self.Dispose();

            return instance.Volume;
        }

        public void SoundInstanceSetPitch(LuaTable _self, float _fPitch)
        {
            var instance = _self["__object"] as SoundEffectInstance;
            _self.Dispose();

            instance.Pitch = _fPitch;
        }

        public float SoundInstanceGetPitch(LuaTable _self)
        {
            var instance = _self["__object"] as SoundEffectInstance;
            _self.Dispose();

            return instance.Pitch;
        }

        public void SoundInstanceSetPan(LuaTable _self, float _fPan)
        {
            var instance = _self["__object"] as SoundEffectInstance;
            _self.Dispose();

            instance.Pan = _fPan;
        }

        public float SoundInstanceGetPan(LuaTable _self)
        {
            var instance = _self["__object"] as SoundEffectInstance;
            _self.Dispose();

            return instance.Pan;
        }

        public void SoundInstanceSetLoop(LuaTable _self, bool _bLoop)
        {
            var instance = _self["__object"] as SoundEffectInstance;
            _self.Dispose();

            instance.IsLooped = _bLoop;
        }

        public bool SoundInstanceGetLoop(LuaTable _self)
        {
            var instance = _self["__object"] as SoundEffectInstance;
            _self.Dispose();

            return instance.IsLooped;
        }

        /// <summary>
        /// Returns one of the values exposed in the SoundState table.
        /// </summary>
        public SoundState SoundInstanceGetState(LuaTable _self)
        {
            var instance = _self["__object"] as SoundEffectInstance;
            _self.Dispose();

            return instance.State;
        }

        public string GameObjectGetName(LuaTable _self)
        {
            var go = _self["__object"] as GameObject;
            _self.Dispose();

            return go.Name;
        }

        /// <summary>
        /// The handle is disposed before validation. A nil or empty name throws, and the current
        /// name is left unchanged.
        /// </summary>
        public void GameObjectSetName(LuaTable _self, string _strName)
        {
            var go = _self["__object"] as GameObject;
            _self.Dispose();

            if (string.IsNullOrEmpty(_strName))
                throw new AssetMissingException("Name cannot be nil nor empty string");

            go.Name = _strName;
        }

        /// <summary>
        /// Adds a new component of the named type with default settings and returns its Lua table.
        /// The name must match a GameObjectComponentType member exactly (the parse is
        /// case-sensitive).
        /// </summary>
        public LuaTable GameObjectCreateComponent(LuaTable _self, string _strTypeName)
        {
            var go = _self["__object"] as GameObject;
            _self.Dispose();

            GameObjectComponentType cType;
            // Enum.TryParse also accepts numeric strings, so a name such as "2" selects the member
            // with that value.
            if (!Enum.TryParse(_strTypeName, out cType))
                throw new AssetMissingException("Unknown component type");

            switch (cType)
            {
                // Scripted behaviors need a script, which this overload cannot receive, so they
                // are rejected here and made through CreateScriptedBehavior instead.
                case GameObjectComponentType.Script:
                    throw new AssetMissingException("Specify a script id when creating a scripted behavior");
                case GameObjectComponentType.Transform:
                    throw new AssetMissingException("A Transform already exists for a particular GameObject");
                default:
                    // Maps the component type to its data class and builds a default instance with
                    // its parameterless constructor.
                    var cTypeProto = CraftStudioCommon.ProjectData.Components.Component.ComponentTypeMap[cType];
                    var protoInstance = (CraftStudioCommon.ProjectData.Components.Component)cTypeProto.GetConstructor(Type.EmptyTypes).Invoke(null);
            
                    var cLuaType = ComponentBase.ComponentWrapperTypes[cTypeProto];
                    // The runtime wrapper is built the same way as in AppendScene, from the
                    // (GameObject, data type) constructor.
                    var newComponent = (ComponentBase)cLuaType.GetConstructor(new Type[] {typeof(GameObject), cTypeProto}).Invoke(new object[] {go, protoInstance});
                    go.AddComponent(newComponent);
                    // OnStart runs before the component is registered with GameInstance.
                    newComponent.OnStart();
                    GameInstance.AddComponent(newComponent);
                    return newComponent.GetLuaTable();
            }
        }

        /// <summary>
        /// Attaches a behavior running the given script and returns its Lua table. Entries of
        /// _propertyValues with string keys are copied into that table before OnStart runs, so they
        /// replace the script's defaults; other keys are skipped.
        /// </summary>
        public LuaTable GameObjectCreateScriptedBehavior(LuaTable _self, LuaTable _script, LuaTable _propertyValues = null)
        {
            var go = _self["__object"] as GameObject;
            _self.Dispose();

            var script = _script["__object"] as Script;
            _script.Dispose();

            // The behavior's settings hold only the script id; the code and state come from the
            // script asset.
            var protoSb = new ScriptedBehavior();
            protoSb.ScriptId = script.Id;

            ComponentBase sb = new ScriptComponent(go, protoSb);
            go.AddComponent(sb);

            // The property table handle is not disposed here; the caller's table is only read.
            if (_propertyValues != null)
                foreach (DictionaryEntry kvp in _propertyValues)
                {
                    var key = kvp.Key as string;
                    if (key != null)
                        sb.GetLuaTable()[key] = kvp.Value;
                }

            sb.OnStart();
            GameInstance.AddComponent(sb);

            return sb.GetLuaTable();
        }

        /// <summary>
        /// Looks components up by type name, as GetComponentsByName defines it, and returns the
        /// first match or nil.
        /// </summary>
        public LuaTable GameObjectGetComponent(LuaTable _self, string _strTypeName)
        {
            var go = _self["__object"] as GameObject;
            _self.Dispose();

            var components = go.GetComponentsByName(_strTypeName);

            return (components.Count <= 0) ? null : components[0].GetLuaTable();
        }

        /// <summary>
        /// Returns the first scripted behavior on this object that runs the given script asset,
        /// compared by id, or nil.
        /// </summary>
        public LuaTable GameObjectGetScriptedBehavior(LuaTable _self, LuaTable _script)
        {
            var go = _self["__object"] as GameObject;
            _self.Dispose();

            var script = _script["__object"] as Script;
            _script.Dispose();

            foreach (var comp in go.GetComponents(typeof(ScriptComponent)))
            {
                ScriptComponent sbBind = comp as ScriptComponent;
                if (sbBind.GetScriptId() == script.Id)
                    return comp.GetLuaTable();
            }

            return null;
        }

        /// <summary>
        /// Matches on the script's fully qualified package name, which must be exactly equal, such
        /// as "Folder/Name".
        /// </summary>
        public LuaTable GameObjectGetScriptedBehaviorByScriptName(LuaTable _self, string _strScriptName)
        {
            var go = _self["__object"] as GameObject;
            _self.Dispose();

            foreach (var comp in go.GetComponents(typeof(ScriptComponent)))
            {
                ScriptComponent sbBind = comp as ScriptComponent;
                if (GameInstance.Game().Package().AssetFQNames[sbBind.GetScriptId()] == _strScriptName)
                    return comp.GetLuaTable();
            }

            return null;
        }

        /// <summary>
        /// Moves the object under a new parent, or to the root when _newParent is nil. By default
        /// the world matrix is captured before the move and applied again afterwards, so the object
        /// stays where it was in the world. With _bKeepLocal true, the local transform is kept, and
        /// the world pose then follows the new parent.
        /// </summary>
        public void GameObjectSetParent(LuaTable _self, LuaTable _newParent, bool _bKeepLocal = false)
        {
            var go = _self["__object"] as GameObject;
            _self.Dispose();

            // Identity is only a placeholder; it is used only when the world matrix is captured.
            Matrix wm = Matrix.Identity;

            if (!_bKeepLocal)
                wm = go.LuaBehaviour().GetWorldMatrix();

            // Remove from previous parent
            if (go.ParentNodeId != RootNodeId)
            {
                // The object is detached from the old parent's Children or from RootNodes before
                // being attached elsewhere, so it is never listed twice.
                var oldParentGO = GameInstance.SceneTree().NodesById[go.ParentNodeId];
                oldParentGO.Children.Remove(go);
            }
            else
                GameInstance.SceneTree().RootNodes.Remove(go);

            // Add as child
            if (_newParent != null)
            {
                // The new parent's id is stored on the child as well as in the parent's Children
                // list, and GetParent reads that id.
                var newParentGO = _newParent["__object"] as GameObject;
                _newParent.Dispose();

                go.ParentNodeId = newParentGO.NodeId;
                newParentGO.Children.Add(go);
            }
            else
            {
                go.ParentNodeId = RootNodeId;
                GameInstance.SceneTree().RootNodes.Add(go);
            }

            // The captured world matrix is decomposed into new local values under the new parent.
            if (!_bKeepLocal)
                go.LuaBehaviour().SetFromMatrix(wm);
        }

        public LuaTable GameObjectGetParent(LuaTable _self)
        {
            var go = _self["__object"] as GameObject;
            _self.Dispose();

            // Returns nil for root objects; otherwise it looks the parent up by id.
            return (go.ParentNodeId == RootNodeId) ? null : GameInstance.SceneTree().NodesById[go.ParentNodeId].LuaTable();
        }

        /// <summary>
        /// Searches children by exact name, descending into grandchildren only when _bRecursive is
        /// true, and returns the match's Lua table or nil.
        /// </summary>
        public LuaTable GameObjectFindChild(LuaTable _self, string _strName, bool _bRecursive = false)
        {
            var go = _self["__object"] as GameObject;
            _self.Dispose();

            var childGo = GameObjectFindChildRecurse(go, _strName, _bRecursive);

            return (childGo != null) ? childGo.LuaTable() : null;
        }

        /// <summary>
        /// Depth-first, in child order: each child is checked, and if it does not match and
        /// recursion is on, its whole subtree is searched before the next sibling. Example:
        /// children A (with a grandchild named "X") and B named "X" return A's grandchild.
        /// </summary>
        public GameObject GameObjectFindChildRecurse(GameObject _obj, string _strName, bool _bRecursive = false)
        {
            foreach (var childGo in _obj.Children)
                if (childGo.Name == _strName)
                    return childGo;
                else if (_bRecursive)
                {
                    var childGoRec = GameObjectFindChildRecurse(childGo, _strName, _bRecursive);
                    if (childGoRec != null)
                        return childGoRec;
                }

            return null;
        }

        /// <summary>
        /// Returns the direct children as a Lua array in Children order, starting at index 1 as
        /// Lua's # operator and ipairs expect.
        /// </summary>
        public LuaTable GameObjectGetChildren(LuaTable _self)
        {
            var parentGameObj = _self["__object"] as GameObject;
            _self.Dispose();

            var ret = Lua.NewTable();
            int iCurrIndex = 1;
            foreach (var childGo in parentGameObj.Children)
            {
                ret[iCurrIndex] = childGo.LuaTable();
                ++iCurrIndex;
            }

            return ret;
        }

        /// <summary>
        /// Same 1-based array layout as GetChildren, built from the scene's top-level objects.
        /// </summary>
        public LuaTable GetRootGameObjects()
        {
            var ret = Lua.NewTable();
            int iCurrIndex = 1;

            foreach (var rootGo in GameInstance.SceneTree().RootNodes)
            {
                ret[iCurrIndex] = rootGo.LuaTable();
                ++iCurrIndex;
            }

            return ret;
        }

        /// <summary>
        /// Calls the named function on every scripted behavior of the object that defines it,
        /// passing the behavior's table as self and _args as the only argument. Behaviors without
        /// that field are skipped.
        /// </summary>
        public void GameObjectSendMessage(LuaTable _self, string _strMethodName, LuaTable _args)
        {
            var go = _self["__object"] as GameObject;
            _self.Dispose();

            foreach (var c in go.GetComponents(typeof(ScriptComponent)))
            {
                var sBehaviorTable = ((ScriptComponent)c).GetLuaTable();
                // The cast requires the field to be a function or nil; any other value under that
                // name throws an InvalidCastException.
                var fn = (LuaFunction)sBehaviorTable[_strMethodName];

                if (fn != null)
                    fn.Call(sBehaviorTable, _args);
            }

            // The argument table is released only after every behavior has been called, since they
            // all receive the same handle.
            if (_args != null)
                _args.Dispose();
        }

        /// <summary>
        /// SetPosition works in world space through SetWorldPosition. SetLocalPosition writes
        /// Position, which is relative to the parent.
        /// </summary>
        public void TransformSetPosition(LuaTable _self, LuaTable _vLuaPos)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            transform.SetWorldPosition(UnpackLuaVector3(_vLuaPos));
        }

        /// <summary>
        /// XYZ variants take the three components as separate numbers instead of a vector table and
        /// otherwise match their table-based forms.
        /// </summary>
        public void TransformSetPositionXYZ(LuaTable _self, float _x, float _y, float _z)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            transform.SetWorldPosition(new Vector3(_x, _y, _z));
        }

        public void TransformSetLocalPosition(LuaTable _self, LuaTable _vLuaPos)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            transform.Position = UnpackLuaVector3(_vLuaPos);
        }

        public void TransformSetLocalPositionXYZ(LuaTable _self, float _x, float _y, float _z)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            transform.Position = new Vector3(_x, _y, _z);
        }

        /// <summary>
        /// Angles are in degrees and are converted to radians. CreateFromYawPitchRoll takes yaw =
        /// Y, pitch = X and roll = Z, so each component turns about the axis it is named for.
        /// Example: (0, 90, 0) is a quarter turn about Y.
        /// </summary>
        public void TransformSetEulerAngles(LuaTable _self, LuaTable _vLuaEulerAngles)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            var vEulerAngles = UnpackLuaVector3(_vLuaEulerAngles);
            transform.SetWorldOrientation(
                Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(vEulerAngles.Y), MathHelper.ToRadians(vEulerAngles.X), MathHelper.ToRadians(vEulerAngles.Z)));
        }

        public void TransformSetEulerAnglesXYZ(LuaTable _self, float _x, float _y, float _z)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            transform.SetWorldOrientation(Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(_y), MathHelper.ToRadians(_x), MathHelper.ToRadians(_z)));
        }

        public void TransformSetLocalEulerAngles(LuaTable _self, LuaTable _vLuaEulerAngles)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            var vEulerAngles = UnpackLuaVector3(_vLuaEulerAngles);
            transform.Orientation =
                Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(vEulerAngles.Y), MathHelper.ToRadians(vEulerAngles.X), MathHelper.ToRadians(vEulerAngles.Z));
        }

        public void TransformSetLocalEulerAnglesXYZ(LuaTable _self, float _x, float _y, float _z)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            transform.Orientation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(_y), MathHelper.ToRadians(_x), MathHelper.ToRadians(_z));
        }

        /// <summary>
        /// Quaternion setters take x, y, z, w tables and assign them unchanged: SetOrientation in
        /// world space, SetLocalOrientation relative to the parent.
        /// </summary>
        public void TransformSetOrientation(LuaTable _self, LuaTable _qLuaOrientation)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            var qRotation = UnpackLuaQuaternion(_qLuaOrientation);
            transform.SetWorldOrientation(qRotation);
        }

        public void TransformSetLocalOrientation(LuaTable _self, LuaTable _qLuaOrientation)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            var qRotation = UnpackLuaQuaternion(_qLuaOrientation);
            transform.Orientation = qRotation;
        }

        /// <summary>
        /// Scale exists only in local form; there is no world-space scale setter.
        /// </summary>
        public void TransformSetLocalScale(LuaTable _self, LuaTable _vLuaScale)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            transform.Scale = UnpackLuaVector3(_vLuaScale);
        }

        public void TransformSetLocalScaleXYZ(LuaTable _self, float _x, float _y, float _z)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            transform.Scale = new Vector3(_x, _y, _z);
        }

        /// <summary>
        /// Getters return new Lua values built from copies of the engine values, so changing the
        /// returned table does not move the object.
        /// </summary>
        public LuaTable TransformGetPosition(LuaTable _self)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            var vPosition = transform.GetWorldPosition();
            return CreateLuaVector3(vPosition, true);
        }

        public LuaTable TransformGetLocalPosition(LuaTable _self)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            return CreateLuaVector3(transform.Position, true);
        }

        public LuaTable TransformGetEulerAngles(LuaTable _self)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            // Euler angles are derived from the orientation quaternion, so they may not match the
            // angles last passed to the Euler setters even when the pose is the same.
            var vEulerAngles = transform.GetWorldOrientation().ToEulerAngles();
            return CreateLuaVector3(vEulerAngles, true);
        }

        public LuaTable TransformGetLocalEulerAngles(LuaTable _self)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            var vEulerAngles = transform.Orientation.ToEulerAngles();
            return CreateLuaVector3(vEulerAngles, true);
        }

        public LuaTable TransformGetOrientation(LuaTable _self)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            var qRotation = transform.GetWorldOrientation();
            return CreateLuaQuaternion(qRotation, true);
        }

        public LuaTable TransformGetLocalOrientation(LuaTable _self)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            var qRotation = transform.Orientation;
            return CreateLuaQuaternion(qRotation, true);
        }

        public LuaTable TransformGetLocalScale(LuaTable _self)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            return CreateLuaVector3(transform.Scale, true);
        }

        /// <summary>
        /// Move adds the offset in world space, MoveLocal adds it to the local position as given,
        /// and MoveOriented first rotates it by the local orientation.
        /// </summary>
        public void TransformMove(LuaTable _self, LuaTable _vLuaOffset)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            var vPosition = transform.GetWorldPosition() + UnpackLuaVector3(_vLuaOffset);
            transform.SetWorldPosition(vPosition);
        }

        public void TransformMoveXYZ(LuaTable _self, float _x, float _y, float _z)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            var vPosition = transform.GetWorldPosition() + new Vector3(_x, _y, _z);
            transform.SetWorldPosition(vPosition);
        }

        public void TransformMoveOriented(LuaTable _self, LuaTable _vLuaOffset)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            // Example: with a local orientation of 90° about Y, an offset of (0, 0, -1) becomes
            // (-1, 0, 0) before it is added to the local position.
            transform.Position += Vector3.Transform(UnpackLuaVector3(_vLuaOffset), transform.Orientation);
        }

        public void TransformMoveOrientedXYZ(LuaTable _self, float _x, float _y, float _z)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            transform.Position += Vector3.Transform(new Vector3(_x, _y, _z), transform.Orientation);
        }

        public void TransformMoveLocal(LuaTable _self, LuaTable _vLuaOffset)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            transform.Position += UnpackLuaVector3(_vLuaOffset);
        }

        public void TransformMoveLocalXYZ(LuaTable _self, float _x, float _y, float _z)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            transform.Position += new Vector3(_x, _y, _z);
        }

        /// <summary>
        /// The Euler delta is built in the same yaw/pitch/roll order as the setters and placed on
        /// the left of the current world orientation.
        /// </summary>
        public void TransformRotateEulerAngles(LuaTable _self, LuaTable _vLuaOrientation)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            var vOrientation = UnpackLuaVector3(_vLuaOrientation);
            var qOrientation = transform.GetWorldOrientation();
            qOrientation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(vOrientation.Y), MathHelper.ToRadians(vOrientation.X), MathHelper.ToRadians(vOrientation.Z)) * qOrientation;
            transform.SetWorldOrientation(qOrientation);
        }

        public void TransformRotateEulerAnglesXYZ(LuaTable _self, float _x, float _y, float _z)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            var qOrientation = transform.GetWorldOrientation();
            qOrientation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(_y), MathHelper.ToRadians(_x), MathHelper.ToRadians(_z)) * qOrientation;
            transform.SetWorldOrientation(qOrientation);
        }

        /// <summary>
        /// The local variant places the delta on the right of the local orientation, the opposite
        /// side from the world form.
        /// </summary>
        public void TransformRotateLocalEulerAngles(LuaTable _self, LuaTable _vLuaOrientation)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            var vOrientation = UnpackLuaVector3(_vLuaOrientation);
            transform.Orientation *= Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(vOrientation.Y), MathHelper.ToRadians(vOrientation.X), MathHelper.ToRadians(vOrientation.Z));
        }

        public void TransformRotateLocalEulerAnglesXYZ(LuaTable _self, float _x, float _y, float _z)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            transform.Orientation *= Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(_y), MathHelper.ToRadians(_x), MathHelper.ToRadians(_z));
        }

        /// <summary>
        /// Quaternion form of the world rotation: the given quaternion multiplies the current world
        /// orientation from the left.
        /// </summary>
        public void TransformRotate(LuaTable _self, LuaTable _qLuaOrientation)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            var qOrientation = UnpackLuaQuaternion(_qLuaOrientation);
            var qRotation = transform.GetWorldOrientation();

            qRotation = qOrientation * qRotation;
            transform.SetWorldOrientation(qRotation);
        }

        /// <summary>
        /// Quaternion form of the local rotation: the given quaternion multiplies the local
        /// orientation from the right.
        /// </summary>
        public void TransformRotateLocal(LuaTable _self, LuaTable _qLuaOrientation)
        {
            var transform = _self["__object"] as TransformComponent;
            _self.Dispose();

            var qOrientation = UnpackLuaQuaternion(_qLuaOrientation);
            transform.Orientation *= qOrientation;
        }

        /// <summary>
        /// Expects one of the Camera.ProjectionMode values exposed in SetupComponentsAPI.
        /// </summary>
        public void CameraSetProjectionMode(LuaTable _self, Camera.CameraProjectionMode _projectionMode)
        {
            var camera = _self["__object"] as CameraComponent;
            _self.Dispose();

            camera.GetCamera().ProjectionMode = _projectionMode;
        }

        public void CameraSetFOV(LuaTable _self, float _fFOV)
        {
            var camera = _self["__object"] as CameraComponent;
            _self.Dispose();

            // Scripts pass the field of view in degrees; the camera stores radians.
            camera.GetCamera().FOV = MathHelper.ToRadians(_fFOV);
        }

        public void CameraSetOrthographicScale(LuaTable _self, float _fOrthographicScale)
        {
            var camera = _self["__object"] as CameraComponent;
            _self.Dispose();

            camera.GetCamera().OrthographicScale = _fOrthographicScale;
        }

        /// <summary>
        /// Viewport position and size are stored as given; this code does not define their units.
        /// </summary>
        public void CameraSetRenderViewportPosition(LuaTable _self, float _fX, float _fY)
        {
            var camera = _self["__object"] as CameraComponent;
            _self.Dispose();

            camera.ViewportPosition = new Vector2(_fX, _fY);
        }

        public void CameraSetRenderViewportSize(LuaTable _self, float _fWidth, float _fHeight)
        {
            var camera = _self["__object"] as CameraComponent;
            _self.Dispose();

            camera.ViewportSize = new Vector2(_fWidth, _fHeight);
        }

        /// <summary>
        /// Builds a world ray through a screen point given as an {x, y} table, returned as a Lua
        /// Ray ready for the RayIntersects functions.
        /// </summary>
        public LuaTable CameraCreateRay(LuaTable _self, LuaTable _position)
        {
            var camera = _self["__object"] as CameraComponent;
            _self.Dispose();

            // Fields are unboxed as double, then truncated toward zero to int. For example, 10.7
            // becomes pixel 10.
            var ray = camera.GetCamera().ComputeScreenRay(new Point((int)(double)_position["x"], (int)(double)_position["y"]));
            _position.Dispose();

            return CreateLuaRay(ray, true);
        }

        /// <summary>
        /// Passing nil clears the current animation; otherwise the ModelAnimation wrapped by the
        /// table is set.
        /// </summary>
        public void ModelRendererSetAnimation(LuaTable _self, LuaTable _anim)
        {
            var modelRenderer = _self["__object"] as ModelComponent;
            _self.Dispose();

            if (_anim != null)
            {
                var anim = _anim["__object"] as ModelAnimation;
                _anim.Dispose();
                modelRenderer.SetCurrentAnimation(anim);
            }
            else
                modelRenderer.SetCurrentAnimation(null);
        }

        public LuaTable ModelRendererGetAnimation(LuaTable _self)
        {
            var modelRenderer = _self["__object"] as ModelComponent;
            _self.Dispose();

            var currentAnim = modelRenderer.GetCurrentAnimation();
            // Returns nil when no animation is set; otherwise it returns the animation's stored
            // table from LuaAssets.
            if (currentAnim == null)
                return null;

            return LuaAssets[currentAnim.Id];
        }

        /// <summary>
        /// Starting playback uses the bool overload of SetCurrentAnimation; looping is on by
        /// default.
        /// </summary>
        public void ModelRendererStartAnimationPlayback(LuaTable _self, bool _bLoop = true)
        {
            var modelRenderer = _self["__object"] as ModelComponent;
            _self.Dispose();

            modelRenderer.SetCurrentAnimation(_bLoop);
        }

        public void ModelRendererStopAnimationPlayback(LuaTable _self)
        {
            var modelRenderer = _self["__object"] as ModelComponent;
            _self.Dispose();

            modelRenderer.StopAnimationPlayback();
        }

        public float ModelRendererGetAnimationTime(LuaTable _self)
        {
            var modelRenderer = _self["__object"] as ModelComponent;
            _self.Dispose();

            return modelRenderer.GetCurrentAnimationTime();
        }

        /// <summary>
        /// Setting the time goes through the float overload of SetCurrentAnimation.
        /// </summary>
        public void ModelRendererSetAnimationTime(LuaTable _self, float _fTime)
        {
            var modelRenderer = _self["__object"] as ModelComponent;
            _self.Dispose();

            modelRenderer.SetCurrentAnimation(_fTime);
        }

        public float ModelRendererGetAnimationDuration(LuaTable _self)
        {
            var modelRenderer = _self["__object"] as ModelComponent;
            _self.Dispose();

            return modelRenderer.GetCurrentAnimationDuration();
        }

        public bool ModelRendererIsAnimationPlaying(LuaTable _self)
        {
            var modelRenderer = _self["__object"] as ModelComponent;
            _self.Dispose();

            return modelRenderer.IsAnimationPlaying();
        }

        /// <summary>
        /// Opacity is read and written on the model's renderer rather than on the component.
        /// </summary>
        public float ModelRendererGetOpacity(LuaTable _self)
        {
            var modelRenderer = _self["__object"] as ModelComponent;
            _self.Dispose();

            return modelRenderer.Renderer.Opacity;
        }

        public void ModelRendererSetOpacity(LuaTable _self, float _fOpacity)
        {
            var modelRenderer = _self["__object"] as ModelComponent;
            _self.Dispose();

            modelRenderer.Renderer.Opacity = _fOpacity;
        }

        /// <summary>
        /// Returns the stored LuaAssets table for the model's id, the same table FindAsset gives.
        /// </summary>
        public LuaTable ModelRendererGetModel(LuaTable _self)
        {
            var modelRenderer = _self["__object"] as ModelComponent;
            _self.Dispose();

            return LuaAssets[modelRenderer.GetModel().Id];
        }

        /// <summary>
        /// Returns the world position and orientation of a named visible block in the model, as a
        /// table {position, orientation}, or nil when no such block exists.
        /// </summary>
        public LuaTable ModelRendererGetBlockTransform(LuaTable _self, string _strBlockName)
        {
            var modelRenderer = _self["__object"] as ModelComponent;
            _self.Dispose();

            // Only nodes with a VisualBlockDefinition count, so grouping nodes are skipped. With
            // duplicate names, the first match in NodesById enumeration order wins.
            var node = modelRenderer.Renderer.ModelNodeTree.NodesById.Values.FirstOrDefault(pNode => pNode.VisualBlockDefinition != null && pNode.Name == _strBlockName);

            if (node == null)
                return null;

            var qGOOrientation = modelRenderer.GetGameObject().LuaBehaviour().GetWorldOrientation();
            // The block's center in model space is carried into world space by the GameObject's
            // world matrix, which applies its scale and translation as well.
            var vBlockPosition = Vector3.Transform(node.GetGlobalBlockCenterPosition(), modelRenderer.GetGameObject().LuaBehaviour().GetWorldMatrix());
            // The orientation combines the GameObject's world orientation with the block's own
            // global orientation within the model.
            var qBlockOrientation = qGOOrientation * node.GetGlobalOrientation();

            var ret = Lua.NewTable();

            // The intermediate vector and quaternion are made with the orphan flag off, stored in
            // the result table, and then their handles are disposed.
            var luaBlockPosition = CreateLuaVector3(vBlockPosition, false);
            ret["position"] = luaBlockPosition;
            luaBlockPosition.Dispose();

            var luaBlockOrientation = CreateLuaQuaternion(qBlockOrientation, false);
            ret["orientation"] = luaBlockOrientation;
            luaBlockOrientation.Dispose();

            return ret;
        }

        /// <summary>
        /// Swaps the displayed model. Setting nil forces the animation to be cleared even when
        /// _bClearAnimation is false.
        /// </summary>
        public void ModelRendererSetModel(LuaTable _self, LuaTable _model, bool _bClearAnimation = true)
        {
            var modelRenderer = _self["__object"] as ModelComponent;
            _self.Dispose();

            if (_model != null)
            {
                var model = _model["__object"] as Model;
                _model.Dispose();
                modelRenderer.SetModel(model);
            }
            else
            {
                modelRenderer.SetModel(null);
                _bClearAnimation = true;
            }

            // Clearing sets the animation to null and then calls the same bool overload that
            // StartAnimationPlayback uses, with looping on.
            if (_bClearAnimation)
            {
                modelRenderer.SetCurrentAnimation(null);
                modelRenderer.SetCurrentAnimation(true);
            }
        }

        /// <summary>
        /// Returns the stored LuaAssets table for the displayed map's id.
        /// </summary>
        public LuaTable MapRendererGetMap(LuaTable _self)
        {
            var mapRend = _self["__object"] as MapComponent;
            _self.Dispose();

            return LuaAssets[mapRend.GetMap().Id];
        }

        /// <summary>
        /// Swaps the displayed map. By default it also switches to the tileset the map refers to,
        /// looked up in the package by TileSetId.
        /// </summary>
        public void MapRendererSetMap(LuaTable _self, LuaTable _map, bool _bReplaceTileSet = true)
        {
            var mapRend = _self["__object"] as MapComponent;
            _self.Dispose();

            var map = _map["__object"] as Map;
            _map.Dispose();

            mapRend.SetMap(map);

            if (_bReplaceTileSet)
            {
                TileSet ts;

                // A missing tileset throws after the map has already been replaced, so the
                // renderer keeps the new map with its old tileset.
                if (!GameInstance.Game().Package().TryGetAsset(map.TileSetId, out ts))
                    throw new AssetMissingException(string.Format("Unable to find map §{0}'s tileset in Assets", map.TileSetId));

                mapRend.SetTileSet(ts);
            }
        }

        public LuaTable MapRendererGetTileSet(LuaTable _self)
        {
            var mapRend = _self["__object"] as MapComponent;
            _self.Dispose();

            return LuaAssets[mapRend.GetTileSet().Id];
        }

        /// <summary>
        /// Sets the tileset alone, leaving the map unchanged.
        /// </summary>
        public void MapRendererSetTileSet(LuaTable _self, LuaTable _tileSet)
        {
            var mapRend = _self["__object"] as MapComponent;
            _self.Dispose();

            var tileSet = _tileSet["__object"] as TileSet;
            _tileSet.Dispose();

            mapRend.SetTileSet(tileSet);
        }

        public float MapRendererGetOpacity(LuaTable _self)
        {
            var mapRend = _self["__object"] as MapComponent;
            _self.Dispose();

            return mapRend.GetRenderable().Opacity;
        }

        /// <summary>
        /// Opacity is read and written on the map's renderable rather than on the component.
        /// </summary>
        public void MapRendererSetOpacity(LuaTable _self, float _fOpacity)
        {
            var mapRend = _self["__object"] as MapComponent;
            _self.Dispose();

            mapRend.GetRenderable().Opacity = _fOpacity;
        }

        /// <summary>
        /// Unpacks the gravity vector and forwards it to GameInstance.SetGravity2.
        /// </summary>
        public void CSPhysicsSetGravity(LuaTable _luaGravity)
        {
            GameInstance.SetGravity2(UnpackLuaVector3(_luaGravity));
        }

        /// <summary>
        /// Physics setters forward to the component. The Lua self argument only identifies which
        /// PhysicsComponent to change.
        /// </summary>
        public void PhysicsSetBodyType(LuaTable _self, RigidBodyType _bodyType)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            physics.SetBodyType(_bodyType);
        }

        /// <summary>
        /// Each flag freezes movement along one world axis, passed in X, Y, Z order.
        /// </summary>
        public void PhysicsSetFreezePosition(LuaTable _self, bool _bFreezeX, bool _bFreezeY, bool _bFreezeZ)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            physics.SetFreezePosition(_bFreezeX, _bFreezeY, _bFreezeZ);
        }

        public void PhysicsSetFreezeRotation(LuaTable _self, bool _bFreezeX, bool _bFreezeY, bool _bFreezeZ)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            physics.SetFreezeRotation(_bFreezeX, _bFreezeY, _bFreezeZ);
        }

        public void PhysicsSetMass(LuaTable _self, float _fMass)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            physics.SetMass(_fMass);
        }

        /// <summary>
        /// Collider setups: a box takes a size vector, a sphere a radius, and a capsule a radius
        /// and a height.
        /// </summary>
        public void PhysicsSetupAsBox(LuaTable _self, LuaTable _luaSize)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            physics.SetupBoxCollider(UnpackLuaVector3(_luaSize));
        }

        public void PhysicsSetupAsSphere(LuaTable _self, float _fRadius)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            physics.SetupSphereCollider(_fRadius);
        }

        public void PhysicsSetupAsCapsule(LuaTable _self, float _fRadius, float _fHeight)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            physics.SetupCapsuleCollider(_fRadius, _fHeight);
        }

        /// <summary>
        /// Builds a collider from a map. Without an explicit tileset, the map's own TileSetId is
        /// looked up in the package, and a missing one throws before anything is changed.
        /// </summary>
        public void PhysicsSetupAsMap(LuaTable _self, LuaTable _map, LuaTable _tileSet = null)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            var map = _map["__object"] as Map;
            _map.Dispose();

            TileSet ts = null;
            if (_tileSet != null)
            {
                ts = _tileSet["__object"] as TileSet;
                _tileSet.Dispose();
            }
            else if (!GameInstance.Game().Package().TryGetAsset(map.TileSetId, out ts))
                throw new AssetMissingException(string.Format("Unable to find map §{0}'s tileset in Assets", map.TileSetId));

            physics.SetupMap(map, ts);
        }

        /// <summary>
        /// Applies a force through the Bullet rigid body. With an offset, the force acts at that
        /// point relative to the body's center and can cause rotation; without one, it acts on the
        /// center.
        /// </summary>
        public void PhysicsApplyForce(LuaTable _self, LuaTable _luaForce, LuaTable _luaOffset = null)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            var vForce = new IndexedVector3(UnpackLuaVector3(_luaForce));
            if (_luaOffset != null)
            {
                var vOffset = new IndexedVector3(UnpackLuaVector3(_luaOffset));
                physics.GetRigidBody().ApplyForce(ref vForce, ref vOffset);
            }
            else
                physics.GetRigidBody().ApplyCentralForce(ref vForce);

            // Activate wakes a sleeping body so that the new force takes effect; each force,
            // impulse and torque binding ends this way.
            physics.GetRigidBody().Activate();
        }

        /// <summary>
        /// Same rules as ApplyForce for the offset, but the change in momentum is applied at once
        /// rather than over the next step.
        /// </summary>
        public void PhysicsApplyImpulse(LuaTable _self, LuaTable _luaImpulse, LuaTable _luaOffset = null)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            var vImpulse = new IndexedVector3(UnpackLuaVector3(_luaImpulse));
            if (_luaOffset != null)
            {
                var vOffset = new IndexedVector3(UnpackLuaVector3(_luaOffset));
                physics.GetRigidBody().ApplyImpulse(ref vImpulse, ref vOffset);
            }
            else
                physics.GetRigidBody().ApplyCentralImpulse(ref vImpulse);

            physics.GetRigidBody().Activate();
        }

        /// <summary>
        /// Torque bindings change only rotation and take no offset.
        /// </summary>
        public void PhysicsApplyTorque(LuaTable _self, LuaTable _luaForce)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            var vForce = new IndexedVector3(UnpackLuaVector3(_luaForce));
            physics.GetRigidBody().ApplyTorque(ref vForce);

            physics.GetRigidBody().Activate();
        }

        public void PhysicsApplyTorqueImpulse(LuaTable _self, LuaTable _luaImpulse)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            var vImpulse = new IndexedVector3(UnpackLuaVector3(_luaImpulse));
            physics.GetRigidBody().ApplyTorqueImpulse(ref vImpulse);

            physics.GetRigidBody().Activate();
        }

        /// <summary>
        /// Velocity getters convert Bullet's IndexedVector3 to an XNA Vector3 and then build a new
        /// Lua vector.
        /// </summary>
        public LuaTable PhysicsGetLinearVelocity(LuaTable _self)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            return CreateLuaVector3((Vector3)physics.GetRigidBody().GetLinearVelocity(), true);
        }

        /// <summary>
        /// Velocity setters replace the body's velocity outright; unlike the force bindings, they
        /// do not call Activate.
        /// </summary>
        public void PhysicsSetLinearVelocity(LuaTable _self, LuaTable _luaVelocity)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            physics.GetRigidBody().SetLinearVelocity((IndexedVector3)UnpackLuaVector3(_luaVelocity));
        }

        public LuaTable PhysicsGetAngularVelocity(LuaTable _self)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            return CreateLuaVector3((Vector3)physics.GetRigidBody().GetAngularVelocity(), true);
        }

        public void PhysicsSetAngularVelocity(LuaTable _self, LuaTable _luaVelocity)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            physics.GetRigidBody().SetAngularVelocity((IndexedVector3)UnpackLuaVector3(_luaVelocity));
        }

        /// <summary>
        /// Moves the body to a world position through the component's Teleport rather than by
        /// setting the transform.
        /// </summary>
        public void PhysicsTeleport(LuaTable _self, LuaTable _luaPosition)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            physics.Teleport(UnpackLuaVector3(_luaPosition));
        }

        /// <summary>
        /// Friction is read and written on the rigid body directly.
        /// </summary>
        public void PhysicsSetFriction(LuaTable _self, float _fFriction)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            physics.GetRigidBody().SetFriction(_fFriction);
        }

        public float PhysicsGetFriction(LuaTable _self)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            return physics.GetRigidBody().GetFriction();
        }

        /// <summary>
        /// Anisotropic friction takes one scale factor per axis, as a vector.
        /// </summary>
        public void PhysicsSetAnisotropicFriction(LuaTable _self, LuaTable _luaFriction)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            var vFriction = new IndexedVector3(UnpackLuaVector3(_luaFriction));
            physics.GetRigidBody().SetAnisotropicFriction(ref vFriction);
        }

        public LuaTable PhysicsGetAnisotropicFriction(LuaTable _self)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            return CreateLuaVector3((Vector3)physics.GetRigidBody().GetAnisotropicFriction(), true);
        }

        /// <summary>
        /// Links two physics bodies with a Bullet hinge and adds it to the physics world. Each body
        /// gets a pivot and an axis expressed in that body's own frame, following the
        /// HingeConstraint constructor. Nothing is returned, so scripts get no handle to the joint.
        /// </summary>
        public void PhysicsCreateHingeJoint(LuaTable _self, LuaTable _other, LuaTable _anchorSelf, LuaTable _anchorOther, LuaTable _axisSelf, LuaTable _axisOther)
        {
            var physics = _self["__object"] as PhysicsComponent;
            _self.Dispose();

            var otherPhysics = _other["__object"] as PhysicsComponent;
            _other.Dispose();

            // All four vectors are converted to IndexedVector3 because the HingeConstraint
            // constructor takes them by reference.
            var vAnchorSelf = new IndexedVector3(UnpackLuaVector3(_anchorSelf));
            var vAnchorOther = new IndexedVector3(UnpackLuaVector3(_anchorOther));
            var vAxisSelf = new IndexedVector3(UnpackLuaVector3(_axisSelf));
            var vAxisOther = new IndexedVector3(UnpackLuaVector3(_axisOther));

            // Both bodies come from the components' current rigid bodies at this moment.
            GameInstance.PhysicsWorld().AddConstraint(new HingeConstraint(physics.GetRigidBody(), otherPhysics.GetRigidBody(),
                                                                ref vAnchorSelf,
                                                                ref vAnchorOther,
                                                                ref vAxisSelf,
                                                                ref vAxisOther));
        }
    }
}
