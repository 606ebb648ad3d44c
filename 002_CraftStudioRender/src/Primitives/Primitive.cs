using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Primitives
{
    /// <summary>
    /// Indexed triangle list. Shapes made of quads give quad n the vertices 4n to 4n+3, listed
    /// around the quad, and the triangles 2n and 2n+1.
    /// </summary>
    public abstract class Primitive
    {
        public VertexPositionNormalTexture[] Vertices { get; protected set; }

        /// <summary>
        /// Three indices into Vertices per triangle; null for a shape drawn as lines.
        /// </summary>
        public short[] Indices { get; protected set; }

        /// <summary>
        /// Allocates the vertices of the quads and indexes each as a fan around its first corner,
        /// so a quad given with a repeated corner makes one triangle and one degenerate one.
        /// </summary>
        protected void BuildArraysForQuads(int _iQuadCount)
        {
            Vertices = new VertexPositionNormalTexture[4 * _iQuadCount];
            Indices = new short[6 * _iQuadCount];

            for (int iQuad = 0; iQuad < _iQuadCount; iQuad++)
            {
                Indices[iQuad * 6] = (short)(iQuad * 4);
                Indices[iQuad * 6 + 1] = (short)(iQuad * 4 + 1);
                Indices[iQuad * 6 + 2] = (short)(iQuad * 4 + 2);
                Indices[iQuad * 6 + 3] = (short)(iQuad * 4);
                Indices[iQuad * 6 + 4] = (short)(iQuad * 4 + 2);
                Indices[iQuad * 6 + 5] = (short)(iQuad * 4 + 3);
            }
        }

        protected void SetupQuadPositions(int _iQuad, Vector3[] _avPositions)
        {
            SetupQuadPositions(_iQuad, _avPositions[0], _avPositions[1], _avPositions[2], _avPositions[3]);
        }

        protected void SetupQuadPositions(int _iQuad, Vector3 _v0, Vector3 _v1, Vector3 _v2, Vector3 _v3)
        {
            Vertices[_iQuad * 4].Position = _v0;
            Vertices[_iQuad * 4 + 1].Position = _v1;
            Vertices[_iQuad * 4 + 2].Position = _v2;
            Vertices[_iQuad * 4 + 3].Position = _v3;
        }

        protected void SetupQuadNormal(int _iQuad, Vector3 _vNormal)
        {
            for (int i = 0; i < 4; i++)
                Vertices[_iQuad * 4 + i].Normal = _vNormal;
        }

        protected void SetupQuadUV(int _iQuad, Vector2[] _avUVs)
        {
            for (int i = 0; i < 4; i++)
                Vertices[_iQuad * 4 + i].TextureCoordinate = _avUVs[i];
        }
    }
}
