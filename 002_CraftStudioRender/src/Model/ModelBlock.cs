/*
 * Builds the mesh for one model block: a box of six quads with fixed normals, sized in sixteenths
 * of a unit, with optional tapering of one end and per-face texture coordinates cut from pixel
 * rectangles of a texture. The constructor allocates the quads, sets their normals and the edge
 * index list. The Setup overloads chain from the most detailed to the simplest: the distortion
 * overload calls the UV overload, which calls the size-only one, so positions are rebuilt first
 * and then textured and tapered. The static helpers give each face's pixel rectangle and its
 * center, and mirror or rotate a texture point about a pivot.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;

using CraftStudio.Render.Primitives;
using CraftStudio.Render.Map.Blocks;
using CraftStudio.Render.Map;
using CraftStudioCommon;
using ProjectData = CraftStudioCommon.ProjectData;

namespace CraftStudio.Render.Model
{
    /// <summary>
    /// Box whose corners are each stored three times, once for every face that meets there, so a
    /// corner that moves must move in all three quads or the faces split apart.
    /// </summary>
    public class ModelBlock : Primitive
    {
        /// <summary>
        /// Read as index pairs, one edge per pair, eight entries per quad tracing its corners
        /// 0-1-2-3 and back to 0; with quad i on vertices 4i to 4i+3 the 48 entries outline all six
        /// faces.
        /// </summary>
        public short[] LineIndices;

        public ModelBlock ()
        {
            BuildArraysForQuads (6);

            // The normals follow the faces built in Setup(IntVector3): quad 0 is the +Z face, 1
            // the -Z face, 2 the +X face, 3 the bottom, 4 the -X face and 5 the top; reordering
            // either list lights faces from the wrong side.
            SetupQuadNormal (0, Vector3.UnitZ);
            SetupQuadNormal (1, -Vector3.UnitZ);
            SetupQuadNormal (2, Vector3.UnitX);
            SetupQuadNormal (3, -Vector3.UnitY);
            SetupQuadNormal (4, -Vector3.UnitX);
            SetupQuadNormal (5, Vector3.UnitY);

            LineIndices = new short[] {
                0, 1, 1, 2, 2, 3, 3, 0,
                4, 5, 5, 6, 6, 7, 7, 4,
                8, 9, 9, 10, 10, 11, 11, 8,
                12, 13, 13, 14, 14, 15, 15, 12,
                16, 17, 17, 18, 18, 19, 19, 16,
                20, 21, 21, 22, 22, 23, 23, 20,
            };
        }

        /// <summary>
        /// Runs the UV overload first because the taper multiplies the positions that
        /// Setup(IntVector3) has just written; calling it again starts from the unscaled box, so
        /// distortion never builds up over calls.
        /// </summary>
        public void Setup (IntVector3 _vSize, Vector2 _vDistort, Vector2 _vTexSize, Point[] _aUVQuadOffsets, ProjectData.BlockUVQuadTransform[] _aQuadTransforms, ProjectData.BlockUVUnwrapMode _uvUnwrapMode)
        {
            Setup (_vSize, _vTexSize, _aUVQuadOffsets, _aQuadTransforms, _uvUnwrapMode);

            // A distortion value of 0 leaves positions untouched. The multiplier is clamped at 0,
            // so 0.25 gives 0.75 and any value of 1 or more collapses the scaled coordinates onto
            // the axis instead of flipping them past it. A positive value tapers the +Z end (quad
            // 0) and the side corners on it, a negative one the -Z end (quad 1) and theirs.
            if (_vDistort.X > 0f) {
                float fDistortMultiplier = Math.Max (0f, 1f - _vDistort.X);

                // These twelve entries are the four corners of quad 0 plus, for each side quad,
                // its two corners on the +Z end (9 and 10 in quad 2, 12 and 13 in quad 3, 16 and
                // 19 in quad 4, 22 and 23 in quad 5), so every copy of each corner moves together.
                // Scaling about zero keeps the taper centered on the block's axis.
                Vertices[0].Position.X *= fDistortMultiplier;
                Vertices[1].Position.X *= fDistortMultiplier;
                Vertices[2].Position.X *= fDistortMultiplier;
                Vertices[3].Position.X *= fDistortMultiplier;

                Vertices[9].Position.X *= fDistortMultiplier;
                Vertices[10].Position.X *= fDistortMultiplier;

                Vertices[12].Position.X *= fDistortMultiplier;
                Vertices[13].Position.X *= fDistortMultiplier;

                Vertices[16].Position.X *= fDistortMultiplier;
                Vertices[19].Position.X *= fDistortMultiplier;
                Vertices[22].Position.X *= fDistortMultiplier;
                Vertices[23].Position.X *= fDistortMultiplier;
            }
            else if (_vDistort.X < 0f) {
                float fDistortMultiplier = Math.Max (0f, 1f + _vDistort.X);

                // Same scheme for the -Z end: quad 1's corners 4 to 7 and the side corners 8, 11,
                // 14, 15, 17, 18, 20 and 21.
                Vertices[4].Position.X *= fDistortMultiplier;
                Vertices[5].Position.X *= fDistortMultiplier;
                Vertices[6].Position.X *= fDistortMultiplier;
                Vertices[7].Position.X *= fDistortMultiplier;

                Vertices[8].Position.X *= fDistortMultiplier;
                Vertices[11].Position.X *= fDistortMultiplier;

                Vertices[14].Position.X *= fDistortMultiplier;
                Vertices[15].Position.X *= fDistortMultiplier;

                Vertices[17].Position.X *= fDistortMultiplier;
                Vertices[18].Position.X *= fDistortMultiplier;
                Vertices[20].Position.X *= fDistortMultiplier;
                Vertices[21].Position.X *= fDistortMultiplier;
            }

            // Y uses the same vertex sets as X, so both axes can narrow one end, or opposite ends
            // when the signs differ; distort (0.5, -0.5) halves X at the +Z end and Y at the -Z
            // end.
            if (_vDistort.Y > 0f) {
                float fDistortMultiplier = Math.Max (0f, 1f - _vDistort.Y);

                Vertices[0].Position.Y *= fDistortMultiplier;
                Vertices[1].Position.Y *= fDistortMultiplier;
                Vertices[2].Position.Y *= fDistortMultiplier;
                Vertices[3].Position.Y *= fDistortMultiplier;

                Vertices[9].Position.Y *= fDistortMultiplier;
                Vertices[10].Position.Y *= fDistortMultiplier;

                Vertices[12].Position.Y *= fDistortMultiplier;
                Vertices[13].Position.Y *= fDistortMultiplier;

                Vertices[16].Position.Y *= fDistortMultiplier;
                Vertices[19].Position.Y *= fDistortMultiplier;
                Vertices[22].Position.Y *= fDistortMultiplier;
                Vertices[23].Position.Y *= fDistortMultiplier;
            }
            else if (_vDistort.Y < 0f) {
                float fDistortMultiplier = Math.Max (0f, 1f + _vDistort.Y);

                Vertices[4].Position.Y *= fDistortMultiplier;
                Vertices[5].Position.Y *= fDistortMultiplier;
                Vertices[6].Position.Y *= fDistortMultiplier;
                Vertices[7].Position.Y *= fDistortMultiplier;

                Vertices[8].Position.Y *= fDistortMultiplier;
                Vertices[11].Position.Y *= fDistortMultiplier;

                Vertices[14].Position.Y *= fDistortMultiplier;
                Vertices[15].Position.Y *= fDistortMultiplier;

                Vertices[17].Position.Y *= fDistortMultiplier;
                Vertices[18].Position.Y *= fDistortMultiplier;
                Vertices[20].Position.Y *= fDistortMultiplier;
                Vertices[21].Position.Y *= fDistortMultiplier;
            }
        }

        /// <summary>
        /// Rebuilds positions with Setup(IntVector3), then gives each listed quad texture
        /// coordinates from its pixel rectangle after BaseBlock.ApplyQuadUVTransform applies that
        /// quad's transform.
        /// </summary>
        public void Setup (IntVector3 _vSize, Vector2 _vTexSize, Point[] _aUVQuadOffsets, ProjectData.BlockUVQuadTransform[] _aQuadTransforms, ProjectData.BlockUVUnwrapMode _uvUnwrapMode)
        {
            Setup (_vSize);

            // One pass per entry of _aUVQuadOffsets; _aQuadTransforms must be at least as long,
            // and a seventh offset makes GetUVPoints throw NotSupportedException.
            for (int iQuad = 0; iQuad < _aUVQuadOffsets.Length; iQuad++) {
                // The transform pivots on the quad's offset, which is the corner aUV[1] of its
                // rectangle.
                Point[] aUV = BaseBlock.ApplyQuadUVTransform (GetUVPoints (iQuad, _aUVQuadOffsets[iQuad], _vSize), _aUVQuadOffsets[iQuad], _aQuadTransforms[iQuad]);
                Vector2[] aUVNormalized = new Vector2[4];

                // Pixel coordinates become 0 to 1 texture coordinates by dividing by the texture
                // size; (32, 16) on a 64 by 64 texture gives (0.5, 0.25). A zero texture dimension
                // gives infinite or NaN values.
                for (int iUV = 0; iUV < 4; iUV++)
                    aUVNormalized[iUV] = new Vector2 (aUV[iUV].X, aUV[iUV].Y) / _vTexSize;

                SetupQuadUV (iQuad, aUVNormalized);
            }
        }

        public void Setup (IntVector3 _vSize)
        {
            // Each coordinate is half the size times 0.0625, so sizes count sixteenths of a unit
            // and the box is centered on the origin; size (16, 8, 4) spans -0.5 to 0.5 in X, -0.25
            // to 0.25 in Y and -0.125 to 0.125 in Z. Left corners lie on +Z, Right on -Z, Front on
            // +X and Back on -X.
            Vector3 vTopRightBack = new Vector3 (-0.5f * _vSize.X, 0.5f * _vSize.Y, -0.5f * _vSize.Z) * 0.0625f;
            Vector3 vTopRightFront = new Vector3 (0.5f * _vSize.X, 0.5f * _vSize.Y, -0.5f * _vSize.Z) * 0.0625f;
            Vector3 vBottomRightFront = new Vector3 (0.5f * _vSize.X, -0.5f * _vSize.Y, -0.5f * _vSize.Z) * 0.0625f;
            Vector3 vBottomRightBack = new Vector3 (-0.5f * _vSize.X, -0.5f * _vSize.Y, -0.5f * _vSize.Z) * 0.0625f;

            Vector3 vTopLeftFront = new Vector3 (0.5f * _vSize.X, 0.5f * _vSize.Y, 0.5f * _vSize.Z) * 0.0625f;
            Vector3 vTopLeftBack = new Vector3 (-0.5f * _vSize.X, 0.5f * _vSize.Y, 0.5f * _vSize.Z) * 0.0625f;
            Vector3 vBottomLeftBack = new Vector3 (-0.5f * _vSize.X, -0.5f * _vSize.Y, 0.5f * _vSize.Z) * 0.0625f;
            Vector3 vBottomLeftFront = new Vector3 (0.5f * _vSize.X, -0.5f * _vSize.Y, 0.5f * _vSize.Z) * 0.0625f;

            // The taper in the first overload depends on these corner orders; quad 2, for example,
            // lists its two +Z corners second and third.
            SetupQuadPositions (0, vTopLeftFront, vTopLeftBack, vBottomLeftBack, vBottomLeftFront);
            SetupQuadPositions (1, vTopRightBack, vTopRightFront, vBottomRightFront, vBottomRightBack);
            SetupQuadPositions (2, vTopRightFront, vTopLeftFront, vBottomLeftFront, vBottomRightFront);
            SetupQuadPositions (3, vBottomLeftFront, vBottomLeftBack, vBottomRightBack, vBottomRightFront);
            SetupQuadPositions (4, vTopLeftBack, vTopRightBack, vBottomRightBack, vBottomLeftBack);
            SetupQuadPositions (5, vTopRightFront, vTopRightBack, vTopLeftBack, vTopLeftFront);
        }

        /// <summary>
        /// Middle of the face's pixel rectangle, using the same width and height per face as
        /// GetUVPoints; quad 2 of a (4, 8, 6) block at offset (10, 20) is 6 wide and 8 high,
        /// centered at (13, 24).
        /// </summary>
        public static Vector2 GetUVCenter(int _iQuad, Point _uvOffset, IntVector3 _vSize)
        {
            switch (_iQuad)
            {
                case 0:
                    return new Vector2(_uvOffset.X + _vSize.X / 2f, _uvOffset.Y + _vSize.Y / 2f);
                case 1:
                    return new Vector2(_uvOffset.X + _vSize.X / 2f, _uvOffset.Y + _vSize.Y / 2f);
                case 2:
                    return new Vector2(_uvOffset.X + _vSize.Z / 2f, _uvOffset.Y + _vSize.Y / 2f);
                case 3:
                    return new Vector2(_uvOffset.X + _vSize.X / 2f, _uvOffset.Y + _vSize.Z / 2f);
                case 4:
                    return new Vector2(_uvOffset.X + _vSize.Z / 2f, _uvOffset.Y + _vSize.Y / 2f);
                case 5:
                    return new Vector2(_uvOffset.X + _vSize.X / 2f, _uvOffset.Y + _vSize.Z / 2f);
            }

            // Any quad index outside 0 to 5 ends here.
            throw new NotSupportedException ();
        }

        public static Point[] GetUVPoints (int _iQuad, Point _uvOffset, IntVector3 _vSize)
        {
            Point[] aUV = new Point[4];

            int iWidth, iHeight;
            // Faces 0 and 1 take X by Y pixels, 2 and 4 take Z by Y, 3 and 5 take X by Z, the two
            // box axes each face spans.
            switch (_iQuad)
            {
                case 0:
                    iWidth = _vSize.X; iHeight = _vSize.Y;
                    break;
                case 1:
                    iWidth = _vSize.X; iHeight = _vSize.Y;
                    break;
                case 2:
                    iWidth = _vSize.Z; iHeight = _vSize.Y;
                    break;
                case 3:
                    iWidth = _vSize.X; iHeight = _vSize.Z;
                    break;
                case 4:
                    iWidth = _vSize.Z; iHeight = _vSize.Y;
                    break;
                case 5:
                    iWidth = _vSize.X; iHeight = _vSize.Z;
                    break;
                default:
                    throw new NotSupportedException ();
            }

            // Points run from the offset's +X corner, to the offset itself, to its +Y corner, then
            // across; quad 3 of a (4, 8, 6) block at (0, 0) gives (4, 0), (0, 0), (0, 6), (4, 6).
            aUV[0] = new Point (_uvOffset.X + iWidth, _uvOffset.Y);
            aUV[1] = new Point (_uvOffset.X, _uvOffset.Y);
            aUV[2] = new Point (_uvOffset.X, _uvOffset.Y + iHeight);
            aUV[3] = new Point (_uvOffset.X + iWidth, _uvOffset.Y + iHeight);

            return aUV;
        }

        /// <summary>
        /// Moves one texture point about _origin: mirroring first, then at most one rotation.
        /// </summary>
        public static Point ApplyQuadUVTransform (Point _uv, Point _origin, ProjectData.BlockUVQuadTransform _transform)
        {
            // Only one flip allowed at a time, after that only rotations are
            // possible (flipping twice will get you to no flip anyway)

            if ((_transform & ProjectData.BlockUVQuadTransform.MirrorHorizontal) == ProjectData.BlockUVQuadTransform.MirrorHorizontal) {
                // Reflects across the vertical line through the origin, x' = 2 * origin.X - x, so
                // with origin (10, 0) the point (14, 0) becomes (6, 0) and the rectangle lands on
                // the other side of its offset.
                _uv = new Point (_origin.X + (_origin.X - _uv.X), _uv.Y);
            }

            // Tested separately from the horizontal flag; with both set the two reflections
            // together turn the point half way around the origin.
            if ((_transform & ProjectData.BlockUVQuadTransform.MirrorVertical) == ProjectData.BlockUVQuadTransform.MirrorVertical) {
                _uv = new Point (_uv.X, _origin.Y + (_origin.Y - _uv.Y));
            }

            // Rotations

            Point pointFinal;

            // The two multipliers are the cosine and sine of the rotation angle; with no rotation
            // flag they stay 1 and 0 and the point stays where mirroring put it.
            int iRotationMultiplyX = 1;
            int iRotationMultiplyY = 0;

            // Only the first matching flag in the order 90, 180, 270 is used.
            if ((_transform & ProjectData.BlockUVQuadTransform.Rotate90) == ProjectData.BlockUVQuadTransform.Rotate90) {
                iRotationMultiplyX = 0;
                iRotationMultiplyY = 1;
            }
            else if ((_transform & ProjectData.BlockUVQuadTransform.Rotate180) == ProjectData.BlockUVQuadTransform.Rotate180) {
                iRotationMultiplyX = -1;
                iRotationMultiplyY = 0;
            }
            else if ((_transform & ProjectData.BlockUVQuadTransform.Rotate270) == ProjectData.BlockUVQuadTransform.Rotate270) {
                iRotationMultiplyX = 0;
                iRotationMultiplyY = -1;
            }

            // Rotates the point's offset from the origin; with origin (0, 0) and point (4, 0),
            // Rotate90 gives (0, 4), Rotate180 gives (-4, 0) and Rotate270 gives (0, -4).
            pointFinal.X = _origin.X + ((_uv.X - _origin.X) * (iRotationMultiplyX) - (_uv.Y - _origin.Y) * (iRotationMultiplyY));
            pointFinal.Y = _origin.Y + ((_uv.X - _origin.X) * (iRotationMultiplyY) + (_uv.Y - _origin.Y) * (iRotationMultiplyX));

            return pointFinal;
        }
    }
}
