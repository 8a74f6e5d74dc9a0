using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Metatogger.Data;

namespace Metatogger.Business;

/// <summary>
/// Exceptions go to the exception logger (trace, and a bug report for those it posts); usage metrics go to the trace.
/// Long metrics measure an operation from StartLongMetrics to LogLongMetrics.
/// </summary>
public sealed class Logger
{
	public static Logger Instance { get; } = new();

	private readonly ConcurrentDictionary<int, (MetricsType Type, string Details, Stopwatch Watch)> longMetrics = new();
	private readonly ConcurrentQueue<string> pendingMetrics = new();
	private int lastId;

	private Logger()
	{
	}

	public void LogException(Exception ex, bool isCritical = false)
	{
		ExceptionLogger.Instance.TraceException(ex, isCritical);
		ExceptionLogger.Instance.LogException(ex, isCritical);
	}

	public void LogExceptions(IEnumerable<Exception> exceptions)
	{
		foreach (Exception ex in exceptions)
			LogException(ex);
	}

	public void LogMetrics(MetricsType type, string details = null) => Write(type, details, null, null);

	public void LogMetrics(MetricsType type, IEnumerable<AudioFile> files, string details) => Write(type, details, files?.Count(), null);

	public int StartLongMetrics(MetricsType type, string details = null)
	{
		int id = Interlocked.Increment(ref lastId);
		longMetrics[id] = (type, details, Stopwatch.StartNew());
		return id;
	}

	public void LogLongMetrics(int id, IEnumerable<AudioFile> files) => EndLongMetrics(id, null, files?.Count());

	public void LogLongMetrics(int id, string details) => EndLongMetrics(id, details, null);

	/// <summary>
	/// Ends the oldest running measure of that type.
	/// </summary>
	public void LogLongMetrics(MetricsType type)
	{
		foreach (int id in longMetrics.Where(m => m.Value.Type == type).Select(m => m.Key).OrderBy(k => k).Take(1))
			EndLongMetrics(id, null, null);
	}

	/// <summary>
	/// Writes out the metrics kept so far.
	/// </summary>
	public void ProcessMetrics()
	{
		while (pendingMetrics.TryDequeue(out string line))
			Trace.WriteLine(line, "Metrics");
		Trace.Flush();
	}

	private void EndLongMetrics(int id, string details, int? count)
	{
		if (longMetrics.TryRemove(id, out var metric))
			Write(metric.Type, details ?? metric.Details, count, metric.Watch.Elapsed);
	}

	private void Write(MetricsType type, string details, int? count, TimeSpan? elapsed)
	{
		var line = $"{DateTimeOffset.Now:O} {type}";
		if (details != null)
			line += $" [{details}]";
		if (count != null)
			line += $" files={count}";
		if (elapsed != null)
			line += $" elapsed={elapsed.Value.TotalMilliseconds:0}ms";
		pendingMetrics.Enqueue(line);
	}
}
