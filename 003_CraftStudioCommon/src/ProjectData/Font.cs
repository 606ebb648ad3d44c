/*
 * Converts a bitmap font asset to and from its binary form. Serialize writes a type byte, the
 * format version, the texture, the base cell size and the ranges. The static Deserialize reads
 * them back in that order and rejects another entry type or a newer version. It rebuilds each
 * range's info array from the range bounds, because the stream holds no per-range entry count.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// Bitmap font asset: a texture of equal glyph cells plus the character ranges they hold.
    /// </summary>
    public class Font : Asset
    {
        public const ushort CurrentFormatVersion = 1;

        public Texture Texture;
        public int BaseCharacterWidth;
        public int BaseCharacterHeight;
        public List<CharacterRange> CharacterRanges;

        public Font(ushort _uiId)
            : base(_uiId)
        {
            // Starts empty so Deserialize can add ranges to it, and a font with no ranges
            // serializes as a count of 0.
            CharacterRanges = new List<CharacterRange>();
        }

        /// <summary>
        /// Each range is written as its first and last character, then one start and end offset
        /// per character.
        /// </summary>
        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write((byte)ProjectEntryType.Font);
            _writer.Write(CurrentFormatVersion);
            // Texture must be set before this call, since the constructor leaves it null.
            Texture.Serialize(_writer);
            _writer.Write(BaseCharacterWidth);
            _writer.Write(BaseCharacterHeight);
            _writer.Write((ushort)CharacterRanges.Count);
            foreach (CharacterRange range in CharacterRanges)
            {
                _writer.Write(range.StartCharacter);
                _writer.Write(range.EndCharacter);
                // Writes as many entries as the array holds, yet Deserialize reads EndCharacter -
                // StartCharacter + 1 of them, so the array length must equal that count or every
                // later value is misread.
                foreach (CharacterInfo info in range.CharacterInfos)
                {
                    _writer.Write(info.StartOffset);
                    _writer.Write(info.EndOffset);
                }
            }
        }

        public static Font Deserialize(ushort _uiId, BinaryReader _reader)
        {
            ProjectEntryType entryType = (ProjectEntryType)_reader.ReadByte();
            if (entryType != ProjectEntryType.Font)
            {
                throw new InvalidDataException();
            }

            ushort uiFormatVersion = _reader.ReadUInt16();
            // Versions up to CurrentFormatVersion are read the same way; with it at 1, a stream
            // marked 2 throws NotSupportedException.
            if (uiFormatVersion > CurrentFormatVersion)
            {
                throw new NotSupportedException();
            }

            Font font = new Font(_uiId);
            font.Texture = Texture.Deserialize(_reader);
            font.BaseCharacterWidth = _reader.ReadInt32();
            font.BaseCharacterHeight = _reader.ReadInt32();
            ushort uiRangeCount = _reader.ReadUInt16();
            for (ushort i = 0; i < uiRangeCount; i++)
            {
                CharacterRange range = new CharacterRange();
                range.StartCharacter = _reader.ReadInt32();
                range.EndCharacter = _reader.ReadInt32();
                // For StartCharacter 32 and EndCharacter 126 this allocates 95 entries, one per
                // character.
                range.CharacterInfos = new CharacterInfo[range.EndCharacter - range.StartCharacter + 1];
                for (int j = 0; j < range.CharacterInfos.Length; j++)
                {
                    range.CharacterInfos[j] = new CharacterInfo();
                    range.CharacterInfos[j].StartOffset = _reader.ReadInt32();
                    range.CharacterInfos[j].EndOffset = _reader.ReadInt32();
                }
                font.CharacterRanges.Add(range);
            }

            return font;
        }

        /// <summary>
        /// A font refers to no other entries and its texture is stored inside it, so there is
        /// nothing to remap.
        /// </summary>
        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
        }
    }
}
