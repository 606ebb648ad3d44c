/*
 * Builds a wedge-shaped block: a cube cut from its top front edge down to its bottom back edge,
 * scaled so that a 16-pixel tile gives a one-unit cube. The constructor fills five quads with
 * positions and normals, then calls SetupQuadUVs. The static methods turn a quad index and a
 * tile's pixel offset in the tileset into that quad's four texture points and its centre pixel.
 * They stretch the sloped face's texture above the tile.
 */
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Map.Blocks
{
    public class SlopeBlock : BaseBlock
    {
        /// <summary>
        /// The quad arrays are built from the slope shape's quad count before the calls below,
        /// which address quads by their SlopeBlockQuads value. A 32-pixel tile scales by 2, putting
        /// each corner at ±1.
        /// </summary>
        public SlopeBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            // Scaled tile size
            float fScaledTileSize = _uiTileSize * 0.0625f;

            // Adapt arrays
            BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.Slope]);

            Vector3 vLeftTopFront = new Vector3(-0.5f, 0.5f, -0.5f) * fScaledTileSize;
            Vector3 vRightTopFront = new Vector3(0.5f, 0.5f, -0.5f) * fScaledTileSize;
            Vector3 vRightBottomFront = new Vector3(0.5f, -0.5f, -0.5f) * fScaledTileSize;
            Vector3 vLeftBottomFront = new Vector3(-0.5f, -0.5f, -0.5f) * fScaledTileSize;

            // Only the back's bottom edge is needed, since the slope comes down to it. Right
            // repeats vRightBottomBack in slots 1 and 2, and Left repeats vLeftBottomBack in slots
            // 0 and 3, so each side quad collapses to a triangle.
            Vector3 vLeftBottomBack = new Vector3(-0.5f, -0.5f, 0.5f) * fScaledTileSize;
            Vector3 vRightBottomBack = new Vector3(0.5f, -0.5f, 0.5f) * fScaledTileSize;

            // Front
            SetupQuadPositions((int)SlopeBlockQuads.Front, vLeftTopFront, vRightTopFront, vRightBottomFront, vLeftBottomFront);

            // Right
            SetupQuadPositions((int)SlopeBlockQuads.Right, vRightTopFront, vRightBottomBack, vRightBottomBack, vRightBottomFront);

            // Bottom
            SetupQuadPositions((int)SlopeBlockQuads.Bottom, vRightBottomBack, vLeftBottomBack, vLeftBottomFront, vRightBottomFront);

            // Left
            SetupQuadPositions((int)SlopeBlockQuads.Left, vLeftBottomBack, vLeftTopFront, vLeftBottomFront, vLeftBottomBack);

            // Slope
            SetupQuadPositions((int)SlopeBlockQuads.Slope, vRightTopFront, vLeftTopFront, vLeftBottomBack, vRightBottomBack);

            // Normals
            SetupQuadNormal((int)SlopeBlockQuads.Front, -Vector3.UnitZ);
            SetupQuadNormal((int)SlopeBlockQuads.Right, Vector3.UnitX);
            SetupQuadNormal((int)SlopeBlockQuads.Bottom, -Vector3.UnitY);
            SetupQuadNormal((int)SlopeBlockQuads.Left, -Vector3.UnitX);

            // The slope falls from y = +0.5 at z = -0.5 to y = -0.5 at z = +0.5, so its outward
            // normal leans equally up and toward +z, which is (0, 0.707, 0.707) once normalized.
            Vector3 vSlopeNormal = new Vector3(0.0f, 1.0f, 1.0f);
            vSlopeNormal.Normalize();
            SetupQuadNormal((int)SlopeBlockQuads.Slope, vSlopeNormal);

            // UVs
            SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
        }

        /// <summary>
        /// Other sizes truncate the 0.4 step: a 32-pixel tile gives iTop = -12 rather than -12.8,
        /// and a centre of offset plus (16, 10).
        /// </summary>
        public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            ushort uiHeight = _uiTileSize;
            int iTop = 0;

            // The slope face is about 1.4 tiles long (close to the square root of 2), so its
            // texture is taken as taller than one tile: GetUVPoints starts it 0.4 tile above the
            // offset.
            if (_iQuad == (int)SlopeBlockQuads.Slope)
                iTop = -(int)(_uiTileSize * 0.4f); // NOTE: For simplicity, we assume that bottom and top quads are in the same tile

            // The centre is the middle of the span from iTop to the tile's bottom. With a 16-pixel
            // tile the slope spans -6..16, so the centre is offset by (8, 5) instead of (8, 8).
            return new Point(_uvOffset.X + _uiTileSize / 2, _uvOffset.Y + (iTop + uiHeight) / 2);
        }

        /// <summary>
        /// Returns pixel points in the tileset. By default they are the tile square as top-right,
        /// top-left, bottom-left, bottom-right. Right repeats slots 1 and 2 and Left repeats slots
        /// 0 and 3, the same slots the constructor repeats in those triangles.
        /// </summary>
        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            Point[] avUV = new Point[4];
            switch ((SlopeBlockQuads)_iQuad)
            {
                case SlopeBlockQuads.Right:
                    avUV[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                    avUV[1] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    avUV[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    avUV[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                    break;

                case SlopeBlockQuads.Left:
                    avUV[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                    avUV[1] = new Point(_uvOffset.X, _uvOffset.Y);
                    avUV[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    avUV[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                    break;

                // For a 16-pixel tile the top points sit 6 pixels above the offset, so the slope
                // samples a 16 by 22 pixel region.
                case SlopeBlockQuads.Slope:
                    avUV[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y - (int)(_uiTileSize * 0.4f));
                    avUV[1] = new Point(_uvOffset.X, _uvOffset.Y - (int)(_uiTileSize * 0.4f));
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
