/*
 * Turns a block type's per-face tileset offsets and mirror or rotation flags into normalized
 * texture coordinates for the shape classes built on Primitive. Each shape class provides static
 * GetUVCenter and GetUVPoints in texel units, and the two static dispatchers here pick one by
 * BlockShape. SetupQuadUVs is called at the end of the shown shape constructors, after positions
 * and normals are set. For each quad it gets the center and four corners, mirrors and rotates the
 * corners about that center, insets them and divides by the tileset size, then passes the result
 * to SetupQuadUV.
 */
using System;
using Microsoft.Xna.Framework;
using CraftStudioCommon.ProjectData;
using CraftStudio.Render.Primitives;

namespace CraftStudio.Render.Map.Blocks
{
    /// <summary>
    /// Abstract representation of a type of block that can be rendered with a single draw call.
    /// </summary>
    public abstract class BaseBlock : Primitive
    {
        #region Constructor

        /// <summary>
        /// Derived shape constructors build their own quad arrays, positions and normals, so
        /// nothing is set up here.
        /// </summary>
        protected BaseBlock()
        {

        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the coordinate of the center of a specific quad in the UV space
        /// </summary>
        public static Point GetUVCenter(BlockShape _shape, int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            // Each case forwards to the shape class's own static method, and _iQuad is passed
            // through unchecked, so its valid range is whatever that class handles. Any other
            // BlockShape value throws NotSupportedException.
            switch (_shape)
            {
                case BlockShape.Cube:
                    return CubeBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.Pane:
                    return PaneBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.PaneCorner:
                    return PaneCornerBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.Stairs:
                    return StairsBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.InvertedStairs:
                    return InvertedStairsBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.StairsCorner:
                    return StairsCornerBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.Slope:
                    return SlopeBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.InvertedSlope:
                    return InvertedSlopeBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.SlopeCorner:
                    return SlopeCornerBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.HorizontalSlab:
                    return HorizontalSlabBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.VerticalSlab:
                    return VerticalSlabBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.Post:
                    return PostBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize);

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns the coordinates of the four points of a specific quad in the UV space
        /// </summary>
        public static Point[] GetUVPoints(BlockShape _shape, int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            // Same dispatch as GetUVCenter. The returned array holds points in texel units, in the
            // order the shape class lists them, and ApplyQuadUVTransform and GetNormalizedUVQuad
            // both index exactly four entries.
            switch (_shape)
            {
                case BlockShape.Cube:
                    return CubeBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.Pane:
                    return PaneBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.PaneCorner:
                    return PaneCornerBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.Stairs:
                    return StairsBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.InvertedStairs:
                    return InvertedStairsBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.StairsCorner:
                    return StairsCornerBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.Slope:
                    return SlopeBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.InvertedSlope:
                    return InvertedSlopeBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.SlopeCorner:
                    return SlopeCornerBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.HorizontalSlab:
                    return HorizontalSlabBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.VerticalSlab:
                    return VerticalSlabBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);

                case BlockShape.Post:
                    return PostBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize);

                default:
                    throw new NotSupportedException();
            }
        }
        
        /// <summary>
        /// Offsets uv points to avoid seeing the next tile
        /// </summary>
        public static Vector2[] GetNormalizedUVQuad(Point[] _aUVPoints, Point _center, Vector2 _vTileSetSize)
        {
            Vector2[] uvs = new Vector2[4];
            // Each corner moves 0.01 texel toward the center on both axes, then is divided by the
            // tileset size in texels. With center (8,8), corner (16,0) and a 256x256 tileset, it
            // becomes (15.99, 0.01) / 256 ≈ (0.06246, 0.00004). A coordinate equal to the center's
            // is moved by −0.01.
            for (int i = 0; i < 4; ++i)
            {
                uvs[i] = (new Vector2(
                                _aUVPoints[i].X + (0.01f * (_aUVPoints[i].X < _center.X ? 1 : -1)),
                                _aUVPoints[i].Y + (0.01f * (_aUVPoints[i].Y < _center.Y ? 1 : -1)))) / _vTileSetSize;
            }
            return uvs;
        }

