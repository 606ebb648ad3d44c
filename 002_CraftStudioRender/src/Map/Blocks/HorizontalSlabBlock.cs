using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Map.Blocks
{
    /// <summary>
    /// Representation of a horizontal slab block type
    /// </summary>
    public class HorizontalSlabBlock : BaseBlock
    {
        #region Constructor

        public HorizontalSlabBlock(CraftStudioCommon.ProjectData.BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            // The geometry is the cube's with the top lowered to y=0, giving the lower half of the
            // block. It also reuses the cube quad count and the cube's face indices.
            float fSize = _uiTileSize * 0.0625f;

            // setup quads primitive info
            // - indices
            // - quadCounts
            // - posQuads
            // - normalQuads
            // - texCoordsQuads
            BuildArraysForQuads(CraftStudioCommon.ProjectData.BlockLayout.QuadsPerShape[CraftStudioCommon.ProjectData.BlockShape.Cube]);

            // pos
            Vector3 vLUF = new Vector3(-0.5f, 0f, -0.5f) * fSize; // left, up, front
            Vector3 vRUF = new Vector3(0.5f, 0f, -0.5f) * fSize; // right, up, front
            Vector3 vRDF = new Vector3(0.5f, -0.5f, -0.5f) * fSize; // right, down, front
            Vector3 vLDF = new Vector3(-0.5f, -0.5f, -0.5f) * fSize; // left, down, front
            Vector3 vLUB = new Vector3(0.5f, 0f, 0.5f) * fSize; // left, up, back
            Vector3 vRUB = new Vector3(-0.5f, 0f, 0.5f) * fSize; // right, up, back
            Vector3 vRDB = new Vector3(-0.5f, -0.5f, 0.5f) * fSize; // right, down, back
            Vector3 vLDB = new Vector3(0.5f, -0.5f, 0.5f) * fSize; // left, down, back

            SetupQuadPositions(0, new Vector3[4] { vLUB, vRUB, vRDB, vLDB });
            SetupQuadPositions(1, new Vector3[4] { vLUF, vRUF, vRDF, vLDF });
            SetupQuadPositions(2, new Vector3[4] { vRUF, vLUB, vLDB, vRDF });
            SetupQuadPositions(3, new Vector3[4] { vLDB, vRDB, vLDF, vRDF });
            SetupQuadPositions(4, new Vector3[4] { vRUB, vLUF, vLDF, vRDB });
            SetupQuadPositions(5, new Vector3[4] { vRUF, vLUF, vRUB, vLUB });

            // normal
            SetupQuadNormal(0, new Vector3(0f, 0f, 1f));
            SetupQuadNormal(1, new Vector3(0f, 0f, -1f));
            SetupQuadNormal(2, new Vector3(1f, 0f, 0f));
            SetupQuadNormal(3, new Vector3(0f, -1f, 0f));
            SetupQuadNormal(4, new Vector3(-1f, 0f, 0f));
            SetupQuadNormal(5, new Vector3(0f, 1f, 0f));

            // tex
            SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
        }

        #endregion

        #region Methods

        public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            // The center is a quarter tile down for the side faces, which only use the upper half
            // of the tile; for 16 texels that is (8,4). Quads 3 and 5 cover the full tile and pivot
            // on its middle, (8,8).
            return new Point(_uvOffset.X + _uiTileSize / 2, _uvOffset.Y + (_iQuad == 3 || _iQuad == 5 ? _uiTileSize / 2 : _uiTileSize / 4));
        }

        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            Point[] points = new Point[4];
            ushort x = _uiTileSize;
            ushort y = _uiTileSize;
            // Quads 0, 1, 2 and 4 are the half-height sides and sample the top half of the tile.
            // Quads 3 (bottom) and 5 (top) are full squares.
            switch (_iQuad)
            {
                case 0:
                case 1:
                case 2:
                case 4:
                    y = (ushort)(_uiTileSize / 2);
                    break;
                case 3:
                case 5:
                default :
                    break;
            }
            points[0] = new Point(_uvOffset.X + x, _uvOffset.Y);
            points[1] = new Point(_uvOffset.X, _uvOffset.Y);
            points[2] = new Point(_uvOffset.X, _uvOffset.Y + y);
            points[3] = new Point(_uvOffset.X + x, _uvOffset.Y + y);
            return points;
        }

        #endregion
    }
}
