/*
 * Stores a rigid body's settings: body type, mass, collider shape and sizes, the referenced model,
 * map and tile set ids, a trigger flag, per-axis freeze flags and character controller values.
 * These travel through a fixed binary layout, a field-by-field clone, id remapping and
 * single-field network messages. Serialize and Deserialize must list the fields in the same order,
 * because the record has no tags and Deserialize does not branch on the format version.
 * ApplyMessage reads a leading type byte and then the payload for that one field.
 */
using System.Collections.Generic;
using System.IO;
using CraftStudioCommon.Serialization;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Lidgren.Network.Xna;

namespace CraftStudioCommon.ProjectData.Components
{
    public class Physics : Component
    {
        public enum RigidBodyType
        {
            Dynamic,
            Static,
            Kinematic,
            CharacterController
        }

        public enum Axis
        {
            X,
            Y,
            Z
        }

        public enum PhysicsColliderType
        {
            Box,
            Sphere,
            Capsule,
            Model,
            Map,
        }

        public enum MessageType
        {
            SetBodyType,
            SetMass,
            SetColliderType,
            SetPrimitiveShape,
            SetBoxSize,
            SetSphereRadius,
            SetCapsuleRadius,
            SetCapsuleHeight,
            SetModelId,
            SetMapId,
            SetTileSetId,
            SetIsTrigger,
            SetFreezePosition,
            SetFreezeRotation,
        }

        public RigidBodyType BodyType = RigidBodyType.Dynamic;
        public PhysicsColliderType ColliderType = PhysicsColliderType.Box;
        public bool IsTrigger = false;
        public float Mass = 1.0f;
        public Vector3 BoxSize = Vector3.One;
        public float SphereRadius = 1.0f;
        public float CapsuleRadius = 1.0f;
        public float CapsuleHeight = 1.0f;
        public ushort ModelId = ProjectEntry.InvalidEntryId;
        public ushort MapId = ProjectEntry.InvalidEntryId;
        public ushort TileSetId = ProjectEntry.InvalidEntryId;
        /// <summary>
        /// Indexed by (int)Axis, so element 0 is X, 1 is Y and 2 is Z. The length of 3 bounds the
        /// index that a freeze message may carry.
        /// </summary>
        public bool[] FreezePosition = new bool[3];
        public bool[] FreezeRotation = new bool[3];
        public float CharacterControllerStepHeight = 0.5f;
        public float CharacterControllerMaxSlope = 45.0f;

        /// <summary>
        /// Reads from the body type onward, in the same order Serialize writes after its component
        /// id and type byte. The format version argument is not consulted, so every record must
        /// contain all fields.
        /// </summary>
        public new static Component Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            Physics c = new Physics();
            // The byte is cast without a range check, so a value such as 7 is stored even though
            // no RigidBodyType member has it.
            c.BodyType = (RigidBodyType)_reader.ReadByte();
            c.Mass = _reader.ReadSingle();
            c.ColliderType = (PhysicsColliderType)_reader.ReadByte();
            // After the box size come the sphere radius, capsule radius and capsule height floats,
            // then the model, map and tile set ids, in that order.
            c.BoxSize = _reader.ReadVector3();
            c.SphereRadius = _reader.ReadSingle();
            c.CapsuleRadius = _reader.ReadSingle();
            c.CapsuleHeight = _reader.ReadSingle();
            c.ModelId = _reader.ReadUInt16();
            c.MapId = _reader.ReadUInt16();
            c.TileSetId = _reader.ReadUInt16();
            // Any non-zero byte reads as true, which matches the 0x01 or 0x00 that Serialize
            // writes.
            c.IsTrigger = _reader.ReadByte() != 0x00;
            c.FreezePosition[(int)Axis.X] = _reader.ReadByte() != 0x00;
            c.FreezePosition[(int)Axis.Y] = _reader.ReadByte() != 0x00;
            c.FreezePosition[(int)Axis.Z] = _reader.ReadByte() != 0x00;
            c.FreezeRotation[(int)Axis.X] = _reader.ReadByte() != 0x00;
            c.FreezeRotation[(int)Axis.Y] = _reader.ReadByte() != 0x00;
            c.FreezeRotation[(int)Axis.Z] = _reader.ReadByte() != 0x00;
            c.CharacterControllerStepHeight = _reader.ReadSingle();
            c.CharacterControllerMaxSlope = _reader.ReadSingle();
            return c;
        }

