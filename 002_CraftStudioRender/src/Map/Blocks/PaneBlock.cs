/*
 * Builds a thin wall block from six quads: a box a full block wide and tall but only a quarter of
 * a block deep, centred on z = 0. Positions, normals and then texture coordinates are set in that
 * order, with corners in a unit cube around the origin scaled by tile size over 16. The static
 * methods give the two large faces the full tile and the four edges a quarter-tile strip, matching
 * each face's proportions.
 */
using System;

using CraftStudioCommon.ProjectData;

using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Map.Blocks
{
	public class PaneBlock : BaseBlock
	{
		public PaneBlock(
			BlockType _blockType,
			UInt16 _uiTileSize,
			Vector2 _vTileSetSize )
		{
			float fBlockScale = _uiTileSize / 16f;

			BuildArraysForQuads( BlockLayout.QuadsPerShape[ BlockShape.Pane ] );

			// The z values of ±0.125 give the pane a thickness of 0.25 block, which is why the
			// edge quads take a quarter of the tile in the UV methods.
			Vector3 v3FarUp    = new Vector3( -.5f, +.5f, -.125f ) * fBlockScale;
			Vector3 v3FarRight = new Vector3( +.5f, +.5f, -.125f ) * fBlockScale;
			Vector3 v3FarDown  = new Vector3( +.5f, -.5f, -.125f ) * fBlockScale;
			Vector3 v3FarLeft  = new Vector3( -.5f, -.5f, -.125f ) * fBlockScale;
			Vector3 v3CloseUpRight = new Vector3( +.5f, +.5f, +.125f ) * fBlockScale;
			Vector3 v3CloseUpLeft  = new Vector3( -.5f, +.5f, +.125f ) * fBlockScale;
			Vector3 v3CloseDownLeft   = new Vector3( -.5f, -.5f, +.125f ) * fBlockScale;
			Vector3 v3CloseDownRight  = new Vector3( +.5f, -.5f, +.125f ) * fBlockScale;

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

			// Index 0 faces +Z and index 1 faces -Z. The edge quads 2 to 5 face +X, -Y, -X and +Y.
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


		public static Point GetUVCenter(
			Int32 _iQuad,
			Point _uvOffset, 
			UInt16 _uiTileSize )
		{
			UInt16 uiWidth = _uiTileSize;
			UInt16 uiHeight = _uiTileSize;
			// Side edges 2 and 4 are narrow across, and bottom and top 3 and 5 are short down. On
			// a 16-pixel tile each strip is 4 pixels, so the centre is the offset plus (2, 8) or
			// (8, 2), while quads 0 and 1 give (8, 8).
			switch ( _iQuad )
			{
				case 2:
				case 4:
					uiWidth  = (UInt16)( _uiTileSize / 4 );
					break;

				case 3:
				case 5:
					uiHeight = (UInt16)( _uiTileSize / 4 );
					break;
			}

			return new Point( _uvOffset.X + uiWidth / 2, _uvOffset.Y + uiHeight / 2 );
		}

		public static Point[] GetUVPoints(
			Int32 _iQuad,
			Point _uvOffset,
			UInt16 _uiTileSize )
		{
			Point[] aPoints = new Point[4];

			UInt16 uiWidth = _uiTileSize;
			UInt16 uiHeight = _uiTileSize;
			// Integer division truncates, so a tile size that is not a multiple of 4, such as 10,
			// gives 2-pixel strips.
			switch ( _iQuad )
			{
				case 2:
				case 4:
					uiWidth  = (UInt16)( _uiTileSize / 4 );
					break;

				case 3:
				case 5:
					uiHeight = (UInt16)( _uiTileSize / 4 );
					break;
			}

			// Corners start at offset plus width on the first row, go back to the offset, then
			// down by the height.
			aPoints[0] = new Point( _uvOffset.X + uiWidth, _uvOffset.Y );
			aPoints[1] = new Point( _uvOffset.X          , _uvOffset.Y );
			aPoints[2] = new Point( _uvOffset.X          , _uvOffset.Y + uiHeight );
			aPoints[3] = new Point( _uvOffset.X + uiWidth, _uvOffset.Y + uiHeight );

			return aPoints;
		}
	}
}
