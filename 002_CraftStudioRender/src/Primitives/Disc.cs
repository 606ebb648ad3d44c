/*
 * Builds a flat ring in the XZ plane as outer/inner vertex pairs per angle, each joined to the
 * next pair by two triangles. A hole radius of zero puts every inner vertex at the centre, giving
 * a filled disc whose second triangle per side has zero area.
 */
#region

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace CraftStudio.Render.Primitives
{
    public class Disc : Primitive
    {
        public Disc(float _fBaseRadius = 0.5f, float _fHoleRadius = 0.0f, int _iSides = 32)
        {
            Vertices = new VertexPositionNormalTexture[_iSides * 2];

            double angleStep = 2 * Math.PI / _iSides;
            double angle = -angleStep/2;
            for (int i = 0; i < _iSides; ++i)
            {
                Vertices[2 * i] = new VertexPositionNormalTexture(new Vector3((float)Math.Cos(angle) * _fBaseRadius, 0.0f, (float)Math.Sin(angle) * _fBaseRadius), Vector3.Zero, Vector2.Zero);
                // Odd slots hold the inner ring, so each side is the quad 2i, 2i+1, 2i+2, 2i+3,
                // wrapped to 0 and 1 by the modulo on the last side.
                Vertices[2 * i + 1] = new VertexPositionNormalTexture(new Vector3((float)Math.Cos(angle) * _fHoleRadius, 0.0f, (float)Math.Sin(angle) * _fHoleRadius), Vector3.Zero, Vector2.Zero);
                angle += angleStep;
            }

            Indices = new short[_iSides * 3 * 2];
            for (int i = 0; i < _iSides; ++i)
            {
                Indices[i * 6] = (short)(i * 2);
                Indices[i * 6 + 1] = (short)((i * 2 + 1) % Vertices.Length);
                Indices[i * 6 + 2] = (short)((i * 2 + 2) % Vertices.Length);
                Indices[i * 6 + 3] = (short)((i * 2 + 1) % Vertices.Length);
                Indices[i * 6 + 4] = (short)((i * 2 + 2) % Vertices.Length);
                Indices[i * 6 + 5] = (short)((i * 2 + 3) % Vertices.Length);
            }
        }
    }
}
