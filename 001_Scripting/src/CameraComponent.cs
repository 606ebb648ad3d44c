using Microsoft.Xna.Framework;

using LuaInterface;

using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;

/// <summary>
/// Copies a project camera's settings into a render camera and registers it with the renderer for
/// the lifetime of the object.
/// </summary>
sealed class CameraComponent : ScriptComponent
{
    #region Fields
    /// <summary>
    /// The viewport is kept on this component, not on the render camera.
    /// </summary>
    public Vector2 ViewportPosition;
    public Vector2 ViewportSize;
    #endregion

    #region Fields

    private CraftStudio.Render.Camera.Camera Camera;
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="CameraComponent"/> class.
    /// </summary>
    public CameraComponent(GameObject gameObject, CraftStudioCommon.ProjectData.Components.Camera cameraComponent)
        : base(gameObject)
    {
        // Initialize
        this.gameObject.GetLuaObject()["LuaObject"] = this.luaTable;
        // camera
        this.Camera = new CraftStudio.Render.Camera.Camera();
        // Set all components
        this.Camera.ProjectionMode = cameraComponent.ProjectionMode;
        // Project data holds the field of view in degrees and the render camera takes radians,
        // e.g. 60 becomes about 1.047.
        this.Camera.FOV = MathHelper.ToRadians(cameraComponent.FOV);
        this.Camera.OrthographicScale = cameraComponent.OrthographicScale;
        this.ViewportPosition = cameraComponent.RenderViewportPosition;
        this.ViewportSize = cameraComponent.RenderViewportSize;
        // Apply the camera to the renderer
        this.gameObject.GetComponent().GetBehaviours().Add(this);
        this.gameObject.GetComponent().GetRenderer().Cameras.Add(this.Camera);
    }
    #endregion

    #region Methods
    public override void Update(float deltaTime)
    {
    }
    #endregion
}
