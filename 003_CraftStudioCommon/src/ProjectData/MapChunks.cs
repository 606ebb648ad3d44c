/*
 * Holds every chunk of a map keyed by chunk location and writes them as one block: a chunk format
 * version, a count, then each key followed by its chunk's data. Deserialize reads the version once
 * and passes it to every chunk.
 */
using System.Collections.Generic;
using System.IO;
using CraftStudioCommon.Serialization;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
    public class MapChunks : Dictionary<IntVector3, MapChunk>
    {
        public const ushort CurrentChunkFormatVersion = 2;

        public MapChunks()
        {
        }
        
        public void Serialize(BinaryWriter _writer)
        {
            _writer.Write(CurrentChunkFormatVersion);

            _writer.Write((uint)Count);
            foreach (KeyValuePair<IntVector3, MapChunk> entry in this)
            {
                _writer.Write(entry.Key);
                entry.Value.Serialize(_writer);
            }
        }

        public void Deserialize(BinaryReader _reader)
        {
            // Existing entries are cleared first. A location that repeats in the input replaces
            // the earlier chunk through the indexer instead of throwing.
            Clear();
            ushort uiFormatVersion = _reader.ReadUInt16();
            uint uiCount = _reader.ReadUInt32();
            for (uint i = 0; i < uiCount; i++)
            {
                IntVector3 location = _reader.ReadIntVector3();
                this[location] = MapChunk.Deserialize(_reader, uiFormatVersion);
            }
        }
    }
}
