/*
 * Builds an L-shaped pane from ten quads: two arms a quarter of a block thick that meet near the
 * centre, one running to the +X edge and one to the -Z edge. The constructor fills positions, then
 * normals, then texture coordinates. The top and bottom are each split into two rectangles, one
 * per arm, that meet at z = -0.125 without overlapping. The static methods return texture
 * rectangles whose widths and heights, counted in quarters of a tile, match the real lengths of
 * each face.
 */
using System;

using CraftStudioCommon.ProjectData;

using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Map.Blocks
{
	public class PaneCornerBlock : BaseBlock
	{
		public PaneCornerBlock(
			BlockType _blockType,
			UInt16 _uiTileSize,
			Vector2 _vTileSetSize )
		{
			float fBlockScale = _uiTileSize / 16f;

			BuildArraysForQuads( BlockLayout.QuadsPerShape[ BlockShape.PaneCorner ] );

			// The +Z face runs from x = -0.125 to +0.5, which is 0.625 of a block or 2.5 quarters
			// of a tile. The other arm is 0.25 wide and reaches 0.375 past the first, which gives
			// the 1 and 1.5 quarter sizes below.
			Vector3 v3FarDownRight = new Vector3( +0.5f, +.5f, +0.125f ) * fBlockScale;
			Vector3 v3FarDownLeft  = new Vector3( -0.125f, +.5f, +0.125f )  * fBlockScale;
			Vector3 v3CloseDownRight   = new Vector3( +0.5f, -.5f, +0.125f ) * fBlockScale;
			Vector3 v3CloseDownLeft= new Vector3( -0.125f, -.5f, +0.125f ) * fBlockScale;

			Vector3 v3FarUpLeft   = new Vector3( -0.125f, +.5f, -0.5f ) * fBlockScale;
			Vector3 v3CloseUpLeft = new Vector3( -0.125f, -.5f, -0.5f ) * fBlockScale;
			Vector3 v3FarUpRight  = new Vector3( +0.125f, +.5f, -0.5f ) * fBlockScale;
			Vector3 v3CloseUpRight = new Vector3( +0.125f, -.5f, -0.5f ) * fBlockScale;

			Vector3 v3UpRight     = new Vector3( +0.125f, +.5f, -0.125f ) * fBlockScale;
			Vector3 v3DownRight   = new Vector3( +0.125f, -.5f, -0.125f ) * fBlockScale;
			Vector3 v3UpRightEdge   = new Vector3( +0.5f, +.5f, -0.125f ) * fBlockScale;
			Vector3 v3DownRightEdge = new Vector3( +0.5f, -.5f, -0.125f ) * fBlockScale;
			Vector3 v3UpLeft      = new Vector3( -0.125f, +.5f, -0.125f ) * fBlockScale;
			Vector3 v3DownLeft    = new Vector3( -0.125f, -.5f, -0.125f ) * fBlockScale;

			// FRONT
			{
				int iVp = 0;

				Vector3[] av3Positions = {
					v3FarDownRight,
					v3FarDownLeft,
					v3CloseDownLeft,
					v3CloseDownRight,
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// LEFT
			{
				int iVp = 1;

				Vector3[] av3Positions = {
					v3FarDownLeft,
					v3FarUpLeft,
					v3CloseUpLeft,
					v3CloseDownLeft
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// LEFT IN
			{
				int iVp = 2;

				Vector3[] av3Positions = {
					v3FarUpLeft,
					v3FarUpRight,
					v3CloseUpRight,
					v3CloseUpLeft,
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// TOP
			{
				int iVp = 3;

				Vector3[] av3Positions = {
					v3FarUpRight,
					v3UpRight,
					v3DownRight,
					v3CloseUpRight
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// RIGHT IN
			{
				int iVp = 4;

				Vector3[] av3Positions = {
					v3UpRight,
					v3UpRightEdge,
					v3DownRightEdge,
					v3DownRight
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// RIGHT
			{
				int iVp = 5;

				Vector3[] av3Positions = {
					v3UpRightEdge,
					v3FarDownRight,
					v3CloseDownRight,
					v3DownRightEdge
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// DOWN
			{
				// Index 6 covers the +X arm over its full 0.625 length, and index 7 covers only
				// the other arm's 0.375 stretch past it, so no bottom area is drawn twice. Indices
				// 8 and 9 do the same on top.
				int iVp = 6;

				Vector3[] av3Positions = {
					v3CloseDownRight,
					v3CloseDownLeft,
					v3DownLeft,
					v3DownRightEdge
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// DOWN IN
			{
				int iVp = 7;

				Vector3[] av3Positions = {
					v3DownRight,
					v3DownLeft,
					v3CloseUpLeft,
					v3CloseUpRight
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// UP
			{
				int iVp = 8;

				Vector3[] av3Positions = {
					v3UpRightEdge,
					v3UpLeft,
					v3FarDownLeft,
					v3FarDownRight
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// UP IN
			{
				int iVp = 9;

				Vector3[] av3Positions = {
					v3FarUpRight,
					v3FarUpLeft,
					v3UpLeft,
					v3UpRight
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}

			// Faces 2 and 4 both point to -Z, and 3 and 5 both point to +X, but each pair lies on
			// two planes: the -Z arm's end at z = -0.5 and the inner side at z = -0.125, or the
			// side at x = 0.125 and the +X end.
			SetupQuadNormal( 0, Vector3.UnitZ );
			SetupQuadNormal( 1, -Vector3.UnitX );
			SetupQuadNormal( 2, -Vector3.UnitZ );
			SetupQuadNormal( 3, Vector3.UnitX );
			SetupQuadNormal( 4, -Vector3.UnitZ );
			SetupQuadNormal( 5, Vector3.UnitX );
			SetupQuadNormal( 6, -Vector3.UnitY );
			SetupQuadNormal( 7, -Vector3.UnitY );
			SetupQuadNormal( 8, Vector3.UnitY );
			SetupQuadNormal( 9, Vector3.UnitY );
			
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
			// The multiply by 1.5 or 2.5 happens after integer division, and the cast then
			// truncates. A 16-pixel tile gives widths 4, 6 and 10, while a 10-pixel tile gives 2,
			// 3 and 5. Quad 6 on a 16-pixel tile is 10 by 4, centred at the offset plus (5, 2).
			switch (_iQuad)
			{
				case 2:
				case 5:
					uiWidth = (UInt16)(_uiTileSize / 4);
					break;

				case 3:
				case 4:
					uiWidth = (UInt16)(_uiTileSize / 4 * 1.5f);
					break;

				case 0:
				case 1:
					uiWidth = (UInt16)(_uiTileSize / 4 * 2.5f);
					break;

				case 7:
				case 9:
					uiWidth = (UInt16)(_uiTileSize / 4);
					uiHeight = (UInt16)(_uiTileSize / 4 * 1.5f);
					break;

				case 6:
				case 8:
					uiWidth = (UInt16)(_uiTileSize / 4 * 2.5f);
					uiHeight = (UInt16)(_uiTileSize / 4);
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
			// The sizes match GetUVCenter, so its centre is the middle of this rectangle whenever
			// width and height are even.
			switch (_iQuad)
			{
				case 2:
				case 5:
					uiWidth  = (UInt16)( _uiTileSize / 4 );
					break;

				case 3:
				case 4:
					uiWidth = (UInt16)( _uiTileSize / 4 * 1.5f );
					break;

				case 0:
				case 1:
					uiWidth = (UInt16)( _uiTileSize / 4 * 2.5f );
					break;

				case 7:
				case 9:
					uiWidth = (UInt16)( _uiTileSize / 4 );
					uiHeight = (UInt16)( _uiTileSize / 4 * 1.5f );
					break;

				case 6:
				case 8:
					uiWidth = (UInt16)( _uiTileSize / 4 * 2.5f );
					uiHeight = (UInt16)( _uiTileSize / 4 );
					break;
			}

			// The corner order matches the other block shapes: right-top, left-top, left-bottom,
			// right-bottom of the rectangle starting at the offset.
			aPoints[0] = new Point( _uvOffset.X + uiWidth, _uvOffset.Y );
			aPoints[1] = new Point( _uvOffset.X          , _uvOffset.Y );
			aPoints[2] = new Point( _uvOffset.X          , _uvOffset.Y + uiHeight );
			aPoints[3] = new Point( _uvOffset.X + uiWidth, _uvOffset.Y + uiHeight );

			return aPoints;
		}
	}
}
