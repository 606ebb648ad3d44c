/*
 * Names three projection modes: perspective, orthographic, and a custom one.
 */
using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Camera
{
    public enum ProjectionMode
    {
        Perspective,
        Orthographic,
        Custom
    }
}
