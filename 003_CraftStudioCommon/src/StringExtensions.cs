/*
 * Quotes a string as a Lua literal, escaping backslashes first, then double quotes.
 */
using System;

namespace CraftStudioCommon
{
    public static class StringExtensions
    {
        public static string ToLuaString(this string _strValue)
        {
            return "\"" + _strValue.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
