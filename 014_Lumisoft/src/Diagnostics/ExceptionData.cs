/*
 * Captures an exception's type, message, HResult, formatted stack trace, inner chain, data entries
 * and unhandled flag. It can be built from a live Exception, from a ClrException read through
 * ClrMD, or from JSON through the attributed constructor. Inner exceptions are converted
 * recursively into a chain linked by Inner, which the flattening, base-lookup and stack-id methods
 * walk from outermost to innermost. Stack traces are stored as bullet-prefixed frame lines joined
 * by newlines. Trace serializes the object through JsonExceptionDataContext and writes it as a
 * trace error.
 */
using Microsoft.Diagnostics.Runtime;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using static Lumisoft.IO.IOExtensionMethods;

namespace Lumisoft.Diagnostics {

#pragma warning disable CA1716 // Identifiers should not match keywords
    public class ExceptionData {
        #region Fields

        /// <summary>
        /// Prefixes each frame line in both formatters and each entry in GetFlattenMessage.
        /// </summary>
        private const string bullet = "-> ";

        #endregion

        #region Properties
        
		public string Type { get; }

        public string Message { get; }

        public int HResult { get; }

        public string? StackTrace { get; }

        public bool? IsUnhandled { get; }

        public ExceptionData? Inner { get; }

        public Dictionary<string, string?>? Data { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// System.Text.Json matches these parameters to the properties case-insensitively, so
        /// hresult binds to HResult when reading back what Trace writes.
        /// </summary>
        [JsonConstructor]
        public ExceptionData(
            string type,
            string message,
            int hresult,
            string? stackTrace,
            ExceptionData? inner,
            Dictionary<string, string?>? data,
            bool? isUnhandled) {
            Type = type;
            Message = message;
            HResult = hresult;
            StackTrace = stackTrace;
            Inner = inner;
            Data = data;
            IsUnhandled = isUnhandled;
        }

        public ExceptionData(ClrException clrException) {
            // Uses the short type name, unlike the full name taken from live exceptions; Data and
            // IsUnhandled stay null here.
            Type = clrException.Type.Name!;
            Message = clrException.Message ?? string.Empty;
            HResult = clrException.HResult;
            StackTrace = FormatClrStackTrace(clrException.StackTrace);
            Inner = clrException.Inner is null ? null : new ExceptionData(clrException.Inner);
        }

        public ExceptionData(Exception exception, bool isUnhandled = false) {
            Type = exception.GetType().FullName!;
            Message = exception.Message;
            HResult = exception.HResult;
            StackTrace = FormatStackTrace(exception);
            // Inner entries take the default isUnhandled of false, so only the outermost one
            // carries the caller's flag.
            Inner = exception.InnerException is null ? null : new ExceptionData(exception.InnerException);
            IsUnhandled = isUnhandled;

            Data = new Dictionary<string, string?>(exception.Data.Count);
            foreach (System.Collections.DictionaryEntry entry in exception.Data) {
                // Entries whose key renders as null are skipped, and two keys with the same string
                // form make Add throw.
                if (entry.Key.ToString() is string key) {
                    Data.Add(key, entry.Value?.ToString());
                }
            }
        }
#pragma warning restore CA1716 // Identifiers should not match keywords

        #endregion

        #region Methods

        public static string FormatStackTrace(Exception exception) {
            var frames = new StackTrace(exception, fNeedFileInfo: true).GetFrames();
            if (frames.Length == 0) {
                // Without an inner exception a fresh GUID is appended, so the text and
                // GetStackTraceId differ on every call; with one, the null interpolates to
                // nothing.
                return $"Empty stack trace... {(exception.InnerException is null ? (object?)Guid.NewGuid() : null)}";
            }

            var builder = new StringBuilder();
            for (var i = 0; i < frames.Length; i++) {
                var frame = frames[i];
                string? methodName;
                if (DiagnosticMethodInfo.Create(frame) is { } methodInfo) {
                    // Frames declared in these two runtime namespaces are left out of the trace.
                    if (methodInfo.DeclaringTypeName.StartsWith("System.Runtime.CompilerServices.", StringComparison.Ordinal)
                        || methodInfo.DeclaringTypeName.StartsWith("System.Runtime.ExceptionServices.", StringComparison.Ordinal)) {
                        continue;
                    }
                    methodName = methodInfo.DeclaringTypeName + "." + methodInfo.Name;
                }
                else {
                    // Used when DiagnosticMethodInfo.Create returns null for the frame.
                    methodName = "Unknow method name ('StackTraceSupport' feature switch should be set to true).";
                }

                // Writes a separator before every frame after index 0.
                if (i > 0) {
                    builder.Append(Environment.NewLine);
                }

                builder.Append(bullet);
                builder.Append(methodName);

                var fileName = frame.GetFileName();
                if (string.IsNullOrEmpty(fileName)) {
                    // Frames without file info end at the method name.
                    continue;
                }

                builder.Append($" in {fileName}");

                if (frame.GetFileLineNumber() != 0 || frame.GetFileColumnNumber() != 0) {
                    builder.Append($" at line {frame.GetFileLineNumber()}, column {frame.GetFileColumnNumber()}");
                }
            }

            return builder.ToString();
        }

        public Guid GetStackTraceId() {
            var sb = new StringBuilder();
            for (ExceptionData? ex = this; ex is not null; ex = ex.Inner) {
                // Assumes every link in the chain has a stack trace.
                foreach (var line in ex.StackTrace!.GetLines()) {
                    var index = line.IndexOf(" in ", StringComparison.Ordinal);
                    sb.AppendLine(index == -1 ? line : line.Substring(0, index));
                }
            }

            // An MD5 hash is 16 bytes, exactly the size a Guid needs.
            return new Guid(MD5.HashData(Encoding.Unicode.GetBytes(sb.ToString())));
        }

        public string GetFlattenMessage() {
            if (Inner is null) {
                // A lone exception gives plain "Type: Message" with no bullet.
                return ToString();
            }

            var exs = new List<string>();
            for (ExceptionData? ex = this; ex is not null; ex = ex.Inner) {
                exs.Add($"{bullet}{ex}");
            }
            // Reversing puts the innermost exception first and the outermost last.
            exs.Reverse();

            return string.Join(Environment.NewLine, exs);
        }

        public ExceptionData GetBaseExceptionData() {
            ExceptionData baseException = this;
            // Follows Inner to its end and returns this when there is no inner exception.
            for (ExceptionData? ex = Inner; ex is not null; ex = ex.Inner) {
                baseException = ex;
            }

            return baseException;
        }

        public string GetFlattenStackTrace() {
            var traces = new List<string>();
            for (ExceptionData? ex = this; ex is not null; ex = ex.Inner) {
                // Each marker is added before its trace, so after the reversal it follows that
                // trace, innermost first.
                traces.Add($"--- End of {ex.Type} stack trace ---");
                traces.Add(ex.StackTrace ?? string.Empty);
            }
            traces.Reverse();

            return string.Join(Environment.NewLine, traces);
        }

        public static string FormatClrStackTrace(IEnumerable<ClrStackFrame> clrStacks) {
            if (!clrStacks.Any()) {
                // Unlike FormatStackTrace, an empty CLR stack always gets a new GUID.
                return $"Empty stack trace... {Guid.NewGuid()}";
            }

            // Pointers are written as 12-digit lowercase hex, zero-padded.
            return bullet + string.Join(Environment.NewLine + bullet, clrStacks.Select(frame => $"[{frame.StackPointer:x12}] [{frame.InstructionPointer:x12}] {frame}"));
        }

        public override string ToString() {
            return Type + ": " + Message;
        }

        public void Trace() {
            System.Diagnostics.Trace.TraceError(
                JsonSerializer.Serialize(this, JsonExceptionDataContext.Instance.ExceptionData));
        }

        #endregion
    }
}
