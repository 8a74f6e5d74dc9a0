/*
 * Base for SQL tasks that set a few columns of one row identified by an integer key. Each approved
 * finding becomes a single multi-column update whose undo restores the old values. The updates run
 * row by row through WykonajPoKoleiAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Data.GtCommands;

namespace Priretia.MigrationAssistant.Tasks.Wspolne;

/// <summary>
/// Zadanie SQL, które poprawia kolumny jednego wiersza tabeli: UPDATE z nowymi wartościami, a w skrypcie cofającym
/// UPDATE z wartościami sprzed zmiany.
/// </summary>
public abstract class ZadanieAktualizacjiSql<TParams> : ZadanieSqloweBase<TParams>
    where TParams : ITaskParameters, new()
{
    protected abstract string Tabela { get; }

    protected abstract string KolumnaKlucza { get; }

    protected abstract IDictionary<string, object> NoweWartosci(Finding f, TParams p);

    /// <summary>Wartości sprzed zmiany — te same kolumny co w <see cref="NoweWartosci"/>.</summary>
    protected abstract IDictionary<string, object> StareWartosci(Finding f, TParams p);

    protected override Task<ExecutionResult> ExecuteAsync(ITaskContext ctx, TParams p, IReadOnlyList<Finding> zatwierdzone, CancellationToken ct)
        => WykonajPoKoleiAsync(ctx, zatwierdzone, async (f, token) =>
        {
            var nowe = NoweWartosci(f, p);
            var stare = StareWartosci(f, p);
            // The row is skipped rather than failed when there is nothing to set or every new
            // value equals its old one. Example: new {A=1,B=2} with old {A=1,B=2} is skipped,
            // while old {A=1,B=3} updates both A and B.
            if (nowe == null || nowe.Count == 0 || nowe.All(n => stare != null && stare.TryGetValue(n.Key, out var s) && Equals(s, n.Value)))
                throw new NicDoPoprawieniaException("wartości są już docelowe");
            await ctx.Sql.ExecuteAsync(SqlKomendy.AktualizujWiele(Tabela, KolumnaKlucza, f.KluczInt, nowe, stare, f.Etykieta), token)
                     .ConfigureAwait(false);
            // The returned text only goes into the log line for the row.
            return string.Join(", ", nowe.Select(n => n.Key + " = " + SqlKomendy.Literal(n.Value)));
        }, ct);
}
