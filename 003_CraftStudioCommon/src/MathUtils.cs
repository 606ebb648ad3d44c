using Microsoft.Xna.Framework;

namespace CraftStudioCommon
{
	public static class MathUtils
	{
        /**
         * Computes the ceiling power of two of the integer provided
         */
        public static int CeilPowerOfTwo(int v)
        {
            // Decrementing first keeps exact powers of two from being doubled.
            --v;

            // The shifts copy the top set bit into every lower bit, e.g. 4 (100) becomes 7 (111),
            // and the increment then gives 8.
            v |= v >> 1;
            v |= v >> 2;
            v |= v >> 4;
            v |= v >> 8;
            v |= v >> 16;

            ++v;

            return v;
        }
    }
}
