/*
 * Serializes BugReport through source-generated metadata, using two shared contexts, compact and
 * indented, each built once with the same relaxed escaping.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lumisoft.Diagnostics;

[JsonSerializable(typeof(BugReport))]
internal sealed partial class JsonBugReportContext : JsonSerializerContext
{
	public static JsonBugReportContext Instance { get; } = GetInstance(false);

	public static JsonBugReportContext InstanceIndented { get; } = GetInstance(true);

	private static JsonBugReportContext GetInstance(bool writeIndented)
	{
		// Each context gets its own options object.
		return new JsonBugReportContext(new JsonSerializerOptions
		{
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			WriteIndented = writeIndented
		});
	}
}
