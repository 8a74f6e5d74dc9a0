/*
 * Finds active users with no documents in a recent period and, when enabled, switches them off by
 * writing uz_Status through the ZadanieAktualizacjiSql base. The query derives a boundary date
 * from the run's reference date. For each user with status 1 it then reads the date of their last
 * document and the number of documents since the boundary, matched by employee id. Ocen grades
 * rows only in deactivation mode, and Pokazac hides every user with documents in the period.
 * NoweWartosci supplies the value to write and StareWartosci the value to restore.
 */
using System;
using System.Collections.Generic;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Tasks.Wspolne;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Slowniki
{
    public sealed class UzytkownicyNieaktywniParams : ITaskParameters
    {
        [Param("Brak aktywności od (miesięcy)", Min = 1, Max = 240, Kolejnosc = 10)]
        public int MiesiecyBezAktywnosci { get; set; } = 12;

        /// <summary>
        /// When false, every row is excluded and the action label becomes 'raport'.
        /// </summary>
        [Param("Dezaktywuj znalezionych użytkowników", Podpowiedz = "wyłączone: zadanie działa jako raport", Kolejnosc = 20)]
        public bool Dezaktywuj { get; set; } = true;

        public ValidationResult Waliduj() => ValidationResult.Ok;
    }

    /// <summary>
    /// Użytkownicy aktywni bez dokumentów za dany okres.
    /// </summary>
    [MigrationTask(Id = "slowniki.uzytkownicy-nieaktywni", Nazwa = "Użytkownicy bez dokumentów", Kategoria = TaskCategory.Slowniki,
        Resources = TaskResources.Sql | TaskResources.SqlWrite, Ryzyko = TaskRisk.Niskie, Odwracalne = true, Podstawowe = false,
        Wplyw = WplywNaMigracje.Higiena)]
    public sealed class UzytkownicyNieaktywniTask
        : ZadanieAktualizacjiSql<UzytkownicyNieaktywniParams>
    {
        protected override string Tabela => "pd_Uzytkownik";
        protected override string KolumnaKlucza => "uz_Id";

        protected override string Akcja(UzytkownicyNieaktywniParams p) =>
            p.Dezaktywuj ? "Dezaktywuj konto" : "raport";

        protected override ZapytanieAnalizy Zapytanie(ITaskContext ctx, UzytkownicyNieaktywniParams p)
        {
            // With 12 months the boundary lies one year before DataOdniesienia. AddMonths clamps
            // the day to the last day of a shorter target month.
            var granica = ctx.Run.DataOdniesienia.AddMonths(-p.MiesiecyBezAktywnosci);

            // A user with a null uz_IdPracownika matches no document. That user gets a null last
            // date and a count of 0, and so looks like someone who never issued a document.
            return new ZapytanieAnalizy(@"
SELECT  u.uz_Id         AS UzId,
        u.uz_Login      AS Login,
        u.uz_Imie       AS Imię,
        u.uz_Nazwisko   AS Nazwisko,
        u.uz_Status     AS Aktywny,
        u.uz_IdPracownika AS [Id pracownika],
        (SELECT MAX(d.dok_DataWyst) FROM dok__Dokument d
          WHERE d.dok_PersonelId = u.uz_IdPracownika)                        AS [Ostatni dokument],
        (SELECT COUNT(*) FROM dok__Dokument d
          WHERE d.dok_PersonelId = u.uz_IdPracownika
            AND d.dok_DataWyst >= @granica)                                  AS [Dokumentów w okresie]
FROM    pd_Uzytkownik u
WHERE   ISNULL(u.uz_Status, 0) = 1
ORDER BY u.uz_Login;", new { granica }, "UzId", new[] { "Login", "Nazwisko" })
            {
                KolumnyTechniczne = new[] { "Id pracownika" },
            };
        }

        protected override OcenaWiersza Ocen(IDictionary<string, object?> wiersz, UzytkownicyNieaktywniParams p)
        {
            // Report mode is checked first, so no row becomes a candidate however inactive the
            // user is.
            if (!p.Dezaktywuj)
                return OcenaWiersza.Wykluczony("tryb raportu");

            var dokumentow = Liczba(wiersz, "Dokumentów w okresie");
            if (dokumentow > 0)
                return OcenaWiersza.Wykluczony($"{dokumentow} dok. w okresie");

            // A user who never issued a document is still a candidate, but starts as an unreviewed
            // warning. A user whose last document predates the boundary is clean.
            if (!wiersz.TryGetValue("Ostatni dokument", out var ost) || ost is null)
                return OcenaWiersza.Ostrzezenie("nigdy nie wystawił dokumentu", Przejrzane: false);

            return OcenaWiersza.Czysty("bez aktywności w okresie");
        }

        protected override bool Pokazac(IDictionary<string, object?> wiersz, OcenaWiersza ocena,
            UzytkownicyNieaktywniParams p)
        {
            // Applies in both modes, regardless of the verdict.
            return Liczba(wiersz, "Dokumentów w okresie") == 0;
        }

        protected override IDictionary<string, object?> NoweWartosci(Finding f, UzytkownicyNieaktywniParams p)
        {
            // Only uz_Status is written.
            return new Dictionary<string, object?> { ["uz_Status"] = false };
        }

        /// <summary>
        /// Always restores true, which matches the query: it only selects users whose status is 1.
        /// </summary>
        protected override IDictionary<string, object?> StareWartosci(Finding f, UzytkownicyNieaktywniParams p)
        {
            return new Dictionary<string, object?> { ["uz_Status"] = true };
        }

        private static int Liczba(IDictionary<string, object?> w, string k)
        {
            return w.TryGetValue(k, out var v) && v is not null
                ? Convert.ToInt32(v, System.Globalization.CultureInfo.InvariantCulture) : 0;
        }
    }
}
