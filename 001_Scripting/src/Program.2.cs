/*
 * Runs a game on the XNA game loop and turns scene component definitions from the loaded game
 * package into runtime objects that Lua scripts can reach. SceneGame sets up the window and
 * graphics, loads "Game.bin", builds a GameWorld from it and starts the package's startup scene,
 * then hands each frame's Update and Draw to that world. Each component wrapper binds to a
 * GameObject and stores its Lua self table under a fixed key in the object's Lua table, such as
 * "transform", "camera" or "physics". TransformComponent composes local and parent matrices into
 * world space. InputControls turns keyboard, mouse and gamepad state into named axis and button
 * values once per update.
 */
using CraftStudio;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using CraftStudioCommon.Runtime;
using BulletXNA;
using BulletXNA.BulletCollision;
using BulletXNA.BulletDynamics;
using BulletXNA.LinearMath;
using LuaInterface;
using System.Drawing;
using System.Windows.Forms;
using CraftStudio.Render;
using CraftStudio.Render.Camera;
using CraftStudio.Render.Map;
using CraftStudio.Render.Model;
using NuclearWinter;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;
using System.IO;


internal sealed partial class SceneGame : CraftStudioRuntimeBase {

	private GameWorld game;
	private GamePackage gamePackage;
	private String baseFolder;
	private Boolean fullscreen;
	
	/// <summary>
	/// The base folder comes from the executing assembly's CodeBase URI, whose AbsolutePath is
	/// unescaped first so encoded characters such as %20 become spaces again. The current directory
	/// is switched only afterwards, so relative paths used later, such as "Game.bin" in
	/// LoadContent, resolve against workingDirectory and not against the assembly folder.
	/// </summary>
	public SceneGame(String workingDirectory, Boolean startFullscreen) {
		SetBaseFolder(Path.GetDirectoryName(Uri.UnescapeDataString(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).AbsolutePath)));
		SetupFullscreen(startFullscreen);
		Directory.SetCurrentDirectory(workingDirectory);
	}

	/// <summary>
	/// Graphics settings are applied with ApplyChanges before base.Initialize runs. The Resize
	/// handler is attached only after base.Initialize, once the form is set up.
	/// </summary>
	protected override void Initialize() {
		//On the user PC, resizing is always allowed		
		Window.AllowUserResizing = true;
		Form.MinimumSize = new Size(640,480);
		Graphics.IsFullScreen = IsFullscreen();
		// Requests a 24-bit depth buffer with an 8-bit stencil buffer, not depth alone.
		Graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
		Graphics.ApplyChanges();
		IsMouseVisible = true;
		base.Initialize();
		Form.Resize += ResizeEvent;
	}

	/// <summary>
	/// The order of steps matters here. The package must be loaded before its Title and
	/// StartupSceneId can be read, and the GameWorld must exist before a scene is loaded into it.
	/// </summary>
	protected override void LoadContent() {
		base.LoadContent();

		SetGamePackage(GamePackage.LoadFromFile("Game.bin"));

		SetWindowTitle(GetGamePackage().Title);
		
		SetGame(new GameWorld(this));

		GetGame().LoadScene(GetGamePackage().StartupSceneId);

		// Resets the XNA elapsed-time counter after the scene load, so the time spent loading is
		// not handed to the first Update as one large frame step.
		ResetElapsedTime();

		LoadConfigFile();
	}

	protected override void Update(GameTime gameTime) {
		// Converts the frame's elapsed time to seconds as a Single. This is the value that reaches
		// component updates and InputControls.UpdateControls as elapsedTimeSinceLastUpdate.
		Single st = (Single)gameTime.ElapsedGameTime.TotalSeconds;
		GetGame().Update2(st);
		base.Update(gameTime);
	}

	protected override void Draw(GameTime gameTime) {
		// The back buffer is cleared to black every frame before the world draws, so nothing from
		// the previous frame remains where the scene draws nothing.
		GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);
		GetGame().Draw2();
		base.Draw(gameTime);
	}
}

/// <summary>
/// Thrown by component constructors when a definition names an asset id that the game package
/// cannot supply and no fallback is possible, for example a map whose tile-set is absent.
/// </summary>
internal sealed class AssetMissingException : Exception
{
    public AssetMissingException(String message)
        : base(message)
    {
    }
}
internal abstract partial class ComponentBase// Should not be public! Only internal or private
{
	private GameObject entity;

    /// <summary>
    /// The Lua table that stands for this component on the script side. It is set once in a
    /// constructor, and ScriptComponent may replace it later.
    /// </summary>
    private LuaTable _self;

