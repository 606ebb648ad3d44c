/*
 * Enumerates three projection choices: perspective, orthographic, or a custom one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CraftStudio.Render.Camera
{
    public enum ProjectionMode
    {
        Perspective,
        Orthographic,
        Custom
    }
}
