/*
 * Holds a block map as a set of chunks keyed by chunk coordinates, plus the id of the tile set it
 * uses. The asset record stores only a header and the tile set id, and chunk data goes through
 * separate chunk files. Deserialize also reads chunk data when bytes follow the header. The block
 * accessors split a world block location into a chunk coordinate and a location inside that chunk.
 * They create chunks on write and return fixed values on read when a chunk is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CraftStudioCommon.Serialization;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
    public class Map : Asset
    {
        public const ushort CurrentMapFormatVersion = 4;
        public const string MapChunkFileExtension = ".chunks";
        public static IntVector3 InitialBlockPosition = new IntVector3(16, 16, 16);

        public MapChunks Chunks {get; private set;}
        public ushort TileSetId = ProjectEntry.InvalidEntryId;

        /// <summary>
        /// The tile set id argument is applied only to new maps. A map built for loading keeps
        /// InvalidEntryId until Deserialize reads the id, and it gets no default chunk.
        /// </summary>
        public Map( ushort _uiId, bool _bNew, ushort _uiTileSetId = ProjectEntry.InvalidEntryId )
            : base( _uiId )
        {
            Chunks = new MapChunks();
            if( _bNew )
            {
                TileSetId = _uiTileSetId;
                CreateDefaultChunk();
            }
        }

        public override void Serialize(BinaryWriter _writer)
        {
            // Chunks are not part of this record; SaveChunksToFile writes them.
            _writer.Write((byte)ProjectEntryType.Map);
            _writer.Write(CurrentMapFormatVersion);
            _writer.Write(TileSetId);
        }

        public static Map Deserialize( ushort _uiId, BinaryReader _reader )
        {
            ProjectEntryType type = ( ProjectEntryType )_reader.ReadByte();
            if( type != ProjectEntryType.Map )
                throw new System.IO.InvalidDataException();
            ushort formatVersion = _reader.ReadUInt16();
            if( formatVersion > CurrentMapFormatVersion )
                throw new System.NotSupportedException();
            Map map = new Map( _uiId, false );
            // Version 2 is the oldest layout accepted. Only version 3 carries an extra ushort
            // after the tile set id, which is skipped here.
            if( formatVersion < 2 )
                throw new System.NotSupportedException();
            else
            {
                map.TileSetId = _reader.ReadUInt16();
                if( formatVersion == 3 )
                {
                    //Read expected color format. Unused anymore
                    _reader.ReadUInt16();
                }
            }
            // Chunk data is read only when bytes remain after the header. A failure there is
            // logged, and the map is returned with whatever the chunks hold at that point.
            if( _reader.BaseStream.Position < _reader.BaseStream.Length )
            {
                try
                {
                    map.Chunks.Deserialize( _reader );
                }
                catch
                {
                    Console.WriteLine( "Failed to deserialize map data" );
                }
            }
            return map;
        }
        
        public override void UpdateAssetReferences( Dictionary<ushort, ushort> _aEntryMapping )
        {
            if( !_aEntryMapping.TryGetValue( TileSetId, out TileSetId ) )
                TileSetId = ProjectEntry.InvalidEntryId;
        }

        /// <summary>
        /// Reads chunk data from a separate file into the existing Chunks object; the asset record
        /// itself is untouched.
        /// </summary>
        public void LoadChunksFromFile( string _strFilepath )
        {
            using( var readerStream = File.OpenRead( _strFilepath ) )
            using( BinaryReader reader = new BinaryReader( readerStream ) )
            {
                Chunks.Deserialize( reader );
            }
        }

        public void SaveChunksToFile( string _strFilepath )
        {
            using( var writeStream = File.OpenWrite( _strFilepath ) )
            using( BinaryWriter writer = new BinaryWriter( writeStream ) )
            {
                // Both flushes run before the using blocks dispose the writer and the stream.
                Chunks.Serialize( writer );
                writer.Flush();
                writeStream.Flush();
            }
        }

        void CreateDefaultChunk()
        {
            // Places block type 0 with orientation value 0 at InitialBlockPosition inside the
            // chunk keyed (0, 0, 0).
            MapChunk chunk = new MapChunk( true );
            chunk.SetBlockAt( InitialBlockPosition, 0, 0 );
            Chunks[ new IntVector3( 0 ) ] = chunk;
        }

        public void SetBlockAt( IntVector3 _blockLocation, byte _uiBlockType, BlockOrientation _orientation )
        {
            // Math.Floor on a float quotient rounds negative coordinates down. For example, x = -1
            // lands in chunk -1 at local x = -1 + ChunkSize.X, rather than at a negative local
            // index.
            IntVector3 chunkLocation = new IntVector3(
                ( int )Math.Floor( ( float )_blockLocation.X / MapChunk.ChunkWidth ),
                ( int )Math.Floor( ( float )_blockLocation.Y / MapChunk.ChunkHeight ),
                ( int )Math.Floor( ( float )_blockLocation.Z / MapChunk.ChunkDepth ) );
            IntVector3 localBlockLocation = _blockLocation - chunkLocation * MapChunk.ChunkSize;
            MapChunk chunk;
            // Writing into an absent chunk creates and stores that chunk first, so any write can
            // grow the map.
            if( !Chunks.TryGetValue( chunkLocation, out chunk ) )
            {
                chunk = new MapChunk( true );
                Chunks[ chunkLocation ] = chunk;
            }
            chunk.SetBlockAt( localBlockLocation, _uiBlockType, _orientation );
        }

        public void SetBlockCuboidAt(IntVector3 _blockStartLocation, IntVector3 _blockEndLocation, byte _uiBlockType, BlockOrientation _orientation)
        {
            // Corners are sorted per axis, so the two corners can be given in either order; both
            // ends are inclusive.
            IntVector3 startLocation = new IntVector3(
                Math.Min(_blockStartLocation.X, _blockEndLocation.X),
                Math.Min(_blockStartLocation.Y, _blockEndLocation.Y),
                Math.Min(_blockStartLocation.Z, _blockEndLocation.Z));
            IntVector3 endLocation = new IntVector3(
                Math.Max(_blockStartLocation.X, _blockEndLocation.X),
                Math.Max(_blockStartLocation.Y, _blockEndLocation.Y),
                Math.Max(_blockStartLocation.Z, _blockEndLocation.Z));

            IntVector3? currentChunkLocation = null;
            MapChunk chunk = null;
            // The innermost loop runs along X.
            for (var z = startLocation.Z; z <= endLocation.Z; z++)
            {
                for (var y = startLocation.Y; y <= endLocation.Y; y++)
                {
                    for (var x = startLocation.X; x <= endLocation.X; x++)
                    {
                        IntVector3 chunkLocation = new IntVector3(
                            (int)Math.Floor((float)x / MapChunk.ChunkWidth),
                            (int)Math.Floor((float)y / MapChunk.ChunkHeight),
                            (int)Math.Floor((float)z / MapChunk.ChunkDepth));
                        // The chunk is looked up again only when the chunk coordinate differs from
                        // the previous block's, so runs of blocks inside one chunk reuse the
                        // cached reference.
                        if (!currentChunkLocation.HasValue || chunkLocation != currentChunkLocation.Value)
                        {
                            currentChunkLocation = chunkLocation;
                            if (!Chunks.TryGetValue(chunkLocation, out chunk))
                            {
                                chunk = new MapChunk(true);
                                Chunks[chunkLocation] = chunk;
                            }
                        }
                        // Local coordinates are each world coordinate minus the chunk's origin,
                        // the same subtraction SetBlockAt does with vectors.
                        chunk.SetBlockAt(x - chunkLocation.X * MapChunk.ChunkSize.X, y - chunkLocation.Y * MapChunk.ChunkSize.Y, z - chunkLocation.Z * MapChunk.ChunkSize.Z, _uiBlockType, _orientation);
                    }
                }
            }
        }

        public byte GetBlockIDAt( IntVector3 _blockLocation )
        {
            IntVector3 chunkLocation = new IntVector3(
                ( int )Math.Floor( ( float )_blockLocation.X / MapChunk.ChunkWidth ),
                ( int )Math.Floor( ( float )_blockLocation.Y / MapChunk.ChunkHeight ),
                ( int )Math.Floor( ( float )_blockLocation.Z / MapChunk.ChunkDepth ) );
            IntVector3 localBlockLocation = _blockLocation - chunkLocation * MapChunk.ChunkSize;
            MapChunk chunk;
            // A read from an absent chunk returns 0xFF and does not create the chunk.
            if( !Chunks.TryGetValue( chunkLocation, out chunk ) )
            {
                return 0xFF;
            }
            return chunk.GetBlockIDAt( localBlockLocation );
        }

        public BlockOrientation GetBlockOrientationAt( IntVector3 _blockLocation )
        {
            IntVector3 chunkLocation = new IntVector3(
                ( int )Math.Floor( ( float )_blockLocation.X / MapChunk.ChunkWidth ),
                ( int )Math.Floor( ( float )_blockLocation.Y / MapChunk.ChunkHeight ),
                ( int )Math.Floor( ( float )_blockLocation.Z / MapChunk.ChunkDepth ) );
            IntVector3 localBlockLocation = _blockLocation - chunkLocation * MapChunk.ChunkSize;
            MapChunk chunk;
            // As with block ids, an absent chunk yields the fixed value North without creating
            // anything.
            if( !Chunks.TryGetValue( chunkLocation, out chunk ) )
            {
                return BlockOrientation.North;
            }
            return chunk.GetBlockOrientationAt( localBlockLocation );
        }
    }
}
