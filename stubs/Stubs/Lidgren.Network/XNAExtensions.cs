// Stand-in for Lidgren.Network.Xna's XNAExtensions (the networking library is not served here):
// the XNA vector reads on a NetBuffer, X, Y[, Z] as 32-bit floats.
using Microsoft.Xna.Framework;

namespace Lidgren.Network.Xna
{
    public static class XNAExtensions
    {
        public static Vector2 ReadVector2(this NetBuffer _buffer)
        {
            return new Vector2(_buffer.ReadSingle(), _buffer.ReadSingle());
        }

        public static Vector3 ReadVector3(this NetBuffer _buffer)
        {
            return new Vector3(_buffer.ReadSingle(), _buffer.ReadSingle(), _buffer.ReadSingle());
        }
    }
}
