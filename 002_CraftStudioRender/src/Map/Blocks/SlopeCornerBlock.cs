/*
 * Builds a corner piece whose only raised point is one upper cube corner, (+0.5, +0.5, -0.5),
 * joined to a full square bottom. The constructor sets four triangular faces and the bottom
 * square, then computes UVs. Each triangle is given as a quad whose first two corners are both
 * that apex. The static methods give, per quad index, the texture points and centre pixel within a
 * tileset tile, and they extend the two sloped faces 0.4 tile below it.
 */
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Map.Blocks
{
    public class SlopeCornerBlock : BaseBlock
    {
        public SlopeCornerBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            // Scaled tile size
            float fScaledTileSize = _uiTileSize * 0.0625f;

            // Adapt arrays
            BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.SlopeCorner]);

            // Despite the names, the Left points lie at x = +0.5 and the Right points at x = -0.5.
            // vLeftTopFront is the apex and the only point above y = -0.5.
            Vector3 vLeftTopFront = new Vector3(0.5f, 0.5f, -0.5f) * fScaledTileSize;
            Vector3 vLeftBottomFront = new Vector3(0.5f, -0.5f, -0.5f) * fScaledTileSize;

            Vector3 vRightBottomFront = new Vector3(-0.5f, -0.5f, -0.5f) * fScaledTileSize;
            Vector3 vRightBottomBack = new Vector3(-0.5f, -0.5f, 0.5f) * fScaledTileSize;
            Vector3 vLeftBottomBack = new Vector3(0.5f, -0.5f, 0.5f) * fScaledTileSize;

            // Front
            SetupQuadPositions((int)SlopeCornerBlockQuads.Front, vLeftTopFront, vLeftTopFront, vLeftBottomBack, vLeftBottomFront);

            // Right
            SetupQuadPositions((int)SlopeCornerBlockQuads.Right, vLeftTopFront, vLeftTopFront, vRightBottomBack, vLeftBottomBack);

            // Slope
            SetupQuadPositions((int)SlopeCornerBlockQuads.Slope, vLeftTopFront, vLeftTopFront, vRightBottomFront, vRightBottomBack);

            // Bottom corner
            SetupQuadPositions((int)SlopeCornerBlockQuads.BottomCorner, vLeftTopFront, vLeftTopFront, vLeftBottomFront, vRightBottomFront);

            // Bottom
            SetupQuadPositions((int)SlopeCornerBlockQuads.CornerFace, vRightBottomBack, vRightBottomFront, vLeftBottomFront, vLeftBottomBack);

            // Normals
            SetupQuadNormal((int)SlopeCornerBlockQuads.Front, Vector3.UnitX);
            // Front lies in the plane x = +0.5 and BottomCorner in z = -0.5, both passing through
            // the apex, so axis normals fit them; CornerFace is the square bottom at y = -0.5.
            SetupQuadNormal((int)SlopeCornerBlockQuads.BottomCorner, -Vector3.UnitZ);
            SetupQuadNormal((int)SlopeCornerBlockQuads.CornerFace, -Vector3.UnitY);

            // Right joins the apex to the back bottom edge. Its edge vectors from the apex,
            // (-1,-1,1) and (0,-1,1), cross to (0,1,1), which normalizes to (0, 0.707, 0.707).
            Vector3 vRightSlopeNormal = new Vector3(0.0f, 1.0f, 1.0f);
            vRightSlopeNormal.Normalize();
            SetupQuadNormal((int)SlopeCornerBlockQuads.Right, vRightSlopeNormal);

            // Slope joins the apex to the bottom edge at x = -0.5. Its edges (-1,-1,0) and
            // (-1,-1,1) cross to (-1,1,0), so the face leans up and toward -x.
            Vector3 vSlopeNormal = new Vector3(-1.0f, 1.0f, 0.0f);
            vSlopeNormal.Normalize();
            SetupQuadNormal((int)SlopeCornerBlockQuads.Slope, vSlopeNormal);

            // UVs
            SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
        }

        /// <summary>
        /// The centre of a one-tile square, e.g. offset plus (8, 8) for a 16-pixel tile; the
        /// sloped faces reach 1.4 tiles down (GetUVPoints), so theirs is offset plus (8, 11).
        /// </summary>
        public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            ushort uiHeight = _uiTileSize;
            // The extra 0.4 tile is truncated on its own, as in GetUVPoints: 16 gives 16 + 6 = 22,
            // and 32 gives 32 + 12 = 44 with a centre y offset of 22.
            if (_iQuad == (int)SlopeCornerBlockQuads.Right || _iQuad == (int)SlopeCornerBlockQuads.Slope)
                uiHeight = (ushort)(_uiTileSize + (int)(_uiTileSize * 0.4f));

            return new Point(_uvOffset.X + _uiTileSize / 2, _uvOffset.Y + uiHeight / 2);
        }

        /// <summary>
        /// Returns four tileset pixel points. Front, Right, Slope and BottomCorner repeat their
        /// second point in the third slot, while CornerFace falls to the default case, the plain
        /// tile square.
        /// </summary>
        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            Point[] avUV = new Point[4];
            switch ((SlopeCornerBlockQuads)_iQuad)
            {
                case SlopeCornerBlockQuads.Front:
                    avUV[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                    avUV[1] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    avUV[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    avUV[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                    break;

                // The apex lies about 1.41 units from the bottom edge that Right or Slope reaches,
                // so these two faces extend their lower points (int)(tile * 0.4) pixels past the
                // tile, 22 pixels down for a 16-pixel tile.
                case SlopeCornerBlockQuads.Right:
                    avUV[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                    avUV[1] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize + (int)(_uiTileSize * 0.4f));
                    avUV[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize + (int)(_uiTileSize * 0.4f));
                    avUV[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize + (int)(_uiTileSize * 0.4f));
                    break;

                // Unlike Right, Slope starts at the top-left point instead of the top-right one.
                case SlopeCornerBlockQuads.Slope:
                    avUV[0] = new Point(_uvOffset.X, _uvOffset.Y);
                    avUV[1] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize + (int)(_uiTileSize * 0.4f));
                    avUV[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize + (int)(_uiTileSize * 0.4f));
                    avUV[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize + (int)(_uiTileSize * 0.4f));
                    break;
                case SlopeCornerBlockQuads.BottomCorner:
                    avUV[0] = new Point(_uvOffset.X, _uvOffset.Y);
                    avUV[1] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    avUV[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    avUV[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                    break;
                default:
                    avUV[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                    avUV[1] = new Point(_uvOffset.X, _uvOffset.Y);
                    avUV[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    avUV[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                    break;
            }

            return avUV;
        }
    }
}
