using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CleanupTool.Tests
{
    /// <summary>Runs the built tool as its users do, on a data folder made for the test (XDG_DATA_HOME).</summary>
    public class CleanupToolTests : IDisposable
    {
        private readonly string home = Path.Combine(Path.GetTempPath(), "cleanup-" + Guid.NewGuid().ToString("N"));
        private string Data => Path.Combine(home, "Metatogger");

        private static readonly string[] Files = { "SystemSettings.json", "AdvancedSettings.json", "SessionRecovery.jms", "MusicBrainz.db", "Chromaprint.db" };
        private static readonly string[] Folders = { "CoverCache", "Scripts" };

        public CleanupToolTests()
        {
            Directory.CreateDirectory(Data);
            foreach (var f in Files) File.WriteAllText(Path.Combine(Data, f), "x");
            foreach (var d in Folders)
            {
                Directory.CreateDirectory(Path.Combine(Data, d, "sub"));
                File.WriteAllText(Path.Combine(Data, d, "sub", "item"), "x");
            }
        }

        public void Dispose()
        {
            if (Directory.Exists(home)) Directory.Delete(home, true);
        }

        private string Run(string input, params string[] args)
        {
            var psi = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "CleanupTool.dll"));
            foreach (var a in args) psi.ArgumentList.Add(a);
            psi.Environment["XDG_DATA_HOME"] = home;
            using var p = Process.Start(psi)!;
            p.StandardInput.Write(input);
            p.StandardInput.Close();
            var output = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(60000));
            return output;
        }

        private bool Has(string name) => File.Exists(Path.Combine(Data, name)) || Directory.Exists(Path.Combine(Data, name));

        [Fact]
        public void Switches_remove_their_items_and_all_removes_the_folder()
        {
            Run("", "/SF", "/xx");
            Assert.All(Files, f => Assert.True(Has(f)));

            Run("", "/aeu");
            Assert.True(Has("SystemSettings.json") && Has("AdvancedSettings.json") && Has("Scripts"));
            Assert.False(Has("SessionRecovery.jms") || Has("MusicBrainz.db") || Has("Chromaprint.db") || Has("CoverCache"));

            Run("", "/sf");
            Assert.False(Has("SystemSettings.json") || Has("AdvancedSettings.json"));
            Assert.True(Directory.Exists(Data));

            var output = Run("", "/all");
            Assert.Contains("The scripts repository folder has been deleted.", output);
            Assert.False(Directory.Exists(Data));
        }

        [Fact]
        public void Interactive_mode_deletes_only_what_is_confirmed_with_yes()
        {
            // Order asked: system settings, advanced settings, recovery, MusicBrainz, cover cache, fingerprints, scripts.
            var output = Run("yes\nYes\ny\nyes \nyes\nno\n");
            Assert.Contains("Using interactive mode", output);
            Assert.False(Has("SystemSettings.json"));
            Assert.False(Has("CoverCache"));
            Assert.True(Has("AdvancedSettings.json") && Has("SessionRecovery.jms") && Has("MusicBrainz.db") && Has("Chromaprint.db"));
            // End of input refuses the last question.
            Assert.True(Has("Scripts"));
            Assert.Contains("The scripts repository folder has not been deleted.", output);
        }

        [Fact]
        public void Refuses_while_a_process_named_Metatogger_runs()
        {
            var exe = Path.Combine(home, "bin", "Metatogger");
            Directory.CreateDirectory(Path.GetDirectoryName(exe)!);
            File.Copy("/bin/sleep", exe);
            File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            using var running = Process.Start(exe, "60");
            try
            {
                var output = Run("", "/all");
                Assert.Contains("Metatogger must be closed", output);
                Assert.All(Files, f => Assert.True(Has(f)));
            }
            finally
            {
                running.Kill();
                running.WaitForExit();
            }
        }
    }
}