        public static Point[] ApplyQuadUVTransform(Point[] _aUV, Point _origin, BlockUVQuadTransform _transform)
        {
            // The two mirror flags mirror U and V about the quad center and can be combined; they
            // act on the caller's array in place before the rotation is applied.
            bool bFlipU = (_transform & BlockUVQuadTransform.MirrorHorizontal) == BlockUVQuadTransform.MirrorHorizontal;
            bool bFlipV = (_transform & BlockUVQuadTransform.MirrorVertical) == BlockUVQuadTransform.MirrorVertical;

            if (bFlipU)
            {
                for (int i = 0; i < 4; ++i)
                {
                    // Mirror about the center: x becomes 2·origin.X − x, so with origin 8 a corner
                    // at 16 lands at 0 and one at 0 lands at 16.
                    _aUV[i] = new Point(_origin.X + (_origin.X - _aUV[i].X), _aUV[i].Y);
                }
            }
            if (bFlipV)
            {
                for (int i = 0; i < 4; ++i)
                {
                    _aUV[i] = new Point(_aUV[i].X, _origin.Y + (_origin.Y - _aUV[i].Y));
                }
            }

            // Only one quarter turn is applied: Rotate90 is checked before Rotate180 and Rotate180
            // before Rotate270, so when several are set the lowest one wins and the rest are
            // ignored.
            Point[] aUV = new Point[4]; 
            // Integer cosine and sine keep the rotated Points exact; with no rotation flag set,
            // the identity (cos 1, sin 0) leaves the corners where they are.
            int iMatCosA = 1, 
                iMatSinA = 0;
            if ((_transform & BlockUVQuadTransform.Rotate90) == BlockUVQuadTransform.Rotate90)
            {
                iMatCosA = 0;
                iMatSinA = 1;
            }
            else if ((_transform & BlockUVQuadTransform.Rotate180) == BlockUVQuadTransform.Rotate180)
            {
                iMatCosA = -1;
                iMatSinA = 0;
            }
            else if ((_transform & BlockUVQuadTransform.Rotate270) == BlockUVQuadTransform.Rotate270)
            {
                iMatCosA = 0;
                iMatSinA = -1;
            }
            // Results go to a fresh array, so the Y formula still reads the unrotated X. For
            // Rotate90 about (8,8), corner (16,0) has dx 8 and dy −8, so X = 8 − (−8) = 16 and Y =
            // 8 + 8 = 16, giving (16,16).
            for (int i = 0; i < 4; ++i)
            {
                aUV[i].X = _origin.X + (_aUV[i].X - _origin.X) * iMatCosA - (_aUV[i].Y - _origin.Y) * iMatSinA;
                aUV[i].Y = _origin.Y + (_aUV[i].X - _origin.X) * iMatSinA + (_aUV[i].Y - _origin.Y) * iMatCosA;
            }
            
            return aUV;
        }

        public void SetupQuadUVs(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            // The quad count comes from UVQuadOffsets, so UVQuadTransforms needs at least as many
            // entries, and both follow the shape's quad numbering. One center per quad serves both
            // as the pivot for the transform and as the inset target in GetNormalizedUVQuad.
            for (int iQuad = 0; iQuad < _blockType.UVQuadOffsets.Length; ++iQuad)
            {
                Point center = GetUVCenter(_blockType.Shape, iQuad, _blockType.UVQuadOffsets[iQuad], _uiTileSize);
                Point[] uvs = ApplyQuadUVTransform(GetUVPoints(_blockType.Shape, iQuad, _blockType.UVQuadOffsets[iQuad], _uiTileSize), center, _blockType.UVQuadTransforms[iQuad]);
                Vector2[] normalized = GetNormalizedUVQuad(uvs, center, _vTileSetSize);
                SetupQuadUV(iQuad, normalized);
            }
        }

        #endregion
    }
}
