/*
 * Holds one managed thread's flags, id, state, formatted stack trace and any current exception. It
 * is built from a live ClrThread during capture, or through the primary constructor when read back
 * from JSON.
 */
using Microsoft.Diagnostics.Runtime;
using System;
using System.Linq;
using System.Text.Json.Serialization;

namespace Lumisoft.Diagnostics;

[method: JsonConstructor]
public class ThreadData(bool isFinalizer, bool isGc, int managedThreadId, ClrThreadState state, string stackTrace, ExceptionData currentException)
{
	public bool IsFinalizer { get; } = isFinalizer;
	public bool IsGc { get; } = isGc;
	public int ManagedThreadId { get; } = managedThreadId;
	public string StackTrace { get; } = stackTrace;
	public ExceptionData? CurrentException { get; } = currentException;
	public ClrThreadState State { get; set; } = state;

	public string GetThreadState()
	{
		return GetEnumNames(State);
	}

	/// <summary>
	/// Joins the name of each enum member whose bits are all set in e; for example, flags A and B
	/// give "A, B". A zero-valued member, if the enum has one, matches every value.
	/// </summary>
	public static string GetEnumNames<T>(T e) where T : struct, Enum
	{
		return string.Join(", ", Enum.GetValues<T>().Where(v => e.HasFlag(v)).Select(v => v.ToString()));
	}

	/// <summary>
	/// The frames are formatted into a single string here, so no ClrMD object outlives the disposed
	/// runtime. A thread with no current exception gets null.
	/// </summary>
	public ThreadData(ClrThread clrThread) :
		this(clrThread.IsFinalizer, clrThread.IsGc,
			 clrThread.ManagedThreadId,
			 clrThread.State,
			 ExceptionData.FormatClrStackTrace(clrThread.EnumerateStackTrace()),
			 (clrThread.CurrentException == null) ? null! : new ExceptionData(clrThread.CurrentException))
	{
	}

	public override string ToString()
	{
		return $"Thread {ManagedThreadId}";
	}
}
