using System.IO;

namespace Lumisoft {
	/// <summary>
	/// Each check compares HResult exactly, so an HRESULT from another facility carrying the same
	/// Win32 code is not matched. A null exception throws NullReferenceException because HResult is
	/// read directly.
	/// </summary>
	public static class IOExceptionExtensions
	{
		/// <summary>
		/// Is several html5wiki.lscpe or caches in %LOCALAPPDATA%\Temp\DevExpress are locked by dotnet.exe. NOT KNOWN WHAT HOLDS THE LOCK ON THEM. There is a message box prompt for restart for files locked in Temporary internet files.
		/// </summary>
		public static bool IsFileLockException(this IOException ex)
		{
			// The 0x8007 prefix wraps a Win32 error code as an HRESULT, for example 0x80070020 for
			// code 0x20. These values exceed int.MaxValue, so unchecked is needed to cast them to
			// the signed HResult.
			return ex.HResult == unchecked((int)0x80070020U) ||  // ERROR_SHARING_VIOLATION
				   ex.HResult == unchecked((int)0x80070021U);    // ERROR_LOCK_VIOLATION
		}

		/// <summary>
		/// File and directory operations
		/// 
		/// Example exceptions:
		///  - "There is not enough space on the disk"
		///  
		/// Resolution:
		/// 1. Run "chkdsk X: /F" to check for and fix errors. X is drive letter.
		/// 2 Run "chkdsk X: /F /R to repair bad sectors. X is drive letter.
		/// </summary>
		public static bool IsDiskFullException(this IOException ex)
		{
			// Either code counts as a full disk.
			return ex.HResult == unchecked((int)0x80070027U) ||  // ERROR_HANDLE_DISK_FULL
				   ex.HResult == unchecked((int)0x80070070U);    // ERROR_DISK_FULL
		}

		/// <summary>
		/// Path: Network operations
		/// </summary>
		public static bool IsNetworkPathNotFound(this IOException ex)
		{
			return ex.HResult == unchecked((int)0x80070035U);   // ERROR_BAD_NETPATH
		}

		/// <summary>
		/// Device: Device operations...
		/// </summary>
		public static bool IsDeviceNotReady(this IOException ex)
		{
			return ex.HResult == unchecked((int)0x80070015U);   // ERROR_NOT_READY
		}

		public static bool IsDeviceIOError(this IOException ex)
		{
			return ex.HResult == unchecked((int)0x8007045DU);   // ERROR_IO_DEVICE
		}

		public static bool IsDeviceNotExist(this IOException ex)
		{
			return ex.HResult == unchecked((int)0x800701B1U);   // ERROR_DEVICE_NOT_CONNECTED
		}

		/// <summary>
		/// File: Invalid file operations or access violations
		/// </summary>
		public static bool IsFileInvalid(this IOException ex)
		{
			return ex.HResult == unchecked((int)0x800703EEU);   // ERROR_FILE_INVALID
		}
	}
}
