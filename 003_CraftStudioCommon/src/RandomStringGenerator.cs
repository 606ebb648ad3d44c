/*
 * Builds a random string of the requested length: each character takes four bytes from a
 * cryptographic generator, reduced modulo 62 to an index of AvailableCharacters.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CraftStudioCommon
{
  public static partial class RandomStringGenerator
  {
    private static RandomNumberGenerator s_random = new RNGCryptoServiceProvider();

    public static string GenerateString(int _iLength)
    {
      StringBuilder builder = new StringBuilder(_iLength);
      byte[] buffer = new byte[4];

      for (int i = 0; i < _iLength; ++i)
      {
        s_random.GetBytes(buffer);
        builder.Append(AvailableCharacters[(int)(BitConverter.ToUInt32(buffer, 0) % 62)]);
      }

      return builder.ToString();
    }
  }
}
