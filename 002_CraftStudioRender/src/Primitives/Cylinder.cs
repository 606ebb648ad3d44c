/*
 * Builds an open cylinder mesh about the Y axis, centred on the origin. It stores interleaved
 * bottom/top rim vertex pairs and a triangle list that joins each pair to the next. No end caps
 * are made, and normals and texture coordinates stay zero.
 */
#region

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace CraftStudio.Render.Primitives
{
    public class Cylinder : Primitive
    {
        public Cylinder(float _fBaseRadius = 0.5f, float fHeight = 1.0f, int _iSides = 32)
        {
            Vertices = new VertexPositionNormalTexture[_iSides * 2];

            double angleStep = 2 * Math.PI / _iSides;
            // Starting half a step back centres the first side face on the +X axis.
            double angle = -angleStep/2;
            for (int i = 0; i < _iSides; ++i)
            {
                Vertices[2 * i] = new VertexPositionNormalTexture(new Vector3((float)Math.Cos(angle) * _fBaseRadius, -fHeight / 2, (float)Math.Sin(angle) * _fBaseRadius), Vector3.Zero, Vector2.Zero); // bottom point
                Vertices[2 * i + 1] = new VertexPositionNormalTexture(new Vector3((float)Math.Cos(angle) * _fBaseRadius, fHeight / 2, (float)Math.Sin(angle) * _fBaseRadius), Vector3.Zero, Vector2.Zero); // upper point
                angle += angleStep;
            }

            Indices = new short[_iSides * 3 * 2];
            for (int i = 0; i < _iSides; ++i)
            {
                Indices[i * 6] = (short)(i * 2);
                // The modulo wraps the last side back to vertices 0 and 1: with 32 sides and 64
                // vertices, i = 31 yields 62, 63, 0 and 63, 0, 1.
                Indices[i * 6 + 1] = (short)((i * 2 + 1) % Vertices.Length);
                Indices[i * 6 + 2] = (short)((i * 2 + 2) % Vertices.Length);
                Indices[i * 6 + 3] = (short)((i * 2 + 1) % Vertices.Length);
                Indices[i * 6 + 4] = (short)((i * 2 + 2) % Vertices.Length);
                Indices[i * 6 + 5] = (short)((i * 2 + 3) % Vertices.Length);
            }
        }
    }
}
