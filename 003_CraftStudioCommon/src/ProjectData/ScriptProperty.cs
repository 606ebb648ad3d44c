/*
 * Describes a script property by id, name and type, along with a default value.
 * ScriptPropertyValue has a separate slot for each kind of value (number, boolean and string)
 * instead of one tagged value, and Clone copies all three.
 */
using CraftStudioCommon.Serialization;
using System;

namespace CraftStudioCommon.ProjectData
{
    public class ScriptProperty
    {
        public enum ScriptPropertyType : byte
        {
            Boolean = 0,
            Number = 1,
            String = 2,
        }

        public ushort Id;
        public string PropertyName;
        public ScriptPropertyType PropertyType;
        private ScriptPropertyValue m_defaultValue;

        public ScriptPropertyValue DefaultValue
        {
            get { return m_defaultValue; }
            private set { m_defaultValue = value; }
        }

        public ScriptProperty(ushort _uiId, string _strName)
        {
            Id = _uiId;
            PropertyName = _strName;
            // Each property gets its own default value object. The private setter stops the
            // reference from being replaced from outside, but the object's fields can still be
            // written.
            DefaultValue = new ScriptPropertyValue();
        }
    }

    public class ScriptPropertyValue
    {
        public double NumberValue;
        public bool BooleanValue;
        public string StringValue = string.Empty;

        public ScriptPropertyValue Clone()
        {
            ScriptPropertyValue clonedValue = new ScriptPropertyValue();

            // Strings are immutable, so sharing the reference still leaves the clone independent.
            clonedValue.StringValue = StringValue;
            clonedValue.BooleanValue = BooleanValue;
            clonedValue.NumberValue = NumberValue;

            return clonedValue;
        }
    }
}
