using System.Linq;

namespace CraftStudio.Render.Camera
{
    /// <summary>
    /// ProjectionMode enumeration
    /// </summary>
    public enum ProjectionMode
    {
        /// <summary>
        /// Perspective projection mode. It is the most used projection mode
        /// </summary>
        Perspective,
        /// <summary>
        /// Orthographic projection mode. You probably won't need it unless you want
        /// to write a blueprint editor or see the scene from above without perspective distortion
        /// </summary>
        Orthographic,
        /// <summary>
        /// Custom projection mode. Your camera projection matrix will be defined by the CustomProjectionMatrix property of the camera
        /// </summary>
        Custom
    }
}
