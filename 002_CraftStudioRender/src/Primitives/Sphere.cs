using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Primitives
{
	public class Sphere : Primitive
	{
		/// <summary>
		/// Initialize a Sphere.
		/// 
		/// Vertex layout for 3 segments: 
		/// 
		/// 0---1---2---3
		/// | / | / | / |
		/// 4---5---6---7
		/// | / | / | / |
		/// 8---9---10--11
		/// | / | / | / |
		/// 12--13--14--15
		/// </summary>
		/// <param name="_iResolution">Count of corners (tris = (segments * segments) * 2). This should equal the number of rows on each level of the sphere</param>
		/// <param name="_fRadius">Radius of the sphere</param>
		public Sphere(int _iResolution, float _fRadius = 0.5f)
		{
			int iCircumferenceSegments = _iResolution;
			int iLatitudeSegments = _iResolution;
			// The seam column and pole rows are duplicated so texture coordinates reach 1 on both
			// edges.
			Vertices = new VertexPositionNormalTexture[(iCircumferenceSegments + 1) * (iLatitudeSegments + 1)];

			float fPhiInc = MathHelper.Pi / iLatitudeSegments;
			float fThetaInc = MathHelper.TwoPi / iCircumferenceSegments;
			float cosTheta, sinTheta, yHeight, zHorizontalRadius, fPhi;
			int index = 0;

			// Loop the y portion of the sphere (latitude)
			for (int iLat = 0; iLat <= iLatitudeSegments; ++iLat)
			{
				// Row 0 is the top pole (phi = π/2, y = radius) and the last row is the bottom
				// pole.
				fPhi = MathHelper.PiOver2 - (iLat * fPhiInc);

				yHeight = _fRadius * (float)Math.Sin(fPhi);
				zHorizontalRadius = -_fRadius * (float)Math.Cos(fPhi);

				// Loop the x portion of the sphere (longitude)
				for (int iLon = 0; iLon <= iCircumferenceSegments; ++iLon)
				{
					// fPhi is reused here as the longitude angle.
					fPhi = iLon * fThetaInc;

					sinTheta = zHorizontalRadius * (float)Math.Sin(fPhi);
					cosTheta = zHorizontalRadius * (float)Math.Cos(fPhi);
					Vertices[index++] = new VertexPositionNormalTexture(new Vector3(sinTheta, yHeight, cosTheta), new Vector3(sinTheta, yHeight, cosTheta), new Vector2((float)iLon / iCircumferenceSegments, (float)iLat / iLatitudeSegments));
				}
			}

			// Each grid cell takes two triangles; resolution 3 gives 16 vertices and 54 indices.
			Indices = new short[iCircumferenceSegments * iLatitudeSegments * 6];
			index = 0;
			// Each row holds n + 1 vertices because of the duplicated seam column.
			int length = (iCircumferenceSegments + 1);
			for (int iLat = 0; iLat < iLatitudeSegments; ++iLat)
			{
				for (int iLon = 0; iLon < iCircumferenceSegments; ++iLon)
				{
					// Short indices cap the vertex count at 32767, so the resolution must stay at
					// or below 180.
					Indices[index++] = (short)((iLat * length) + iLon);
					Indices[index++] = (short)(((iLat + 1) * length) + iLon);
					Indices[index++] = (short)((iLat * length) + (iLon + 1));

					Indices[index++] = (short)((iLat * length) + (iLon + 1));
					Indices[index++] = (short)(((iLat + 1) * length) + iLon);
					Indices[index++] = (short)(((iLat + 1) * length) + (iLon + 1));
				}
			}
		}
	}
}
