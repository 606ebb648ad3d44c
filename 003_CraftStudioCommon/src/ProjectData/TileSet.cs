/*
 * Tile-set asset that pairs a texture atlas with 255 block types, each saying which texture offset
 * and transform every face quad uses. A new tile set gets a white texture 16 tiles wide and 16
 * tiles high, plus one cube block type per tile laid out row by row. Serialize writes the type
 * byte, the format version, the tile size and the texture, then for each block its shape, unwrap
 * mode, quad offsets and quad transforms. Deserialize rejects versions newer than 3, rebuilds the
 * default block types for version 1, and spreads version 2's single offset to every quad.
 */
using CraftStudioCommon.Serialization;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using Point = Microsoft.Xna.Framework.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Color = System.Drawing.Color;

namespace CraftStudioCommon.ProjectData
{
    public class TileSet : Asset
    {
        /// <summary>
        /// Written into every serialized tile set; Deserialize throws NotSupportedException for any
        /// higher version.
        /// </summary>
        public const UInt16 CurrentFormatVersion = 3;
        public const UInt16 MinimumTileSetWidth = 16;
        public const UInt16 MinimumTileSetHeight = 16;
        public const UInt16 MaximumTileSetWidth = 2048;
        public const UInt16 MaximumTileSetHeight = 2048;
        public const UInt16 DefaultTileSetWidthMultiplier = 16;
        public const UInt16 DefaultTileSetHeightMultiplier = 16;
        public const UInt16 MinimumTileSize = 1;
        public const UInt16 DefaultTileSize = 16;
        public const UInt16 MaximumTileSize = 128;

        public Texture Texture;
        public ushort TileSize;
        public BlockType[] BlockTypes;

        public TileSet(UInt16 _uiId, bool _bNew, UInt16 _uiTileSize = DefaultTileSize)
            : base(_uiId)
        {
            TileSize = _uiTileSize;
            // Always 255 entries. Serialize and Deserialize both walk the whole array, so the
            // count is part of the file layout even though it is never written.
            BlockTypes = new BlockType[255];

            // Loaded tile sets skip this setup, because Deserialize assigns Texture and the block
            // types itself.
            if (_bNew)
            {
                // Example: a tile size of 16 gives a 256x256 texture with room for 16x16 = 256
                // tiles, and a tile size of 128 gives 2048x2048.
                Texture = new Texture((UInt16)(TileSize * DefaultTileSetWidthMultiplier), (UInt16)(TileSize * DefaultTileSetHeightMultiplier));
                SetupDefaultBlockTypes();
            }
        }

        public void SetupDefaultBlockTypes()
        {
            // Texture must already be set, since its image width is read for every block.
            for (int i = 0; i < BlockTypes.Length; i++)
            {
                // Tiles are numbered left to right, then top to bottom, in pixel units. Example
                // with tile size 16 and width 256: i = 20 gives x = 320 % 256 = 64 and y = (320 /
                // 256) * 16 = 16, which is column 4, row 1, counting from zero.
                int iBlockX = (i * TileSize) % Texture.Image.Width;
                int iBlockY = (((i * TileSize) / Texture.Image.Width) * TileSize);
                Point p = new Point(iBlockX, iBlockY);

                // All six faces share the same tile offset and have no transform.
                BlockTypes[i] = new BlockType(BlockShape.Cube, BlockUVUnwrapMode.Custom,
                    new Point[] { p, p, p, p, p, p }, new BlockUVQuadTransform[] { BlockUVQuadTransform.None, BlockUVQuadTransform.None, BlockUVQuadTransform.None, BlockUVQuadTransform.None, BlockUVQuadTransform.None, BlockUVQuadTransform.None });
            }
        }

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write((byte)ProjectEntryType.TileSet);
            _writer.Write(TileSet.CurrentFormatVersion);
            _writer.Write(TileSize);
            Texture.Serialize(_writer);
            foreach (BlockType blockType in BlockTypes)
            {
                // The per-block layout is a shape byte, an unwrap-mode byte, every quad offset,
                // then every quad transform byte. The quad count itself is not written;
                // Deserialize derives it from the shape.
                _writer.Write((byte)blockType.Shape);
                _writer.Write((byte)blockType.UVUnwrapMode);
                foreach(var offset in blockType.UVQuadOffsets)
                {
                    _writer.Write(offset);
                }
                foreach(var transform in blockType.UVQuadTransforms)
                {
                    _writer.Write((byte)transform);
                }
            }
        }

