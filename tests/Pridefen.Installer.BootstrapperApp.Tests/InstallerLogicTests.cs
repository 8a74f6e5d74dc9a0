/*
 * Tests the installer's bootstrapper logic without a running engine. TestEngine implements IEngine
 * over a dictionary of bundle variables, and it can make one named variable throw when read. The
 * tests cover loading the bundle configuration from those variables, mapping launch actions to
 * install modes and back, and progress events that fire only on change. They also cover splitting
 * a launch command into an existing absolute executable path and its arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Pridefen.Installer.BootstrapperApp.Engine;
using Pridefen.Installer.BootstrapperApp.Models;
using WixToolset.BootstrapperApplicationApi;
using Xunit;

namespace Pridefen.Installer.BootstrapperApp.Tests;

/// <summary>Engine given by the test: bundle variables in a dictionary.</summary>
internal sealed class TestEngine : IEngine
{
    public Dictionary<string, string> Variables { get; } = new();
    /// <summary>
    /// ContainsVariable reports Broken as present, but reading it throws, so a test can make the
    /// engine fail on one variable.
    /// </summary>
    public string? Broken { get; set; }

    public bool ContainsVariable(string name) => Variables.ContainsKey(name) || name == Broken;
    public string GetVariableString(string name) => name == Broken ? throw new InvalidOperationException("engine") : Variables[name];
    public void SetVariableString(string name, string value, bool formatted) => Variables[name] = value;
    /// <summary>
    /// FormatString returns its input unchanged, and the engine actions below do nothing.
    /// </summary>
    public string FormatString(string format) => format;
    public void Detect() { }
    public void Plan(LaunchAction action, BundleScope scope) { }
    public void Apply(IntPtr hwndParent) { }
    public void Quit(int exitCode) { }
    public void Log(LogLevel level, string message) { }
    public void CloseSplashScreen() { }
}

public class InstallerLogicTests
{
    [Fact]
    public void BundleConfigurationReadsEngineVariables()
    {
        var engine = new TestEngine { Broken = "ProductPublisher" };
        engine.Variables["ProductDisplayName"] = "Produkt";
        engine.Variables["ProductVersion"] = "2.4.1";
        // The blanks around NO are ignored, so it reads as false; 1 reads as true.
        engine.Variables["AllowFolderChange"] = " NO ";
        engine.Variables["AllowFeatureSelection"] = "1";
        // An empty theme name falls back to Light.
        engine.Variables["ThemeName"] = "";

        var config = BundleConfiguration.Load(engine);

        Assert.Equal("Produkt", config.ProductDisplayName);
        Assert.Equal("2.4.1", config.ProductVersion);
        Assert.False(config.AllowFolderChange);
        Assert.True(config.AllowFeatureSelection);
        Assert.Equal("Light", config.ThemeName);
        // An engine failure counts as a missing variable: the default applies.
        Assert.Equal("Pridefen Sp. z o.o.", config.ProductPublisher);
        // A variable that was never set gives null.
        Assert.Null(config.LaunchAfterInstallCommand);
    }

    [Fact]
    public void BundleConfigurationErrors()
    {
        var engine = new TestEngine();
        // With no variables, the required display name is missing, and the error message names it.
        var missing = Assert.Throws<InvalidOperationException>(() => BundleConfiguration.Load(engine));
        Assert.Contains("ProductDisplayName", missing.Message);

        engine.Variables["ProductDisplayName"] = "Produkt";
        // A value that is no recognised boolean makes Load throw FormatException.
        engine.Variables["AllowFolderChange"] = "maybe";
        Assert.Throws<FormatException>(() => BundleConfiguration.Load(engine));
    }

    [Theory]
    [InlineData(LaunchAction.Install, InstallMode.Install)]
    [InlineData(LaunchAction.UnsafeUninstall, InstallMode.Uninstall)]
    [InlineData(LaunchAction.Cache, InstallMode.Unknown)]
    public void PlanningMapsEngineActions(LaunchAction action, InstallMode mode)
    {
        Assert.Equal(mode, PackagePlanner.MapAction(action));
        // Mapping back turns Uninstall into LaunchAction.Uninstall, not the UnsafeUninstall it
        // came from, and turns Unknown into Unknown. Only Install maps back to the action it
        // started from.
        Assert.Equal(mode == InstallMode.Uninstall ? LaunchAction.Uninstall : mode == InstallMode.Unknown ? LaunchAction.Unknown : action,
            PackagePlanner.MapToLaunchAction(mode));
    }

    [Fact]
    public void ProgressEventsFireOnlyOnChange()
    {
        var events = new EngineEvents();
        var overall = new List<int>();
        var package = 0;
        events.OverallProgressChanged += (_, _) => overall.Add(events.OverallProgressPercent);
        events.PackageProgressChanged += (_, _) => package++;

        // Trace of the pairs (10,5), (10,5), (60,30), (100,30). Package progress changes to 10, 60
        // and 100, giving three events; the repeated 10 gives none. Overall progress changes to 5
        // and then 30, and the handler reads those values.
        foreach (var (pkg, all) in new[] { (10, 5), (10, 5), (60, 30), (100, 30) })
        {
            events.CurrentPackageProgressPercent = pkg;
            events.OverallProgressPercent = all;
        }

        Assert.Equal([5, 30], overall);
        Assert.Equal(3, package);
    }

    [Fact]
    public void LaunchCommandLineSplitsExistingAbsolutePath()
    {
        // Spaces in the folder and file names check that an unquoted path with spaces is still
        // found.
        var dir = Path.Combine(Path.GetTempPath(), "pridefen test " + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var exe = Path.Combine(dir, "app run.exe");
        File.WriteAllText(exe, "");
        try
        {
            Assert.True(LaunchCommandLine.TrySplitLaunchCommand($"\"{exe}\" --first-run", out var path, out var args));
            Assert.Equal((exe, "--first-run"), (path, args));

            // Without quotes, the path runs up to the existing file and the rest becomes the
            // arguments.
            Assert.True(LaunchCommandLine.TrySplitLaunchCommand($"{exe} /a /b", out path, out args));
            Assert.Equal((exe, "/a /b"), (path, args));

            // Blanks around the command are trimmed, and no arguments give an empty string.
            Assert.True(LaunchCommandLine.TrySplitLaunchCommand($"  {exe}  ", out path, out args));
            Assert.Equal((exe, ""), (path, args));

            // Each of these is refused: an unclosed quote, an empty quoted path, a file that does
            // not exist, and a relative path.
            Assert.False(LaunchCommandLine.TrySplitLaunchCommand($"\"{exe} --x", out _, out _));
            Assert.False(LaunchCommandLine.TrySplitLaunchCommand("\"\" --x", out _, out _));
            Assert.False(LaunchCommandLine.TrySplitLaunchCommand($"{Path.Combine(dir, "missing.exe")} --x", out _, out _));
            Assert.False(LaunchCommandLine.TrySplitLaunchCommand("app run.exe --x", out _, out _));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
