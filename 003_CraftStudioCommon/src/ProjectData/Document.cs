/*
 * Stores a text document's content and a state index. They are written as a type byte, format
 * version, index and string, and read back with checks on type and version.
 */
using System.Collections.Generic;
using System.IO;

namespace CraftStudioCommon.ProjectData
{
    public class Document : Asset
    {
        public const ushort CurrentFormatVersion = 1;

        public string Content;
        public int LatestStateIndex;

        public Document( ushort _uiId, bool _bNew )
            : base( _uiId )
        {
            if( _bNew )
            {
                // A new document starts as an empty pair of braces. One built for loading leaves
                // Content null until Deserialize sets it.
                Content = "{\n}";
            }
        }

        public override void Serialize( BinaryWriter _writer )
        {
            _writer.Write( ( byte )ProjectEntryType.Document );
            _writer.Write( CurrentFormatVersion );
            _writer.Write( LatestStateIndex );
            _writer.Write( Content );
        }

        public static Document Deserialize( ushort _uiId, BinaryReader _reader, bool _bKeepTransientState )
        {
            ProjectEntryType type = ( ProjectEntryType )_reader.ReadByte();
            if( type != ProjectEntryType.Document )
                throw new System.IO.InvalidDataException();
            ushort formatVersion = _reader.ReadUInt16();
            if( formatVersion > CurrentFormatVersion )
                throw new System.NotSupportedException();
            Document document = new Document( _uiId, false );
            // The index is always read so that the stream reaches the string. It is then reset to
            // 0 unless the caller keeps transient state.
            document.LatestStateIndex = _reader.ReadInt32();
            if( !_bKeepTransientState )
                document.LatestStateIndex = 0;
            document.Content = _reader.ReadString();
            return document;
        }

        public override void UpdateAssetReferences( Dictionary<ushort, ushort> _aEntryMapping )
        {
        }
    }
}
