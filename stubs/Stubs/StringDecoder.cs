// Stand-in for the StringDecoder the code calls to unhide its own strings: it decodes nothing and
// returns the number's digits, a key nothing uses.
using System.Globalization;

public static class StringDecoder
{
    public static string Decode(int _number)
    {
        return _number.ToString(CultureInfo.InvariantCulture);
    }
}
