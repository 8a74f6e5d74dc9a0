/*
 * Builds a snapshot of the running process when an exception is reported. The snapshot holds the
 * local time, the entry assembly's name and version, a new reference id per report, and an id
 * shared by every report from the same process. It also captures stack traces of the live managed
 * threads, taken by attaching to a snapshot of this process, and the loaded non-dynamic
 * assemblies. The exception, environment data and an optional screenshot are added too. The second
 * constructor rebuilds a report from JSON, and FromJson rejects JSON that leaves any required
 * member unset.
 */
using Microsoft.Diagnostics.Runtime;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lumisoft.Diagnostics;

public class BugReport
{
	public DateTimeOffset DateTimeOffset { get; }
	public string SoftwareName { get; }
	public string SoftwareVersion { get; }
	public Guid ReferenceId { get; }
	public Guid InstallId { get; }
	public ExceptionData ExceptionData { get; }
	public EnvironmentData EnvironmentData { get; }
	public List<ThreadData> Threads { get; }
	public List<ModuleData> Modules { get; }
	public byte[]? Screenshot { get; private set; }

	public BugReport(string softwareName, Exception exception, bool isUnhandled = false, byte[]? screenshot = null)
	{
		DateTimeOffset = DateTimeOffset.Now;

		// GetEntryAssembly can return null, so the executing assembly supplies the version and the
		// fallback name.
		AssemblyName assemblyName = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
		// A null softwareName falls back to the assembly name; if both are null the constructor
		// throws.
		SoftwareName = softwareName ?? assemblyName.Name ?? throw new InvalidOperationException();
		SoftwareVersion = assemblyName.Version?.ToString() ?? throw new InvalidOperationException();
		ReferenceId = Guid.NewGuid();
		InstallId = _installId;
		// The threads are captured here, so their stacks show the moment the report is built.
		Threads = CaptureAllStackTrace();
		Modules = [.. AppDomain.CurrentDomain.GetAssemblies()
			.Where(a => !a.IsDynamic)
			.Select(a => new ModuleData(a))];
		Screenshot = screenshot;

		ExceptionData = new ExceptionData(exception, isUnhandled);
		EnvironmentData = new EnvironmentData();
	}

	[JsonConstructor]
	public BugReport(DateTimeOffset dateTimeOffset, string softwareName, string softwareVersion, Guid referenceId,
				     Guid installId, ExceptionData exceptionData, EnvironmentData environmentData,
				     List<ThreadData> threads, List<ModuleData> modules, byte[]? screenshot)
	{
		DateTimeOffset = dateTimeOffset;
		SoftwareName = softwareName;
		SoftwareVersion = softwareVersion;
		ReferenceId = referenceId;
		InstallId = installId;
		ExceptionData = exceptionData;
		EnvironmentData = environmentData;
		Threads = threads;
		Modules = modules;
		Screenshot = screenshot;
	}

	/// <summary>
	/// This is set once per process, so every report from one run shares it, and a new run gets a
	/// new value.
	/// </summary>
	private static readonly Guid _installId = Guid.NewGuid();

	/// <summary>
	/// Attaches to a snapshot of its own process. Single() throws unless exactly one CLR is
	/// reported. Threads that are no longer alive are dropped.
	/// </summary>
	[SuppressMessage("Usage", "CA2000:Dispose objects before losing scope", Justification = "DataTarget is disposed properly")]
	private static List<ThreadData> CaptureAllStackTrace()
	{
		using DataTarget dataTarget = DataTarget.CreateSnapshotAndAttach(Environment.ProcessId);
		using ClrRuntime runtime = dataTarget.ClrVersions.Single().CreateRuntime();

		return [.. runtime.Threads
			.Where(thread => thread.IsAlive)
			.Select(thread => new ThreadData(thread))];
	}

	public void RemoveScreenshot()
	{
		Screenshot = null;
	}

	public string AsJson()
	{
		return JsonSerializer.Serialize(this, JsonBugReportContext.Instance.BugReport);
	}

	public string AsIndentedJson()
	{
		return JsonSerializer.Serialize(this, JsonBugReportContext.InstanceIndented.BugReport);
	}

	public static BugReport FromJson(string json)
	{
		BugReport bugReport = JsonSerializer.Deserialize(json, JsonBugReportContext.Instance.BugReport)
			?? throw new JsonException("Expected deserialized object to be non-null.");

		// JSON that omits a property leaves it at its default, so a Guid.Empty id or an unset time
		// is rejected like a null. Screenshot is optional and is not checked.
		if (bugReport.DateTimeOffset == default ||
			bugReport.SoftwareName == null ||
			bugReport.SoftwareVersion == null ||
			bugReport.ReferenceId == default ||
			bugReport.InstallId == default ||
			bugReport.ExceptionData == null ||
			bugReport.EnvironmentData == null ||
			bugReport.Threads == null ||
			bugReport.Modules == null)
		{
			throw new JsonException("Expected deserialized object to have all properties non-null.");
		}

		return bugReport;
	}
}
