/*
 * Lists the primary-address NIPs of non-one-off contractors whose stored text differs from a
 * normalised form and rates each row. For approved findings it writes the normalised NIP back to
 * adr_NIP, one finding at a time. All normalising happens in SQL. Ocen only compares the before
 * and after columns. ExecuteAsync reads both from the finding and rejects rows that have no
 * address or no change.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Data.GtCommands;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Kontrahenci
{
    public sealed class NormalizujNipParams : ITaskParameters
    {
        [Param("Odznacz rekordy z NIP-em o złej długości", Podpowiedz = "po normalizacji polski NIP powinien mieć 10 cyfr", Kolejnosc = 10)]
        public bool OstrzegajZlaDlugosc { get; set; } = true;

        /// <summary>
        /// No combination of options is invalid, so validation always passes.
        /// </summary>
        public ValidationResult Waliduj() => ValidationResult.Ok;
    }

    [MigrationTask(Id = "kontrahenci.normalizuj-nip-regon", Nazwa = "Normalizacja NIP", Kategoria = TaskCategory.Kontrahenci,
        Resources = TaskResources.Sql | TaskResources.SqlWrite, Ryzyko = TaskRisk.Niskie, Odwracalne = true, Podstawowe = true,
        Wplyw = WplywNaMigracje.Bloker)]
    public sealed class NormalizujNipTask : ZadanieSqloweBase<NormalizujNipParams>
    {
        protected override string Akcja(NormalizujNipParams p) => "Normalizuj";

        protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, NormalizujNipParams p)
        {
            // The chained CROSS APPLYs first uppercase the value. They then strip NCHAR(160), tab,
            // CR, LF, space, hyphen, NCHAR(8211), dot, comma and slash, and drop up to two leading
            // PL prefixes. The first digits-only candidate wins, otherwise the stripped text is
            // kept; for example " pl 123-456-78-90" gives "1234567890". Values that start with two
            // letters other than PL and contain a digit are skipped. The DATALENGTH test catches
            // differences in trailing spaces only, which <> ignores.
            var z = new ZapytanieAnalizy(@"
SELECT  k.kh_Id     AS KhId,
        a.adr_Id    AS AdrId,
        k.kh_Symbol AS Symbol,
        a.adr_Nazwa AS Nazwa,
        a.adr_NIP   AS [NIP przed],
        y.NipPo     AS [NIP po]
FROM    kh__Kontrahent k
JOIN    adr__Ewid a
     ON a.adr_IdObiektu = k.kh_Id AND a.adr_TypAdresu = 1

CROSS APPLY ( SELECT 
    REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(
        UPPER(CAST(ISNULL(a.adr_NIP, N'') AS nvarchar(60))),
        NCHAR(160), N''), CHAR(9), N''), CHAR(10), N''), CHAR(13), N''), N' ', N''),
        N'-', N''), NCHAR(8211), N''), N'.', N''), N',', N''), N'/', N'') AS NipBezSmieci ) x
CROSS APPLY ( SELECT 
    CASE WHEN LEFT(x.NipBezSmieci, 2) = N'PL'
         THEN SUBSTRING(x.NipBezSmieci, 3, LEN(x.NipBezSmieci))
         ELSE x.NipBezSmieci END AS Nip1 ) p
CROSS APPLY ( SELECT 
    CASE WHEN LEFT(p.Nip1, 2) = N'PL'
         THEN SUBSTRING(p.Nip1, 3, LEN(p.Nip1))
         ELSE p.Nip1 END AS Nip2 ) q
CROSS APPLY ( SELECT 
    CASE WHEN LEN(q.Nip2) > 0 AND q.Nip2 NOT LIKE N'%[^0-9]%' THEN q.Nip2
         WHEN LEN(p.Nip1) > 0 AND p.Nip1 NOT LIKE N'%[^0-9]%' THEN p.Nip1
         ELSE x.NipBezSmieci END AS NipPo ) y
WHERE   ISNULL(k.kh_Jednorazowy, 0) = 0
  AND   a.adr_NIP IS NOT NULL
  AND   NOT 
    ( x.NipBezSmieci LIKE N'[A-Z][A-Z]%[0-9]%' AND LEFT(x.NipBezSmieci, 2) <> N'PL' )
  AND   ( CAST(ISNULL(a.adr_NIP, N'') AS nvarchar(60)) <> y.NipPo
       OR DATALENGTH(CAST(ISNULL(a.adr_NIP, N'') AS nvarchar(60))) <> DATALENGTH(y.NipPo) )
ORDER BY k.kh_Symbol;", null, "KhId", "Symbol", "Nazwa");
            // The counter covers all non-one-off contractors, including those without a NIP.
            z.SqlLicznika = "SELECT COUNT(*) FROM kh__Kontrahent WHERE ISNULL(kh_Jednorazowy, 0) = 0;";
            z.KolumnyTechniczne = new[] { "AdrId" };
            return z;
        }

        protected override OcenaWiersza Ocen(IDictionary<string, object?> wiersz, NormalizujNipParams p)
        {
            var przed = Tekst(wiersz, "NIP przed"); var po = Tekst(wiersz, "NIP po");
            // A whitespace-only NIP such as " " is listed through the DATALENGTH test and
            // normalises to an empty string, so it warns here instead of silently clearing the
            // field.
            if (przed.Length > 0 && po.Length == 0)
                return OcenaWiersza.Ostrzezenie($"NIP „{przed}” → puste pole");
            // The length check applies only to a non-empty result; for example, with the option
            // on, "123456789" warns with 9 characters.
            if (p.OstrzegajZlaDlugosc && po.Length > 0 && po.Length != 10)
                return OcenaWiersza.Ostrzezenie($"NIP: {po.Length} znaków → {po}");
            // A clean row carries a message only when the NIP really changes to a non-empty value.
            return string.Equals(przed, po, StringComparison.Ordinal) || po.Length == 0
                ? OcenaWiersza.Czysty()
                : OcenaWiersza.Czysty($"NIP → {po}");
        }

        protected override Task<ExecutionResult> ExecuteAsync(ITaskContext ctx, NormalizujNipParams p, IReadOnlyList<Finding> zatwierdzone, CancellationToken ct) =>
            WykonajPoKoleiAsync(ctx, zatwierdzone, async (f, token) =>
            {
                var adrId = f.Wartosc<int>("AdrId");
                var przed = f.Wartosc<string>("NIP przed") ?? string.Empty;
                var po = f.Wartosc<string>("NIP po") ?? string.Empty;
                // Both checks run before any SQL, so a finding with no positive address id, or
                // with ordinally equal values, fails without writing anything.
                if (adrId <= 0)
                    throw new InvalidOperationException("Kartoteka nie ma adresu siedziby, a NIP leży właśnie w nim (adr__Ewid, adr_TypAdresu = 1). Nie ma czego poprawić.");
                if (string.Equals(przed, po, StringComparison.Ordinal))
                    throw new NicDoPoprawieniaException("NIP jest już w postaci docelowej");
                // Besides the new NIP, the update gets the previous value and a label made from
                // the finding's label.
                await ctx.Sql.ExecuteAsync(
                    SqlKomendy.Aktualizuj("adr__Ewid", "adr_Id", adrId, "adr_NIP", po, przed,
                                          f.Etykieta + " · NIP"), token).ConfigureAwait(false);
                return $"NIP {Pusty(przed)} → {Pusty(po)}";
            }, ct);

        private static string Pusty(string tekst) => tekst.Length > 0 ? tekst : "(puste)";
        /// <summary>
        /// A missing column or a null value reads as an empty string, so Ocen's length tests never
        /// see null.
        /// </summary>
        private static string Tekst(IDictionary<string, object?> wiersz, string kolumna) =>
            wiersz.TryGetValue(kolumna, out var v) && v is not null ? v.ToString()! : string.Empty;
    }
}
