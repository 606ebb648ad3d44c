/*
 * Keeps one scene object's text-drawing settings and moves them along three paths: the binary
 * project stream, single-field network messages and asset id remapping. Serialize writes the
 * component id and a type byte before the four fields. The static Deserialize reads only the four
 * fields and ignores its format version argument, so a reader of a Serialize stream must take
 * those two leading values first.
 */
using System.Collections.Generic;
using System.IO;
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData.Components
{
    /// <summary>
    /// Scene object part that shows a text in a font asset, referenced by entry id, with an
    /// alignment and an opacity.
    /// </summary>
    public class TextRenderer : Component
    {
        public enum MessageType
        {
            SetFontId,
            SetText,
            SetAlignment,
            SetOpacity,
        }

        /// <summary>
        /// Reads the fields in the order Serialize writes them after its two leading values;
        /// changing one order without the other misreads saved data.
        /// </summary>
        public new static Component Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            TextRenderer renderer = new TextRenderer();
            renderer.FontId = _reader.ReadUInt16();
            renderer.Text = _reader.ReadString();
            renderer.Alignment = (TextAlignment)_reader.ReadByte();
            renderer.Opacity = _reader.ReadSingle();
            return renderer;
        }

        public ushort FontId = ProjectEntry.InvalidEntryId;
        public string Text = string.Empty;
        public TextAlignment Alignment = TextAlignment.Center;
        public float Opacity = 1.0f;

        public TextRenderer()
        {
        }

        public override Component Clone()
        {
            TextRenderer cpy = new TextRenderer();
            cpy.FontId = FontId;
            cpy.Text = Text;
            cpy.Alignment = Alignment;
            cpy.Opacity = Opacity;
            return cpy;
        }

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write(ComponentId);
            _writer.Write((byte)GameObjectComponentType.TextRenderer);
            _writer.Write(FontId);
            _writer.Write(Text);
            _writer.Write((byte)Alignment);
            _writer.Write(Opacity);
        }

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
            // A font id missing from the mapping becomes InvalidEntryId; with the mapping {3: 10},
            // FontId 3 becomes 10 and FontId 5 becomes InvalidEntryId.
            if (!_aEntryMapping.TryGetValue(FontId, out FontId))
                FontId = ProjectEntry.InvalidEntryId;
        }

        public override void ApplyMessage(NetBuffer _msg)
        {
            MessageType msgType;
            try
            {
                // Any byte casts to the enum without error, so only a failed read reaches this
                // catch.
                msgType = (MessageType)_msg.ReadByte();
            }
            catch
            {
                throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.InvalidMessageType);
            }

            try
            {
                switch (msgType)
                {
                    case MessageType.SetFontId:
                        FontId = _msg.ReadUInt16();
                        return;
                    case MessageType.SetText:
                        Text = _msg.ReadString();
                        return;
                    case MessageType.SetAlignment:
                        Alignment = (TextAlignment)_msg.ReadByte();
                        return;
                    case MessageType.SetOpacity:
                        Opacity = _msg.ReadSingle();
                        return;
                }
            }
            catch
            {
                // Each field is assigned only after its read succeeds, so a truncated payload
                // leaves the component unchanged.
                throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.ReadError);
            }
            // Reached only for a type byte that matches no case, such as 4.
            throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.InvalidMessageType);
        }
    }
}
