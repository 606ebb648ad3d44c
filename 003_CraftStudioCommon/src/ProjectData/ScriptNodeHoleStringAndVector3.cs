/*
 * Two pluggable script-node holes that hold a literal value, a string or a Vector3. When NodeId
 * equals uint.MaxValue, SerializeToLua writes that literal as Lua source; for any other id it
 * defers to the base class. Serialize writes NodeId followed by the value, and DuplicateRawValue
 * copies only the value into a new hole.
 */
using CraftStudioCommon.Serialization;
using Microsoft.Xna.Framework;
using System.Globalization;

namespace CraftStudioCommon.ProjectData
{
    public class ScriptNodeHoleString: ScriptNodeHolePluggable
    {
        public string RawValue = string.Empty;

        public ScriptNodeHoleString()
        {
        }

        public override string SerializeToLua(Script _script, ushort _uiScriptAPIVersion)
        {
            // uint.MaxValue marks the literal case; every other id goes through the base
            // serialization.
            if (this.NodeId == uint.MaxValue)
            {
                return RawValue.ToLuaString();
            }

            return base.SerializeToLua(_script, _uiScriptAPIVersion);
        }

        public override void Serialize(dynamic _writer)
        {
            _writer.Write(this.NodeId);
            // NodeId comes first and the value second, so whatever reads this data back must take
            // the fields in that order.
            _writer.Write(this.RawValue);
        }

        public override ScriptNodeHolePluggable DuplicateRawValue()
        {
            // Only RawValue is carried over, and NodeId keeps the new instance's initial value.
            return new ScriptNodeHoleString
            {
                RawValue = RawValue,
            };
        }
    }

    public class ScriptNodeHoleVector3 : ScriptNodeHolePluggable
    {
        public Vector3 RawValue;

        public ScriptNodeHoleVector3()
        {
        }

        public override string SerializeToLua(Script _script, ushort _uiScriptAPIVersion)
        {
            if (this.NodeId == uint.MaxValue)
            {
                // The invariant culture keeps a dot as the decimal separator, so (1.5, 0, -2)
                // becomes Vector3:New(1.5, 0, -2) even under a locale that writes 1,5.
                return "Vector3:New(" + RawValue.X.ToString(CultureInfo.InvariantCulture) + ", " + RawValue.Y.ToString(CultureInfo.InvariantCulture) + ", " + RawValue.Z.ToString(CultureInfo.InvariantCulture) + ")";
            }

            return base.SerializeToLua(_script, _uiScriptAPIVersion);
        }

        public override void Serialize(dynamic _writer)
        {
            _writer.Write(this.NodeId);
            // The three components are written in X, Y, Z order after NodeId.
            _writer.Write(this.RawValue.X);
            _writer.Write(this.RawValue.Y);
            _writer.Write(this.RawValue.Z);
        }

        public override ScriptNodeHolePluggable DuplicateRawValue()
        {
            return new ScriptNodeHoleVector3
            {
                RawValue = RawValue,
            };
        }
    }
}