    /// <summary>
    /// Creates a fresh Lua table for this component through the engine's ScriptApi. Subclasses then
    /// publish that table under their key in the object's Lua table.
    /// </summary>
    public ComponentBase(GameObject gameObject)
    {
        SetGameObject(gameObject);
        SetLuaSelf(GetGameObject().Engine().ScriptApi().SetupLuaComponent(this));
    }
    /// <summary>
    /// Uses the supplied table as the Lua self instead of creating one. ScriptComponent passes null
    /// here and sets the real table later, only when its script is found.
    /// </summary>
    public ComponentBase(GameObject gameObject, LuaTable influence)
    {
        SetGameObject(gameObject);
        SetLuaSelf(influence);
    }

    /// <summary>
    /// Called with the frame's elapsed seconds.
    /// </summary>
    public abstract void UpdateComponent(Single elapsedTimeSinceLastUpdate);

    /// <summary>
    /// Maps each project-data definition type to the runtime wrapper class built for it. Each of
    /// the six wrapper classes here has a constructor taking the GameObject and that definition
    /// type.
    /// </summary>
    public static Dictionary<Type, Type> ComponentWrapperTypes = new Dictionary<Type, Type> {
		{ typeof(CraftStudioCommon.ProjectData.Components.Transform), typeof(TransformComponent) },
		{ typeof(CraftStudioCommon.ProjectData.Components.Camera), typeof(CameraComponent) },
		{ typeof(CraftStudioCommon.ProjectData.Components.ModelRenderer), typeof(ModelComponent) },
		{ typeof(CraftStudioCommon.ProjectData.Components.MapRenderer), typeof(MapComponent) },
		{ typeof(CraftStudioCommon.ProjectData.Components.ScriptedBehavior), typeof(ScriptComponent) },
		{ typeof(CraftStudioCommon.ProjectData.Components.Physics), typeof(PhysicsComponent) },
	};
}
internal sealed partial class MapComponent : ComponentBase, IRenderable// Should not be public! Only internal or private
{
    private CraftStudio.Render.Map.MapRenderer mapRenderer;
    /// <summary>
    /// If the map asset is missing, a renderer is still created with a null map, so
    /// GetActiveMapRenderer and the chunk callback below still have an object. If the map is found
    /// but its tile-set is not, construction fails with AssetMissingException.
    /// </summary>
    public MapComponent(GameObject gameObject, CraftStudioCommon.ProjectData.Components.MapRenderer definition)
        : base(gameObject)
    {
        GetGameObject().LuaTable()["mapRenderer"] = GetLuaSelf();
        CraftStudioCommon.ProjectData.Map map;
        if (!GetGameObject().Engine().Game().GetGamePackage().TryGetAsset(definition.MapId, out map))
        {
            SetMapRenderer(new CraftStudio.Render.Map.MapRenderer(GetGameObject().Engine().Renderer(), null));
        }
        else
        {
            CraftStudioCommon.ProjectData.TileSet tileSet;
            if(!GetGameObject().Engine().Game().GetGamePackage().TryGetAsset(map.TileSetId, out tileSet)) { 
                throw new AssetMissingException(String.Format("Map data could not be processed, tile-set {0} could not be found.", map.TileSetId)); 
            }
            // The tile-set texture is decoded from the package's raw bytes on the game's
            // GraphicsDevice. The stream is disposed once Texture2D.FromStream has returned.
            MemoryStream memoryStream = new MemoryStream(tileSet.Texture.RawData);
            Texture2D tileset_texture = Texture2D.FromStream(GetGameObject().Engine().Game().GraphicsDevice, memoryStream);
            memoryStream.Dispose();

            SetMapRenderer(new CraftStudio.Render.Map.MapRenderer(GetGameObject().Engine().Renderer(), map));
            GetActiveMapRenderer().TileSet = tileSet;
            GetActiveMapRenderer().TileSetTexture = tileset_texture;

            //Additional component properties have to be handled here explicitly 
            GetActiveMapRenderer().Opacity = definition.Opacity;
        }
        
        // The camera-center chunk callback is assigned in both branches, so it is set whether or
        // not the map asset exists.
        GetActiveMapRenderer().GetCameraCenterChunks = GetCameraCenterChunks;
    }

