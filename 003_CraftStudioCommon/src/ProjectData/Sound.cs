/*
 * Sound asset that holds opaque audio bytes. Serialize writes an entry-type byte, a 32-bit length
 * and then the bytes. Deserialize reads the same layout back and returns null if the type byte is
 * not Sound. ReplaceRawData is the only public way to change the bytes.
 */
using CraftStudioCommon.Serialization;
using System;
using System.Collections.Generic;
using System.IO;

namespace CraftStudioCommon.ProjectData
{
    public class Sound : Asset
    {
        private byte[] m_rawData;

        public Sound(ushort _uiId, bool _bNew)
            : base(_uiId)
        {
        }

        public byte[] RawData
        {
            get { return m_rawData; }
            private set { m_rawData = value; }
        }

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write((byte)ProjectEntryType.Sound);
            if (RawData != null)
            {
                _writer.Write((UInt32)RawData.Length);
                _writer.Write(RawData);
            }
            else
            {
                // Null data is written as length zero.
                _writer.Write((UInt32)0);
            }
        }

        public static Sound Deserialize(ushort _uiId, BinaryReader _reader)
        {
            ProjectEntryType entryType = (ProjectEntryType)_reader.ReadByte();
            if (entryType != ProjectEntryType.Sound)
            {
                // A wrong type byte returns null here instead of throwing, and that byte has
                // already been consumed from the reader.
                return null;
            }

            Sound sound = new Sound(_uiId, false);
            UInt32 ulRawDataLength = _reader.ReadUInt32();
            // With length zero, RawData stays null, so an empty array that was saved comes back as
            // null.
            if (ulRawDataLength > 0)
            {
                sound.RawData = _reader.ReadBytes((Int32)ulRawDataLength);
            }

            return sound;
        }

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
        }

        public void ReplaceRawData(byte[] _rawData)
        {
            RawData = _rawData;
        }
    }
}