        /// <summary>
        /// Leaves every field at its initializer: a dynamic, non-trigger box of unit size and mass
        /// 1, with no referenced entries and no axis frozen.
        /// </summary>
        public Physics()
        {
        }

        public override Component Clone()
        {
            Physics cpy = new Physics();
            cpy.BodyType = BodyType;
            cpy.Mass = Mass;
            cpy.ColliderType = ColliderType;
            cpy.BoxSize = BoxSize;
            cpy.SphereRadius = SphereRadius;
            cpy.CapsuleRadius = CapsuleRadius;
            cpy.CapsuleHeight = CapsuleHeight;
            cpy.ModelId = ModelId;
            cpy.MapId = MapId;
            cpy.TileSetId = TileSetId;
            cpy.IsTrigger = IsTrigger;
            // The new instance allocates its own freeze arrays, so copying element by element
            // keeps the clone from sharing them with this one.
            cpy.FreezePosition[(int)Axis.X] = FreezePosition[(int)Axis.X];
            cpy.FreezePosition[(int)Axis.Y] = FreezePosition[(int)Axis.Y];
            cpy.FreezePosition[(int)Axis.Z] = FreezePosition[(int)Axis.Z];
            cpy.FreezeRotation[(int)Axis.X] = FreezeRotation[(int)Axis.X];
            cpy.FreezeRotation[(int)Axis.Y] = FreezeRotation[(int)Axis.Y];
            cpy.FreezeRotation[(int)Axis.Z] = FreezeRotation[(int)Axis.Z];
            cpy.CharacterControllerStepHeight = CharacterControllerStepHeight;
            cpy.CharacterControllerMaxSlope = CharacterControllerMaxSlope;
            return cpy;
        }

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write(ComponentId);
            _writer.Write((byte)GameObjectComponentType.Physics);
            _writer.Write((byte)BodyType);
            _writer.Write(Mass);
            _writer.Write((byte)ColliderType);
            _writer.Write(BoxSize);
            _writer.Write(SphereRadius);
            _writer.Write(CapsuleRadius);
            _writer.Write(CapsuleHeight);
            _writer.Write(ModelId);
            _writer.Write(MapId);
            _writer.Write(TileSetId);
            // Booleans go out as one byte each, 0x01 or 0x00. The order is trigger, position
            // X/Y/Z, then rotation X/Y/Z, and Deserialize reads them back in that order.
            _writer.Write((byte)(IsTrigger ? 0x01 : 0x00));
            _writer.Write((byte)(FreezePosition[(int)Axis.X] ? 0x01 : 0x00));
            _writer.Write((byte)(FreezePosition[(int)Axis.Y] ? 0x01 : 0x00));
            _writer.Write((byte)(FreezePosition[(int)Axis.Z] ? 0x01 : 0x00));
            _writer.Write((byte)(FreezeRotation[(int)Axis.X] ? 0x01 : 0x00));
            _writer.Write((byte)(FreezeRotation[(int)Axis.Y] ? 0x01 : 0x00));
            _writer.Write((byte)(FreezeRotation[(int)Axis.Z] ? 0x01 : 0x00));
            _writer.Write(CharacterControllerStepHeight);
            _writer.Write(CharacterControllerMaxSlope);
        }

        /// <summary>
        /// Model, map and tile set ids are remapped; one missing from the mapping becomes
        /// InvalidEntryId (for the tile set: use the map's).
        /// </summary>
        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
            // A missed lookup leaves 0 in the field through the out parameter, so each lookup is
            // followed by an explicit reset to InvalidEntryId.
            if (!_aEntryMapping.TryGetValue(ModelId, out ModelId))
                ModelId = ProjectEntry.InvalidEntryId;

            if (!_aEntryMapping.TryGetValue(MapId, out MapId))
                MapId = ProjectEntry.InvalidEntryId;

            // The tile set id is looked up by its own value, independent of whether the map id was
            // found.
            if (!_aEntryMapping.TryGetValue(TileSetId, out TileSetId))
                TileSetId = ProjectEntry.InvalidEntryId;
        }

        public override void ApplyMessage(NetBuffer _msg)
        {
            MessageType msgType;
            try
            {
                // An unreadable first byte maps to InvalidMessageType. A byte beyond the enum
                // still casts and falls to the default case.
                msgType = (MessageType)_msg.ReadByte();
            }
            catch
            {
                throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.InvalidMessageType);
            }

            // Shared by the two freeze cases, each of which reads an axis index before the flag.
            int iFreezeIndex;
            switch (msgType)
            {
                case MessageType.SetBodyType:
                    try
                    {
                        // Any byte value is accepted and stored as the body type, as in
                        // Deserialize.
                        BodyType = (RigidBodyType)_msg.ReadByte();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.ReadError);
                    }
                    break;

                case MessageType.SetMass:
                    try
                    {
                        Mass = _msg.ReadSingle();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.ReadError);
                    }
                    break;

                case MessageType.SetColliderType:
                    try
                    {
                        ColliderType = (PhysicsColliderType)_msg.ReadByte();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.ReadError);
                    }
                    break;

                case MessageType.SetBoxSize:
                    try
                    {
                        BoxSize = _msg.ReadVector3();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.ReadError);
                    }
                    break;

                case MessageType.SetSphereRadius:
                    try
                    {
                        SphereRadius = _msg.ReadFloat();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.ReadError);
                    }
                    break;

                case MessageType.SetCapsuleRadius:
                    try
                    {
                        CapsuleRadius = _msg.ReadFloat();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.ReadError);
                    }
                    break;

                case MessageType.SetCapsuleHeight:
                    try
                    {
                        CapsuleHeight = _msg.ReadFloat();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.ReadError);
                    }
                    break;

                case MessageType.SetModelId:
                    try
                    {
                        // Only the id is replaced here; no remapping or validity check happens.
                        ModelId = _msg.ReadUInt16();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.ReadError);
                    }
                    break;

                case MessageType.SetMapId:
                    try
                    {
                        MapId = _msg.ReadUInt16();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.ReadError);
                    }
                    break;

                case MessageType.SetIsTrigger:
                    try
                    {
                        IsTrigger = _msg.ReadByte() != 0x00;
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.ReadError);
                    }
                    break;

                case MessageType.SetFreezePosition:
                    try
                    {
                        // The payload is an axis index byte followed by a flag byte. For example,
                        // bytes 2 and 1 set FreezePosition[2], the Z axis, to true. An index of 3
                        // or more throws IndexOutOfRangeException before any assignment, and the
                        // bare catch turns that into ReadError.
                        iFreezeIndex = _msg.ReadByte();
                        FreezePosition[iFreezeIndex] = _msg.ReadByte() != 0x00;
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.ReadError);
                    }
                    break;

                case MessageType.SetFreezeRotation:
                    try
                    {
                        // Uses the same two-byte payload as the position case, applied to the
                        // rotation flags. For example, index 0 sets the X flag.
                        iFreezeIndex = _msg.ReadByte();
                        FreezeRotation[iFreezeIndex] = _msg.ReadByte() != 0x00;
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.ReadError);
                    }
                    break;

                // Every message type without a case above, and every byte past the last enum
                // member, ends here.
                default:
                    throw new GameObjectComponentInvalidMessageException(GameObjectComponentInvalidMessageException.InvalidMessageType);
            }
        }
    }
}