    public void Draw()
    {
        // Drawing is skipped when there is no map renderer or no render context.
        if (GetMapRenderer() != null && GetRenderContext() != null)
        {
            // The object's world matrix is pushed just for this draw and popped right after, so it
            // does not leak into the next renderable's transform.
            GetGameObject().Engine().Renderer().PushWorldMatrix(GetGameObject().LuaBehaviour().GetWorldMatrix());
            GetActiveMapRenderer().Draw();
            GetGameObject().Engine().Renderer().PopWorldMatrix();
        }
    }
}
internal sealed partial class CameraComponent : ComponentBase// Should not be public! Only internal or private
{
    /// <summary>
    /// Viewport position and size are copied from the definition as they are; this code does not
    /// scale or check them.
    /// </summary>
    public Vector2 ViewportPosition;
    public Vector2 ViewportSize;

    private CraftStudio.Render.Camera.Camera camera;

    public CameraComponent(GameObject gameObject, CraftStudioCommon.ProjectData.Components.Camera definition)
        : base(gameObject)
    {
        GetGameObject().LuaTable()["camera"] = GetLuaSelf();

        SetCamera(new CraftStudio.Render.Camera.Camera());
        GetCamera().ProjectionMode = definition.ProjectionMode;
        // The definition holds the field of view in degrees, and the camera takes radians; for
        // example, 60 becomes about 1.047.
        GetCamera().FOV = MathHelper.ToRadians(definition.FOV);
        GetCamera().OrthographicScale = definition.OrthographicScale;
        
        ViewportPosition = definition.RenderViewportPosition;
        ViewportSize = definition.RenderViewportSize;

        // The camera component is added to the engine's Scripts list and its camera to the
        // renderer's Cameras, so both the update side and the render side can reach it.
        GetGameObject().Engine().Scripts().Add(this);
        GetGameObject().Engine().Renderer().Cameras.Add(GetCamera());
    }
}
internal sealed partial class ModelComponent : ComponentBase, IRenderable// Should not be public! Only internal or private
{
    /// <summary>
    /// A static dictionary keyed by a 16-bit id, so one instance is shared by every ModelComponent.
    /// </summary>
    public static Dictionary<UInt16, TextureEntry> TextureCache = new Dictionary<UInt16, TextureEntry>();

    public CraftStudio.Render.Model.ModelRenderer Renderer;
    public ModelAnimationPlayback AnimationPlayback;

    private Boolean isDrawEnable = true;
    private CraftStudioCommon.ProjectData.Model model;

    public ModelComponent(GameObject gameObject, CraftStudioCommon.ProjectData.Components.ModelRenderer definition)
        : base(gameObject)
    {
        GetGameObject().LuaTable()["modelRenderer"] = GetLuaSelf();

        // When the model id is not in the package, the renderer gets a null node tree and a null
        // texture. Opacity below is still applied in both cases.
        if (!GetGameObject().Engine().Game().GetGamePackage().TryGetAsset(definition.ModelId, out model))
        {
            this.Renderer = new CraftStudio.Render.Model.ModelRenderer(GetGameObject().Engine().Renderer(), null, null);
        }
        else
        {
            // The texture is obtained through GetTexture with the model's id and raw texture
            // bytes; the renderer gets the result of NodeTree.Clone() rather than the package's
            // tree itself.
            Texture2D texture = GetTexture(model.Id, model.Texture.RawData, GetGameObject().Engine().Game().GraphicsDevice);
            this.Renderer = new CraftStudio.Render.Model.ModelRenderer(GetGameObject().Engine().Renderer(), model.NodeTree.Clone(), texture);
        }

        //Additional component properties have to be handled here explicitly 
        this.Renderer.Opacity = definition.Opacity;
    }

    /// <summary>
    /// Unlike MapComponent.Draw, this has no null guard and always draws between a push and a pop
    /// of the object's world matrix.
    /// </summary>
    public void Draw()
    {
        GetGameObject().Engine().Renderer().PushWorldMatrix(GetGameObject().LuaBehaviour().GetWorldMatrix());
        Renderer.Draw();
        GetGameObject().Engine().Renderer().PopWorldMatrix();
    }
}
internal sealed partial class PhysicsComponent : ComponentBase// Should not be public! Only internal or private
{
    private CraftStudioCommon.ProjectData.Components.Physics.RigidBodyType physicsRigidBodyType;
    /// <summary>
    /// Three freeze flags, indexed 0 to 2, copied one element at a time from the definition. The
    /// same holds for the rotation flags below.
    /// </summary>
    private bool[] physicsFreezePosition = new bool[3] { false, false, false };
    private bool[] physicsFreezeRotation = new bool[3] { false, false, false };
    private float physicsMass;

    private RigidBody btRigidBody;

