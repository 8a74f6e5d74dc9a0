/*
 * Classifies exceptions and splits text into lines. Network errors are found by a System.Net.
 * prefix on the exception's type, or on the type of its first stack frame, anywhere in the
 * inner-exception chain. IO errors are found by comparing HResult with fixed code sets. File2 uses
 * these in catch filters to choose between returning a result and retrying.
 */
using System;
 using System.Collections.Generic;
 using System.Diagnostics;
 using System.IO;

 namespace Lumisoft;

public static class BclExtensionMethods
 {
 	/// <summary>
  /// Splits string lines without empty lines.
 	/// </summary>
  /// <param name="text">The string to process.</param>
 	public static IEnumerable<string> GetLines(this string text)
  {
  	using var reader = new StringReader(text);
  	// ReadLine returns null at the end of the text, which ends the loop, so text made only of
  	// blank lines yields nothing.
  	while (reader.ReadLine() is { } line) {
  		if (string.IsNullOrWhiteSpace(line)) continue;

  		yield return line;
  	}
  }

 	public static bool IsNetException(this Exception ex)
 	{
 		// Walks the InnerException chain, so a wrapped System.Net exception still matches; a null
 		// exception returns false.
 		for (; ex != null; ex = ex.InnerException) {
 			if (ex.GetType().FullName?.StartsWith("System.Net.", StringComparison.Ordinal) == true) {
 				return true;
 			}

 			// Frame 0 is where the exception was thrown, so an exception of another type thrown
 			// inside System.Net code also matches.
 			var stackFrame = new StackTrace(ex).GetFrame(0);
 			var frameInfo = stackFrame != null ? DiagnosticMethodInfo.Create(stackFrame) : null;
 			if (frameInfo?.DeclaringTypeName?.StartsWith("System.Net.", StringComparison.Ordinal) == true) {
 				return true;
 			}
 		}

 		return false;
 	}

 	public static bool IsFileLockIssue(this IOException ex)
 	{
 		const int itIsUsedByAnotherProcess = unchecked((int)0x80070020);
 		const int itHasBeenLockedByAnotherProcess = unchecked((int)0x80070021);

 		return ex.HResult == itIsUsedByAnotherProcess || ex.HResult == itHasBeenLockedByAnotherProcess;
 	}

 	public static bool IsDeviceIssue(this IOException ex)
 	{
 		const int not_ready                  = unchecked((int)0x80070015); // Device not ready
 		const int handle_disk_full           = unchecked((int)0x80070027);
 		const int disk_full                  = unchecked((int)0x80070070);
 		const int sem_timeout                = unchecked((int)0x80070079);
 		const int no_such_device             = unchecked((int)0x800701B1);
 		const int io_device_error            = unchecked((int)0x8007045D);
		
 		return ex.HResult is not_ready
 		                     or handle_disk_full
 		                     or disk_full
 		                     or sem_timeout
 		                     or no_such_device
 		                     or io_device_error;
 	}

 	public static bool IsNetworkPathNotFound(this IOException ex)
 	{
 		const int networkPathNotFoundHResult = unchecked((int)0x80070035);
 		return ex.HResult == networkPathNotFoundHResult;
 	}
}
