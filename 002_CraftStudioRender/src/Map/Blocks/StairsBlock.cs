/*
 * Builds a two-step stair block: the lower half of the cube at full depth, plus an upper half
 * covering only the front, from z = -0.5 to 0. The constructor places ten quads from a shared set
 * of corner points, gives each an axis normal, then computes UVs. The static methods return, per
 * quad index, a pixel rectangle sized to that face (full, tile by half tile, or half by half) and
 * its centre. Both use the same switch, which must stay in step so the centre remains the middle
 * of the points' rectangle.
 */
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Map.Blocks
{
    public class StairsBlock : BaseBlock
    {
        /// <summary>
        /// As in the slope shapes, the scale is tile size times 1/16, and the arrays are sized from
        /// the stairs shape's quad count before the per-quad calls.
        /// </summary>
        public StairsBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            // Scaled tile size
            float fScaledTileSize = _uiTileSize * 0.0625f;

            // Adapt arrays
            BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.Stairs]);

            Vector3 vLeftTopFront = new Vector3(-0.5f, 0.5f, -0.5f) * fScaledTileSize;
            Vector3 vRightTopFront = new Vector3(0.5f, 0.5f, -0.5f) * fScaledTileSize;
            Vector3 vRightBottomFront = new Vector3(0.5f, -0.5f, -0.5f) * fScaledTileSize;
            Vector3 vLeftBottomFront = new Vector3(-0.5f, -0.5f, -0.5f) * fScaledTileSize;

            // These points sit at y = 0, where the lower half ends: the StepHalf pairs lie at the
            // back (z = +0.5) and the StepBottom pairs at the front.
            Vector3 vRightBottomStepHalf = new Vector3(0.5f, 0.0f, 0.5f) * fScaledTileSize;
            Vector3 vLeftBottomStepHalf = new Vector3(-0.5f, 0.0f, 0.5f) * fScaledTileSize;

            Vector3 vRightTopStepBottom = new Vector3(0.5f, 0.0f, -0.5f) * fScaledTileSize;
            Vector3 vLeftTopStepBottom = new Vector3(-0.5f, 0.0f, -0.5f) * fScaledTileSize;

            // These points lie on the riser at z = 0, with its bottom edge at y = 0 and its top
            // edge at y = +0.5.
            Vector3 vRightTopStepHalf = new Vector3(0.5f, 0.0f, 0.0f) * fScaledTileSize;
            Vector3 vLeftTopStepHalf = new Vector3(-0.5f, 0.0f, 0.0f) * fScaledTileSize;

            Vector3 vRightTopStepTop = new Vector3(0.5f, 0.5f, 0.0f) * fScaledTileSize;
            Vector3 vLeftTopStepTop = new Vector3(-0.5f, 0.5f, 0.0f) * fScaledTileSize;

            Vector3 vLeftBottomBack = new Vector3(-0.5f, -0.5f, 0.5f) * fScaledTileSize;
            Vector3 vRightBottomBack = new Vector3(0.5f, -0.5f, 0.5f) * fScaledTileSize;

            // Front
            SetupQuadPositions((int)StairsBlockQuads.Front, vLeftTopFront, vRightTopFront, vRightBottomFront, vLeftBottomFront);

            // Bottom
            SetupQuadPositions((int)StairsBlockQuads.Bottom, vLeftBottomStepHalf, vLeftTopStepBottom, vLeftBottomFront, vLeftBottomBack);

            // Step 0
            SetupQuadPositions((int)StairsBlockQuads.Step0, vRightBottomStepHalf, vLeftBottomStepHalf, vLeftBottomBack, vRightBottomBack);

            // Step 1
            SetupQuadPositions((int)StairsBlockQuads.Step1, vRightTopStepTop, vLeftTopStepTop, vLeftTopStepHalf, vRightTopStepHalf);

            // Step 1 - vertical
            SetupQuadPositions((int)StairsBlockQuads.Step1Vert, vRightTopStepBottom, vRightBottomStepHalf, vRightBottomBack, vRightBottomFront);

            // Step 2
            SetupQuadPositions((int)StairsBlockQuads.Step2, vRightTopFront, vRightTopStepTop, vRightTopStepHalf, vRightTopStepBottom);

            // Step 2 - horizontal
            SetupQuadPositions((int)StairsBlockQuads.Step2Hor, vRightBottomBack, vLeftBottomBack, vLeftBottomFront, vRightBottomFront);

            // Right
            SetupQuadPositions((int)StairsBlockQuads.Right, vLeftTopStepTop, vLeftTopFront, vLeftTopStepBottom, vLeftTopStepHalf);

            // Left
            SetupQuadPositions((int)StairsBlockQuads.Left, vRightTopStepHalf, vLeftTopStepHalf, vLeftBottomStepHalf, vRightBottomStepHalf);

            // Back
            SetupQuadPositions((int)StairsBlockQuads.Back, vRightTopFront, vLeftTopFront, vLeftTopStepTop, vRightTopStepTop);

            // Normals
            SetupQuadNormal((int)StairsBlockQuads.Front, -Vector3.UnitZ);
            // Step0 is the lower back wall at z = +0.5 and Step1 is the riser at z = 0, so both
            // face +z.
            SetupQuadNormal((int)StairsBlockQuads.Step0, Vector3.UnitZ);
            SetupQuadNormal((int)StairsBlockQuads.Step1, Vector3.UnitZ);
            // Step1Vert (lower half) and Step2 (upper front quarter) together cover the x = +0.5
            // side.
            SetupQuadNormal((int)StairsBlockQuads.Step1Vert, Vector3.UnitX);
            SetupQuadNormal((int)StairsBlockQuads.Step2, Vector3.UnitX);
            SetupQuadNormal((int)StairsBlockQuads.Step2Hor, -Vector3.UnitY);
            // Bottom and Right likewise cover the x = -0.5 side, whatever their names suggest.
            SetupQuadNormal((int)StairsBlockQuads.Bottom, -Vector3.UnitX);
            SetupQuadNormal((int)StairsBlockQuads.Right, -Vector3.UnitX);
            // Left is the tread at y = 0 and Back is the top at y = +0.5, so both face up;
            // Step2Hor is the underside.
            SetupQuadNormal((int)StairsBlockQuads.Left, Vector3.UnitY);
            SetupQuadNormal((int)StairsBlockQuads.Back, Vector3.UnitY);

            // UVs
            SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
        }

        /// <summary>
        /// For a 16-pixel tile, half faces give offset plus (8, 4), quarter faces give (4, 4), and
        /// Front and Step2Hor give (8, 8). Odd sizes truncate: 15 gives a half height of 7 and a
        /// centre y offset of 3.
        /// </summary>
        public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            ushort uiWidth = _uiTileSize;
            ushort uiHeight = _uiTileSize;

            switch ((StairsBlockQuads)_iQuad)
            {
                case StairsBlockQuads.Step0:
                case StairsBlockQuads.Step1:
                case StairsBlockQuads.Step1Vert:
                case StairsBlockQuads.Left:
                case StairsBlockQuads.Back:
                case StairsBlockQuads.Bottom:
                    // These faces are a full block wide but only half a block in the other
                    // direction, as the constructor's positions show.
                    uiHeight = (ushort)(_uiTileSize / 2);
                    break;
                case StairsBlockQuads.Step2:
                case StairsBlockQuads.Right:
                    // Step2 and Right are the upper side quarters, half a block each way.
                    uiWidth = (ushort)(_uiTileSize / 2);
                    uiHeight = (ushort)(_uiTileSize / 2);
                    break;
            }


            return new Point(_uvOffset.X + uiWidth / 2, _uvOffset.Y + uiHeight / 2);
        }

        /// <summary>
        /// Keeps the same switch as GetUVCenter, so a quad added to one must also be added to the
        /// other.
        /// </summary>
        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            Point[] avUV = new Point[4];
            ushort uiWidth = _uiTileSize;
            ushort uiHeight = _uiTileSize;

            switch ((StairsBlockQuads)_iQuad)
            {
                case StairsBlockQuads.Step0:
                case StairsBlockQuads.Step1:
                case StairsBlockQuads.Step1Vert:
                case StairsBlockQuads.Left:
                case StairsBlockQuads.Back:
                case StairsBlockQuads.Bottom:
                    uiHeight = (ushort)(_uiTileSize / 2);
                    break;
                case StairsBlockQuads.Step2:
                case StairsBlockQuads.Right:
                    uiWidth = (ushort)(_uiTileSize / 2);
                    uiHeight = (ushort)(_uiTileSize / 2);
                    break;
            }

            // Corners run top-right, top-left, bottom-left, bottom-right, spanning uiWidth by
            // uiHeight from the offset. A half face therefore uses the tile's top half, and a
            // quarter face uses its top-left quarter.
            avUV[0] = new Point(_uvOffset.X + uiWidth, _uvOffset.Y);
            avUV[1] = new Point(_uvOffset.X, _uvOffset.Y);
            avUV[2] = new Point(_uvOffset.X, _uvOffset.Y + uiHeight);
            avUV[3] = new Point(_uvOffset.X + uiWidth, _uvOffset.Y + uiHeight);

            return avUV;
        }
    }

}