    public PhysicsComponent(GameObject gameObject, CraftStudioCommon.ProjectData.Components.Physics definition)
        : base(gameObject)
    {
        GetGameObject().LuaTable()["physics"] = GetLuaSelf();
        physicsMass = definition.Mass;
        physicsFreezePosition[0] = definition.FreezePosition[0];
        physicsFreezePosition[1] = definition.FreezePosition[1];
        physicsFreezePosition[2] = definition.FreezePosition[2];
        physicsFreezeRotation[0] = definition.FreezeRotation[0];
        physicsFreezeRotation[1] = definition.FreezeRotation[1];
        physicsFreezeRotation[2] = definition.FreezeRotation[2];
        physicsRigidBodyType = definition.BodyType;

        // Only Box, Sphere, Capsule and Map collider types set a collider; any other type leaves
        // this component without one.
        switch (definition.ColliderType)
        {
            case CraftStudioCommon.ProjectData.Components.Physics.PhysicsColliderType.Box:
                SetPhysicsCollider(definition.BoxSize);
            break;
            case CraftStudioCommon.ProjectData.Components.Physics.PhysicsColliderType.Sphere:
                SetSphereCollider(definition.SphereRadius);
            break;
            case CraftStudioCommon.ProjectData.Components.Physics.PhysicsColliderType.Capsule:
                SetPhysicsCollider(definition.CapsuleRadius, definition.CapsuleHeight);
            break;
            case CraftStudioCommon.ProjectData.Components.Physics.PhysicsColliderType.Map:
                CraftStudioCommon.ProjectData.Map map;
                if (!GetGameObject().Engine().Game().GetGamePackage().TryGetAsset(definition.MapId, out map))
                {
                    throw new AssetMissingException(String.Format("Physics data could not be processed, map {0} could not be found.", definition.MapId));
                }
                // A definition TileSetId of 0xffff falls back to the map's own tile-set. For
                // example, definition 0xffff with map tile-set 7 uses 7, while definition 3 uses
                // 3.
                ushort tileSetId = definition.TileSetId != 0xffff ? definition.TileSetId : map.TileSetId;
                CraftStudioCommon.ProjectData.TileSet tileSet;
                if (!GetGameObject().Engine().Game().GetGamePackage().TryGetAsset(tileSetId, out tileSet))
                {
                    throw new AssetMissingException(String.Format("Map data could not be processed, tile-set {0} could not be found.", tileSetId));
                }
                SetPhysicsCollider(map, tileSet);
            break;
        }
    }
}
/// <summary>
/// Binds a Lua script asset to a GameObject and runs its start, update and end callbacks, logging
/// Lua errors instead of rethrowing them.
/// </summary>
internal sealed class ScriptComponent : ComponentBase// Should not be public! Only internal or private
{
    private LuaFunction luaStart;
    private LuaFunction luaEnd;
    private LuaFunction luaUpdate;    

    private CraftStudioCommon.ProjectData.Components.ScriptedBehavior scriptedBehavior;

    /// <summary>
    /// Passing null to the base means no default Lua table is created. If ScriptId is 0xffff or the
    /// script asset is missing, the Lua self stays null and every callback stays null, so OnStart,
    /// UpdateComponent and OnFinish do nothing.
    /// </summary>
    public ScriptComponent(GameObject gameObject, CraftStudioCommon.ProjectData.Components.ScriptedBehavior definition) : base(gameObject, null)
    {
        scriptedBehavior = definition;
        if (definition.ScriptId != 0xffff)
        {
            LuaTable self;
            if (!GetGameObject().Engine().ScriptApi().LuaAssets.TryGetValue(definition.ScriptId, out self))
            {
                Console.WriteLine("Unable to create script {0}({1}), script does not exist.", gameObject.Name, definition.ScriptId);
                return;
            }
            // The constructor function for script components is looked up by type in
            // LuaComponentNews. It is called with this component, the object's Lua table and the
            // script asset table, and its first return value, cast to LuaTable, becomes the Lua
            // self.
            LuaFunction New = (LuaFunction)GetGameObject().Engine().ScriptApi().LuaComponentNews[typeof(ScriptComponent)];
            SetLuaSelf(New.Call(null, this, GetGameObject().LuaTable(), self)[0] as LuaTable);

            // Properties are written after the Lua self is set, because EnforceScriptProperties
            // writes into that table.
            EnforceScriptProperties(((CraftStudioCommon.ProjectData.Script)(self["script"])).ScriptProperties);

            //Important, cached control functions so they are not fetched for each executed call at runtime
            luaStart = self["__start"] as LuaFunction;
            luaEnd = self["__end"] as LuaFunction;
            luaUpdate = self["__update"] as LuaFunction;
        }
    }

