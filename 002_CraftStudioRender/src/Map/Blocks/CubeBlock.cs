/*
 * Builds a six-face cube centered on the origin with edge length tile size / 16 units, gives each
 * face an axis-aligned normal, and maps every face to its tile through BaseBlock.SetupQuadUVs. Its
 * static GetUVCenter and GetUVPoints are reached through BaseBlock's BlockShape dispatch and give
 * every face the same full-tile layout.
 */
using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Map.Blocks
{
    /// <summary>
    /// Representation of a cube-shaped block type
    /// </summary>
    public class CubeBlock : BaseBlock
    {
        #region Constructor

        public CubeBlock(CraftStudioCommon.ProjectData.BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            // 0.0625 is 1/16, so a tile size of 16 gives a unit cube and 32 gives edge length 2.
            float fSize = _uiTileSize * 0.0625f;

            // setup quads primitive info
            // - indices
            // - quadCounts
            // - posQuads
            // - normalQuads
            // - texCoordsQuads
            BuildArraysForQuads(CraftStudioCommon.ProjectData.BlockLayout.QuadsPerShape[CraftStudioCommon.ProjectData.BlockShape.Cube]);

            // pos
            Vector3 vLUF = new Vector3(-0.5f, 0.5f, -0.5f) * fSize; // left, up, front
            Vector3 vRUF = new Vector3(0.5f, 0.5f, -0.5f) * fSize; // right, up, front
            Vector3 vRDF = new Vector3(0.5f, -0.5f, -0.5f) * fSize; // right, down, front
            Vector3 vLDF = new Vector3(-0.5f, -0.5f, -0.5f) * fSize; // left, down, front
            // The back corners carry the names seen from behind: vLUB and vLDB sit at +X, vRUB and
            // vRDB at −X.
            Vector3 vLUB = new Vector3(0.5f, 0.5f, 0.5f) * fSize; // left, up, back
            Vector3 vRUB = new Vector3(-0.5f, 0.5f, 0.5f) * fSize; // right, up, back
            Vector3 vRDB = new Vector3(-0.5f, -0.5f, 0.5f) * fSize; // right, down, back
            Vector3 vLDB = new Vector3(0.5f, -0.5f, 0.5f) * fSize; // left, down, back

            // Quad 0 lies on the +Z face, 1 on −Z, 2 on +X, 3 on −Y, 4 on −X and 5 on +Y. The
            // normals below follow the same order, and UVQuadOffsets[i] textures quad i.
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
            // Integer division: tile size 16 gives a center offset of (8,8), and 15 gives (7,7).
            // _iQuad is ignored because all faces share one layout.
            return new Point(_uvOffset.X + _uiTileSize / 2, _uvOffset.Y + _uiTileSize / 2);
        }

        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            Point[] points = new Point[4];
            // Corners run top-right, top-left, bottom-left, bottom-right of the tile starting at
            // _uvOffset, and pair in order with the four positions each quad was given.
            points[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
            points[1] = new Point(_uvOffset.X, _uvOffset.Y);
            points[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
            points[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
            return points;
        }
        #endregion
    }
}
