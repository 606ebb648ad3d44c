using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using NLua;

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
        this.gameObject.GetLuaObject()["camera"] = this.luaTable;
        // camera
        this.Camera = new CraftStudio.Render.Camera.Camera();
        // Set all components
        this.Camera.ProjectionMode = (CraftStudio.Render.Camera.ProjectionMode)cameraComponent.ProjectionMode;
        // Project data holds the field of view in degrees and the render camera takes radians,
        // e.g. 60 becomes about 1.047.
        this.Camera.FOV = MathHelper.ToRadians(cameraComponent.FOV);
        this.Camera.OrthographicScale = cameraComponent.OrthographicScale;
        this.ViewportPosition = cameraComponent.RenderViewportPosition;
        this.ViewportSize = cameraComponent.RenderViewportSize;
        // Apply the camera to the renderer
        this.gameObject.GetWorld().GetCameraComponents().Add(this);
        this.gameObject.GetWorld().GetRenderer().Cameras.Add(this.Camera);
        // Placed and sized now, so that a ray made before the first frame is drawn is valid.
        UpdateView();
    }
    #endregion

    #region Methods
    /// <summary>
    /// Returns the render camera.
    /// </summary>
    public CraftStudio.Render.Camera.Camera GetCamera()
    {
        return this.Camera;
    }

    /// <summary>
    /// Places the render camera at the object's world position and orientation, and sets its
    /// viewport from ViewportPosition and ViewportSize, fractions of the back buffer.
    /// </summary>
    public void UpdateView()
    {
        this.Camera.Position = this.gameObject.GetPrimaryComponent().GetWorldPosition();
        this.Camera.Orientation = this.gameObject.GetPrimaryComponent().GetWorldOrientation();

        PresentationParameters presentation = this.gameObject.GetWorld().GetHost().GraphicsDevice.PresentationParameters;
        this.Camera.Viewport = new Viewport(
            (int)(this.ViewportPosition.X * presentation.BackBufferWidth),
            (int)(this.ViewportPosition.Y * presentation.BackBufferHeight),
            (int)(this.ViewportSize.X * presentation.BackBufferWidth),
            (int)(this.ViewportSize.Y * presentation.BackBufferHeight));
    }

    public override void Update(float deltaTime)
    {
    }

    /// <summary>
    /// Takes the camera out of the world's and the renderer's lists.
    /// </summary>
    public override void OnRelease()
    {
        this.gameObject.GetWorld().GetCameraComponents().Remove(this);
        this.gameObject.GetWorld().GetRenderer().Cameras.Remove(this.Camera);
        base.OnRelease();
    }
    #endregion
}
