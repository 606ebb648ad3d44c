/*
 * Abstract game base that loads content from the "Content" folder and requests a 24-bit depth
 * buffer without stencil.
 */
namespace CraftStudio
{
    public abstract class CraftStudioRuntimeBase : NuclearWinter.NuclearGame
    {
        public CraftStudioRuntimeBase() : base(false)
        {
            this.Content.RootDirectory = "Content";
            this.Graphics.PreferredDepthStencilFormat = Microsoft.Xna.Framework.Graphics.DepthFormat.Depth24;
        }
    }
}
