/*
 * Extension helpers that split text into non-blank lines and classify exceptions. The IOException
 * checks compare HResult against fixed values, and IsNetException walks the whole inner-exception
 * chain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Lumisoft.IO;

public static class IOExtensionMethods
{
	/// <summary>
	/// Lines are yielded lazily, and any line that is empty or only whitespace is skipped, so
	/// "a\r\n\r\n b" yields "a" and " b".
	/// </summary>
	public static IEnumerable<string> GetLines(this string text)
	{
		using StringReader reader = new(text);
		while (reader.ReadLine() is string line)
		{
			if (string.IsNullOrWhiteSpace(line))
			{
				continue;
			}

			yield return line;
		}
	}

	[SuppressMessage("Style", "IDE0010:Add missing cases", Justification = "Other conditions are not needed")]
	public static bool IsNetException(this Exception ex)
	{
		// The loop ends when InnerException is null. It returns true as soon as any exception in
		// the chain matches by type namespace or by the type of its throwing method.
		while (ex != null)
		{
			// Check exception type
			if (ex.GetType().FullName?.StartsWith("System.Net.", StringComparison.Ordinal) is true)
			{
				return true;
			}

			// Check exception source
			StackTrace stackTrace = new(ex);
			// Frame 0 is the method that threw. An exception that was never thrown has no frames,
			// so only its type is checked.
			if (stackTrace.GetFrame(0) is StackFrame frame)
			{
				DiagnosticMethodInfo? dmi = DiagnosticMethodInfo.Create(frame);
				if (dmi?.DeclaringTypeName is string nameOfClass &&
					nameOfClass.StartsWith("System.Net.", StringComparison.Ordinal))
				{
					return true;
				}
			}

			ex = ex.InnerException!;
		}

		return false;
	}

	/// <summary>
	/// Any HResult other than these two gives false.
	/// </summary>
	public static bool IsFileLockIssue(this IOException ex)
	{
		return
			// ERROR_SHARING_VIOLATION
			// ERROR_LOCK_VIOLATION
			ex.HResult is -2147024864 or -2147024863;
	}

	public static bool IsDeviceIssue(this IOException ex)
	{
		return
			// ERROR_NOT_READY
			// ERROR_HANDLE_DISK_FULL
			// ERROR_DISK_FULL
			// ERROR_SEM_TIMEOUT
			// ERROR_NO_SUCH_DEVICE
			// ERROR_IO_DEVICE
			ex.HResult is -2147024875 or -2147024857 or -2147024784 or
						   -2147024775 or -2147024463 or -2147023779;
	}

	public static bool IsNetworkPathNotFound(this IOException ex)
	{
		return
			// ERROR_BAD_NETPATH
			// Source: https://learn.microsoft.com/en-us/windows/win32/debug/system-error-codes--0-499-
			ex.HResult == -2147024843;
	}
}
