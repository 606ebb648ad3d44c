/*
 * Holds a game object's position, scale and orientation quaternion, and writes them as a fixed
 * record. Reading converts older records that stored rotation as three angles.
 */
using System.Collections.Generic;
using System.IO;
using CraftStudioCommon.Serialization;
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData.Components
{
    public class Transform : Component
    {
        public Vector3 Position;
        public Vector3 Scale;
        public Quaternion Orientation;

        public new static Component Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            Transform t = new Transform();
            t.Position = _reader.ReadVector3();
            t.Scale = _reader.ReadVector3();
            // From version 8 the orientation is a stored quaternion; earlier records hold a
            // Vector3 of angles instead.
            if (_uiFormatVersion >= 8)
            {
                t.Orientation = _reader.ReadQuaternion();
            }
            else
            {
                var rot = _reader.ReadVector3();

                // Combines rotation matrices in the order X, Y, Z before turning the product into
                // a quaternion. Changing that order changes the result for records that rotate
                // about more than one axis.
                var matrix = MonoHelpers.MatrixMultiply(
                    MonoHelpers.MatrixMultiply(MonoHelpers.MatrixCreateRotationX(rot.X), MonoHelpers.MatrixCreateRotationY(rot.Y)),
                    MonoHelpers.MatrixCreateRotationZ(rot.Z));
                t.Orientation = MonoHelpers.QuaternionCreateFromRotationMatrix(matrix);
            }
            return t;
        }


        /// <summary>
        /// Starts at the identity: unit scale and the quaternion (0, 0, 0, 1), with Position left
        /// at zero.
        /// </summary>
        public Transform()
        {
            Scale.X = Scale.Y = Scale.Z = 1.0f;
            Orientation.X = Orientation.Y = Orientation.Z = 0.0f;
            Orientation.W = 1.0f;
        }

        public override Component Clone()
        {
            Transform cpy = new Transform();
            cpy.Position = Position;
            cpy.Scale = Scale;
            cpy.Orientation = Orientation;
            return cpy;
        }

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write(ComponentId);
            _writer.Write((byte)GameObjectComponentType.Transform);
            _writer.Write(Position);
            _writer.Write(Scale);
            _writer.Write(Orientation);
        }

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
        }

        /// <summary>
        /// Ignores its message without reading from the buffer.
        /// </summary>
        public override void ApplyMessage(NetBuffer _msg)
        {
        }
    }
}
