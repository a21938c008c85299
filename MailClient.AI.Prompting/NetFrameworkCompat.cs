// The .NET Core string.EnumerateRunes that the schema validator calls to count characters, which
// neither .NET Framework 4.8, Mono 6.8 nor the Polyfill package give (their Rune type is not public):
// here it yields the Unicode scalar values.
using System.Collections.Generic;

namespace MailClient.AI.Prompting;

internal static class NetFrameworkCompat
{
    /// <summary>
    /// The Unicode scalar values of the string; a lone surrogate yields U+FFFD, as on .NET.
    /// </summary>
    internal static IEnumerable<int> EnumerateRunes(this string value)
    {
        for (int i = 0; i < value.Length; i++)
        {
            if (char.IsSurrogatePair(value, i))
                yield return char.ConvertToUtf32(value[i], value[++i]);
            else
                yield return char.IsSurrogate(value[i]) ? 0xFFFD : value[i];
        }
    }
}
