/*
 * Exception that carries a script, its standard output and standard error, and the shell path read
 * from Shell.PowerShellPath when the exception is constructed; Critical defaults to true.
 */
using System;

namespace Lumisoft {
    [System.Serializable]
    public class PowerShellException : Exception {
        public PowerShellException(string message) : base(message) { }

        public string Script { get; init; }
        public string StandardOutput { get; init; }
        public string StandardError { get; init; }
        public bool Critical { get; init; } = true;
        public string PowerShellPath { get; } = Shell.PowerShellPath;
    }
}
