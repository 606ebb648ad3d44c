/*
 * Holds one input binding, either an axis or a button, fed by the keyboard, a mouse button, a
 * joystick button or a joystick axis, along with its dead-zone, sensitivity, gravity and snap
 * tuning. Serialize and Deserialize move it through any dynamic reader or writer offering
 * BinaryReader/BinaryWriter-style methods, using a fixed field order that both must share.
 * Deserialize builds the object from the id and name first, then assigns every remaining field
 * from the stream.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace CraftStudioCommon
{
    public class GameControl
    {
        public enum ControlType
        {
            Axis,
            Button
        }

        public enum ControlSource
        {
            Keyboard,
            MouseButton,
            JoystickButton,
            JoystickAxis
        }

        /// <summary>
        /// Mouse button indices, as stored in PositiveButtonIndex for a MouseButton source.
        /// </summary>
        public enum MouseButtonsEnum
        {
            Left,
            Middle,
            Right
        }

        public const ushort CurrentFormatVersion = 1;
        public const int MaxNameLength = 50;
        public string Name;

        public ControlType Type;
        public ControlSource Source;

        public Keys PositiveKey;
        public Keys NegativeKey;

        public byte PositiveButtonIndex;
        public byte NegativeButtonIndex;

        public byte JoystickIndex;
        public byte JoystickAxisIndex;

        public float JoystickAxisDeadZone = 0.001f;

        public float AxisSensitivity = 1000.0f;
        public float AxisGravity = 1000.0f;
        public bool AxisSnap = true;

        /// <summary>
        /// Set only through the constructor, so the id cannot change after creation.
        /// </summary>
        private ushort m_uiId;

        public ushort Id
        {
            get
            {
                return m_uiId;
            }
        }

        public GameControl(ushort _uiId, string _strName)
        {
            SetId(_uiId);
            Name = _strName;
        }

        private void SetId(ushort _uiId)
        {
            m_uiId = _uiId;
        }

        /// <summary>
        /// Reads a ushort id, a string name, eight bytes, three singles and a snap byte, in exactly
        /// the order Serialize writes them; the shown code reads this layout whatever
        /// _uiFormatVersion holds.
        /// </summary>
        public static GameControl Deserialize(dynamic _reader, ushort _uiFormatVersion)
        {
            ushort uiId = _reader.ReadUInt16();
            string strName = _reader.ReadString();
            var gameControl = new GameControl(uiId, strName);
            gameControl.Type = (ControlType)_reader.ReadByte();
            gameControl.Source = (ControlSource)_reader.ReadByte();
            // Each key takes one byte in the stream, matching the (byte) casts in Serialize.
            gameControl.PositiveKey = (Keys)_reader.ReadByte();
            gameControl.NegativeKey = (Keys)_reader.ReadByte();
            gameControl.PositiveButtonIndex = _reader.ReadByte();
            gameControl.NegativeButtonIndex = _reader.ReadByte();
            gameControl.JoystickIndex = _reader.ReadByte();
            gameControl.JoystickAxisIndex = _reader.ReadByte();
            gameControl.JoystickAxisDeadZone = _reader.ReadSingle();
            gameControl.AxisSensitivity = _reader.ReadSingle();
            gameControl.AxisGravity = _reader.ReadSingle();
            // Any nonzero byte reads as true, though Serialize only writes 1 or 0.
            gameControl.AxisSnap = _reader.ReadByte() != 0;

            return gameControl;
        }

        public void Serialize(dynamic _writer)
        {
            // Field order and widths here must stay in step with Deserialize, or every later field
            // is read from the wrong offset.
            _writer.Write(Id);
            _writer.Write(Name);
            _writer.Write((byte)Type);
            _writer.Write((byte)Source);
            _writer.Write((byte)PositiveKey);
            _writer.Write((byte)NegativeKey);
            _writer.Write(PositiveButtonIndex);
            _writer.Write(NegativeButtonIndex);
            _writer.Write(JoystickIndex);
            _writer.Write(JoystickAxisIndex);
            _writer.Write(JoystickAxisDeadZone);
            _writer.Write(AxisSensitivity);
            _writer.Write(AxisGravity);
            _writer.Write((byte)(AxisSnap ? 1 : 0));
        }
    }
}
