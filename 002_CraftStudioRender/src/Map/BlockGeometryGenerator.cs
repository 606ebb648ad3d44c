/*
 * Builds geometry for map blocks: each BlockShape is mapped to its own primitive class, and the
 * result is rotated about the Y axis to the block's orientation. CreateUnitBlock uses a fixed tile
 * size of 16 and a zero tile-set size, and BaseMapRenderer tests rays against the result.
 * CreateBlock takes both sizes from the caller. Both rotate a primitive that
 * GetGeometryForBlockType has just constructed, so changing its vertices affects no other block.
 */
using System;
using Microsoft.Xna.Framework;
using CraftStudio.Render.Primitives;
using CraftStudioCommon.ProjectData;

namespace CraftStudio.Render.Map
{
    public static class BlockGeometryGenerator
    {
        /// <summary>
        /// Returns null for a shape not listed below; CreateUnitBlock and CreateBlock then return
        /// null too.
        /// </summary>
        public static Primitive GetGeometryForBlockType(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            // Each listed shape maps to one class built with the given tile size and tile-set
            // size. Every call constructs a new instance, so callers may change its vertices.
            switch (_blockType.Shape)
            {
                case BlockShape.Cube:
                    return new Blocks.CubeBlock(_blockType, _uiTileSize, _vTileSetSize);
                
                case BlockShape.Pane:
                    return new Blocks.PaneBlock(_blockType, _uiTileSize, _vTileSetSize);

                case BlockShape.PaneCorner:
                    return new Blocks.PaneCornerBlock(_blockType, _uiTileSize, _vTileSetSize);

                case BlockShape.Stairs:
                    return new Blocks.StairsBlock(_blockType, _uiTileSize, _vTileSetSize);

                case BlockShape.InvertedStairs:
                    return new Blocks.InvertedStairsBlock(_blockType, _uiTileSize, _vTileSetSize);

                case BlockShape.StairsCorner:
                    return new Blocks.StairsCornerBlock(_blockType, _uiTileSize, _vTileSetSize);

                case BlockShape.Slope:
                    return new Blocks.SlopeBlock(_blockType, _uiTileSize, _vTileSetSize);

                case BlockShape.InvertedSlope:
                    return new Blocks.InvertedSlopeBlock(_blockType, _uiTileSize, _vTileSetSize);

                case BlockShape.SlopeCorner:
                    return new Blocks.SlopeCornerBlock(_blockType, _uiTileSize, _vTileSetSize);

                case BlockShape.HorizontalSlab:
                    return new Blocks.HorizontalSlabBlock(_blockType, _uiTileSize, _vTileSetSize);

                case BlockShape.VerticalSlab:
                    return new Blocks.VerticalSlabBlock(_blockType, _uiTileSize, _vTileSetSize);

                case BlockShape.Post:
                    return new Blocks.PostBlock(_blockType, _uiTileSize, _vTileSetSize);

                default:                    
                    return null;
            }
        }

        public static Primitive CreateUnitBlock(BlockType _blockType, BlockOrientation _orientation)
        {
            // The fixed size 16 and the zero tile-set size make the sizes independent of the tile
            // set in use. The null check runs before the orientation switch, so an unknown shape
            // returns null whatever the orientation.
            Primitive full = GetGeometryForBlockType(_blockType, 16, Vector2.Zero);
            if (full == null)
                return null;

            Matrix transform = Matrix.Identity;

            // Every orientation is a rotation about Y, including South, which turns the block
            // 180 degrees. Any other value throws.
            switch (_orientation)
            {
                case BlockOrientation.East:
                    // A +90 degree turn about Y: a vertex at (0, 0, 1) moves to (1, 0, 0), while
                    // West sends it to (-1, 0, 0).
                    transform = Matrix.CreateRotationY(MathHelper.PiOver2);
                    break;

                case BlockOrientation.South:
                    transform = Matrix.CreateRotationY(MathHelper.Pi);
                    break;

                case BlockOrientation.West:
                    transform = Matrix.CreateRotationY(-MathHelper.PiOver2);
                    break;

                case BlockOrientation.Default:
                    break;

                default:
                    throw new NotSupportedException();
            }

            for (int iVertexIndex = 0; iVertexIndex < full.Vertices.Length; ++iVertexIndex)
            {
                // Positions take the full transform and normals take TransformNormal; since every
                // case is a pure rotation, normals keep their length. Default keeps the identity
                // matrix and leaves vertices as built.
                full.Vertices[iVertexIndex].Position = Vector3.Transform(full.Vertices[iVertexIndex].Position, transform);
                full.Vertices[iVertexIndex].Normal = Vector3.TransformNormal(full.Vertices[iVertexIndex].Normal, transform);
            }
            return full;
        }

        public static Primitive CreateBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize, BlockOrientation _orientation, BlockShape[] _aNearBlocks)
        {
            // Built at the caller's tile size and tile-set size, and returns null for an unknown
            // shape before the orientation is checked.
            Primitive full = GetGeometryForBlockType(_blockType, _uiTileSize, _vTileSetSize);
            if (full == null)
                return null;
            Matrix transform = Matrix.Identity;

            // Same mapping as CreateUnitBlock: East +90 degrees, South 180, West -90 about Y,
            // Default no turn. Any other value throws NotSupportedException.
            switch (_orientation)
            {
                case BlockOrientation.East:
                    transform = Matrix.CreateRotationY(MathHelper.PiOver2);
                    break;

                case BlockOrientation.South:
                    transform = Matrix.CreateRotationY(MathHelper.Pi);
                    break;

                case BlockOrientation.West:
                    transform = Matrix.CreateRotationY(-MathHelper.PiOver2);
                    break;

                case BlockOrientation.Default:
                    break;

                default:
                    throw new NotSupportedException();
            }

            for (int iVertexIndex = 0; iVertexIndex < full.Vertices.Length; ++iVertexIndex)
            {
                // The new primitive's vertices are changed in place and the same instance is
                // returned.
                full.Vertices[iVertexIndex].Position = Vector3.Transform(full.Vertices[iVertexIndex].Position, transform);
                full.Vertices[iVertexIndex].Normal = Vector3.TransformNormal(full.Vertices[iVertexIndex].Normal, transform);
            }
            return full;
        }
    }
}
