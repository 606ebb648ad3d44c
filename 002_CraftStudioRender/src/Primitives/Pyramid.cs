using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Primitives
{
	public class Pyramid : Primitive
	{
		/// <summary>
		/// Initialize a Pyramid.
		/// </summary>
		/// <param name="_fBaseRadius">Radius of the pyramid base.</param>
		/// <param name="fHeight">Height of the pyramid.</param>
		public Pyramid(float _fBaseRadius = 0.5f, float fHeight = 1f)
		{
			// Four base corners plus the base centre and the apex give iSides + 2 vertices.
			int iSides = 4;

			Vertices = new VertexPositionNormalTexture[iSides + 2];

			double deltaAlpha = Math.PI * 2 / iSides;
			// Starting half a step back puts the corners at ±45°, so the square base has
			// axis-aligned edges of length radius·√2.
			double alpha = -deltaAlpha / 2;

			// Vertices for the base corners.
			for (int i = 0; i < iSides; ++i)
			{
				Vertices[i] = new VertexPositionNormalTexture(new Vector3((float)Math.Cos(alpha) * _fBaseRadius, -fHeight / 2, (float)Math.Sin(alpha) * _fBaseRadius), Vector3.Zero, Vector2.Zero);

				alpha += deltaAlpha;
			}

			// Below the pyramid.
			Vertices[iSides] = new VertexPositionNormalTexture(new Vector3(0, -fHeight / 2, 0), new Vector3(0, 1, 0), Vector2.Zero);

			// Apex .
			Vertices[iSides + 1] = new VertexPositionNormalTexture(new Vector3(0, fHeight / 2, 0), new Vector3(0, 1, 0), Vector2.Zero);

			// Sides.
			Indices = new short[iSides * 3 * 2];
			for (int i = 0; i < iSides; ++i)
			{
				Indices[(i * 3)] = (short)(i);
				Indices[(i * 3) + 1] = (short)((i + 1) % iSides);
				Indices[(i * 3) + 2] = (short)iSides;

				// The second half of the index array repeats each base edge but joins it to the
				// apex instead of the base centre, walking the edge the other way so that the
				// sides face outward as the base does.
				Indices[(iSides * 3) + (i * 3)] = (short)((i + 1) % iSides);
				Indices[(iSides * 3) + (i * 3) + 1] = (short)(i);
				Indices[(iSides * 3) + (i * 3) + 2] = (short)(iSides + 1);
			}
		}
	}
}
