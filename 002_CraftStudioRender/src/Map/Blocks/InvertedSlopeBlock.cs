/*
 * Builds a five-face wedge sized like a cube of tile size / 16 units, whose slanted face runs from
 * the top back edge down to the bottom front edge and faces down and back. Each face is then
 * mapped to its tile through BaseBlock.SetupQuadUVs. The two side faces are triangles stored as
 * quads with one corner repeated, and their UV point lists repeat the matching corner. The slanted
 * face gets a taller UV span, and its center is shifted to match, so the pivot for mirroring and
 * rotation stays in the middle of what is drawn.
 */
using System;
using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Map.Blocks
{
    /// <summary>
    /// Representation of an inverted slope block type
    /// </summary>
    public class InvertedSlopeBlock : BaseBlock
    {
        #region Constructor

        public InvertedSlopeBlock(CraftStudioCommon.ProjectData.BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            // Same scale as the cube: tile size 16 gives edge length 1.
            float fSize = _uiTileSize * 0.0625f;

            // setup quads primitive info
            // - indices
            // - quadCounts
            // - posQuads
            // - normalQuads
            // - texCoordsQuads
            BuildArraysForQuads(CraftStudioCommon.ProjectData.BlockLayout.QuadsPerShape[CraftStudioCommon.ProjectData.BlockShape.Slope]);

            // pos
            Vector3 vLUF = new Vector3(-0.5f, 0.5f, -0.5f) * fSize; // left, up, front
            Vector3 vRUF = new Vector3(0.5f, 0.5f, -0.5f) * fSize; // right, up, front
            Vector3 vRDF = new Vector3(0.5f, -0.5f, -0.5f) * fSize; // right, down, front
            Vector3 vLDF = new Vector3(-0.5f, -0.5f, -0.5f) * fSize; // left, down, front
            // Only the top-back corners exist, because the slanted face meets the bottom at the
            // front edge and leaves no bottom-back edge.
            Vector3 vLUB = new Vector3(-0.5f, 0.5f, 0.5f) * fSize; // left, up, back
            Vector3 vRUB = new Vector3(0.5f, 0.5f, 0.5f) * fSize; // right, up, back

            SetupQuadPositions(0, new Vector3[4] { vLUF, vRUF, vRDF, vLDF });
            // Quads 1 and 3 are triangles: vRUB and vLUB are repeated so each fits the four-vertex
            // layout.
            SetupQuadPositions(1, new Vector3[4] { vRUF, vRUB, vRUB, vRDF });
            SetupQuadPositions(2, new Vector3[4] { vRUB, vLUB, vLDF, vRDF });
            SetupQuadPositions(3, new Vector3[4] { vLUB, vLUF, vLDF, vLUB });
            SetupQuadPositions(4, new Vector3[4] { vRUF, vLUF, vLUB, vRUB });

            // normal
            SetupQuadNormal(0, new Vector3(0f, 0f, -1f));
            SetupQuadNormal(1, new Vector3(1f, 0f, 0f));
            // The slanted face drops toward the front, so its normal points down and back; after
            // normalizing it is about (0, −0.707, 0.707).
            var v = new Vector3(0f, -1f, 1f);
            v.Normalize();
            SetupQuadNormal(2, v);
            SetupQuadNormal(3, new Vector3(-1f, 0f, 0f));
            SetupQuadNormal(4, new Vector3(0f, 1f, 0f));

            // tex
            SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
        }

        #endregion

        #region Methods
        
        public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            ushort y = _uiTileSize;
            switch (_iQuad)
            {
                case 2:
                    // The slanted quad's UV runs from -0.4 to 1.0 tile (GetUVPoints), which is 1.4
                    // tiles tall; the center is the middle of that span. y is the sum of its top
                    // and bottom: with tile size 16 the span is -6..16, y is 10 and the center is
                    // offset by 5.
                    y = (ushort)(_uiTileSize - (int)(_uiTileSize * 0.4f));
                    break;
                default:
                    break;
            }
            // For every face other than 2, y is the full tile, which puts the center in the tile
            // middle; integer division rounds down for odd sizes.
            return new Point(_uvOffset.X + _uiTileSize / 2, _uvOffset.Y + y / 2);
        }

        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            Point[] points = new Point[4];
            switch (_iQuad)
            {
                // Repeated UV corners match the repeated positions. Quad 1 repeats indices 1 and
                // 2, and quad 3 repeats 0 and 3, so each triangle's texture lines up with its
                // vertices.
                case 1:
                    points[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                    points[1] = new Point(_uvOffset.X, _uvOffset.Y);
                    points[2] = new Point(_uvOffset.X, _uvOffset.Y);
                    points[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                    break;
                case 2:
                    // slanted quad, stretched upwards
                    points[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y - (int)(_uiTileSize * 0.4f));
                    points[1] = new Point(_uvOffset.X, _uvOffset.Y - (int)(_uiTileSize * 0.4f));
                    points[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    points[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                    break;
                case 3:
                    points[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                    points[1] = new Point(_uvOffset.X, _uvOffset.Y);
                    points[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    points[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                    break;
                case 0:
                case 4:
                default:
                    points[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                    points[1] = new Point(_uvOffset.X, _uvOffset.Y);
                    points[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    points[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                    break;
            }
            return points;
        }

        #endregion
    }
}