    public UInt16 GetScriptId()
    {
        return scriptedBehavior.ScriptId;
    }

    /// <summary>
    /// For each declared property, the value saved on this behavior is used when one exists for the
    /// property's id; otherwise the declared default is used. For example, a Number property with
    /// default 5 and a saved value of 9 gets 9, and with no saved value gets 5. A property type
    /// other than Boolean, Number or String throws NotSupportedException.
    /// </summary>
    private void EnforceScriptProperties(List<ScriptProperty> scriptProperties)
    {
        ScriptPropertyValue propertyValue;
        Boolean propertyOverride;
        foreach (ScriptProperty scriptProperty in scriptProperties)
        {
            // The flag is true when no saved value exists, and in that case the branches below
            // take the default value.
            propertyOverride = !scriptedBehavior.ScriptPropertyValuesById.TryGetValue(scriptProperty.Id, out propertyValue);
            switch (scriptProperty.PropertyType)
            {
                case ScriptProperty.ScriptPropertyType.Boolean:
                    GetLuaSelf()[scriptProperty.PropertyName] = (propertyOverride == true ? scriptProperty.DefaultValue.BooleanValue : propertyValue.BooleanValue);
                    break;
                case ScriptProperty.ScriptPropertyType.Number:
                    GetLuaSelf()[scriptProperty.PropertyName] = (propertyOverride == true ? scriptProperty.DefaultValue.NumberValue : propertyValue.NumberValue);
                    break;
                case ScriptProperty.ScriptPropertyType.String:
                    GetLuaSelf()[scriptProperty.PropertyName] = (propertyOverride == true ? scriptProperty.DefaultValue.StringValue : propertyValue.StringValue);
                    break;
                default:
                    throw new System.NotSupportedException();
            }
        }
    }

    /// <summary>
    /// Only LuaScriptException is caught and logged to standard error; any other exception thrown
    /// by the call propagates to the caller.
    /// </summary>
    public override void OnStart()
    {
        if (luaStart != null)
        {
            try
            {
                luaStart.Call(GetLuaSelf());
            }
            catch (LuaScriptException e)
            {
                Console.Error.WriteLine(e.Source + e.Message);
            }
        }
    }

    public override void OnFinish()
    {
        if (luaEnd != null)
        {
            try
            {
                luaEnd.Call(GetLuaSelf());
            }
            catch (LuaScriptException e)
            {
                Console.Error.WriteLine(e.Source + e.Message);
            }
        }
    }

    /// <summary>
    /// The elapsed time is not passed to the Lua update function; it is called with the Lua self
    /// only.
    /// </summary>
    public override void UpdateComponent(Single elapsedTimeSinceLastUpdate)
    {
        if (luaUpdate != null)
        {
            try
            {
                luaUpdate.Call(GetLuaSelf());
            }
            catch (LuaScriptException e)
            {
                Console.Error.WriteLine(e.Source + e.Message);
            }
        }
    }

    /// <summary>
    /// Clears the cached callbacks first, so later OnStart, UpdateComponent or OnFinish calls do
    /// nothing. The base release runs only when a Lua self was ever set.
    /// </summary>
    public override void ReleaseScript()
    {
        this.luaStart = null;
        this.luaEnd = null;
        this.luaUpdate = null;
        if(GetLuaSelf() != null) base.ReleaseScript();
    }
}
internal sealed class TextureEntry// Should not be public! Only internal or private
{
    public Int32 Index;
    public Texture2D Texture;
}
/// <summary>
/// Holds the local position, orientation and scale relative to the parent node, and converts to and
/// from world space by walking up the parent chain.
/// </summary>
internal sealed class TransformComponent : ComponentBase// Should not be public! Only internal or private
{
    public Vector3 Position;
    public Quaternion Orientation;
    public Vector3 Scale;

    public TransformComponent(GameObject gameObject, CraftStudioCommon.ProjectData.Components.Transform definition)
        : base(gameObject)
    {
        GetGameObject().LuaTable()["transform"] = GetLuaSelf();
        Position = definition.Position;
        Orientation = definition.Orientation;
        Scale = definition.Scale;
    }

