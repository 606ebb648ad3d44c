/*
 * Holds the values plugged into script node holes and writes them out as Lua text or as binary.
 * Each hole either points at another node by NodeId or, while NodeId stays at UInt32.MaxValue,
 * carries its own literal RawValue in a subclass. Lua output emits that literal, or otherwise asks
 * the referenced node in the Script to write itself. Binary output always writes NodeId first and
 * then the subclass's raw value, so a reader must read them in that same order.
 */
using System;
using System.Globalization;
using U8 = System.Byte;
using U16 = System.UInt16;

namespace CraftStudioCommon.ProjectData
{
    public class ScriptNodeHolePluggable
    {
        /// <summary>
        /// UInt32.MaxValue is the "no node plugged" marker that every subclass checks before using
        /// RawValue.
        /// </summary>
        public UInt32 NodeId = UInt32.MaxValue;

        public ScriptNodeHolePluggable() { }

        /// <summary>
        /// Always looks NodeId up in _script.NodesById and passes 0 plus the API version to that
        /// node; the subclasses call this only when NodeId is not the marker.
        /// </summary>
        public virtual string SerializeToLua(Script _script, U16 _uiScriptAPIVersion)
        {
            return _script.NodesById[NodeId].SerializeToLua(_script, 0, _uiScriptAPIVersion);
        }

        /// <summary>
        /// The dynamic cast binds Write at run time to the overload matching the argument's type,
        /// so NodeId is written as a UInt32.
        /// </summary>
        public virtual void Serialize(object _writer)
        {
            ((dynamic)_writer).Write(NodeId);
        }

        /// <summary>
        /// Copies only the literal value: the new hole keeps the default NodeId marker, whatever
        /// this hole's NodeId is.
        /// </summary>
        public virtual ScriptNodeHolePluggable DuplicateRawValue()
        {
            return new ScriptNodeHolePluggable();
        }
    }

    public class ScriptNodeHoleMapBlockOrientation : ScriptNodeHolePluggable
    {
        public BlockOrientation RawValue;

        public ScriptNodeHoleMapBlockOrientation() { }

        /// <summary>
        /// Emits the enum member's name after the Lua "BlockOrientation." prefix.
        /// </summary>
        public override string SerializeToLua(Script _script, U16 _uiScriptAPIVersion)
        {
            if (NodeId == UInt32.MaxValue)
                return "BlockOrientation." + RawValue.ToString();
            else
                return base.SerializeToLua(_script, _uiScriptAPIVersion);
        }

        public override void Serialize(object _writer)
        {
            ((dynamic)_writer).Write(NodeId);
            ((dynamic)_writer).Write((U8)RawValue);
        }

        public override ScriptNodeHolePluggable DuplicateRawValue()
        {
            var tCopy = new ScriptNodeHoleMapBlockOrientation();
            tCopy.RawValue = RawValue;
            return tCopy;
        }
    }

    public class ScriptNodeHoleCameraProjectionMode : ScriptNodeHolePluggable
    {
        public string RawValue;

        public ScriptNodeHoleCameraProjectionMode() { }

        public override string SerializeToLua(Script _script, U16 _uiScriptAPIVersion)
        {
            // A null RawValue makes ToString throw a NullReferenceException here.
            if (NodeId == UInt32.MaxValue)
                return "ProjectionMode." + RawValue.ToString();
            else
                return base.SerializeToLua(_script, _uiScriptAPIVersion);
        }

        public override void Serialize(object _writer)
        {
            ((dynamic)_writer).Write(NodeId);
            ((dynamic)_writer).Write(RawValue);
        }

        public override ScriptNodeHolePluggable DuplicateRawValue()
        {
            var tCopy = new ScriptNodeHoleCameraProjectionMode();
            // Both holes share the same string instance, which is harmless because strings are
            // immutable.
            tCopy.RawValue = RawValue;
            return tCopy;
        }
    }

    public class ScriptNodeHoleBoolean : ScriptNodeHolePluggable
    {
        public Boolean RawValue = false;

        public ScriptNodeHoleBoolean() { }

        public override string SerializeToLua(Script _script, U16 _uiScriptAPIVersion)
        {
            if (NodeId == UInt32.MaxValue)
            {
                // Emits Lua boolean literals rather than C#'s "True"/"False" from
                // Boolean.ToString.
                return RawValue ? "true" : "false";
            }
            else
                return base.SerializeToLua(_script, _uiScriptAPIVersion);
        }

        public override void Serialize(object _writer)
        {
            ((dynamic)_writer).Write(NodeId);
            ((dynamic)_writer).Write(RawValue ? (U8)1 : (U8)0);
        }

        public override ScriptNodeHolePluggable DuplicateRawValue()
        {
            var tCopy = new ScriptNodeHoleBoolean();
            tCopy.RawValue = RawValue;
            return tCopy;
        }
    }

    public class ScriptNodeHoleNumber : ScriptNodeHolePluggable
    {
        public Double RawValue = 0;

        public ScriptNodeHoleNumber() { }

        public override string SerializeToLua(Script _script, U16 _uiScriptAPIVersion)
        {
            if (NodeId == UInt32.MaxValue)
                return RawValue.ToString(CultureInfo.InvariantCulture.NumberFormat);
            else
                return base.SerializeToLua(_script, _uiScriptAPIVersion);
        }

        public override void Serialize(object _writer)
        {
            ((dynamic)_writer).Write(NodeId);
            ((dynamic)_writer).Write(RawValue);
        }

        public override ScriptNodeHolePluggable DuplicateRawValue()
        {
            var tCopy = new ScriptNodeHoleNumber();
            tCopy.RawValue = RawValue;
            return tCopy;
        }
    }

    public class ScriptNodeHoleQuaternion : ScriptNodeHolePluggable
    {
        public Microsoft.Xna.Framework.Quaternion RawValue;

        public ScriptNodeHoleQuaternion() { }

        public override string SerializeToLua(Script _script, U16 _uiScriptAPIVersion)
        {
            // The identity quaternion (0,0,0,1) becomes "Quaternion:New(0,0,0,1)", with the
            // components in X, Y, Z, W order.
            if (NodeId == UInt32.MaxValue)
                return "Quaternion:New(" +
                    RawValue.X.ToString(CultureInfo.InvariantCulture.NumberFormat) + "," +
                    RawValue.Y.ToString(CultureInfo.InvariantCulture.NumberFormat) + "," +
                    RawValue.Z.ToString(CultureInfo.InvariantCulture.NumberFormat) + "," +
                    RawValue.W.ToString(CultureInfo.InvariantCulture.NumberFormat) + ")";
            else
                return base.SerializeToLua(_script, _uiScriptAPIVersion);
        }

        public override void Serialize(object _writer)
        {
            ((dynamic)_writer).Write(NodeId);
            ((dynamic)_writer).Write(RawValue.X);
            ((dynamic)_writer).Write(RawValue.Y);
            ((dynamic)_writer).Write(RawValue.Z);
            ((dynamic)_writer).Write(RawValue.W);
        }

        public override ScriptNodeHolePluggable DuplicateRawValue()
        {
            var tCopy = new ScriptNodeHoleQuaternion();
            // Quaternion is a struct, so this assignment copies all four components.
            tCopy.RawValue = RawValue;
            return tCopy;
        }
    }
}
