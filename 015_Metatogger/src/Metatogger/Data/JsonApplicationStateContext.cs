/*
 * Supplies one source-generated System.Text.Json context for serializing and deserializing
 * ApplicationState, built once with shared options.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Encodings.Web;

namespace Metatogger.Data;

[JsonSerializable(typeof(ApplicationState))]
internal sealed partial class JsonApplicationStateContext : JsonSerializerContext
{
    public static JsonApplicationStateContext Instance { get; } = GetInstance();

    private static JsonApplicationStateContext GetInstance()
    {
        // NaN and Infinity are written and read as strings, non-ASCII text stays unescaped, and
        // properties holding default values are left out when writing.
        return new JsonApplicationStateContext(new JsonSerializerOptions
        {
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault
        });
    }
}
