/*
 * Builds the mesh of a corner stair block from twelve quads on a half-step grid, and gives the
 * texture rectangles for those quads. The constructor sizes the quad arrays from the shape's quad
 * count, then sets every quad's four corners and its normal, and only then calls SetupQuadUVs. The
 * two static methods share one rule for a quad's texture area: the whole tile, half of it in
 * height, or half in both width and height.
 */
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Map.Blocks
{
	public class StairsCornerBlock
		: BaseBlock
	{
		public StairsCornerBlock( BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize )
		{
			// One block side in world units is the tile size over 16, so a 16-pixel tile gives 1.0
			// and a 32-pixel tile gives 2.0.
			float fTileSize = _uiTileSize * 0.0625f;
			BuildArraysForQuads( BlockLayout.QuadsPerShape[ BlockShape.StairsCorner ] );
			// Each corner has coordinates of 0 or ±0.5 on every axis, scaled by fTileSize; go by
			// these numbers rather than the names when matching a corner to a quad.
			Vector3 topLeftFront		= new Vector3( 0.5f, 0.5f, -0.5f ) * fTileSize;
			Vector3 topMiddleFront		= new Vector3( 0, 0.5f, -0.5f ) * fTileSize;
			Vector3 topLeftMiddle		= new Vector3( 0.5f, 0.5f, 0 ) * fTileSize;
			Vector3 topMiddleMiddle		= new Vector3( 0, 0.5f, 0 ) * fTileSize;
			Vector3 centerBack			= new Vector3( -0.5f, 0, 0 ) * fTileSize;
			Vector3 centerMiddle		= new Vector3( 0, 0, 0 ) * fTileSize;
			Vector3 centerFront			= new Vector3( 0, 0, -0.5f ) * fTileSize;
			Vector3 bottomLeftBack		= new Vector3( -0.5f, -0.5f, -0.5f ) * fTileSize;
			Vector3 centerRightBack		= new Vector3( -0.5f, 0, 0.5f ) * fTileSize;
			Vector3 bottomRightBack		= new Vector3( -0.5f, -0.5f, 0.5f ) * fTileSize;
			Vector3 centerRightMiddle	= new Vector3( 0.5f, 0, 0.5f ) * fTileSize;
			Vector3 bottomRightMiddle	= new Vector3( 0.5f, -0.5f, 0.5f ) * fTileSize;
			Vector3 bottomLeftMiddle	= new Vector3( 0.5f, 0, -0.5f ) * fTileSize;
			Vector3 bottomLeftFront		= new Vector3( 0.5f, -0.5f, -0.5f ) * fTileSize;
			Vector3 bottomMiddleBack	= new Vector3( -0.5f, 0, -0.5f ) * fTileSize;
			Vector3 bottomMiddleMiddle	= new Vector3( 0.5f, 0, 0 ) * fTileSize;
			SetupQuadPositions(  0, topLeftFront,		topMiddleFront,			topMiddleMiddle,		topLeftMiddle		); // Top
			SetupQuadPositions(  1, topLeftMiddle,		topMiddleMiddle,		centerMiddle,			bottomMiddleMiddle	); // Middle
			SetupQuadPositions(  2, topLeftFront,		topLeftMiddle,			bottomMiddleMiddle,		bottomLeftMiddle	); // Back Left
			SetupQuadPositions(  3, bottomMiddleMiddle, centerBack,				centerRightBack,		centerRightMiddle	); // Back Right
			SetupQuadPositions(  4, centerFront,		bottomMiddleBack,		centerBack,				centerMiddle		); // Bottom
			SetupQuadPositions(  5, centerRightMiddle,	centerRightBack,		bottomRightBack,		bottomRightMiddle	); // Right Left
			SetupQuadPositions(  6, bottomLeftMiddle,	centerRightMiddle,		bottomRightMiddle,		bottomLeftFront		); // Right Top
			SetupQuadPositions(  7, bottomRightMiddle,	bottomRightBack,		bottomLeftBack,			bottomLeftFront		); // Right Back
			SetupQuadPositions(  8, bottomMiddleBack,	bottomLeftMiddle,		bottomLeftFront,		bottomLeftBack		); // Left Back
			SetupQuadPositions(  9, centerRightBack,	bottomMiddleBack,		bottomLeftBack,			bottomRightBack		); // Left Left
			SetupQuadPositions( 10, topMiddleFront,		topLeftFront,			bottomLeftMiddle,		centerFront			); // Left Front
			SetupQuadPositions( 11, topMiddleMiddle,	topMiddleFront,			centerFront,			centerMiddle		); // Left Top
			// Quads 0, 3 and 4 all face up: quad 0 lies at the top, at y = 0.5, and quads 3 and 4
			// lie at half height, at y = 0.
			SetupQuadNormal( 0, Vector3.UnitY );
			SetupQuadNormal( 1, Vector3.UnitZ );
			SetupQuadNormal( 2, Vector3.UnitX );
			SetupQuadNormal( 3, Vector3.UnitY );
			SetupQuadNormal( 4, Vector3.UnitY );
			SetupQuadNormal( 5, Vector3.UnitZ );
			SetupQuadNormal( 6, Vector3.UnitX );
			SetupQuadNormal( 7, -Vector3.UnitY );
			SetupQuadNormal( 8, -Vector3.UnitZ );
			SetupQuadNormal( 9, -Vector3.UnitX );
			SetupQuadNormal( 10, -Vector3.UnitZ );
			SetupQuadNormal( 11, -Vector3.UnitX );
			SetupQuadUVs( _blockType, _uiTileSize, _vTileSetSize );
		}

		public static Point GetUVCenter( int _iQuad,
										 Point _uvOffset,
										 ushort _uiTileSize )
		{
			// The whole tile is the default, so quad 7, and any index outside 0 to 11, keeps it;
			// with a 16-pixel tile and offset (0, 0) the centre is (8, 8) for quad 7, (8, 4) for
			// quads 3, 5, 6, 8 and 9, and (4, 4) for the rest.
			ushort usWidth = _uiTileSize;
			ushort usHeight = _uiTileSize;
			switch ( _iQuad )
			{
				case 3:			// Right Right
				case 5:			// Right Top
				case 6:			// Right Back
				case 8:			// Left Back
				case 9:			// Left Left
					// Halving uses integer division, so an odd tile size such as 15 gives 7.
					usHeight = ( ushort )( _uiTileSize / 2 );
					break;

				case 0:			// Top
				case 1:			// Middle
				case 2:			// Left Left
				case 4:			// Bottom
				case 10:		// Left Front
				case 11:		// Left Top
					usWidth = ( ushort )( _uiTileSize / 2 );
					usHeight = ( ushort )( _uiTileSize / 2 );
					break;
			}
			return new Point( _uvOffset.X + usWidth / 2, _uvOffset.Y + usHeight / 2 );
		}

		public static Point[] GetUVPoints( int _iQuad,
										   Point _uvOffset,
										   ushort _uiTileSize )
		{
			Point[] aUVs = new Point[ 4 ];
			ushort usWidth = _uiTileSize;
			ushort usHeight = _uiTileSize;
			// These cases must stay the same as in GetUVCenter, or the point it returns would no
			// longer be the centre of this rectangle.
			switch ( _iQuad )
			{
				case 3:			// Right Right
				case 5:			// Right Top
				case 6:			// Right Back
				case 8:			// Left Back
				case 9:			// Left Left
					usHeight = ( ushort )( _uiTileSize / 2 );
					break;

				case 0:			// Top
				case 1:			// Middle
				case 2:			// Left Left
				case 4:			// Bottom
				case 10:		// Left Front
				case 11:		// Left Top
					usWidth = ( ushort )( _uiTileSize / 2 );
					usHeight = ( ushort )( _uiTileSize / 2 );
					break;
			}
			// Point 0 has the larger X, so the corners run right to left along the top edge and
			// back along the bottom; for quad 3 with a 16-pixel tile and offset (0, 0) they are
			// (16, 0), (0, 0), (0, 8), (16, 8).
			aUVs[ 0 ] = new Point( _uvOffset.X + usWidth, _uvOffset.Y );								// Top Left
			aUVs[ 1 ] = new Point( _uvOffset.X, _uvOffset.Y );											// Top Right
			aUVs[ 2 ] = new Point( _uvOffset.X, _uvOffset.Y + usHeight );								// Bottom Right
            aUVs[ 3 ] = new Point( _uvOffset.X + usWidth, _uvOffset.Y + usHeight );						// Bottom Left
			return aUVs;
		}
	}
}
