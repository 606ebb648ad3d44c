/*
 * Builds a sphere mesh centred on the origin from a square grid of latitude stacks and longitude
 * slices. The constructor first fills Vertices row by row from the top pole down, then fills
 * Indices with two triangles per grid cell, addressing vertex row * (slices + 1) + column.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Primitives
{
    public class Sphere : Primitive
    {
        public Sphere(int _iResolution, float _fRadius = 0.5f)
        {
            int NumSlices = _iResolution;
            int NumStacks = _iResolution;
            // Each row keeps an extra closing column and each pole is a full row, so resolution 4
            // gives 5 * 5 = 25 vertices.
            Vertices = new VertexPositionNormalTexture[(NumSlices + 1) * (NumStacks + 1)];

            float fSliceAngle, fStackAngle;

            float fStackStep = (float)Math.PI / NumStacks;
            float fSliceStep = (float)Math.PI * 2.0f / NumSlices;

            float p1, p2, p3, p4;

            int iVertexCounter = 0;

            for (int iStackCounter = 0; iStackCounter <= NumStacks; iStackCounter++)
            {
                // The angle runs from pi/2 on the top row to -pi/2 on the bottom, so p2 goes from
                // radius down to -radius.
                fStackAngle = (float)Math.PI / 2 - iStackCounter * fStackStep;

                p2 = _fRadius * (float)Math.Sin(fStackAngle);
                // Ring radius, negated, which is zero at both poles.
                p4 = -_fRadius * (float)Math.Cos(fStackAngle);

                for (int iSliceCounter = 0; iSliceCounter <= NumSlices; iSliceCounter++)
                {
                    fSliceAngle = iSliceCounter * fSliceStep;
                    p1 = p4 * (float)Math.Sin(fSliceAngle);
                    p3 = p4 * (float)Math.Cos(fSliceAngle);

                    // The normal repeats the position, so its length equals the radius rather than
                    // one.
                    Vertices[iVertexCounter++] = new VertexPositionNormalTexture(
                    new Vector3(p1, p2, p3),
                    new Vector3(p1, p2, p3),
                    new Vector2((float)iSliceCounter / NumSlices, (float)iStackCounter / NumStacks));

                }
            }

            // Six indices per cell, so resolution 4 gives 96; as shorts, vertex numbers must stay
            // below 32768, which holds up to resolution 180.
            Indices = new short[NumSlices * NumStacks * 6];

            iVertexCounter = 0;
            int iSliceCount = NumSlices + 1;
            for (int i = 0; i < NumStacks; ++i)
            {
                for (int j = 0; j < NumSlices; ++j)
                {
                    Indices[iVertexCounter++] = (short)(i * iSliceCount + j);
                    Indices[iVertexCounter++] = (short)((i + 1) * iSliceCount + j);
                    Indices[iVertexCounter++] = (short)(i * iSliceCount + (j + 1));

                    Indices[iVertexCounter++] = (short)(i * iSliceCount + (j + 1));
                    Indices[iVertexCounter++] = (short)((i + 1) * iSliceCount + j);
                    Indices[iVertexCounter++] = (short)((i + 1) * iSliceCount + (j + 1));
                }
            }
        }
    }
}
