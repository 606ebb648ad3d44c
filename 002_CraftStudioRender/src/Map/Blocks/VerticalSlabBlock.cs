using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Map.Blocks
{
	public class VerticalSlabBlock
		: BaseBlock
	{
		public VerticalSlabBlock( BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize )
		{
			// A tile of 16 pixels gives a slab one unit tall and wide and half a unit deep along
			// Z.
			float fTileSize = _uiTileSize * 0.0625f;
			// The six quad indices below require the VerticalSlab count to be at least 6.
			BuildArraysForQuads( BlockLayout.QuadsPerShape[ BlockShape.VerticalSlab ] );
			Vector3 topLeftBack		= new Vector3( -0.5f, 0.5f, -0.5f ) * fTileSize;
			Vector3 topRightBack	= new Vector3( 0.5f, 0.5f, -0.5f ) * fTileSize;
			Vector3 bottomRightBack	= new Vector3( 0.5f, -0.5f, -0.5f ) * fTileSize;
			Vector3 bottomLeftBack	= new Vector3( -0.5f, -0.5f, -0.5f ) * fTileSize;
			Vector3 topRightFront	= new Vector3( 0.5f, 0.5f, 0 ) * fTileSize;
			Vector3 topLeftFront	= new Vector3( -0.5f, 0.5f, 0 ) * fTileSize;
			Vector3 bottomLeftFront	= new Vector3( -0.5f, -0.5f, 0 ) * fTileSize;
			Vector3 bottomRightFront= new Vector3( 0.5f, -0.5f, 0 ) * fTileSize;
			SetupQuadPositions(  0, topRightFront, topLeftFront, bottomLeftFront, bottomRightFront ); // Back
			SetupQuadPositions(  1, topLeftBack, topRightBack, bottomRightBack, bottomLeftBack ); // Front
			SetupQuadPositions(  2, topRightBack, topRightFront, bottomRightFront, bottomRightBack ); // Right
			SetupQuadPositions(  3, bottomRightFront, bottomLeftFront, bottomLeftBack, bottomRightBack ); // Bottom
			SetupQuadPositions(  4, topLeftFront, topLeftBack, bottomLeftBack, bottomLeftFront ); // Left
			SetupQuadPositions(  5, topRightBack, topLeftBack, topLeftFront, topRightFront ); // Top
			SetupQuadNormal( 0, Vector3.UnitZ );
			SetupQuadNormal( 1, -Vector3.UnitZ );
			SetupQuadNormal( 2, Vector3.UnitX );
			SetupQuadNormal( 3, -Vector3.UnitY );
			SetupQuadNormal( 4, -Vector3.UnitX );
			SetupQuadNormal( 5, Vector3.UnitY );
			SetupQuadUVs( _blockType, _uiTileSize, _vTileSetSize );
		}

		/// <summary>
		/// Returns the centre of the quad's area in GetUVPoints: the sides (2, 4) are half as wide
		/// and the bottom and top (3, 5) half as tall; a 16-pixel tile gives 4, 8 from the offset
		/// for a side and 8, 8 for the front and back.
		/// </summary>
		public static Point GetUVCenter( int _iQuad,
										 Point _uvOffset,
										 ushort _uiTileSize )
		{
			return new Point( _uvOffset.X + ( _iQuad == 2 || _iQuad == 4 ? _uiTileSize / 4 : _uiTileSize / 2 ), _uvOffset.Y + ( _iQuad == 3 || _iQuad == 5 ? _uiTileSize / 4 : _uiTileSize / 2 ) );
		}

		public static Point[] GetUVPoints( int _iQuad,
										   Point _uvOffset,
										   ushort _uiTileSize )
		{
			Point[] aUVs = new Point[ 4 ];
			ushort usWidth = _uiTileSize;
			ushort usHeight = _uiTileSize;
			// Side faces are half as wide and top and bottom half as tall, matching the half depth
			// of the slab; the front and back faces use the full tile.
			switch ( _iQuad )
			{
				case 2:			// Right
				case 4:			// Left
					usWidth = ( ushort )( _uiTileSize / 2 );
					break;

				case 3:			// Bottom
				case 5:			// Top
					usHeight = ( ushort )( _uiTileSize / 2 );
					break;
			}
			aUVs[ 0 ] = new Point( _uvOffset.X + usWidth, _uvOffset.Y );								// Top Left
			aUVs[ 1 ] = new Point( _uvOffset.X, _uvOffset.Y );											// Top Right
			aUVs[ 2 ] = new Point( _uvOffset.X, _uvOffset.Y + usHeight );								// Bottom Right
			aUVs[ 3 ] = new Point( _uvOffset.X + usWidth, _uvOffset.Y + usHeight );						// Bottom Left
			return aUVs;
		}
	}
}
