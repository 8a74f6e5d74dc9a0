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
/// Zadanie SQL, które usuwa wiersze tabeli. Pełny wiersz jest czytany tuż przed usunięciem, a skrypt cofający
/// wstawia go z powrotem (INSERT z IDENTITY_INSERT).
/// </summary>
public abstract class ZadanieUsuwaniaSql<TParams> : ZadanieSqloweBase<TParams>
    where TParams : ITaskParameters, new()
{
    protected abstract string Tabela { get; }

    protected abstract string KolumnaKlucza { get; }

    /// <summary>Zapytanie o pełny wiersz po kluczu <c>@id</c>.</summary>
    protected abstract string SqlPelnegoWiersza { get; }

    protected override Task<ExecutionResult> ExecuteAsync(ITaskContext ctx, TParams p, IReadOnlyList<Finding> zatwierdzone, CancellationToken ct)
        => WykonajPoKoleiAsync(ctx, zatwierdzone, async (f, token) =>
        {
            int id = f.KluczInt;
            var wiersze = await ctx.Sql.QueryRowsAsync(SqlPelnegoWiersza, new { id }, token).ConfigureAwait(false);
            var wiersz = wiersze.FirstOrDefault();
            if (wiersz == null)
                throw new NicDoPoprawieniaException("Rekord " + Tabela + " (" + id + ") zniknął między analizą a wykonaniem — usunięcie pominięte.");
            await ctx.Sql.ExecuteAsync(SqlKomendy.Usun(Tabela, KolumnaKlucza, id, wiersz, f.Etykieta), token).ConfigureAwait(false);
            return "usunięty (undo odtwarza " + wiersz.Count + " kolumn)";
        }, ct);
}
