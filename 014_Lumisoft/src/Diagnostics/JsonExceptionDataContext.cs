/*
 * Source-generated System.Text.Json metadata for serializing ExceptionData, exposed through one
 * shared context that writes indented JSON with relaxed character escaping.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lumisoft.Diagnostics;

[JsonSerializable(typeof(ExceptionData))]
internal sealed partial class JsonExceptionDataContext : JsonSerializerContext
{
	/// <summary>
	/// Built once when the type is first used, then reused for every serialization.
	/// </summary>
	public static JsonExceptionDataContext Instance { get; } = GetInstance();

	private static JsonExceptionDataContext GetInstance()
	{
		return new JsonExceptionDataContext(new JsonSerializerOptions
		{
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			WriteIndented = true
		});
	}
}
