using System;
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace Priretia.MigrationAssistant.Licensing;

/// <summary>
/// Dziennik licencji — korzysta z System.Diagnostics.Trace (Trace.WriteLine).
///
/// Trace sam niczego nie instaluje i NIE może wysadzić migratora — uruchomienie
/// licencji nie ma prawa go zabić.
///
/// Zasada: każdy WriteLine w try/catch.
/// </summary>
internal sealed class DziennikLicencji : ILogger
{
    internal static readonly DziennikLicencji Instancja = new DziennikLicencji();

    /// <summary>
    /// Debug and Trace entries are dropped. Information and above reach Trace.
    /// </summary>
    private const LogLevel Prog = LogLevel.Information;

    private DziennikLicencji() { }

    public bool IsEnabled(LogLevel poziom) => poziom >= Prog;

    /// <summary>
    /// Scopes carry no state here, so one shared no-op instance serves every call.
    /// </summary>
    public IDisposable BeginScope<TStan>(TStan stan) => PustyZakres.Instancja;

    public void Log<TStan>(LogLevel poziom, EventId zdarzenie, TStan stan,
        Exception? wyjatek, Func<TStan, Exception?, string>? opisz)
    {
        // With no formatter there is nothing to write, so the entry is skipped rather than
        // failing.
        if (!IsEnabled(poziom) || opisz is null) return;

        try
        {
            Trace.WriteLine("[LICENCJA] " + opisz(stan, wyjatek));
            // The exception goes out as a second line with its full ToString text.
            if (wyjatek is not null)
                Trace.WriteLine("[LICENCJA] " + wyjatek);
        }
        catch (Exception)
        {
            /* tu nic się już nie da uratować */
        }
    }

    private sealed class PustyZakres : IDisposable
    {
        internal static readonly PustyZakres Instancja = new PustyZakres();

        public void Dispose() { }
    }
}
