// Stand-in for Lidgren.Network's NetBuffer (the networking library is not served here):
// a byte buffer with the typed writes and reads the callers use, little-endian, strings as
// a 32-bit byte count followed by UTF-8. A read past the end throws NetException, as the
// library's reads do.
using System;
using System.Text;

namespace Lidgren.Network
{
    public class NetException : Exception
    {
        public NetException(string _message) : base(_message) { }
    }

    public class NetBuffer
    {
        protected byte[] m_data = new byte[16];
        protected int m_length;
        protected int m_readPosition;

        public int LengthBytes { get { return m_length; } }

        internal byte[] GetBytes()
        {
            byte[] bytes = new byte[m_length];
            Buffer.BlockCopy(m_data, 0, bytes, 0, m_length);
            return bytes;
        }

        internal void SetData(byte[] _data, int _length)
        {
            m_data = _data;
            m_length = _length;
            m_readPosition = 0;
        }

        void Append(byte[] _bytes)
        {
            if (m_length + _bytes.Length > m_data.Length)
                Array.Resize(ref m_data, Math.Max(m_data.Length * 2, m_length + _bytes.Length));
            Buffer.BlockCopy(_bytes, 0, m_data, m_length, _bytes.Length);
            m_length += _bytes.Length;
        }

        byte[] Take(int _count)
        {
            if (m_readPosition + _count > m_length)
                throw new NetException("Trying to read past the end of the buffer");
            byte[] bytes = new byte[_count];
            Buffer.BlockCopy(m_data, m_readPosition, bytes, 0, _count);
            m_readPosition += _count;
            return bytes;
        }

        static byte[] LE(byte[] _bytes)
        {
            if (!BitConverter.IsLittleEndian) Array.Reverse(_bytes);
            return _bytes;
        }

        public void Write(byte _value) { Append(new[] { _value }); }
        /// <summary>
        /// Lidgren's NetBuffer packs a bool into a single bit; this stub spends a whole byte on it.
        /// </summary>
        public void Write(bool _value) { Write(_value ? (byte)1 : (byte)0); }
        public void Write(ushort _value) { Append(LE(BitConverter.GetBytes(_value))); }
        public void Write(int _value) { Append(LE(BitConverter.GetBytes(_value))); }
        public void Write(uint _value) { Append(LE(BitConverter.GetBytes(_value))); }
        public void Write(float _value) { Append(LE(BitConverter.GetBytes(_value))); }
        public void Write(double _value) { Append(LE(BitConverter.GetBytes(_value))); }

        public void Write(string _value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(_value ?? string.Empty);
            // Lidgren writes a string's byte count as a variable-length 7-bit encoded integer, so
            // the string layout here differs from the library's.
            Write(bytes.Length);
            Append(bytes);
        }

        public byte ReadByte() { return Take(1)[0]; }
        public bool ReadBoolean() { return ReadByte() != 0; }
        public ushort ReadUInt16() { return BitConverter.ToUInt16(LE(Take(2)), 0); }
        public int ReadInt32() { return BitConverter.ToInt32(LE(Take(4)), 0); }
        public uint ReadUInt32() { return BitConverter.ToUInt32(LE(Take(4)), 0); }
        public float ReadSingle() { return BitConverter.ToSingle(LE(Take(4)), 0); }
        public float ReadFloat() { return ReadSingle(); }
        public double ReadDouble() { return BitConverter.ToDouble(LE(Take(8)), 0); }

        public string ReadString()
        {
            int count = ReadInt32();
            return Encoding.UTF8.GetString(Take(count));
        }
    }
}
