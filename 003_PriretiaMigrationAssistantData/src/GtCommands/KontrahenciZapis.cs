/*
 * Deactivates a counterparty record, but only after a read shows that the row exists and is not
 * yet blocked. The write is built by SqlKomendy.Aktualizuj, which pairs the forward statement with
 * a literal undo statement. The result is one of three WynikDezaktywacji values, and a write that
 * changes no row throws.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;

namespace Priretia.MigrationAssistant.Data.GtCommands;

/// <summary>
/// Zapisy kartotek kontrahentów GT — na razie tylko dezaktywacja, z komendą cofnięcia.
/// </summary>
public sealed class KontrahenciZapis : IKontrahenciZapis
{
    private const string Tabela = "kh__Kontrahent";
    private const string Kolumna = "kh_Zablokowany";

    /// <inheritdoc />
    public async Task<WynikDezaktywacji> DezaktywujAsync(IGtSqlSession sql, int khId, CancellationToken ct)
    {
        if (sql is null) throw new ArgumentNullException(nameof(sql));

        // Najpierw odczyt: brak kartoteki albo kartoteka już zablokowana kończą bez zapisu.
        // CAST, żeby odczyt zawsze dawał int.
        const string sqlOdczytu = "SELECT CAST(ISNULL(kh_Zablokowany, 0) AS int) FROM kh__Kontrahent WHERE kh_Id = @khId;";
        // An empty result means no row has this kh_Id. ISNULL in the query turns a NULL flag into
        // 0, so NULL counts as not blocked.
        var odczyt = await sql.QueryAsync<int>(sqlOdczytu, new { khId }, ct).ConfigureAwait(false);
        if (odczyt.Count == 0)
            return WynikDezaktywacji.BrakKartoteki;
        // Any non-zero flag, not only 1, counts as already inactive, and nothing is written.
        if (odczyt[0] != 0)
            return WynikDezaktywacji.JuzNieaktywna;

        // The new value true goes as the @nowa parameter. The old value false becomes the literal
        // 0 in the undo statement, so undo sets the column back to unblocked.
        var zapis = SqlKomendy.Aktualizuj(Tabela, "kh_Id", khId, Kolumna,
            nowaWartosc: true, staraWartosc: false,
            opis: "dezaktywacja kartoteki kontrahenta kh_Id=" +
                  khId.ToString(CultureInfo.InvariantCulture));
        // Zero affected rows means the row vanished after the read; the caller gets an exception
        // instead of Dezaktywowano.
        if (await sql.ExecuteAsync(zapis, ct).ConfigureAwait(false) == 0)
            throw new InvalidOperationException(
                "Kartoteka kontrahenta " + khId.ToString(CultureInfo.InvariantCulture) +
                " zniknęła między odczytem a zapisem - zapis nie zmienił żadnego wiersza.");

        return WynikDezaktywacji.Dezaktywowano;
    }
}
