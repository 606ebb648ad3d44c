/*
 * Computes where each face (quad) of a block shape samples a tile texture: QuadsPerShape fixes how
 * many quads a shape has, and ComputeUVQuadOffsets returns one texture-space top-left offset per
 * quad. Offsets are laid out around a base offset in pixels, spaced by the tile size or by a
 * fraction of it for thin shapes. A second overload does the same for a box of arbitrary size.
 * BlockType keeps a shape with its offsets and per-quad transforms, and SetupUVQuads rebuilds both
 * through BlockLayout, keeping the array lengths in step with QuadsPerShape.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// Block layout static class.
    /// Define the base shapes available to build block types and compute the UV coordinates layout for each shape.
    /// </summary>
    public static class BlockLayout
    {
        /// <summary>
        /// Pane and pane-corner thickness is the tile size divided by this, with integer division,
        /// so a 16-pixel tile gives a 4-pixel pane.
        /// </summary>
        public const int PaneDepthDivider = 4;
        /// <summary>
        /// Vertical slab depth and post thickness are half the tile size, so a 16-pixel tile gives
        /// 8; odd sizes round down, so 15 gives 7.
        /// </summary>
        public const int SlabDivider = 2;

        /// <summary>
        /// Number of quads for each block base shape.
        /// </summary>
        public static Dictionary<BlockShape, Int32> QuadsPerShape = new Dictionary<BlockShape, Int32>()
            {
                { BlockShape.Cube, 6 },
                { BlockShape.HorizontalSlab, 6 },
                { BlockShape.PaneCorner, 10 },
                { BlockShape.Stairs, 10 },
                { BlockShape.InvertedStairs, 10 },
                { BlockShape.StairsCorner, 12 },
                { BlockShape.Slope, 5 },
                { BlockShape.InvertedSlope, 5 },
                { BlockShape.SlopeCorner, 5 },
                { BlockShape.Pane, 6 },
                { BlockShape.VerticalSlab, 6 },
                { BlockShape.Post, 6 },
            };

        /// <summary>
        /// Returns one offset per quad, in the order the shape's quads are indexed. Offsets can
        /// fall left of or above the base, so callers must leave room around it. The shape must be
        /// a key of QuadsPerShape, or the lookup throws KeyNotFoundException before the mode is
        /// checked. Any unwrap mode other than Full or Collapsed returns null, which SetupUVQuads
        /// treats as "keep the old offsets".
        /// </summary>
        public static Point[] ComputeUVQuadOffsets(BlockShape _shape, BlockUVUnwrapMode _unwrapMode, Point _uvBaseOffset, UInt16 _uiTileSize)
        {
            // The array length comes from QuadsPerShape, so each case below must fill exactly the
            // indices below that count. Any entry a case leaves unset stays at (0,0).
            Point[] uvQuadOffsets = new Point[QuadsPerShape[_shape]];

            // Full gives each quad its own area of the texture. Collapsed stacks the quads on, or
            // within half a tile of, the base offset, so they share one tile.
            switch(_unwrapMode)
            {
                case BlockUVUnwrapMode.Full:
                    switch(_shape)
                    {
                        // Cube and horizontal slab share a cross-shaped layout one tile apart.
                        // With base (32,16) and tile 16, the quads are 0 (32,16), 1 (64,16), 2
                        // (48,16), 3 (48,0), 4 (16,16) and 5 (32,0). Quads 4, 0, 2 and 1 form a
                        // row, and quads 3 and 5 sit one tile above it.
                        case BlockShape.Cube:
                        case BlockShape.HorizontalSlab:
                            uvQuadOffsets[0].X = _uvBaseOffset.X;
                            uvQuadOffsets[0].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[1].X = _uvBaseOffset.X + _uiTileSize * 2;
                            uvQuadOffsets[1].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[2].X = _uvBaseOffset.X + _uiTileSize;
                            uvQuadOffsets[2].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[3].X = _uvBaseOffset.X + _uiTileSize;
                            uvQuadOffsets[3].Y = _uvBaseOffset.Y - _uiTileSize;
                            uvQuadOffsets[4].X = _uvBaseOffset.X - _uiTileSize;
                            uvQuadOffsets[4].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[5].X = _uvBaseOffset.X;
                            uvQuadOffsets[5].Y = _uvBaseOffset.Y - _uiTileSize;
                            break;

                        case BlockShape.Pane:
                            // This is the cube cross with the side strips narrowed to the pane
                            // depth. With tile 16 the depth is 4, so quad 1 is at X+20, quad 4 at
                            // X-4, and quads 3 and 5 are 4 pixels up.
                            UInt16 uiPaneDepth = (UInt16)(_uiTileSize / PaneDepthDivider);
                            uvQuadOffsets[0].X = _uvBaseOffset.X;
                            uvQuadOffsets[0].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[1].X = _uvBaseOffset.X + _uiTileSize + uiPaneDepth;
                            uvQuadOffsets[1].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[2].X = _uvBaseOffset.X + _uiTileSize;
                            uvQuadOffsets[2].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[3].X = _uvBaseOffset.X + _uiTileSize;
                            uvQuadOffsets[3].Y = _uvBaseOffset.Y - uiPaneDepth;
                            uvQuadOffsets[4].X = _uvBaseOffset.X - uiPaneDepth;
                            uvQuadOffsets[4].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[5].X = _uvBaseOffset.X;
                            uvQuadOffsets[5].Y = _uvBaseOffset.Y - uiPaneDepth;
                            break;

                        case BlockShape.PaneCorner:
                            // With depth d = tile/4, quads 0 to 5 sit on one row at X offsets 0,
                            // -2.5d, +6.5d, +5d, +3.5d and +2.5d. Quads 6 to 9 sit in one column
                            // at Y offsets +tile, +tile+d, -d and -2.5d. With tile 16 (d=4,
                            // d/2=2), the row is 0, -10, +26, +20, +14 and +10, and the column is
                            // +16, +20, -4 and -10. The d/2 terms use integer division.
                            UInt16 uiCornerPaneDepth = (UInt16)(_uiTileSize / PaneDepthDivider);
                            uvQuadOffsets[0] = _uvBaseOffset;
                            uvQuadOffsets[1].X = _uvBaseOffset.X - uiCornerPaneDepth * 2 - uiCornerPaneDepth/2;
                            uvQuadOffsets[1].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[2].X = _uvBaseOffset.X + uiCornerPaneDepth * 2 * 3 + uiCornerPaneDepth / 2;
                            uvQuadOffsets[2].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[3].X = _uvBaseOffset.X + uiCornerPaneDepth * 2 * 2 + uiCornerPaneDepth;
                            uvQuadOffsets[3].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[4].X = _uvBaseOffset.X + uiCornerPaneDepth * 2 * 2 - uiCornerPaneDepth/2;
                            uvQuadOffsets[4].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[5].X = _uvBaseOffset.X + uiCornerPaneDepth * 2 + uiCornerPaneDepth / 2;
                            uvQuadOffsets[5].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[6].X = _uvBaseOffset.X;
                            uvQuadOffsets[6].Y = _uvBaseOffset.Y + _uiTileSize;
                            uvQuadOffsets[7].X = _uvBaseOffset.X;
                            uvQuadOffsets[7].Y = _uvBaseOffset.Y + _uiTileSize + uiCornerPaneDepth;
                            uvQuadOffsets[8].X = _uvBaseOffset.X;
                            uvQuadOffsets[8].Y = _uvBaseOffset.Y - uiCornerPaneDepth;
                            uvQuadOffsets[9].X = _uvBaseOffset.X;
                            uvQuadOffsets[9].Y = _uvBaseOffset.Y - uiCornerPaneDepth * 2 - uiCornerPaneDepth/ 2;
                            break;

                        // Stairs spread over half-tile steps below and to both sides of the base.
                        // tile*3/2 is computed as (tile*3)/2, so tile 16 gives 24 and tile 5 gives
                        // 7. Quads 1 to 3 form a column one tile right, at Y +24, +16 and +8 for
                        // tile 16. Quads 6 to 9 form a column one tile left.
                        case BlockShape.Stairs:
                            uvQuadOffsets[0] = _uvBaseOffset;
                            uvQuadOffsets[1].X = _uvBaseOffset.X + _uiTileSize;
                            uvQuadOffsets[1].Y = _uvBaseOffset.Y + _uiTileSize * 3 / 2;
                            uvQuadOffsets[2].X = _uvBaseOffset.X + _uiTileSize;
                            uvQuadOffsets[2].Y = _uvBaseOffset.Y + _uiTileSize;
                            uvQuadOffsets[3].X = _uvBaseOffset.X + _uiTileSize;
                            uvQuadOffsets[3].Y = _uvBaseOffset.Y + _uiTileSize / 2;
                            uvQuadOffsets[4].X = _uvBaseOffset.X + _uiTileSize * 3 / 2;
                            uvQuadOffsets[4].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[5].X = _uvBaseOffset.X;
                            uvQuadOffsets[5].Y = _uvBaseOffset.Y + _uiTileSize;
                            uvQuadOffsets[6].X = _uvBaseOffset.X - _uiTileSize;
                            uvQuadOffsets[6].Y = _uvBaseOffset.Y + _uiTileSize / 2;
                            uvQuadOffsets[7].X = _uvBaseOffset.X - _uiTileSize;
                            uvQuadOffsets[7].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[8].X = _uvBaseOffset.X - _uiTileSize;
                            uvQuadOffsets[8].Y = _uvBaseOffset.Y + _uiTileSize * 3 / 2;
                            uvQuadOffsets[9].X = _uvBaseOffset.X - _uiTileSize;
                            uvQuadOffsets[9].Y = _uvBaseOffset.Y + _uiTileSize;
                            break;

                        // Inverted stairs use the same columns as Stairs with the Y offsets
                        // reordered. The right column for quads 1 to 3 runs 0, +tile/2 and +tile,
                        // and quad 4 moves down to +3/2 tile. The left column holds quads 6 to 9
                        // at +tile, +3/2 tile, 0 and +tile/2.
                        case BlockShape.InvertedStairs:
                            uvQuadOffsets[0] = _uvBaseOffset;
                            uvQuadOffsets[1].X = _uvBaseOffset.X + _uiTileSize;
                            uvQuadOffsets[1].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[2].X = _uvBaseOffset.X + _uiTileSize;
                            uvQuadOffsets[2].Y = _uvBaseOffset.Y + _uiTileSize / 2;
                            uvQuadOffsets[3].X = _uvBaseOffset.X + _uiTileSize;
                            uvQuadOffsets[3].Y = _uvBaseOffset.Y + _uiTileSize;
                            uvQuadOffsets[4].X = _uvBaseOffset.X + _uiTileSize * 3 / 2;
                            uvQuadOffsets[4].Y = _uvBaseOffset.Y + _uiTileSize * 3 / 2;
                            uvQuadOffsets[5].X = _uvBaseOffset.X;
                            uvQuadOffsets[5].Y = _uvBaseOffset.Y + _uiTileSize;
                            uvQuadOffsets[6].X = _uvBaseOffset.X - _uiTileSize;
                            uvQuadOffsets[6].Y = _uvBaseOffset.Y + _uiTileSize;
                            uvQuadOffsets[7].X = _uvBaseOffset.X - _uiTileSize;
                            uvQuadOffsets[7].Y = _uvBaseOffset.Y + _uiTileSize * 3 / 2;
                            uvQuadOffsets[8].X = _uvBaseOffset.X - _uiTileSize;
                            uvQuadOffsets[8].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[9].X = _uvBaseOffset.X - _uiTileSize;
                            uvQuadOffsets[9].Y = _uvBaseOffset.Y + _uiTileSize / 2;
                            break;

                        // Stairs corner uses twelve quads on a half-tile grid, all at or above the
                        // base row (Y offsets 0 down to -3/2 tile). With tile 16, quad 1 is at
                        // (+8,-8), quad 5 at (+24,-16) and quad 9 at (-8,-24).
                        case BlockShape.StairsCorner:
                            uvQuadOffsets[0].X = _uvBaseOffset.X;
                            uvQuadOffsets[0].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[1].X = _uvBaseOffset.X + _uiTileSize/2;
                            uvQuadOffsets[1].Y = _uvBaseOffset.Y - _uiTileSize/2;
                            uvQuadOffsets[2].X = _uvBaseOffset.X + _uiTileSize;
                            uvQuadOffsets[2].Y = _uvBaseOffset.Y - _uiTileSize/2;
                            uvQuadOffsets[3].X = _uvBaseOffset.X + _uiTileSize/2;
                            uvQuadOffsets[3].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[4].X = _uvBaseOffset.X - _uiTileSize/2;
                            uvQuadOffsets[4].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[5].X = _uvBaseOffset.X + _uiTileSize * 3/2;
                            uvQuadOffsets[5].Y = _uvBaseOffset.Y - _uiTileSize;
                            uvQuadOffsets[6].X = _uvBaseOffset.X + _uiTileSize * 3/2;
                            uvQuadOffsets[6].Y = _uvBaseOffset.Y - _uiTileSize * 3/2;
                            uvQuadOffsets[7].X = _uvBaseOffset.X + _uiTileSize/2;
                            uvQuadOffsets[7].Y = _uvBaseOffset.Y - _uiTileSize * 3/2;
                            uvQuadOffsets[8].X = _uvBaseOffset.X - _uiTileSize/2;
                            uvQuadOffsets[8].Y = _uvBaseOffset.Y - _uiTileSize;
                            uvQuadOffsets[9].X = _uvBaseOffset.X - _uiTileSize/2;
                            uvQuadOffsets[9].Y = _uvBaseOffset.Y - _uiTileSize * 3/2;
                            uvQuadOffsets[10].X = _uvBaseOffset.X - _uiTileSize/2;
                            uvQuadOffsets[10].Y = _uvBaseOffset.Y - _uiTileSize/2;
                            uvQuadOffsets[11].X = _uvBaseOffset.X;
                            uvQuadOffsets[11].Y = _uvBaseOffset.Y - _uiTileSize/2;
                            break;

                        // Slopes have five quads, placed exactly where cube quads 0, 2, 3, 4 and 5
                        // go. There is no counterpart of cube quad 1.
                        case BlockShape.Slope:
                        case BlockShape.InvertedSlope:
                            uvQuadOffsets[0] = _uvBaseOffset;
                            uvQuadOffsets[1].X = _uvBaseOffset.X + _uiTileSize;
                            uvQuadOffsets[1].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[2].X = _uvBaseOffset.X + _uiTileSize;
                            uvQuadOffsets[2].Y = _uvBaseOffset.Y - _uiTileSize;
                            uvQuadOffsets[3].X = _uvBaseOffset.X - _uiTileSize;
                            uvQuadOffsets[3].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[4].X = _uvBaseOffset.X;
                            uvQuadOffsets[4].Y = _uvBaseOffset.Y - _uiTileSize;
                            break;

                        // Slope corner places quads 0 to 3 in a row at X offsets 0, +3, +2 and +1
                        // tiles. Quad 4 sits one tile right and one tile below, at (+tile,+tile).
                        case BlockShape.SlopeCorner:
                            uvQuadOffsets[0].X = _uvBaseOffset.X;
                            uvQuadOffsets[0].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[1].X = _uvBaseOffset.X + _uiTileSize * 3;
                            uvQuadOffsets[1].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[2].X = _uvBaseOffset.X + _uiTileSize * 2;
                            uvQuadOffsets[2].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[3].X = _uvBaseOffset.X + _uiTileSize;
                            uvQuadOffsets[3].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[4].X = _uvBaseOffset.X + _uiTileSize;
                            uvQuadOffsets[4].Y = _uvBaseOffset.Y + _uiTileSize;
                            break;

                        case BlockShape.VerticalSlab:
                            // This is the Pane layout with depth tile/2 instead of tile/4. Tile 16
                            // gives depth 8, so quad 1 is at X+24.
                            UInt16 slabDepth = (UInt16) (_uiTileSize / SlabDivider);
                            uvQuadOffsets[0].X = _uvBaseOffset.X;
                            uvQuadOffsets[0].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[1].X = _uvBaseOffset.X + _uiTileSize + slabDepth;
                            uvQuadOffsets[1].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[2].X = _uvBaseOffset.X + _uiTileSize;
                            uvQuadOffsets[2].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[3].X = _uvBaseOffset.X + _uiTileSize;
                            uvQuadOffsets[3].Y = _uvBaseOffset.Y - slabDepth;
                            uvQuadOffsets[4].X = _uvBaseOffset.X - slabDepth;
                            uvQuadOffsets[4].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[5].X = _uvBaseOffset.X;
                            uvQuadOffsets[5].Y = _uvBaseOffset.Y - slabDepth;
                            break;

                        case BlockShape.Post:
                            // Post is the cube cross scaled to the post thickness (tile/2) in both
                            // directions. With tile 16, quad 1 is at X+16, quad 2 at X+8, quad 4
                            // at X-8, and quads 3 and 5 are 8 up.
                            UInt16 postThickness = (UInt16) (_uiTileSize / SlabDivider);
                            uvQuadOffsets[0].X = _uvBaseOffset.X;
                            uvQuadOffsets[0].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[1].X = _uvBaseOffset.X + postThickness * 2;
                            uvQuadOffsets[1].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[2].X = _uvBaseOffset.X + postThickness;
                            uvQuadOffsets[2].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[3].X = _uvBaseOffset.X + postThickness;
                            uvQuadOffsets[3].Y = _uvBaseOffset.Y - postThickness;
                            uvQuadOffsets[4].X = _uvBaseOffset.X - postThickness;
                            uvQuadOffsets[4].Y = _uvBaseOffset.Y;
                            uvQuadOffsets[5].X = _uvBaseOffset.X;
                            uvQuadOffsets[5].Y = _uvBaseOffset.Y - postThickness;
                            break;
                    }
                    break;

                // In Collapsed mode the texture area shrinks to about one tile, so all faces reuse
                // the same pixels.
                case BlockUVUnwrapMode.Collapsed:
                    switch(_shape)
                    {
                        // Quads 1, 3, 6 and 8 shift down half a tile, and quad 4 shifts right half
                        // a tile. The rest stay on the base, so the half-height step faces read
                        // the lower or right half of the tile. With base (0,0) and tile 16, quads
                        // 1, 3, 6 and 8 are at (0,8) and quad 4 is at (8,0).
                        case BlockShape.Stairs:
                        case BlockShape.InvertedStairs:
                            uvQuadOffsets[1].X = _uvBaseOffset.X;
                            uvQuadOffsets[1].Y = _uvBaseOffset.Y + _uiTileSize / 2;
                            uvQuadOffsets[3].X = _uvBaseOffset.X;
                            uvQuadOffsets[3].Y = _uvBaseOffset.Y + _uiTileSize / 2;
                            uvQuadOffsets[6].X = _uvBaseOffset.X;
                            uvQuadOffsets[6].Y = _uvBaseOffset.Y + _uiTileSize / 2;
                            uvQuadOffsets[8].X = _uvBaseOffset.X;
                            uvQuadOffsets[8].Y = _uvBaseOffset.Y + _uiTileSize / 2;

                            uvQuadOffsets[4].X = _uvBaseOffset.X + _uiTileSize / 2;
                            uvQuadOffsets[4].Y = _uvBaseOffset.Y;

                            uvQuadOffsets[0] = _uvBaseOffset;
                            uvQuadOffsets[2] = _uvBaseOffset;
                            uvQuadOffsets[5] = _uvBaseOffset;
                            uvQuadOffsets[7] = _uvBaseOffset;
                            uvQuadOffsets[9] = _uvBaseOffset;
                            break;

                        // Every other shape maps all of its quads onto the base tile.
                        default:
                            for(int i = 0; i < uvQuadOffsets.Length; i++)
                                uvQuadOffsets[i] = _uvBaseOffset;
                            break;
                    }
                    break;

                // Returning null here, instead of the half-built array, lets SetupUVQuads fall
                // back to its previous offsets.
                default:
                    return null;
            }

            return uvQuadOffsets;
        }

        /// <summary>
        /// Cube-style cross layout for a box whose faces are sized by _vSize instead of a square
        /// tile. X gives the width of the row strips and Z gives the depth of the side strips and
        /// of the top strips. The Y component is not read. The result always has six entries.
        /// </summary>
        public static Point[] ComputeUVQuadOffsets(BlockUVUnwrapMode _unwrapMode, Point _uvBaseOffset, IntVector3 _vSize)
        {
            Point[] uvQuadOffsets = new Point[QuadsPerShape[BlockShape.Cube]];

            switch(_unwrapMode)
            {
                case BlockUVUnwrapMode.Full:
                    uvQuadOffsets[0].X = _uvBaseOffset.X;
                    uvQuadOffsets[0].Y = _uvBaseOffset.Y;
                    // With base (10,10), X=8 and Z=6, the quads are 0 (10,10), 1 (24,10), 2
                    // (18,10), 3 (18,4), 4 (4,10) and 5 (10,4).
                    uvQuadOffsets[1].X = _uvBaseOffset.X + _vSize.X + _vSize.Z;
                    uvQuadOffsets[1].Y = _uvBaseOffset.Y;
                    uvQuadOffsets[2].X = _uvBaseOffset.X + _vSize.X;
                    uvQuadOffsets[2].Y = _uvBaseOffset.Y;
                    uvQuadOffsets[3].X = _uvBaseOffset.X + _vSize.X;
                    uvQuadOffsets[3].Y = _uvBaseOffset.Y - _vSize.Z;
                    uvQuadOffsets[4].X = _uvBaseOffset.X - _vSize.Z;
                    uvQuadOffsets[4].Y = _uvBaseOffset.Y;
                    uvQuadOffsets[5].X = _uvBaseOffset.X;
                    uvQuadOffsets[5].Y = _uvBaseOffset.Y - _vSize.Z;
                    break;

                // Collapsed puts all six quads on the base offset.
                case BlockUVUnwrapMode.Collapsed:
                    for(int i = 0; i < uvQuadOffsets.Length; i++)
                        uvQuadOffsets[i] = _uvBaseOffset;
                    break;

                default:
                    return null;
            }

            return uvQuadOffsets;
        }
    }

    /// <summary>
    /// Object that holds information for a block type.
    /// Has a block shape type and a built array of UV coordinates for each quad; each shape varies by the size of the array.
    /// </summary>
    public class BlockType
    {
        public BlockShape Shape;
        /// <summary>
        /// Backing field for UVUnwrapMode, which can only be changed from inside the class (by the
        /// constructor or SetupUVQuads).
        /// </summary>
        private BlockUVUnwrapMode uvUnwrapMode;

        /// <summary>
        /// One top-left texture offset per quad, in QuadsPerShape order for Shape.
        /// </summary>
        public Point[] UVQuadOffsets;
        /// <summary>
        /// One transform per quad, with the same indices as UVQuadOffsets. SetupUVQuads resets
        /// every entry to None.
        /// </summary>
        public BlockUVQuadTransform[] UVQuadTransforms;

        /// <summary>
        /// Stores the given arrays by reference without checking their lengths against Shape.
        /// SetupUVQuads is what brings them to the expected size.
        /// </summary>
        public BlockType(
            BlockShape _shape,
            BlockUVUnwrapMode _uvUnwrapMode,
            Point[] _uvQuadOffsets,
            BlockUVQuadTransform[] _uvQuadTransforms
            )
        {
            Shape = _shape;
            UVUnwrapMode = _uvUnwrapMode;
            UVQuadOffsets = _uvQuadOffsets;
            UVQuadTransforms = _uvQuadTransforms;
        }

        public BlockUVUnwrapMode UVUnwrapMode
        {
            get { return uvUnwrapMode; }
            private set { uvUnwrapMode = value; }
        }

        /// <summary>
        /// Rebuilds the offsets and resets the transforms for the current Shape. UVQuadOffsets must
        /// be non-null, because its Length is read before anything is reallocated.
        /// </summary>
        public void SetupUVQuads(BlockUVUnwrapMode _unwrapMode, Point _uvBaseOffset, UInt16 _uiTileSize)
        {
            // The mode is stored first because the ComputeUVQuadOffsets call below reads it back
            // through the property.
            UVUnwrapMode = _unwrapMode;

            int iNumQuads = BlockLayout.QuadsPerShape[Shape];
            // Both arrays are reallocated only when the offsets array has the wrong length, for
            // example after Shape changed from Cube (6) to Stairs (10). The transforms array is
            // reallocated together with it.
            if(UVQuadOffsets.Length != iNumQuads)
            {
                UVQuadOffsets = new Point[iNumQuads];
                UVQuadTransforms = new BlockUVQuadTransform[iNumQuads];
            }

            // Resets whatever length UVQuadTransforms currently has, so custom rotations or flips
            // are lost on every setup.
            for(int i = 0; i < UVQuadTransforms.Length; i++)
                UVQuadTransforms[i] = BlockUVQuadTransform.None;

            // If the mode is unsupported, ComputeUVQuadOffsets returns null and the existing array
            // is kept. Right after a reallocation, that array holds only zero offsets.
            UVQuadOffsets = BlockLayout.ComputeUVQuadOffsets(Shape, UVUnwrapMode, _uvBaseOffset, _uiTileSize) ?? UVQuadOffsets;
        }
    }
}
