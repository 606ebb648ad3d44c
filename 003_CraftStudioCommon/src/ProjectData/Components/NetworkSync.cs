using System.Collections.Generic;
using System.IO;
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData.Components
{
    /// <summary>
    /// Marks a scene object as taking part in network messages; it holds no data.
    /// </summary>
    public class NetworkSync : Component
    {
        public new static Component Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            return new NetworkSync();
        }

        public override Component Clone()
        {
            return new NetworkSync();
        }

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write(ComponentId);
            _writer.Write((byte)GameObjectComponentType.NetworkSync);
        }

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
        }

        /// <summary>
        /// There is nothing to edit; any message is ignored.
        /// </summary>
        public override void ApplyMessage(NetBuffer _msg)
        {
        }
    }
}