    /// <summary>
    /// With XNA's row-vector convention, this product applies scale first, then rotation, then
    /// translation.
    /// </summary>
    public Matrix GetLocalMatrix()
    {
        return Matrix.CreateScale(Scale) * Matrix.CreateFromQuaternion(Orientation) * Matrix.CreateTranslation(Position);
    }
    /// <summary>
    /// World matrix = local matrix * parent's world matrix. The parent's own GetWorldMatrix
    /// recurses up the chain until a node whose ParentNodeId is 0xffff, which is treated as having
    /// no parent. This method looks the parent up through the engine's SceneTree, while
    /// SetWorldPosition and the orientation walk use the object's NodeTree.
    /// </summary>
    public Matrix GetWorldMatrix()
    {
        Matrix localWorldTransformationMatrix = GetLocalMatrix();
        if (GetGameObject().ParentNodeId != 0xffff)
        {
            //If on a scene hierachy, the local world transformation is extended 1*N times corresponding to the depth level of the scene graph where parents will be more upperline
            localWorldTransformationMatrix = localWorldTransformationMatrix * GetGameObject().Engine().SceneTree().NodesById[GetGameObject().ParentNodeId].LuaBehaviour().GetWorldMatrix();
        }
        return localWorldTransformationMatrix;
    }
    /// <summary>
    /// Scale is written straight from the decomposed matrix. Position and orientation go through
    /// the world setters, which convert them into local values under the current parent.
    /// </summary>
    public void SetFromMatrix(Matrix worldTransformationMatrix)
    {
        Quaternion orientation;
        Vector3 translation;
        worldTransformationMatrix.Decompose(out Scale, out orientation, out translation);
        SetWorldPosition(translation);
        SetWorldOrientation(orientation);
    }
    //This method computes the world position based on a matrix with local transformations and the world transformation matrix of a parent
    public Vector3 GetWorldPosition()
    {
        return GetWorldMatrix().Translation;
    }
    //This method adjust the local position so the local position * parent world = world position passed as argument
    public void SetWorldPosition(Vector3 position)
    {
        // Example: with a parent world matrix that only translates by (10,0,0), a world position
        // of (12,0,0) times the inverse parent matrix gives a local position of (2,0,0).
        Matrix transformationMatrix = (GetGameObject().ParentNodeId != 0xffff) ? Matrix.Invert(GetGameObject().NodeTree.NodesById[GetGameObject().ParentNodeId].LuaBehaviour().GetWorldMatrix()) : Matrix.Identity;
        Position = (Matrix.CreateTranslation(position) * transformationMatrix).Translation;
    }
    public Quaternion GetWorldOrientation()
    {
        Quaternion worldRotation = GetWorldRotationQuaternionOfParentNodes() * Orientation;
        return worldRotation;
    }
    /// <summary>
    /// Walks from this object up to the root, multiplying each ancestor's orientation on the left.
    /// The result is root * ... * parent, which GetWorldOrientation then multiplies by the local
    /// orientation.
    /// </summary>
    private Quaternion GetWorldRotationQuaternionOfParentNodes()
    {
        Quaternion rotation = Quaternion.Identity;
        GameObject entity = GetGameObject();

        while (entity.ParentNodeId != 0xffff)
        {
            entity = entity.NodeTree.NodesById[entity.ParentNodeId];
            rotation = entity.LuaBehaviour().Orientation * rotation;
        }
        return rotation;
    }
    public void SetWorldOrientation(Quaternion orientation)
    {
        // Removes the combined ancestor rotation, so that GetWorldOrientation, which applies it
        // again, returns the given orientation.
        Orientation = Quaternion.Inverse(GetWorldRotationQuaternionOfParentNodes()) * orientation;
    }


    /// <summary>
    /// Left empty: transforms have no per-frame work here, and world values are computed on demand.
    /// </summary>
    public override void UpdateComponent(Single elapsedTimeSinceLastUpdate)
    {

    }
}
internal sealed class AxisControlState// Should not be public! Only internal or private
{
    /// <summary>
    /// Axis value, kept within -1 to 1 for key, mouse and button sources by UpdateControls.
    /// </summary>
    public Single Value;
}
internal sealed class ButtonControlState// Should not be public! Only internal or private
{
    public Boolean IsPressed;
    /// <summary>
    /// True only on the update in which the button went from released to pressed;
    /// WasReleasedThisFrame is the reverse.
    /// </summary>
    public Boolean WasPressedThisFrame;
    public Boolean WasReleasedThisFrame;
}
/// <summary>
/// Keeps one state object per control declared in the game package and refreshes it from the input
/// manager each update.
/// </summary>
internal sealed class InputControls// Should not be public! Only internal or private
{
    private GameWorld csGame;
    private Dictionary<string, AxisControlState> csControlFloatsById;
    private Dictionary<string, ButtonControlState> csControlBoolsById;

