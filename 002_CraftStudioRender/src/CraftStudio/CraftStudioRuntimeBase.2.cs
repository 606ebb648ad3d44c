/*
 * Abstract game base whose constructor sets the content root folder and requests a 24-bit depth
 * buffer.
 */
using NuclearWinter;

namespace CraftStudio
{
    public abstract class CraftStudioRuntimeBase : NuclearGame
    {
        public CraftStudioRuntimeBase() : base(false)
        {
            Content.RootDirectory = "Content";

            // Depth24 asks for depth bits only, with no stencil buffer.
            Graphics.PreferredDepthStencilFormat = Microsoft.Xna.Framework.Graphics.DepthFormat.Depth24;
        }
    }
}