        public static TileSet Deserialize(UInt16 _uiId, BinaryReader _reader)
        {
            ProjectEntryType entryType = (ProjectEntryType)_reader.ReadByte();
            if (entryType != ProjectEntryType.TileSet)
            {
                throw new InvalidDataException();
            }

            UInt16 uiVersion = _reader.ReadUInt16();
            if (uiVersion > CurrentFormatVersion)
            {
                throw new NotSupportedException();
            }

            // The tile size is read straight into the constructor, and passing false for _bNew
            // leaves Texture null until the next line assigns it.
            TileSet tileSet = new TileSet(_uiId, false, _reader.ReadUInt16());
            tileSet.Texture = Texture.Deserialize(_reader);

            // Version 1 stored no block data after the texture, so the default tile-per-block
            // layout is rebuilt from the loaded texture's width.
            if (uiVersion == 1)
            {
                tileSet.SetupDefaultBlockTypes();
            }
            else if (uiVersion == 2)
            {
                for (int i = 0; i < tileSet.BlockTypes.Length; i++)
                {
                    BlockShape shape = (BlockShape)_reader.ReadByte();
                    // Version 2 stored one offset per block. It is copied to every quad of the
                    // shape with no transform, and the unwrap mode becomes Collapsed.
                    Point offset = _reader.ReadPoint();

                    int iQuadCount = BlockLayout.QuadsPerShape[shape];
                    Point[] offsetQuads = new Point[iQuadCount];
                    BlockUVQuadTransform[] transforms = new BlockUVQuadTransform[iQuadCount];
                    for (int j = 0; j < offsetQuads.Length; j++)
                    {
                        offsetQuads[j] = offset;
                        transforms[j] = BlockUVQuadTransform.None;
                    }

                    tileSet.BlockTypes[i] = new BlockType(shape, BlockUVUnwrapMode.Collapsed, offsetQuads, transforms);

                }
            }
            else
            {
                for (int i = 0; i < tileSet.BlockTypes.Length; i++)
                {
                    // Every other accepted version uses the current layout, read back in the same
                    // order Serialize writes it.
                    BlockShape shape = (BlockShape)_reader.ReadByte();
                    BlockUVUnwrapMode unwrapMode = (BlockUVUnwrapMode)_reader.ReadByte();
                    
                    // The quad count comes from the shape because Serialize writes the offsets and
                    // transforms without a count.
                    int iQuadCount = BlockLayout.QuadsPerShape[shape];
                    Point[] offsetQuads = new Point[iQuadCount];
                    BlockUVQuadTransform[] transforms = new BlockUVQuadTransform[iQuadCount];
                    for (int j = 0; j < iQuadCount; j++)
                    {
                        offsetQuads[j] = _reader.ReadPoint();
                    }
                    for (int j = 0; j < iQuadCount; j++)
                    {
                        transforms[j] = (BlockUVQuadTransform)_reader.ReadByte();
                    }

                    tileSet.BlockTypes[i] = new BlockType(shape, unwrapMode, offsetQuads, transforms);

                }
            }

            return tileSet;
        }

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
        }

        public void SetTexelRect(Rectangle _rect, Color _color)
        {
            // The rectangle is in texel units and must lie inside the texture. Each texel goes
            // through Texture.SetPixel, which marks the PNG bytes for re-encoding. Example: with
            // tile size 16, Rectangle(16, 0, 16, 16) fills the tile at column 1, row 0.
            for (ushort rowIndex = (ushort)_rect.Y; rowIndex < _rect.Y + _rect.Height; rowIndex++)
            {
                for (ushort columnIndex = (ushort)_rect.X; columnIndex < _rect.X + _rect.Width; columnIndex++)
                {
                    Texture.SetPixel(columnIndex, rowIndex, _color);
                }
            }
        }
    }
}
