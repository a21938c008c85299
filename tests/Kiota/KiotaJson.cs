/*
 * Gives the Kiota tests a round trip through the Kiota JSON library. Parse turns a JSON string
 * into a model through a root parse node from JsonParseNodeFactory. Write serializes a model back
 * to text through JsonSerializationWriter. Same compares two JSON texts by structure, so a round
 * trip passes even when the writer puts members in another order: objects are matched by member
 * name, arrays position by position, and numbers by value.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.Kiota.Abstractions.Serialization;
using Microsoft.Kiota.Serialization.Json;

namespace MailClient.Tests.Kiota
{
    /// <summary>Parses and writes models with the Kiota JSON factories, as the request adapter does.</summary>
    internal static class KiotaJson
    {
        /// <summary>
        /// The factory decides which model type the root object becomes. The async root-node call
        /// is waited on with GetAwaiter().GetResult(), so a parse failure surfaces as its own
        /// exception rather than wrapped in an AggregateException.
        /// </summary>
        public static T Parse<T>(string json, ParsableFactory<T> factory) where T : IParsable
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                IParseNode node = new JsonParseNodeFactory().GetRootParseNodeAsync("application/json", stream).GetAwaiter().GetResult();
                return node.GetObjectValue(factory);
            }
        }

        public static string Write<T>(T model) where T : IParsable
        {
            using (JsonSerializationWriter writer = new JsonSerializationWriter())
            {
                // A null key writes the model as the root value instead of as a named member of an
                // enclosing object.
                writer.WriteObjectValue(null, model);
                using (StreamReader reader = new StreamReader(writer.GetSerializedContent()))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>True when both texts hold the same JSON, whatever the order of object members.</summary>
        public static bool Same(string expected, string actual)
        {
            using (JsonDocument a = JsonDocument.Parse(expected))
            using (JsonDocument b = JsonDocument.Parse(actual))
            {
                return Same(a.RootElement, b.RootElement);
            }
        }

        private static bool Same(JsonElement a, JsonElement b)
        {
            if (a.ValueKind != b.ValueKind)
            {
                return false;
            }
            switch (a.ValueKind)
            {
                case JsonValueKind.Object:
                    // Sorting both sides by name makes member order irrelevant: {"a":1,"b":2} and
                    // {"b":2,"a":1} both become a, b and are compared pair by pair.
                    var left = a.EnumerateObject().OrderBy(p => p.Name).ToList();
                    var right = b.EnumerateObject().OrderBy(p => p.Name).ToList();
                    // The count check is needed because Zip stops at the shorter list, so an extra
                    // member on either side would otherwise go unnoticed.
                    return left.Count == right.Count && left.Zip(right, (x, y) => x.Name == y.Name && Same(x.Value, y.Value)).All(s => s);
                case JsonValueKind.Array:
                    return a.GetArrayLength() == b.GetArrayLength() && a.EnumerateArray().Zip(b.EnumerateArray(), Same).All(s => s);
                case JsonValueKind.Number:
                    // Numbers compare by decimal value, so 10 and 10.0 are equal. GetDecimal
                    // throws for a number outside the decimal range, such as 1e300.
                    return a.GetDecimal() == b.GetDecimal();
                default:
                    // Strings, booleans and null reach this branch with matching kinds. For
                    // strings, ToString gives the unescaped text, so two differently escaped forms
                    // of one string compare equal.
                    return a.ToString() == b.ToString();
            }
        }
    }
}
