/*
 * Sends logged exceptions to tracing: both instance methods forward to the static Trace, which
 * wraps the exception and its critical flag in ExceptionData and traces it.
 */
using Lumisoft.Diagnostics;
using System;

namespace Lumisoft.Diagnostics;

public class TraceExceptionLogger : IExceptionLogger
{
	public void LogException(Exception exception, bool isCritical = false)
	{
		TraceException(exception, isCritical);
	}

	public void TraceException(Exception exception, bool isCritical = false)
	{
		Trace(exception, isCritical);
	}

	public static void Trace(Exception exception, bool isCritical = false)
	{
		new ExceptionData(exception, isCritical).Trace();
	}
}