    /// <summary>
    /// Creates a state only for Float controls, in the axis dictionary, and Boolean controls, in
    /// the button dictionary. UpdateControls indexes these dictionaries by the same package keys,
    /// so they must match the package's Controls.
    /// </summary>
    public InputControls(GameWorld world)
    {
        SetContext(world);
        SetAxisStates(new Dictionary<string, AxisControlState>());
        SetButtonStates(new Dictionary<string, ButtonControlState>());

        foreach (KeyValuePair<string, CraftStudioCommon.GameControl> its in GetContext().Game().GetGamePackage().Controls)
        {
            string name = its.Key;
            CraftStudioCommon.GameControl control = its.Value;
            switch (control.Type)
            {
                case CraftStudioCommon.GameControl.ControlType.Float:
                    GetAxisStates()[name] = new AxisControlState();
                    break;
                case CraftStudioCommon.GameControl.ControlType.Boolean:
                    GetButtonStates()[name] = new ButtonControlState();
                    break;
            }
        }
    }

    public GameWorld GetContext() {
        return csGame;
    }
    private void SetContext( GameWorld world ) {
        csGame = world;
    }

    public Dictionary<string, AxisControlState> GetAxisStates() {
        return csControlFloatsById;
    }
    private void SetAxisStates( Dictionary<string, AxisControlState> states ) {
        csControlFloatsById = states;
    }

    public Dictionary<string, ButtonControlState> GetButtonStates() {
        return csControlBoolsById;
    }
    private void SetButtonStates( Dictionary<string, ButtonControlState> states ) {
        csControlBoolsById = states;
    }

