/*
 * Pairs a Write extension with a Read extension for each XNA math type and for IntVector3, on
 * BinaryWriter and BinaryReader. Quaternion and IntVector3 also get a pair on Lidgren's NetBuffer.
 * Each pair puts components in one fixed order, and the reader must take them back in exactly that
 * order because nothing marks which value is which. Floats and ints take 4 bytes each, so a
 * Vector3 occupies 12 bytes and a Quaternion 16.
 */
using System.Runtime.CompilerServices;
using System.IO;
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.Serialization
{
	public static class XNAExtensions
	{
		public static void Write(this BinaryWriter _writer, Vector2 _vector)
		{
			_writer.Write(_vector.X);
			_writer.Write(_vector.Y);
		}

        /// <summary>
        /// Reading past the end of the stream makes BinaryReader throw EndOfStreamException, so a
        /// truncated record fails rather than yielding a partial vector.
        /// </summary>
        public static Vector2 ReadVector2(this BinaryReader _reader)
        {
            // Declared without new; C# accepts the return only because every field is assigned
            // below.
            Vector2 vector;

            vector.X = _reader.ReadSingle();
            vector.Y = _reader.ReadSingle();

            return vector;
        }

		public static void Write(this BinaryWriter _writer, Vector3 _vector)
		{
			_writer.Write(_vector.X);
			_writer.Write(_vector.Y);
			_writer.Write(_vector.Z);
		}

        public static Vector3 ReadVector3(this BinaryReader _reader)
        {
            Vector3 vector;

            vector.X = _reader.ReadSingle();
            vector.Y = _reader.ReadSingle();
            vector.Z = _reader.ReadSingle();

            return vector;
        }

		/// <summary>
		/// W is written first, then X, Y and Z. Both ReadQuaternion overloads read the same order,
		/// so changing it on one side alone scrambles the components.
		/// </summary>
		public static void Write(this BinaryWriter _writer, Quaternion _quat)
		{
			_writer.Write(_quat.W);
			_writer.Write(_quat.X);
			_writer.Write(_quat.Y);
			_writer.Write(_quat.Z);
		}

        public static Quaternion ReadQuaternion(this BinaryReader _reader)
        {
            Quaternion quat;

            quat.W = _reader.ReadSingle();
            quat.X = _reader.ReadSingle();
            quat.Y = _reader.ReadSingle();
            quat.Z = _reader.ReadSingle();

            return quat;
        }

		/// <summary>
		/// NetBuffer form of the same W, X, Y, Z layout, so quaternions keep one component order on
		/// the network and in BinaryWriter streams.
		/// </summary>
		public static void Write(this NetBuffer _writer, Quaternion _quat)
		{
			_writer.Write(_quat.W);
			_writer.Write(_quat.X);
			_writer.Write(_quat.Y);
			_writer.Write(_quat.Z);
		}

        public static Quaternion ReadQuaternion(this NetBuffer _reader)
        {
            Quaternion quat;

            quat.W = _reader.ReadSingle();
            quat.X = _reader.ReadSingle();
            quat.Y = _reader.ReadSingle();
            quat.Z = _reader.ReadSingle();

            return quat;
        }

		/// <summary>
		/// Vector4 also leads with W, as the quaternion does, and ReadVector4 mirrors that order.
		/// </summary>
		public static void Write(this BinaryWriter _writer, Vector4 _vec)
		{
			_writer.Write(_vec.W);
			_writer.Write(_vec.X);
			_writer.Write(_vec.Y);
			_writer.Write(_vec.Z);
		}

        public static Vector4 ReadVector4(this BinaryReader _reader)
        {
            Vector4 vec;

            vec.W = _reader.ReadSingle();
            vec.X = _reader.ReadSingle();
            vec.Y = _reader.ReadSingle();
            vec.Z = _reader.ReadSingle();

            return vec;
        }

		/// <summary>
		/// Point components are ints, so this writes two 4-byte values, 8 bytes in all.
		/// </summary>
		public static void Write(this BinaryWriter _writer, Point _point)
		{
			_writer.Write(_point.X);
			_writer.Write(_point.Y);
		}

        public static Point ReadPoint(this BinaryReader _reader)
        {
            Point point;

            point.X = _reader.ReadInt32();
            point.Y = _reader.ReadInt32();

            return point;
        }

        public static void Write(this BinaryWriter _writer, IntVector3 _intVector)
        {
            _writer.Write(_intVector.X);
            _writer.Write(_intVector.Y);
            _writer.Write(_intVector.Z);
        }

        public static IntVector3 ReadIntVector3(this BinaryReader _reader)
        {
            // C# evaluates arguments left to right, so the three ReadInt32 calls consume the
            // stream in order as the first, second and third constructor arguments.
            return new IntVector3(_reader.ReadInt32(), _reader.ReadInt32(), _reader.ReadInt32());
        }

        /// <summary>
        /// Same three-int, 12-byte layout as the BinaryWriter overload, written into a NetBuffer.
        /// </summary>
        public static void Write(this NetBuffer _writer, IntVector3 _intVector)
        {
            _writer.Write(_intVector.X);
            _writer.Write(_intVector.Y);
            _writer.Write(_intVector.Z);
        }

        public static IntVector3 ReadIntVector3(this NetBuffer _reader)
        {
            return new IntVector3(_reader.ReadInt32(), _reader.ReadInt32(), _reader.ReadInt32());
        }
	}
}
