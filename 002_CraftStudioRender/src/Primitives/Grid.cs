/*
 * Builds a square line grid in the XZ plane, centred on the origin, as endpoint pairs with upward
 * normals and no Indices.
 */
#region

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace CraftStudio.Render.Primitives
{
    public class Grid : Primitive
    {
        public Grid(float fSize, int _iLines)
        {
            // The first half holds lines along Z at evenly spaced X, and the second half holds
            // lines along X. For example, fSize 10 with 5 lines gives 24 vertices at offsets -5,
            // -3, -1, 1, 3, 5.
            Vertices = new VertexPositionNormalTexture[(_iLines + 1) * 2 * 2];

            for (int i = 0; i < _iLines + 1; ++i)
            {
                Vertices[i * 2] = new VertexPositionNormalTexture(new Vector3(-fSize/2 + i * fSize/_iLines, 0, -fSize/2), Vector3.UnitY, Vector2.Zero);
                Vertices[i * 2 + 1] = new VertexPositionNormalTexture(new Vector3(-fSize/2 + i * fSize/_iLines, 0, fSize/2), Vector3.UnitY, Vector2.Zero);

                Vertices[(_iLines + 1) * 2 + i * 2] = new VertexPositionNormalTexture(new Vector3(-fSize/2, 0, -fSize/2 + i * fSize/_iLines), Vector3.UnitY, Vector2.Zero);
                Vertices[(_iLines + 1) * 2 + i * 2+1] = new VertexPositionNormalTexture(new Vector3(fSize/2, 0, -fSize/2 + i * fSize/_iLines), Vector3.UnitY, Vector2.Zero);
            }
        }
    }
}
