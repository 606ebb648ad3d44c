using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Primitives
{
	public class Quad : Primitive, ILinePrimitive
	{
		/// <summary>
		/// Initialise a quad with a given size.
		/// </summary>
		/// <param name="_vSize"></param>
		public Quad(Vector2 _vSize)
		{
			// allocate one quad
			BuildArraysForQuads(1);

			// construct the quad
			SetupQuadNormal(0, Vector3.UnitZ);

			// set up the lines
			LineIndices = new short[] { 0, 1, 1, 2, 2, 3, 3, 0 };

			// set up the size & in the vertex array
			Setup(_vSize);
		}

		/// <summary>
		/// Only the positions change here, so this can be called again to resize the quad.
		/// </summary>
		public void Setup(Vector2 _vSize)
		{
			// The corners are centred on the origin in the z = 0 plane; size (2, 1) gives
			// upper-left (-1, 0.5, 0).
			var upperLeft = new Vector3(new Vector2(-0.5f, 0.5f) * _vSize, 0);
			var upperRight = new Vector3(new Vector2(0.5f, 0.5f) * _vSize, 0);
			var lowerRight = new Vector3(new Vector2(0.5f, -0.5f) * _vSize, 0);
			var lowerLeft = new Vector3(new Vector2(-0.5f, -0.5f) * _vSize, 0);

			SetupQuadPositions(0, upperLeft, upperRight, lowerRight, lowerLeft);
		}

		#region ILinePrimitive Members

		short[] lineIndices;

		public short[] LineIndices
		{
			get { return lineIndices; }
			private set { lineIndices = value; }
		}

		#endregion
	}
}
