/*
 * Links a game object to a script entry by id and keeps per-property values for that script in a
 * dictionary keyed by a ushort property id. Each value holds a boolean, a number and a string. The
 * binary record writes all three fields for every entry. Network messages add, remove or update
 * one entry, and changing the script id empties the dictionary. Clone copies each value through
 * the value's own Clone method.
 */
using System.Collections.Generic;
using System.IO;
using CraftStudioCommon.Serialization;
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData.Components
{
    public class ScriptedBehavior : Component
    {
        public enum MessageType
        {
            SetScriptId,
            SetRevisionId,
            AddScriptPropertyReference,
            RemoveScriptPropertyReference,
            SetScriptPropertyReferenceValue,
        }

        public new static Component Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            ScriptedBehavior sb = new ScriptedBehavior();
            // Before version 5 no script fields exist. From version 5, a second ushort follows the
            // script id and is read only to move past it.
            if (_uiFormatVersion >= 5)
            {
                sb.ScriptId = _reader.ReadUInt16();
                _reader.ReadUInt16(); //deserialize revision Id
            }
            // From version 11, a ushort count precedes the entries, each written as key, bool,
            // double, string. A count of 0 leaves the dictionary empty.
            if( _uiFormatVersion >= 11 )
            {
                ushort uiPropertyValueCount = _reader.ReadUInt16();
                for(ushort i = 0; i < uiPropertyValueCount; ++i)
                {
                    ushort iKey = _reader.ReadUInt16();
                    bool bBooleanValue = _reader.ReadBoolean();
                    double dNumberValue = _reader.ReadDouble();
                    string strStringValue = _reader.ReadString();
                    // Add throws ArgumentException if a key repeats in the record, which stops the
                    // read.
                    sb.ScriptPropertyValuesById.Add( iKey, new ScriptPropertyValue() );
                    sb.ScriptPropertyValuesById[ iKey ].BooleanValue = bBooleanValue;
                    sb.ScriptPropertyValuesById[ iKey ].NumberValue = dNumberValue;
                    sb.ScriptPropertyValuesById[ iKey ].StringValue = strStringValue;
                }
            }
            return sb;
        }

        public ushort ScriptId = ProjectEntry.InvalidEntryId;
        private Dictionary< ushort, ScriptPropertyValue > m_dScriptPropertyValuesById;
        public Dictionary< ushort, ScriptPropertyValue > ScriptPropertyValuesById
        {
            get { return m_dScriptPropertyValuesById; }
            private set { m_dScriptPropertyValuesById = value; }
        }

        public ScriptedBehavior()
        {
            // Created here so that every instance, including those made by Deserialize and Clone,
            // starts with an empty, non-null dictionary.
            ScriptPropertyValuesById = new Dictionary<ushort, ScriptPropertyValue>();
        }

        public override Component Clone()
        {
            ScriptedBehavior cpy = new ScriptedBehavior();
            cpy.ScriptId = ScriptId;
            foreach( var kv in ScriptPropertyValuesById )
            {
                cpy.ScriptPropertyValuesById[ kv.Key ] = kv.Value.Clone();
            }
            return cpy;
        }

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write(ComponentId);
            _writer.Write((byte)GameObjectComponentType.ScriptedBehavior);
            _writer.Write(ScriptId);
            // A placeholder in the slot that Deserialize skips after the script id.
            _writer.Write(ProjectEntry.InvalidEntryId);
            // The count is cast to ushort to match the ReadUInt16 on the way back in. Each entry
            // carries all three values, whatever type the property has.
            _writer.Write((ushort)ScriptPropertyValuesById.Count);
            foreach( var kv in ScriptPropertyValuesById )
            {
                _writer.Write( kv.Key );
                _writer.Write( kv.Value.BooleanValue );
                _writer.Write( kv.Value.NumberValue );
                _writer.Write( kv.Value.StringValue );
            }
        }

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
            if (!_aEntryMapping.TryGetValue(ScriptId, out ScriptId))
                ScriptId = ProjectEntry.InvalidEntryId;
        }

        public override void ApplyMessage(NetBuffer _msg)
        {
            MessageType msgType;
            try
            {
                msgType = (MessageType)_msg.ReadByte();
            }
            catch
            {
                throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.InvalidMessageType);
            }

            ushort iPropRefId;
            ScriptProperty.ScriptPropertyType propType;
            ScriptPropertyValue propValue;
            switch (msgType)
            {
                case MessageType.SetScriptId:
                    try
                    {
                        // The id is read first, and the dictionary is cleared only if that read
                        // succeeds, so a short buffer leaves the old values in place.
                        ScriptId = _msg.ReadUInt16();
                        ScriptPropertyValuesById.Clear();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.ReadError);
                    }
                    break;

                case MessageType.AddScriptPropertyReference:
                    try
                    {
                        // The payload is a property id, a type byte, then a value whose encoding
                        // depends on the type.
                        iPropRefId = _msg.ReadUInt16();
                        propType = ( ScriptProperty.ScriptPropertyType )_msg.ReadByte();
                        propValue = new ScriptPropertyValue();
                        // The entry is stored before its value is read. If that read fails, the
                        // dictionary keeps a default-valued entry while the call throws ReadError.
                        // An existing entry with the same id is replaced.
                        ScriptPropertyValuesById[ iPropRefId ] = propValue;
                        // A type other than Boolean, Number or String reads no value and leaves
                        // the new entry at its defaults.
                        switch( propType )
                        {
                            case ScriptProperty.ScriptPropertyType.Boolean:
                                propValue.BooleanValue = _msg.ReadBoolean();
                                break;
                            case ScriptProperty.ScriptPropertyType.Number:
                                propValue.NumberValue = _msg.ReadDouble();
                                break;
                            case ScriptProperty.ScriptPropertyType.String:
                                propValue.StringValue = _msg.ReadString();
                                break;
                        }
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.ReadError);
                    }
                    break;

                case MessageType.RemoveScriptPropertyReference:
                    try
                    {
                        iPropRefId = _msg.ReadUInt16();
                        // Removing an id that is not present does nothing, since Dictionary.Remove
                        // just returns false.
                        ScriptPropertyValuesById.Remove( iPropRefId );
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.ReadError);
                    }
                    break;

                case MessageType.SetScriptPropertyReferenceValue:
                    try
                    {
                        iPropRefId = _msg.ReadUInt16();
                        propType = ( ScriptProperty.ScriptPropertyType )_msg.ReadByte();
                        // When the id is unknown, the value bytes are left unread and the message
                        // has no effect. Otherwise only the field for the given type changes, and
                        // the other two keep their values.
                        if( ScriptPropertyValuesById.TryGetValue( iPropRefId, out propValue ) )
                        {
                            switch( propType )
                            {
                                case ScriptProperty.ScriptPropertyType.Boolean:
                                    propValue.BooleanValue = _msg.ReadBoolean();
                                    break;
                                case ScriptProperty.ScriptPropertyType.Number:
                                    propValue.NumberValue = _msg.ReadDouble();
                                    break;
                                case ScriptProperty.ScriptPropertyType.String:
                                    propValue.StringValue = _msg.ReadString();
                                    break;
                            }
                        }
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.ReadError);
                    }
                    break;

                default:
                    // Message types with no case above, or bytes past the enum, throw
                    // InvalidMessageType.
                    throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.InvalidMessageType);
            }
        }
    }
}
