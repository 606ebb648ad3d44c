/*
 * Exposes a shape's vertices plus indices into them for drawing its lines.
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
