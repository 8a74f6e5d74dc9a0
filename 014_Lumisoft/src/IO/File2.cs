using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.VisualBasic.FileIO;

using FileSystem = System.IO.File;

namespace Lumisoft.IO;

/// <summary>
/// A static class that provides additional methods for working with files.
/// </summary>
public static class File2
{
	/// <summary>
	/// Checks if file exists and we have permission to access it.
	/// </summary>
	/// <param name="path">The path to the file.</param>
	/// <returns>Returns true if file exists.</returns>
	public static bool Exists(string path)
	{
		try
		{
			// A buffer size of 1 and FileShare.ReadWrite open the file without blocking other
			// readers or writers.
			using var fileStream = new FileStream(
				path, 
				FileMode.Open, 
				FileAccess.Read, 
				FileShare.ReadWrite, 
				1, 
				false);
			return true;
		}
		catch (FileNotFoundException)
		{
			return false;
		}
		catch (DirectoryNotFoundException)
		{
			return false;
		}
		catch (IOException e) when (e.IsNetworkPathNotFound())
		{
			return false;
		}
		catch (IOException e) when (e.IsFileLockIssue())
		{
			// Locked by another process means the file is there.
			return true;
		}
		catch (UnauthorizedAccessException) when (Directory.Exists(Path2.GetParentDirectory(path)))
		{
			// We do have access, but not to the file
			return true;
		}
	}
	
	/// <summary>
	/// Attempts to delete a file at the specified path and returns a boolean indicating whether the operation was successful.
	/// </summary>
	/// <param name="path">The path to the file to be deleted.</param>
	/// <returns>True if the file was successfully deleted; otherwise, false.</returns>
	public static bool TryDelete(string path)
	{
		try
		{
			FileSystem.Delete(path);
			return true;
		}
		catch (IOException)
		{
			return false;
		}
		catch (UnauthorizedAccessException)
		{
			return false;
		}
	}

	/// <summary>
	/// Attempts to move a file to the recycle bin from the specified path.
	/// </summary>
	/// <param name="path">The file path to be moved to the recycle bin.</param>
	/// <returns>True if the file was successfully moved to the recycle bin, otherwise false.</returns>
	public static bool TryMoveToRecycleBin(string path)
	{
		try
		{
			// UICancelOption.ThrowException makes a cancel in the error dialog surface as
			// OperationCanceledException.
			Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs,
			                      RecycleOption.SendToRecycleBin, UICancelOption.ThrowException);

			return true;
		}
		catch (OperationCanceledException)
		{
			return false;
		}
		catch (FileNotFoundException)
		{
			// A file that is already gone counts as removed.
			return true;
		}
		catch (IOException)
		{
			return false;
		}
		catch (UnauthorizedAccessException)
		{
			return false;
		}
		catch (IndexOutOfRangeException)
		{
			//NOTE: a known issue with moving a folder to the recycle bin
			return false;
		}
	}

	/// <summary>
	/// Waits for file access. If file does not exist returns false.
	/// </summary>
	/// <param name="path">The path to the file.</param>
	/// <param name="fileAccess">File access method.</param>
	/// <param name="maxRetry">How many time we may retry access.</param>
	/// <param name="msDelay">The delay in milliseconds after each retry.</param>
	/// <returns>Returns false if file doesn't exists.</returns>
	public static async ValueTask<bool> WaitForFileAccessAsync(string path, 
	                                                           System.IO.FileAccess fileAccess, 
	                                                           int                  maxRetry    = 5, 
	                                                           int                  msDelay     = 300,
	                                                           CancellationToken   cancellationToken = default)
	{
		// Creates the parent directory first, so a missing directory yields false through
		// FileNotFoundException rather than DirectoryNotFoundException.
		var directory = System.IO.Path.GetDirectoryName(path);
		if (directory != null)
		{
			System.IO.Directory.CreateDirectory(directory);
		}

		int retry = 0;
		while(true)
		{
			try
			{
				// Unfortunately FileAccess.Write locks file or may fail if file is Read Only.
				// We try to set the file attribute to Normal if we need to write to the file.
				if(fileAccess != FileAccess.Read)
				{
					// Hidden or read-only files are reset to Normal before a write open; this
					// drops every other attribute too.
					var attributes = FileSystem.GetAttributes(path);
					if(attributes.HasFlag(FileAttributes.Hidden) || attributes.HasFlag(FileAttributes.ReadOnly))
					{
						FileSystem.SetAttributes(path, FileAttributes.Normal);
					}
				}

				using var fileStream = new System.IO.FileStream(
					path, 
					System.IO.FileMode.Open, 
					fileAccess, 
					System.IO.FileShare.ReadWrite, 
					1, 
					false);
				return true;
			}
			// File was deleted while waiting.
			catch(System.IO.FileNotFoundException)
			{
				return false;
			}
			catch(System.IO.IOException x) when (x.IsFileLockIssue())
			{
				retry++;
				// With maxRetry 5 and msDelay 300 there are 6 attempts and up to 1500 ms of
				// waiting before the lock exception is rethrown.
				if(retry > maxRetry)
				{
					throw;
				}

// Wait before retry.
				await Task.Delay(msDelay, cancellationToken).ConfigureAwait(false);
			}
		}
	}

	/// <summary>
	/// Waits for file access. If file does not exist returns false.
	/// </summary>
	/// <param name="path">The path to the file.</param>
	/// <param name="fileAccess">File access method.</param>
	/// <param name="maxRetry">How many time we may retry access.</param>
	/// <param name="msDelay">The delay in milliseconds after each retry.</param>
	/// <returns>Returns false if file doesn't exists.</returns>
	public static bool WaitForFileAccess(string path, 
	                                     System.IO.FileAccess fileAccess, 
	                                     int                  maxRetry = 5, 
	                                     int                  msDelay = 300)
	{
		// Blocking twin of WaitForFileAccessAsync with the same retry rules, sleeping on the
		// calling thread.
		var directory = System.IO.Path.GetDirectoryName(path);
		if (directory != null)
		{
			System.IO.Directory.CreateDirectory(directory);
		}

		int retry = 0;
		while(true)
		{
			try
			{
				// Unfortunately FileAccess.Write locks file or may fail if file is Read Only.
				// We try to set the file attribute to Normal if we need to write to the file.
				if(fileAccess != FileAccess.Read)
				{
					var attributes = FileSystem.GetAttributes(path);
					if(attributes.HasFlag(FileAttributes.Hidden) || attributes.HasFlag(FileAttributes.ReadOnly))
					{
						FileSystem.SetAttributes(path, FileAttributes.Normal);
					}
				}

				using var fileStream = new System.IO.FileStream(
					path, 
					System.IO.FileMode.Open, 
					fileAccess, 
					System.IO.FileShare.ReadWrite, 
					1, 
					false);
				return true;
			}
			// File was deleted while waiting.
			catch(System.IO.FileNotFoundException)
			{
				return false;
			}
			catch(System.IO.IOException x) when (x.IsFileLockIssue())
			{
				retry++;
				// Same budget as the async version: maxRetry + 1 attempts in total.
				if(retry > maxRetry)
				{
					throw;
				}

// Wait before retry.
				System.Threading.Thread.Sleep(msDelay);
			}
		}
	}
}
