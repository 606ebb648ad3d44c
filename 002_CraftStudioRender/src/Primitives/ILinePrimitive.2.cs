/*
 * Exposes a vertex array plus short indices describing lines over it.
 */
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Primitives
{
    public interface ILinePrimitive
    {
        VertexPositionNormalTexture[] Vertices { get; }
        short[] LineIndices { get; }
    }
}
