/*
 * Holds a model reference and an opacity for a game object and carries them through three paths.
 * The first is a binary record whose fields depend on the format version, the second is id
 * remapping after entries are renumbered, and the third is network messages that change one field
 * at a time. Clone copies both fields into a fresh instance.
 */
using System.Collections.Generic;
using System.IO;
using CraftStudioCommon.Serialization;
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData.Components
{
    public class ModelRenderer : Component
    {
        public enum MessageType
        {
            SetModelId,
            SetRevisionId,
            SetOpacity,
        }

        public new static Component Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            ModelRenderer renderer = new ModelRenderer();
            // Records older than version 4 carry no model fields, so ModelId stays InvalidEntryId.
            // From version 4, a second ushort follows the model id and is read only to move past
            // it.
            if (_uiFormatVersion >= 4)
            {
                renderer.ModelId = _reader.ReadUInt16();
                _reader.ReadUInt16(); //deserialize revision id
            }
            // Opacity exists from version 10 on; older records keep the default of 1.0.
            if (_uiFormatVersion >= 10)
            {
                renderer.Opacity = _reader.ReadSingle();
            }
            return renderer;
        }

        public ushort ModelId = ProjectEntry.InvalidEntryId;
        public float Opacity = 1.0f;

        public ModelRenderer()
        {
        }

        public override Component Clone()
        {
            ModelRenderer cpy = new ModelRenderer();
            cpy.ModelId = ModelId;
            cpy.Opacity = Opacity;
            return cpy;
        }

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write(ComponentId);
            _writer.Write((byte)GameObjectComponentType.ModelRenderer);
            _writer.Write(ModelId);
            // Fills the ushort slot that Deserialize reads and discards after the model id, which
            // keeps the version 4 layout intact.
            _writer.Write(ProjectEntry.InvalidEntryId);
            _writer.Write(Opacity);
        }

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
            // On a miss, TryGetValue has already written 0 into ModelId through the out parameter,
            // so the next line is needed to store InvalidEntryId instead.
            if (!_aEntryMapping.TryGetValue(ModelId, out ModelId))
                ModelId = ProjectEntry.InvalidEntryId;
        }

        public override void ApplyMessage(NetBuffer _msg)
        {
            MessageType msgType;
            try
            {
                // Casting a byte to the enum never fails, so unknown values reach the default
                // case. This catch only covers a buffer with no byte left.
                msgType = (MessageType)_msg.ReadByte();
            }
            catch
            {
                throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.InvalidMessageType);
            }

            switch (msgType)
            {
                case MessageType.SetModelId:
                    try
                    {
                        ModelId = _msg.ReadUInt16();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.ReadError);
                    }
                    break;

                case MessageType.SetOpacity:
                    try
                    {
                        Opacity = _msg.ReadSingle();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.ReadError);
                    }
                    break;

                default:
                    throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.InvalidMessageType);
            }
        }
    }
}
