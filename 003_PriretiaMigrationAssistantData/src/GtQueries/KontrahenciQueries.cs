/*
 * Reads counterparty data from GT tables through an IGtSqlSession that the caller passes into each
 * method. It provides the list of deactivation candidates, the count of active records and the ids
 * of records that carry a given feature. BezDokumentowOdAsync turns document type symbols into
 * dok_Typ values and sends them, with a cutoff date, to one query built from several CTEs. The
 * other two methods send short fixed statements. The active count uses the same not-blocked and
 * not-one-time filters as the candidate query, so both numbers describe the same set of records.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;

namespace Priretia.MigrationAssistant.Data.GtQueries;

/// <summary>Zapytania do tabeli kontrahentów GT. Same zapytania — zero logiki obszaru.</summary>
public sealed class KontrahenciQueries : IKontrahenciQueries
{
    /// <summary>
    /// Kandydaci do nieaktywizacji = kartoteki bez ŻADNEGO dokumentu, albo z dokumentem
    /// starszym niż graniczna data.
    /// </summary>
    /// <remarks>
    /// <para><b>„Niezablokowany” i „nie jednorazowy” to filtry TWARDE</b> — siedzą w SQL jako część
    /// kryterium kandydata.</para>
    /// <para>Kartoteka z niezerowym saldem rozrachunków nie wchodzi na listę. Otwarte zamówienia
    /// (ZD i ZK, po płatniku i po odbiorcy) są zwracane w kolumnie <c>OtwarteZam</c>.</para>
    /// </remarks>
    private const string SqlBezDokumentow = @"
;WITH ostatnie AS (
    SELECT  d.dok_PlatnikId          AS KhId,
            MAX(d.dok_DataWyst)      AS DataOstatniego
    FROM    dok__Dokument d
    WHERE   d.dok_Typ IN @typy
      AND   d.dok_PlatnikId IS NOT NULL
    GROUP BY d.dok_PlatnikId
),
typOstatniego AS (
    SELECT  o.KhId, o.DataOstatniego,
            (SELECT MAX(d2.dok_Typ)
             FROM   dok__Dokument d2
             WHERE  d2.dok_PlatnikId = o.KhId
               AND  d2.dok_DataWyst = o.DataOstatniego
               AND  d2.dok_Typ IN @typy) AS TypOstatniego
    FROM ostatnie o
),
saldo AS (
    SELECT  f.nzf_IdObiektu          AS KhId,
            SUM(ISNULL(f.nzf_Wartosc, 0)) AS Saldo
    FROM    nz__Finanse f
    WHERE   f.nzf_TypObiektu = 1
      AND   f.nzf_Typ IN (39, 40)
    GROUP BY f.nzf_IdObiektu
),
-- Otwarte zamowienia to zabezpieczenie, a nie kryterium kandydata, wiec jest
-- CELOWO szersze niz CTE `ostatnie`: lepiej nie zamknac kartoteki, ktora czegos
-- jeszcze czeka, niz zamknac ja i zerwac zamowienie w trakcie.
--   * dok_Typ 15 = ZD (zamowienie do dostawcy) obok 16 = ZK. Wczesniej liczylo sie
--     samo ZK, wiec dostawca z niezrealizowanym ZD - a wiec z towarem w drodze -
--     wchodzil na liste jako „czysty” i dawalo sie go wylaczyc jednym kliknieciem.
--   * dok_OdbiorcaId obok dok_PlatnikId: na zamowieniu placi kto inny niz odbiera
--     (centrala placi, oddzial odbiera). Kartoteka odbiorcy nie miala po czym sie
--     odnalezc, bo caly warunek stal na platniku.
-- UNION po (dok_Id, KhId) odsiewa podwojne liczenie, gdy platnik i odbiorca to ta
-- sama kartoteka - czyli w wiekszosci dokumentow.
zamowienia AS (
    SELECT  z.KhId, COUNT(*) AS Otwarte
    FROM  ( SELECT  d.dok_Id, d.dok_PlatnikId AS KhId
            FROM    dok__Dokument d
            WHERE   d.dok_Typ IN (15, 16)
              AND   d.dok_Status IN (5, 6, 7)
              AND   d.dok_PlatnikId IS NOT NULL
            UNION
            SELECT  d.dok_Id, d.dok_OdbiorcaId AS KhId
            FROM    dok__Dokument d
            WHERE   d.dok_Typ IN (15, 16)
              AND   d.dok_Status IN (5, 6, 7)
              AND   d.dok_OdbiorcaId IS NOT NULL ) z
    GROUP BY z.KhId
)
SELECT  k.kh_Id                      AS KhId,
        k.kh_Symbol                  AS Symbol,
        a.adr_Nazwa                  AS Nazwa,
        a.adr_NIP                    AS Nip,
        t.DataOstatniego             AS OstatniDokument,
        t.TypOstatniego              AS OstatniDokumentTyp,
        ISNULL(s.Saldo, 0)           AS Saldo,
        ISNULL(z.Otwarte, 0)         AS OtwarteZam,
        k.kh_DataDodania             AS DataDodania
FROM    kh__Kontrahent k
LEFT JOIN adr__Ewid a     ON a.adr_IdObiektu = k.kh_Id AND a.adr_TypAdresu = 1
LEFT JOIN typOstatniego t ON t.KhId = k.kh_Id
LEFT JOIN saldo        s  ON s.KhId = k.kh_Id
LEFT JOIN zamowienia   z  ON z.KhId = k.kh_Id
WHERE   ISNULL(k.kh_Zablokowany, 0) = 0
  AND   ISNULL(k.kh_Jednorazowy, 0) = 0
  AND   (t.DataOstatniego IS NULL OR t.DataOstatniego < @granica)
  -- Kartoteka z nierozliczonym rozrachunkiem nie jest kandydatem do dezaktywacji i nie
  -- pokazujemy jej wcale. Wczesniej wchodzila na liste z ostrzezeniem „saldo <> 0”, a wiec
  -- jednym kliknieciem „zaznacz wszystkie” dalo sie zamknac kartoteke, na ktorej wisza
  -- pieniadze. Dopoki rozrachunek nie jest rozliczony, nie ma o czym decydowac.
  AND   ISNULL(s.Saldo, 0) = 0
ORDER BY k.kh_Symbol;";

    /// <inheritdoc />
    public async Task<IReadOnlyList<KontrahentBezDokumentow>> BezDokumentowOdAsync(
        IGtSqlSession sql, DateTime granica, IEnumerable<string> typyDokumentow, CancellationToken ct)
    {
        // The session is checked before any symbol conversion, so a null session fails the same
        // way whatever the document types are.
        if (sql is null) throw new ArgumentNullException(nameof(sql));

        // Symbole rodzajów dokumentów zamienione na wartości dok_Typ.
        var typy = TypyDokumentowGt.NaDokTyp(typyDokumentow);
        // The ostatnie and typOstatniego CTEs both filter on @typy, so the query needs at least
        // one value. When the given symbols map to none, the call fails before reaching the
        // database.
        if (typy.Length == 0)
            throw new InvalidOperationException(
                "Analiza wymaga co najmniej jednego rodzaju dokumentu.");

        // The anonymous object's property names match the @typy and @granica placeholders. Example
        // with granica 2020-01-01: a record whose latest selected document is dated 2019-05-10
        // qualifies. A record with no selected documents also qualifies, because its date is NULL.
        // A record with a balance of 120 is left out whatever its dates, and open orders only fill
        // OtwarteZam without excluding anyone.
        return await sql.QueryAsync<KontrahentBezDokumentow>(
                SqlBezDokumentow,
                new { typy, granica },
                ct)
            .ConfigureAwait(false);
    }

    /// <inheritdoc />
    public Task<int> LiczbaAktywnychAsync(IGtSqlSession sql, CancellationToken ct)
    {
        // The statement has no parameters, so null goes in their place, and the session's task is
        // returned directly without awaiting it here.
        if (sql is null) throw new ArgumentNullException(nameof(sql));

        // Filtry analizy (niezablokowany, nie jednorazowy) — spójne z kryterium kandydata.
        return sql.ScalarAsync<int>(
            "SELECT COUNT(*) FROM kh__Kontrahent WHERE ISNULL(kh_Zablokowany, 0) = 0 " +
            "AND ISNULL(kh_Jednorazowy, 0) = 0;",
            null,
            ct);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<int>> ZCechaAsync(IGtSqlSession sql, int cechaId, CancellationToken ct)
    {
        if (sql is null) throw new ArgumentNullException(nameof(sql));
        // Zero and negative ids are rejected before the query is sent.
        if (cechaId <= 0) throw new ArgumentException("Identyfikator cechy musi być dodatni.", nameof(cechaId));

        // DISTINCT makes a record that is linked several times to the same feature appear only
        // once in the result.
        return await sql.QueryAsync<int>(
                "SELECT DISTINCT ck_IdKhnt FROM kh_CechaKh WHERE ck_IdCecha = @cechaId;",
                new { cechaId },
                ct)
            .ConfigureAwait(false);
    }
}
