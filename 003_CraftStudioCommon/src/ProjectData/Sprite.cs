/*
 * Sprite asset with no payload. Its serialized form is only the entry-type byte, and Deserialize
 * checks that byte, throwing InvalidDataException on a mismatch, before creating a Sprite with the
 * given id.
 */
using CraftStudioCommon.Serialization;
using System.Collections.Generic;
using System.IO;

namespace CraftStudioCommon.ProjectData
{
    public class Sprite : Asset
    {
        public Sprite(ushort _uiId)
            : base(_uiId)
        {
        }

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write((byte)ProjectEntryType.Sprite);
        }

        public static Sprite Deserialize(ushort _uiId, BinaryReader _reader)
        {
            ProjectEntryType entryType = (ProjectEntryType)_reader.ReadByte();
            if (entryType != ProjectEntryType.Sprite)
            {
                throw new InvalidDataException();
            }

            return new Sprite(_uiId);
        }

        /// <summary>
        /// The mapping is ignored because a Sprite holds no fields of its own that could refer to
        /// other assets.
        /// </summary>
        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
        }
    }
}
