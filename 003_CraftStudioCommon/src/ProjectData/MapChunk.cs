/*
 * Stores one cubic chunk of map blocks as two parallel flat byte arrays, block IDs and
 * orientations, indexed z first, then y, then x. It also keeps a Deflate-compressed copy of both
 * arrays for saving. Any edit through SetBlockAt marks that copy dirty, and the
 * CompressedChunkData getter rebuilds it on the next read, so Serialize always writes bytes that
 * match the arrays. Loading works the other way: Deserialize reads a length-prefixed blob, and
 * SetupFromCompressedData inflates it into the arrays, converting format version 1 data on the
 * way. Writes outside the chunk are ignored, and reads outside it return the empty ID 255.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
    public class MapChunk
    {
        #region Properties

        /// <summary>
        /// Data.
        /// BlockIDs[z * ChunkWidth * ChunkHeight + y * ChunkWidth + x] stores the block IDs where x == 0..ChunkWidth-1, y == 0..ChunkHeight-1, z == 0..ChunkDepth-1.
        /// </summary>
        public byte[] BlockIDs;
        /// <summary>
        /// Data.
        /// BlockOrientations[z * ChunkWidth * ChunkHeight + y * ChunkWidth + x] stores the block orientations where x == 0..ChunkWidth-1, y == 0..ChunkHeight-1, z == 0..ChunkDepth-1.
        /// </summary>
        public byte[] BlockOrientations;

        #endregion
        #region Fields

        /// <summary>
        /// Precomputed and compressed chunk data. Accessed by property.
        /// </summary>
        private byte[] m_acCompressedChunkData;
        /// <summary>
        /// Indicates if the compressed chunk data is up to date.
        /// </summary>
        private bool m_bIsCompressedChunkDataDirty = true;

        #endregion

        /// <summary>
        /// These are mutable statics. ChunkSize and ChunkSizeVector are computed from them once, at
        /// type initialization in declaration order, so a later change to ChunkWidth, ChunkHeight
        /// or ChunkDepth is not reflected in those two, while array sizes and indices below use the
        /// new values.
        /// </summary>
        public static ushort ChunkWidth = 32;
        public static ushort ChunkHeight = 32;
        public static ushort ChunkDepth = 32;
        public static IntVector3 ChunkSize = new IntVector3(ChunkWidth, ChunkHeight, ChunkDepth);
        public static Vector3 ChunkSizeVector = ChunkSize.ToVector3();

        #region Compressed Data

        /// <summary>
        /// Gets the compressed chunk data.
        /// Updates the compressed chunk data, if needed.
        /// </summary>
        public byte[] CompressedChunkData
        {
            // Reading this property is what triggers compression, so callers never get bytes older
            // than the last SetBlockAt.
            get { if (m_bIsCompressedChunkDataDirty) { UpdateCompressedChunkData(); } return m_acCompressedChunkData; }
        }

        /// <summary>
        /// Sets the compressed chunk data.
        /// </summary>
        private void SetCompressedChunkData(byte[] _acData)
        {
            m_acCompressedChunkData = _acData;
            // Marks the cache as current. Because of this, SetupFromCompressedData keeps the
            // incoming blob as it is unless the version conversion sets the flag again.
            m_bIsCompressedChunkDataDirty = false;
        }

        /// <summary>
        /// Creates the compressed chunk data.
        /// </summary>
        private void UpdateCompressedChunkData()
        {
            // The compressed layout is all BlockIDs followed by all BlockOrientations, 32768 bytes
            // each at the default 32-cubed size; SetupFromCompressedData reads them back in that
            // order.
            using (MemoryStream compressedStream = new MemoryStream(1024))
            {
                // leaveOpen is true so the memory stream outlives the deflate stream. Disposing
                // the deflate stream at the end of this block flushes the final compressed bytes,
                // which is why the length is read only after it closes.
                using (DeflateStream compressionStream = new DeflateStream(compressedStream, CompressionMode.Compress, true))
                {
                    compressionStream.Write(BlockIDs, 0, BlockIDs.Length);
                    compressionStream.Write(BlockOrientations, 0, BlockOrientations.Length);
                }
                // Setting the buffer first clears the dirty flag, so reading CompressedChunkData
                // on the next lines returns this new array instead of starting another update.
                SetCompressedChunkData(new byte[compressedStream.Length]);
                compressedStream.Position = 0;
                compressedStream.Read(CompressedChunkData, 0, (int)compressedStream.Length);
            }
            m_bIsCompressedChunkDataDirty = false;
        }

        /// <summary>
        /// Creates BlockIDs and m_acCompressedChunkData from compressed data.
        /// </summary>
        public void SetupFromCompressedData(byte[] _compressedData, ushort _uiFormatVersion)
        {
            // The given blob is cached as the compressed form and then inflated. The inflated
            // stream holds the IDs first and, for version 2 and later, the orientations after
            // them.
            SetCompressedChunkData(_compressedData);
            using (MemoryStream uncompressedStream = new MemoryStream(ChunkWidth * ChunkHeight * ChunkDepth))
            {
                using (MemoryStream compressedStream = new MemoryStream(CompressedChunkData))
                {
                    using (DeflateStream compressionStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
                    {
                        compressionStream.CopyTo(uncompressedStream);
                    }
                    BlockIDs = new byte[ChunkWidth * ChunkHeight * ChunkDepth];
                    uncompressedStream.Position = 0;
                    uncompressedStream.Read(BlockIDs, 0, BlockIDs.Length);

                    // Version 1 used 0 as the empty ID. The cached blob is still in the old
                    // layout, so setting the dirty flag forces recompression in the current layout
                    // before it is written again.
                    if (_uiFormatVersion == 1)
                    {
                        m_bIsCompressedChunkDataDirty = true;
                        for (int i = 0; i < BlockIDs.Length; i++)
                        {
                            // backwards compatibility --- 0 was the empty block, now 255 is, so we shift all other IDs down by one
                            if (BlockIDs[i] == 0)
                            {
                                BlockIDs[i] = 255; // empty block ID
                            }
                            else
                            {
                                // Example: an old ID 0 becomes 255, and an old ID 5 becomes 4.
                                BlockIDs[i] = (byte)(BlockIDs[i] - 1);
                            }
                        }
                    }

                    // Version 1 data has no orientations, so for it this array stays all zeros.
                    BlockOrientations = new byte[ChunkWidth * ChunkHeight * ChunkDepth];
                    if (_uiFormatVersion > 1) // no orientations in version 1
                    {
                        uncompressedStream.Read(BlockOrientations, 0, BlockOrientations.Length);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// With _bCreateEmpty false, both arrays stay null. Deserialize takes this path and fills
        /// them through SetupFromCompressedData.
        /// </summary>
        public MapChunk(bool _bCreateEmpty)
        {
            if (_bCreateEmpty)
            {
                // fill with empty blocks
                BlockIDs = new byte[ChunkWidth * ChunkHeight * ChunkDepth];
                for (int i = 0; i < BlockIDs.Length; i++)
                {
                    // 255 is the empty block ID, the same value GetBlockIDAt returns outside the
                    // chunk.
                    BlockIDs[i] = 255;
                }

                BlockOrientations = new byte[ChunkWidth * ChunkHeight * ChunkDepth];
            }
        }

        public void Serialize(BinaryWriter _writer)
        {
            // Writes a uint length prefix, then the raw compressed bytes. The first property read
            // clears the dirty flag, so both reads return the same cached array.
            _writer.Write((uint)CompressedChunkData.LongLength);
            _writer.Write(CompressedChunkData);
        }

        public static MapChunk Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            MapChunk mapChunk = new MapChunk(false);

            // read data
            uint uiCompressedDataLength = _reader.ReadUInt32();
            // Reads exactly the byte count that Serialize wrote. The format version comes from the
            // caller, not from the chunk bytes.
            byte[] acCompressedData = _reader.ReadBytes((int)uiCompressedDataLength);
            mapChunk.SetupFromCompressedData(acCompressedData, _uiFormatVersion);

            return mapChunk;
        }


        #region Block Accessors

        public bool IsInBounds(IntVector3 _position)
        {
            return IsInBounds(_position.X, _position.Y, _position.Z);
        }
        public bool IsInBounds(int _iX, int _iY, int _iZ)
        {
            // Bounds are half-open: at the default size, 0 to 31 is valid on each axis and 32 is
            // not.
            return 0 <= _iX && _iX < ChunkWidth && 0 <= _iY && _iY < ChunkHeight && 0 <= _iZ && _iZ < ChunkDepth;
        }

        public void SetBlockAt(IntVector3 _blockLocation, byte _uiBlockType, BlockOrientation _orientation)
        {
            SetBlockAt(_blockLocation.X, _blockLocation.Y, _blockLocation.Z, _uiBlockType, _orientation);
        }
        public void SetBlockAt(int _iX, int _iY, int _iZ, byte _uiBlockType, BlockOrientation _orientation)
        {
            if (!IsInBounds(_iX, _iY, _iZ))
            {
                return;
            }
            // Index example with 32-wide chunks: (x 1, y 2, z 3) gives 3*1024 + 2*32 + 1 = 3137.
            // Both arrays use the same index.
            BlockIDs[_iZ * ChunkWidth * ChunkHeight + _iY * ChunkWidth + _iX] = _uiBlockType;
            BlockOrientations[_iZ * ChunkWidth * ChunkHeight + _iY * ChunkWidth + _iX] = (byte)_orientation; 
            // Marks the compressed bytes stale; the next read of CompressedChunkData recompresses.
            m_bIsCompressedChunkDataDirty = true;
        }

        public byte GetBlockIDAt(IntVector3 _blockLocation)
        {
            return GetBlockIDAt(_blockLocation.X, _blockLocation.Y, _blockLocation.Z);
        }
        public byte GetBlockIDAt(int _iX, int _iY, int _iZ)
        {
            if (!IsInBounds(_iX, _iY, _iZ))
            {
                return 255; // empty block
            }
            return BlockIDs[_iZ * ChunkWidth * ChunkHeight + _iY * ChunkWidth + _iX];
        }

        public BlockOrientation GetBlockOrientationAt(IntVector3 _blockLocation)
        {
            return GetBlockOrientationAt(_blockLocation.X, _blockLocation.Y, _blockLocation.Z);
        }
        public BlockOrientation GetBlockOrientationAt(int _iX, int _iY, int _iZ)
        {
            if (!IsInBounds(_iX, _iY, _iZ))
            {
                return BlockOrientation.North; // empty block
            }
            return (BlockOrientation)BlockOrientations[_iZ * ChunkWidth * ChunkHeight + _iY * ChunkWidth + _iX];
        }

        #endregion
    }
}
