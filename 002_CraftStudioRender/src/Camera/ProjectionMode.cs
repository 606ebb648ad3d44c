namespace CraftStudio.Render.Camera
{
    /// <summary>
    /// Projection mode
    /// </summary>
    public enum ProjectionMode
    {
        /// <summary>Perspective mode</summary>
        Perspective,

        /// <summary>Orthographic Mode</summary>
        Orthographic,

        /// <summary>Custom projection matrix</summary>
        Custom
    }
}
