using System;
using System.IO;
using System.Collections.Generic;
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData.Components
{
    /// <summary>
    /// Component that makes a map renderered by the gameobject it is involved in.
    /// </summary>
    public class MapRenderer : Component
    {
        public enum MessageType
        {
            SetMapId = 0,
            SetRevisionId,
            SetOpacity,
        }

        /// <summary>
        /// MaxValue means no map is attached. UpdateAssetReferences also falls back to it.
        /// </summary>
        public UInt16 MapId = UInt16.MaxValue;
        public float Opacity = 1f;

        /// <summary>
        /// Clones the current component.
        /// </summary>
        /// <returns>The cloned component.</returns>
        public override Component Clone()
        {
            MapRenderer rendererClone = new MapRenderer();
            rendererClone.MapId = MapId;
            rendererClone.Opacity = Opacity;
            return rendererClone;
        }

        /// <summary>
        /// Serializes the component.
        /// </summary>
        /// <param name="_writer">BinaryWriter containing the serialized component state.</param>
        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write(ComponentId);
            _writer.Write((byte)GameObjectComponentType.MapRenderer);
            _writer.Write(MapId);
            // A fixed slot kept so the layout matches readers that expect a second UInt16.
            _writer.Write(UInt16.MaxValue);
            _writer.Write(Opacity);
        }

        /// <summary>
        /// Deserializes the component from serialized data.
        /// </summary>
        /// <param name="_reader">BinaryReader containing the serialized component state.</param>
        /// <param name="_uiFormatVersion">Project format version.</param>
        /// <returns>The deserialized component.</returns>
        public static Component Deserialize(BinaryReader _reader, UInt16 _uiFormatVersion)
        {
            MapRenderer component = new MapRenderer();
            component.MapId = _reader.ReadUInt16();
            // The second UInt16 is read and discarded to stay aligned with Serialize.
            _reader.ReadUInt16();

            // Opacity exists only from format 10. Older files keep 1.
            if (_uiFormatVersion >= 10)
            {
                component.Opacity = _reader.ReadSingle();
            }
            
            return component;
        }

        /// <summary>
        /// Updates asset references according to the _aEntryMapping map.
        /// </summary>
        /// <param name="_aEntryMapping">Asset map.</param>
        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
            // TryGetValue writes 0 into MapId on a miss, so the reset is needed to avoid pointing
            // at asset 0.
            if(!_aEntryMapping.TryGetValue(MapId, out MapId))
                MapId = UInt16.MaxValue;
        }

        /// <summary>
        /// Applies the server message.
        /// </summary>
        /// <param name="_msg">NetBuffer server message.</param>
        public override void ApplyMessage(NetBuffer _msg)
        {
            MessageType msgType;

            try
            {
                msgType = (MessageType) _msg.ReadByte();
            }
            catch
            {
                throw new GameObjectComponentInvalidMessageException("Bad message length");
            }

            // SetRevisionId has no case and ends in the invalid-type exception.
            switch(msgType)
            {
                case MessageType.SetMapId:
                    try
                    {
                        MapId = _msg.ReadUInt16();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid attached map in message");
                    }
                    break;

                case MessageType.SetOpacity:
                    try
                    {
                        Opacity = _msg.ReadSingle();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid opacity value in message");
                    }
                    break;

                default:
                    throw new GameObjectComponentInvalidMessageException("Invaid message type");
            }
        }
    }
}
