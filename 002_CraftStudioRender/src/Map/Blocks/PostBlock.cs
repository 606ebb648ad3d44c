/*
 * Builds a post from six quads: a box half a block wide and deep and a full block tall, centred on
 * the origin. Positions, normals and then texture coordinates are set in that order, with corners
 * scaled by tile size over 16. The static methods map each face to a texture rectangle with the
 * same proportions.
 */
using System;

using CraftStudioCommon.ProjectData;

using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Map.Blocks
{
	public class PostBlock : BaseBlock
	{
		public PostBlock(
			BlockType _blockType,
			UInt16 _uiTileSize,
			Vector2 _vTileSetSize )
		{
			float fBlockScale = _uiTileSize / 16f;

			BuildArraysForQuads( BlockLayout.QuadsPerShape[ BlockShape.Post ] );

			// The ±0.25 in x and z make each side 0.5 block wide, which is why GetUVPoints uses
			// half a tile across.
			Vector3 v3FarUp    = new Vector3( -.25f, +.5f, -.25f ) * fBlockScale;
			Vector3 v3FarRight = new Vector3( +.25f, +.5f, -.25f ) * fBlockScale;
			Vector3 v3FarDown  = new Vector3( +.25f, -.5f, -.25f ) * fBlockScale;
			Vector3 v3FarLeft  = new Vector3( -.25f, -.5f, -.25f ) * fBlockScale;
			Vector3 v3CloseUpRight = new Vector3( +.25f, +.5f, +.25f ) * fBlockScale;
			Vector3 v3CloseUpLeft  = new Vector3( -.25f, +.5f, +.25f ) * fBlockScale;
			Vector3 v3CloseDownLeft   = new Vector3( -.25f, -.5f, +.25f ) * fBlockScale;
			Vector3 v3CloseDownRight  = new Vector3( +.25f, -.5f, +.25f ) * fBlockScale;

			// FRONT
			{
				int iVp = 0;

				Vector3[] av3Positions = {
					v3CloseUpRight,
					v3CloseUpLeft,
					v3CloseDownLeft,
					v3CloseDownRight,
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// BACK
			{
				int iVp = 1;

				Vector3[] av3Positions = {
					v3FarUp,
					v3FarRight,
					v3FarDown,
					v3FarLeft
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}

			// RIGHT
			{
				int iVp = 2;

				Vector3[] av3Positions = {
					v3FarRight,
					v3CloseUpRight,
					v3CloseDownRight,
					v3FarDown,
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// BOTTOM
			{
				int iVp = 3;

				Vector3[] av3Positions = {
					v3CloseDownRight,
					v3CloseDownLeft,
					v3FarLeft,
					v3FarDown
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// LEFT
			{
				int iVp = 4;

				Vector3[] av3Positions = {
					v3CloseUpLeft,
					v3FarUp,
					v3FarLeft,
					v3CloseDownLeft
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// UP
			{
				int iVp = 5;

				Vector3[] av3Positions = {
					v3FarRight,
					v3FarUp,
					v3CloseUpLeft,
					v3CloseUpRight
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}

			// The quad order and normals match PaneBlock's, so only the box's extents differ
			// between the two shapes.
			SetupQuadNormal( 0, Vector3.UnitZ );
			SetupQuadNormal( 1, -Vector3.UnitZ );
			SetupQuadNormal( 2, Vector3.UnitX );
			SetupQuadNormal( 3, -Vector3.UnitY );
			SetupQuadNormal( 4, -Vector3.UnitX );
			SetupQuadNormal( 5, Vector3.UnitY );

			SetupQuadUVs(
				_blockType,
				_uiTileSize,
				_vTileSetSize );
		}

		/// <summary>
		/// Every quad's centre is a quarter of the tile across from the offset; the side quads are
		/// full height in GetUVPoints, so theirs is half a tile down, and the bottom and top (3 and
		/// 5) a quarter.
		/// </summary>
		public static Point GetUVCenter(
			Int32 _iQuad,
			Point _uvOffset,
			UInt16 _uiTileSize )
		{
			// On a 16-pixel tile the centre is at offset (4, 8), or (4, 4) for quads 3 and 5.
			return new Point( _uvOffset.X + _uiTileSize / 4, _uvOffset.Y + ( _iQuad == 3 || _iQuad == 5 ? _uiTileSize / 4 : _uiTileSize / 2 ) );
		}

		/// <summary>
		/// Every quad is half a tile wide. The four sides keep the full tile height, while bottom
		/// and top, 3 and 5, are halved both ways: a 16-pixel tile gives 8 by 16 or 8 by 8.
		/// </summary>
		public static Point[] GetUVPoints(
			Int32 _iQuad,
			Point _uvOffset, 
			UInt16 _uiTileSize )
		{
			Point[] aPoints = new Point[4];

			// Halving is integer division, so an odd tile size such as 15 gives 7 pixels.
			UInt16 uiWidth = (UInt16)(_uiTileSize / 2);
			UInt16 uiHeight = _uiTileSize;
			switch ( _iQuad )
			{
				case 3:
				case 5:
					uiHeight = (UInt16)( _uiTileSize / 2 );
					break;
			}

			// With offset (0, 16) and a 16-pixel tile, quad 5 yields (8, 16), (0, 16), (0, 24),
			// (8, 24).
			aPoints[0] = new Point( _uvOffset.X + uiWidth, _uvOffset.Y );
			aPoints[1] = new Point( _uvOffset.X          , _uvOffset.Y );
			aPoints[2] = new Point( _uvOffset.X          , _uvOffset.Y + uiHeight );
			aPoints[3] = new Point( _uvOffset.X + uiWidth, _uvOffset.Y + uiHeight );

			return aPoints;
		}
	}
}
