using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Primitives
{
    /// <summary>
    /// Four-sided double pyramid: base ring at mid-height minus half, one apex below the base
    /// centre is actually at the base plane, one apex above.
    /// </summary>
    public class Pyramid : Primitive
    {
        public Pyramid(float _fBaseRadius = 0.5f, float fHeight = 1.0f)
        {
            int iSize = 4; // pyramid size

            // 2 vertexes for top - bottom plus iSize for the base
            Vertices = new VertexPositionNormalTexture[iSize + 2];
            double dStep = Math.PI * 2.0 / iSize;
            // Start half a step back so base corners sit at -45, 45, 135, 225 degrees, giving
            // faces aligned with the axes.
            double dRad = -dStep / 2;

            for (int i = 0; i < iSize; ++i)
            {
                Vertices[i] = new VertexPositionNormalTexture(
                    new Vector3((float)Math.Cos(dRad) * _fBaseRadius,
                    -fHeight / 2.0f,
                    (float)Math.Sin(dRad) * _fBaseRadius), Vector3.Zero, Vector2.Zero);

                dRad += dStep;
            }
            // Base centre closes the bottom; its normal points up, and ring vertices keep zero
            // normals.
            Vertices[iSize] = new VertexPositionNormalTexture(
                new Vector3(0.0f, -fHeight / 2.0f, 0.0f), new Vector3(0, 1, 0), Vector2.Zero);
            Vertices[iSize + 1] = new VertexPositionNormalTexture(
                new Vector3(0.0f, fHeight / 2.0f, 0.0f), new Vector3(0, 1, 0), Vector2.Zero);

            // First half of the indices is the base fan (4 triangles), second half the sides to
            // the top apex, each edge walked the other way so both face outward: 24 indices.
            Indices = new short[iSize * (3 * 2)]; // iSize faces, 2 triangles per face

            for (short i = 0; i < iSize; ++i)
            {
                Indices[i * 3] = i;
                // Wrap the last corner back to corner 0 so the ring closes.
                Indices[i * 3 + 1] = (short)((i + 1) % iSize);
                Indices[i * 3 + 2] = (short)(iSize);
                Indices[iSize * 3 + i * 3] = (short)((i + 1) % iSize);
                Indices[iSize * 3 + i * 3 + 1] = i;
                Indices[iSize * 3 + i * 3 + 2] = (short)(iSize + 1);
            }
        }
    }
}
