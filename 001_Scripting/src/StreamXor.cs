/// <summary>
/// Changes the sender bytes in place and returns the same array, using seed bytes 0 to 2.
/// </summary>
static class StreamXor
{
    public static byte[] ApplyXorMask(byte[] seed, byte[] sender)
    {
        var sum = (byte)(seed[1]);

        int senderLength = sender.Length;
        byte magic = (byte)((senderLength + 11) ^ (sum + 7));

        uint number = (uint)((seed[0] + (seed[2] << 8)) + (magic << 3));

        ushort word = 0;

        // Each byte is XORed with seed[1], the previous input byte plus 3, and a keystream byte. A
        // new 16-bit word comes from a linear congruential step on every even index; even indices
        // use its low byte and odd indices its high byte.
        for (int i = 0; i < senderLength; i++)
        {
            if ((i & 1) == 0)
            {
                number = number * 214013 + 2531011;
                word = (ushort)(number >> 16);
            }
            byte lowbyte = (byte)word;
            word >>= 8;
            byte temp = sender[i];
            sender[i] = (byte)(temp ^ sum ^ (magic + 3) ^ lowbyte);
            magic = temp;
        }

        return sender;
    }
}
