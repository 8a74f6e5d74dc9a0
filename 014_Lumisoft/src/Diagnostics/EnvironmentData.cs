/*
 * Records facts about the process, user and machine when it is built with no arguments. The JSON
 * constructor restores the same values as they were saved, so a stored report keeps the values
 * from the machine that made it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace Lumisoft.Diagnostics;

public class EnvironmentData
{
	public int ProcessorCount { get; }
	public string? CommandLine { get; }
	public string? ProcessPath { get; }
	public long WorkingSet { get; }
	public string MachineName { get; }
	public string? UserName { get; }
	public bool UserInteractive { get; }
	public string OSArchitecture { get; }
	public string FrameworkDescription { get; }
	public string OSDescription { get; }
	public bool UserAdministrator { get; }

	[JsonConstructor]
	public EnvironmentData(int processorCount, string? commandLine, string? processPath, long workingSet, string machineName, string? userName,
						   bool userInteractive, string osArchitecture, string frameworkDescription, string osDescription, bool userAdministrator)
	{
		ProcessorCount = processorCount;
		CommandLine = commandLine;
		ProcessPath = processPath;
		WorkingSet = workingSet;
		MachineName = machineName;
		UserName = userName;
		UserInteractive = userInteractive;
		OSArchitecture = osArchitecture;
		FrameworkDescription = frameworkDescription;
		OSDescription = osDescription;
		UserAdministrator = userAdministrator;
	}

	public EnvironmentData()
	{
		ProcessorCount = Environment.ProcessorCount;
		CommandLine = Environment.CommandLine;
		ProcessPath = Environment.ProcessPath;
		// Environment.WorkingSet is the process's physical memory in bytes, read once at
		// construction.
		WorkingSet = Environment.WorkingSet;
		MachineName = Environment.MachineName;
		UserName = Environment.UserName;
		UserInteractive = Environment.UserInteractive;
		// The enum name is stored, for example "X64", so the value survives JSON as text.
		OSArchitecture = RuntimeInformation.OSArchitecture.ToString();
		FrameworkDescription = RuntimeInformation.FrameworkDescription;
		OSDescription = RuntimeInformation.OSDescription;
		UserAdministrator = OS.Shell.IsAdmin();
	}

	public override string ToString()
	{
		return $"{MachineName}\\{UserName}";
	}
}
