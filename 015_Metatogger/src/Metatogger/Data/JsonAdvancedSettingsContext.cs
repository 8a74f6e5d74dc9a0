#nullable disable annotations
#nullable disable warnings

using System.Text.Json.Serialization;

namespace Metatogger.Data
{
    [JsonSerializable(typeof(global::Metatogger.Data.AdvancedSettings))]
    [JsonSourceGenerationOptions(WriteIndented = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
    internal sealed partial class JsonAdvancedSettingsContext : JsonSerializerContext
    {
    }
}