    /// <summary>
    /// Reads the package's Controls again on every call and updates the state object created for
    /// each one in the constructor.
    /// </summary>
    public void UpdateControls(Single elapsedTimeSinceLastUpdate)
    {
        foreach (KeyValuePair<string, CraftStudioCommon.GameControl> its in GetContext().Game().GetGamePackage().Controls)
        {
            string key = its.Key;
            CraftStudioCommon.GameControl value = its.Value;
            switch (value.Type)
            {
                case CraftStudioCommon.GameControl.ControlType.Float:
                    AxisControlState keyFloat = GetAxisStates()[key];
                    // Keyboard, mouse and gamepad-button sources simulate an analog axis from two
                    // digital inputs; only JoystickAxis reads a real analog value.
                    if (value.Source != GameControl.ControlSource.JoystickAxis)
                    {
                        Boolean pressedPositiveKey = false,
                                pressedNegativeKey = false;
                        switch (value.Source)
                        {
                            case GameControl.ControlSource.Keyboard:
                                // While the game window is not active, every input reads as
                                // released, so axes decay back toward zero and buttons report a
                                // release.
                                pressedPositiveKey = (GetContext().Game().IsActive == true ? GetContext().Game().InputMgr.KeyboardState.IsKeyDown(value.PositiveKey) : false);
                                pressedNegativeKey = (GetContext().Game().IsActive == true ? GetContext().Game().InputMgr.KeyboardState.IsKeyDown(value.NegativeKey) : false);
                                break;
                            case GameControl.ControlSource.Mouse:
                                pressedPositiveKey = (GetContext().Game().IsActive == true ? GetContext().Game().InputMgr.IsMouseButtonDown((Int32)value.PositiveButtonIndex) : false);
                                pressedNegativeKey = (GetContext().Game().IsActive == true ? GetContext().Game().InputMgr.IsMouseButtonDown((Int32)value.NegativeButtonIndex) : false);
                                break;
                            case GameControl.ControlSource.GamePad:
                                // The button index is turned into an XNA Buttons bit flag by
                                // shifting; for example, index 3 gives flag value 8. The gamepad
                                // is picked by JoystickIndex.
                                pressedPositiveKey = (GetContext().Game().IsActive == true ? GetContext().Game().InputMgr.GamePadStates[(Int32)value.JoystickIndex].IsButtonDown((Buttons)(1 << value.PositiveButtonIndex)) : false);
                                pressedNegativeKey = (GetContext().Game().IsActive == true ? GetContext().Game().InputMgr.GamePadStates[(Int32)value.JoystickIndex].IsButtonDown((Buttons)(1 << value.NegativeButtonIndex)) : false);
                                break;
                        }
                        // With snap on, pressing a direction first cuts any opposite value to
                        // zero. For example, a value of -0.4 with the positive key held becomes 0
                        // before the increase below is added.
                        if (value.AxisSnap == true)
                        {
                            if (pressedPositiveKey == true) keyFloat.Value = Math.Max(0.0f, keyFloat.Value);
                            if (pressedNegativeKey == true) keyFloat.Value = Math.Min(0.0f, keyFloat.Value);
                        }
                        // Example: with sensitivity 2, a 0.1 s frame and a value of 0.5, holding
                        // the positive key gives min(1, 0.5 + 0.2) = 0.7. When both keys are held,
                        // the two steps mostly cancel, subject to clamping.
                        if (pressedPositiveKey == true) keyFloat.Value = Math.Min(1.0f, keyFloat.Value + elapsedTimeSinceLastUpdate * value.AxisSensitivity);
                        if (pressedNegativeKey == true) keyFloat.Value = Math.Max(-1.0f, keyFloat.Value - elapsedTimeSinceLastUpdate * value.AxisSensitivity);
                        if (pressedPositiveKey == false && pressedNegativeKey == false)
                        {
                            // With neither key held, the value moves toward zero by gravity *
                            // elapsed and stops at zero without crossing it. For example, 0.7 with
                            // gravity 3 over 0.1 s gives 0.4, and 0.2 gives 0.
                            keyFloat.Value = ((keyFloat.Value > 0) ? 1 : -1) * Math.Max(0.0f, (Math.Abs(keyFloat.Value) - ((elapsedTimeSinceLastUpdate * value.AxisGravity))));
                        }
                    }
                    else
                    {
                        GamePadState gamePadState = GetContext().Game().InputMgr.GamePadStates[(Int32)value.JoystickIndex];
                        // Indexes 0 to 3 select the left and right thumbstick X and Y, and 4 and 5
                        // the left and right trigger. Any other index leaves the value unchanged.
                        switch (value.JoystickAxisIndex)
                        {
                            case 0:
                                keyFloat.Value = (GetContext().Game().IsActive == true ? gamePadState.ThumbSticks.Left.X : 0.0f);
                                break;
                            case 1:
                                keyFloat.Value = (GetContext().Game().IsActive == true ? gamePadState.ThumbSticks.Left.Y : 0.0f);
                                break;
                            case 2:
                                keyFloat.Value = (GetContext().Game().IsActive == true ? gamePadState.ThumbSticks.Right.X : 0.0f);
                                break;
                            case 3:
                                keyFloat.Value = (GetContext().Game().IsActive == true ? gamePadState.ThumbSticks.Right.Y : 0.0f);
                                break;
                            case 4:
                                keyFloat.Value = (GetContext().Game().IsActive == true ? gamePadState.Triggers.Left : 0.0f);
                                break;
                            case 5:
                                keyFloat.Value = (GetContext().Game().IsActive == true ? gamePadState.Triggers.Right : 0.0f);
                                break;
                        }
                    }
                    break;
                case CraftStudioCommon.GameControl.ControlType.Boolean:
                    //Alias
                    ButtonControlState keyBool = GetButtonStates()[key];
                    // The previous frame's state is saved before it is overwritten, for edge
                    // detection below.
                    Boolean pressed = keyBool.IsPressed;
                    switch (value.Source)
                    {
                        case GameControl.ControlSource.Keyboard:
                            keyBool.IsPressed = (GetContext().Game().IsActive == true ? GetContext().Game().InputMgr.KeyboardState.IsKeyDown(value.PositiveKey) : false);
                            break;
                        case GameControl.ControlSource.Mouse:
                            keyBool.IsPressed = (GetContext().Game().IsActive == true ? GetContext().Game().InputMgr.IsMouseButtonDown((Int32)value.PositiveButtonIndex) : false);
                            break;
                        case GameControl.ControlSource.GamePad:
                            keyBool.IsPressed = (GetContext().Game().IsActive == true ? GetContext().Game().InputMgr.GamePadStates[(Int32)value.JoystickIndex].IsButtonDown((Buttons)(1 << value.PositiveButtonIndex)) : false);
                            break;
                        case GameControl.ControlSource.JoystickAxis:
                            // A JoystickAxis source cannot drive a Boolean control, so it throws
                            // NotSupportedException.
                            throw new System.NotSupportedException();
                    }
                    // Example: released last frame and pressed now sets WasPressedThisFrame;
                    // pressed last frame and released now sets WasReleasedThisFrame; an unchanged
                    // state clears both.
                    keyBool.WasPressedThisFrame = !pressed && keyBool.IsPressed;
                    keyBool.WasReleasedThisFrame = pressed && !keyBool.IsPressed;
                    break;
            }
        }
    }
}
