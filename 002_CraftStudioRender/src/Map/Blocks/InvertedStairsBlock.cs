/*
 * Builds the mesh of an upside-down stair block from ten quads. The block is a full slab over the
 * upper half plus a lower step that fills only the -Z half. The constructor sets positions, then
 * normals, then texture coordinates. Corners are given in a unit cube centred on the origin and
 * scaled by tile size over 16, so a 16-pixel tile gives a one-unit block and a 32-pixel tile a
 * two-unit one. The two static methods size each quad's texture rectangle by the same quad index,
 * to match the face built under it.
 */
using System;

using CraftStudioCommon.ProjectData;

using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Map.Blocks
{
	public class InvertedStairsBlock : BaseBlock
	{
		public InvertedStairsBlock(
			BlockType _blockType,
			UInt16 _uiTileSize,
			Vector2 _vTileSetSize )
		{
			float fBlockScale = _uiTileSize / 16f;

			// The quad count comes from the stair shape, so the ten indices used below must stay
			// within what that table gives for BlockShape.Stairs.
			BuildArraysForQuads( BlockLayout.QuadsPerShape[ BlockShape.Stairs ] );

			// Corners at y = 0 mark the top of the lower step, and those at z = 0 mark where the
			// step ends, halfway back.
			Vector3 v3UpFarLeft   = new Vector3( -.5f, +.5f, -.5f ) * fBlockScale;
			Vector3 v3UpFarRight  = new Vector3( +.5f, +.5f, -.5f ) * fBlockScale;
			Vector3 v3UpCloseRight= new Vector3( +.5f, -.5f, -.5f ) * fBlockScale;
			Vector3 v3UpCloseLeft = new Vector3( -.5f, -.5f, -.5f ) * fBlockScale;
			Vector3 v3MidFarRight = new Vector3( +.5f, +.0f, +.5f ) * fBlockScale;
			Vector3 v3MidFarLeft  = new Vector3( -.5f, +.0f, +.5f ) * fBlockScale;
			Vector3 v3MidCloseRight = new Vector3( +.5f, +.0f, -.5f ) * fBlockScale;
			Vector3 v3MidCloseLeft  = new Vector3( -.5f, +.0f, -.5f ) * fBlockScale;
			Vector3 v3MidRight    = new Vector3( +.5f, +.0f, +.0f ) * fBlockScale;
			Vector3 v3MidLeft     = new Vector3( -.5f, +.0f, +.0f ) * fBlockScale;
			Vector3 v3UpFarRightDouble = new Vector3( +.5f, +.5f, +.5f ) * fBlockScale;
			Vector3 v3UpFarLeftDouble  = new Vector3( -.5f, +.5f, +.5f ) * fBlockScale;
			Vector3 v3MidCloseLeftDouble = new Vector3( -.5f, -.5f, +.0f ) * fBlockScale;
			Vector3 v3MidCloseRightDouble = new Vector3( +.5f, -.5f, +.0f ) * fBlockScale;

			// FRONT
			{
				int iVp = 0;

				Vector3[] av3Positions = {
					v3UpFarLeft,
					v3UpFarRight,
					v3UpCloseRight,
					v3UpCloseLeft
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// BACK
			{
				int iVp = 1;

				// This +Z face spans only y 0 to 0.5, because the lower half on the +Z side is
				// open; index 2 closes the step at z = 0 instead.
				Vector3[] av3Positions = {
					v3UpFarRightDouble,
					v3UpFarLeftDouble,
					v3MidFarLeft,
					v3MidFarRight
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}

			
			
			// RIGHT
			{
				int iVp = 2;

				Vector3[] av3Positions = {
					v3MidRight,
					v3MidLeft,
					v3MidCloseLeftDouble,
					v3MidCloseRightDouble
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}

			// BOTTOM RIGHT
			{
				int iVp = 3;

				// The x = +0.5 side is split in two: index 3 is the upper half across the whole
				// depth, and index 4 is the lower quarter on the -Z half. Indices 6 and 7 do the
				// same on x = -0.5.
				Vector3[] av3Positions = {
					v3UpFarRight,
					v3UpFarRightDouble,
					v3MidFarRight,
					v3MidCloseRight
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// BOTTOM LEFT
			{
				int iVp = 4;

				Vector3[] av3Positions = {
					v3MidCloseRight,
					v3MidRight,
					v3MidCloseRightDouble,
					v3UpCloseRight
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// RIGHT TOP
			{
				int iVp = 5;

				Vector3[] av3Positions = {
					v3UpFarRight,
					v3UpFarLeft,
					v3UpFarLeftDouble,
					v3UpFarRightDouble
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// LEFT TOP
			{
				int iVp = 6;

				Vector3[] av3Positions = {
					v3UpFarLeftDouble,
					v3UpFarLeft,
					v3MidCloseLeft,
					v3MidFarLeft
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// LEFT BOTTOM
			{
				int iVp = 7;

				Vector3[] av3Positions = {
					v3MidLeft,
					v3MidCloseLeft,
					v3UpCloseLeft,
					v3MidCloseLeftDouble
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// BOTTOM TOP RIGHT
			{
				int iVp = 8;


				Vector3[] av3Positions = {
					v3MidFarRight,
					v3MidFarLeft,
					v3MidLeft,
					v3MidRight
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}
			// BOTTOM TOP LEFT
			{
				int iVp = 9;

				Vector3[] av3Positions = {
					v3MidCloseRightDouble,
					v3MidCloseLeftDouble,
					v3UpCloseLeft,
					v3UpCloseRight
				};

				SetupQuadPositions(
					iVp,
					av3Positions );
			}

			// A quad's index here must be the one it was built under, since the UV switches below
			// also choose sizes by that index.
			SetupQuadNormal( 0, -Vector3.UnitZ );
			SetupQuadNormal( 1, Vector3.UnitZ );
			SetupQuadNormal( 2, Vector3.UnitZ );
			SetupQuadNormal( 3, Vector3.UnitX );
			SetupQuadNormal( 4, Vector3.UnitX );
			SetupQuadNormal( 5, Vector3.UnitY );
			SetupQuadNormal( 6, -Vector3.UnitX );
			SetupQuadNormal( 7, -Vector3.UnitX );
			SetupQuadNormal( 8, -Vector3.UnitY );
			SetupQuadNormal( 9, -Vector3.UnitY );
			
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
			// Quads 0 and 5 are the full -Z face and the full top, so they fall through and keep
			// the whole tile. On a 16-pixel tile the half faces get 16 by 8 and quads 4 and 7 get
			// 8 by 8, so quad 4's centre is the offset plus (4, 4).
			switch ( _iQuad )
			{
				case 1:
				case 2:
				case 3:
				case 6:
				case 8:
				case 9:
					uiHeight = (UInt16)( _uiTileSize / 2 );
					break;

				case 4:
				case 7:
					uiWidth  = (UInt16)( _uiTileSize / 2 );
					uiHeight = (UInt16)( _uiTileSize / 2 );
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
			// The sizes match GetUVCenter, so its centre lies in the middle of this rectangle.
			switch (_iQuad)
			{
				case 1:
				case 2:
				case 3:
				case 6:
				case 8:
				case 9:
					uiHeight = (UInt16)(_uiTileSize / 2);
					break;

				case 4:
				case 7:
					uiWidth = (UInt16)(_uiTileSize / 2);
					uiHeight = (UInt16)(_uiTileSize / 2);
					break;
			}

			// Corners run right-top, left-top, left-bottom, right-bottom. With offset (32, 0), a
			// 16-pixel tile and quad 3 they are (48, 0), (32, 0), (32, 8), (48, 8).
			aPoints[0] = new Point( _uvOffset.X + uiWidth, _uvOffset.Y );
			aPoints[1] = new Point( _uvOffset.X          , _uvOffset.Y );
			aPoints[2] = new Point( _uvOffset.X          , _uvOffset.Y + uiHeight );
			aPoints[3] = new Point( _uvOffset.X + uiWidth, _uvOffset.Y + uiHeight );

			return aPoints;
		}
	}
}
