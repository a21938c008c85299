/*
 * Compares two JSON values for exact equality. The kinds must match, strings compare ordinally,
 * and other values compare by raw text.
 */
using System;
using System.Text.Json;

namespace MailClient.AI.Prompting;
internal static class JsonElementValueComparer
{
    public static bool AreEqual(JsonElement left, JsonElement right)
        => left.ValueKind == right.ValueKind
            && (left.ValueKind switch
            {
                JsonValueKind.String => string.Equals(left.GetString(), right.GetString(), StringComparison.Ordinal),
                JsonValueKind.Number => left.GetRawText() == right.GetRawText(),
                JsonValueKind.True or JsonValueKind.False or JsonValueKind.Null => true,
                _ => left.GetRawText() == right.GetRawText()
            });
}
