/*
 * Runs migration tasks end to end through TaskRunner, with a service container assembled the way
 * the host does it and a test session standing in for the database. Each test sets the rows the
 * session returns to the task's queries and analyses through Analizuj. It may then execute through
 * Wykonaj with the analysis's approved findings, and it checks finding weights, counters, the
 * writes the session recorded and the undo script written for the run. State lives in instance
 * fields, and xUnit builds a new instance for each test, so rows, limits and recorded writes start
 * fresh every time.
 */
using System.Globalization;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Licencje;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;
using Priretia.MigrationAssistant.Data;
using Priretia.MigrationAssistant.Reporting;
using Priretia.MigrationAssistant.Sfera;
using Priretia.MigrationAssistant.Sfera.Repositories;
using Priretia.MigrationAssistant.Tasks;
using Priretia.MigrationAssistant.Tasks.Dokumenty;
using Priretia.MigrationAssistant.Tasks.Kontrahenci;
using Priretia.MigrationAssistant.Tasks.Magazyny;
using Priretia.MigrationAssistant.Tasks.Rozrachunki;
using Priretia.MigrationAssistant.Tasks.Slowniki;
using Xunit;

namespace Priretia.MigrationAssistant.Testy
{
    /// <summary>
    /// Zadania przez sterownik, z kontenerem złożonym jak w hoście (AddGtSql, AddSfera, AddReporting i zadania z
    /// assembly), a baza podmiotu to sesja testowa z wierszami dla zapytania zadania.
    /// </summary>
    public sealed class ZadaniaTests : IDisposable
    {
        /// <summary>
        /// Task types are discovered by scanning this assembly, both for container registration and
        /// for the full catalog in the first test.
        /// </summary>
        private static readonly Assembly Zadania = typeof(TasksAssemblyMarker).Assembly;
        private readonly Przebieg _przebieg = new();
        /// <summary>
        /// Shared by the runner and the tests: tests set the rows its SQL session returns, read the
        /// writes it recorded, cap records with MaksRekordow and replace its Sfera factory.
        /// </summary>
        private readonly KontekstyTestowe _konteksty = new();
        /// <summary>
        /// No limit by default, so only MaksRekordow trims analyses; its Zuzycia list is checked
        /// after a simulation.
        /// </summary>
        private readonly LimitTestowy _limit = new() { Limit = LimitZadania.BezLimitu() };
        private readonly DziennikTestowy _log = new();
        private readonly ServiceProvider _kontener;
        private readonly TaskRunner _runner;
        private readonly ITaskCatalog _katalog;

        public ZadaniaTests()
        {
            // Three Add calls make up the host's registrations; _przebieg's Katalog goes to
            // AddReporting, so reporting output lands in the run's own place.
            var uslugi = new ServiceCollection();
            uslugi.AddGtSql("Data Source=(local);Initial Catalog=GT_TEST;Integrated Security=true", null)
                  .AddSfera(new SferaSettings { Serwer = "(local)", Baza = "GT_TEST" })
                  .AddReporting(_przebieg.Katalog);
            // Each type JestZadaniem accepts is registered as transient, so each resolution builds
            // a fresh task; the catalog is built from the same types with true, which the first
            // test shows keeps only the Podstawowe subset.
            var typy = Zadania.GetTypes().Where(TaskDescriptor.JestZadaniem).ToArray();
            foreach (var typ in typy) uslugi.AddTransient(typ);
            uslugi.AddSingleton<ITaskCatalog>(_ => TaskCatalog.FromTypes(typy, true));
            // ValidateOnBuild makes BuildServiceProvider throw if any registered task needs a
            // service no Add call supplies, so a missing registration fails every test at
            // construction rather than on first use.
            _kontener = uslugi.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true });
            _katalog = _kontener.GetRequiredService<ITaskCatalog>();
            // Tasks come from the container with host dependencies, while contexts and limit are
            // the test doubles.
            _runner = new TaskRunner(_konteksty, new ZadaniaTestowe { Tworz = t => (IMigrationTask)_kontener.GetRequiredService(t) }, _limit);
            // The run gets PotwierdzKopie with a file name before any test hands it to the runner.
            _przebieg.Run.PotwierdzKopie("gt.bak");
        }

        /// <summary>
        /// Disposing the container also disposes the disposable services it created, before
        /// _przebieg is released.
        /// </summary>
        public void Dispose()
        {
            _kontener.Dispose();
            _przebieg.Dispose();
        }

        /// <summary>
        /// No progress callback and no cancellation; T only selects the descriptor, and the
        /// runner's factory creates the task.
        /// </summary>
        private Task<AnalysisResult> Analizuj<T>(ITaskParameters p)
            => _runner.AnalizujAsync(TaskDescriptor.Dla(typeof(T)), _przebieg.Run, p, _log, null, CancellationToken.None);

        /// <summary>
        /// Executes exactly the findings the analysis marked Zatwierdzone, so a test changes what
        /// is written by setting that flag on findings before calling this.
        /// </summary>
        private Task<ExecutionResult> Wykonaj<T>(ITaskParameters p, AnalysisResult a, bool symulacja = false)
            => _runner.WykonajAsync(TaskDescriptor.Dla(typeof(T)), _przebieg.Run, p, a, a.Zatwierdzone, symulacja, _log, null, CancellationToken.None);

        /// <summary>
        /// Every query, whatever its SQL, gets the same rows; with no arguments every query returns
        /// nothing. Tests needing different rows per query set _konteksty.Sql.Wiersze themselves.
        /// </summary>
        private void Wiersze(params IDictionary<string, object>[] wiersze) => _konteksty.Sql.Wiersze = _ => wiersze;

        [Fact]
        public void Katalog_z_kontenera_ma_37_zadan_w_kategoriach_a_podstawowe_sa_podzbiorem()
        {
            // Built straight from the assembly, unlike _katalog, so it holds every task and is the
            // reference for the counts.
            var wszystkie = TaskCatalog.FromAssembly(Zadania);

            Assert.Equal(37, wszystkie.Wszystkie.Count);
            Assert.Equal(9, wszystkie.Drzewo.Count);
            Assert.NotNull(wszystkie.Znajdz("kontrahenci.normalizuj-nip-regon"));
            Assert.NotNull(wszystkie.Znajdz("kontrahenci.uporzadkuj-powielone-nipy"));
            // The container's catalog keeps only Podstawowe tasks, and must be non-empty yet
            // smaller than the full 37.
            Assert.All(_katalog.Wszystkie, d => Assert.True(d.Podstawowe));
            Assert.InRange(_katalog.Wszystkie.Count, 1, 36);
            // Resolving each of the 37 types proves the container can build every task, not only
            // those in _katalog.
            Assert.All(wszystkie.Wszystkie, d => Assert.IsAssignableFrom<IMigrationTask>(_kontener.GetRequiredService(d.TypZadania)));
        }

        [Fact]
        public async Task Raport_nadaje_wagi_wierszom_i_nie_ma_fazy_wykonania()
        {
            // Stan -5 gives a warning and -0.5 a clean finding, in row order.
            Wiersze(SesjaTestowa.Wiersz(("TwId", 1), ("Symbol", "A1"), ("Stan", -5m)),
                    SesjaTestowa.Wiersz(("TwId", 2), ("Symbol", "A2"), ("Stan", -0.5m)));
            var p = new StanyUjemneParams();

            var wynik = await Analizuj<StanyUjemneTask>(p);

            Assert.Equal(new[] { Severity.Ostrzezenie, Severity.Czysty }, wynik.Findings.Select(f => f.Waga));
            Assert.Contains("TwId", wynik.KolumnyUkryte);

            // Capping records at one keeps only the first row and mentions the limit in the
            // message; executing a report, even with a valid analysis, throws.
            _konteksty.MaksRekordow = 1;
            var przyciety = await Analizuj<StanyUjemneTask>(p);
            Assert.Single(przyciety.Findings);
            Assert.Contains("limit", przyciety.Komunikat);
            await Assert.ThrowsAsync<InvalidOperationException>(() => Wykonaj<StanyUjemneTask>(p, wynik));
        }

        [Fact]
        public async Task Aktualizacja_SQL_zapisuje_zatwierdzone_i_cofa_do_starych_wartosci()
        {
            // K1's code 61123 becomes 61-123 and is Czysty; K2's code 6 gives no corrected value
            // and is Wykluczony; K3 comes out Ostrzezenie. Of the three, only one row is written.
            Wiersze(SesjaTestowa.Wiersz(("AdrId", 10), ("KhId", 1), ("Symbol", "K1"), ("Nazwa", "Alfa"), ("Kod przed", "61123"), ("Kod po", "61-123"), ("Miejscowość", "Poznań"), ("Ulica", "Długa")),
                    SesjaTestowa.Wiersz(("AdrId", 11), ("KhId", 2), ("Symbol", "K2"), ("Nazwa", "Beta"), ("Kod przed", "6"), ("Kod po", null), ("Miejscowość", "Poznań"), ("Ulica", "")),
                    SesjaTestowa.Wiersz(("AdrId", 12), ("KhId", 3), ("Symbol", "K3"), ("Nazwa", "Gamma"), ("Kod przed", "60 100"), ("Kod po", "60-100"), ("Miejscowość", ""), ("Ulica", "")));
            var p = new NormalizujAdresyParams();

            var analiza = await Analizuj<NormalizujAdresyTask>(p);
            var wynik = await Wykonaj<NormalizujAdresyTask>(p, analiza);

            Assert.Equal(new[] { Severity.Czysty, Severity.Wykluczony, Severity.Ostrzezenie }, analiza.Findings.Select(f => f.Waga));
            Assert.Equal("K1 Alfa", analiza.Findings[0].Etykieta);
            Assert.Equal(1, wynik.Zmienionych);
            // The write is parameterised, while the undo script holds the old value as a literal
            // N'' string so it can run on its own.
            var zapis = Assert.Single(_konteksty.Sql.Zapisy);
            Assert.StartsWith("UPDATE adr__Ewid SET adr_Kod = @w0", zapis.Sql);
            Assert.Contains("UPDATE adr__Ewid SET adr_Kod = N'61123'", File.ReadAllText(wynik.SciezkaUndo));

            // With only the space trimming chosen, an unrecognised code does not keep the town's spaces.
            Wiersze(SesjaTestowa.Wiersz(("AdrId", 13), ("KhId", 4), ("Symbol", "K4"), ("Nazwa", "Delta"), ("Kod przed", "6"), ("Kod po", null), ("Miejscowość", " Poznań "), ("Ulica", "Długa")));
            // With PoprawKodPocztowy off, K4's unrecognised code does not stop the row: it is
            // written once, and the undo script restores the town with both spaces.
            var spacje = new NormalizujAdresyParams { PoprawKodPocztowy = false };
            var przyciete = await Wykonaj<NormalizujAdresyTask>(spacje, await Analizuj<NormalizujAdresyTask>(spacje));
            Assert.Equal(1, przyciete.Zmienionych);
            Assert.Contains("UPDATE adr__Ewid SET adr_Miejscowosc = N' Poznań '", File.ReadAllText(przyciete.SciezkaUndo));
        }

        [Fact]
        public async Task Kompensaty_jednej_naleznosci_z_kilkoma_zobowiazaniami_nie_przekraczaja_jej_reszty()
        {
            // Receivable FS 1 of 100 against liabilities of 80, 60 and 50: the first takes 80,
            // leaving 20; the second is cut to that 20; nothing is left for the third, which is
            // skipped. Hence two compensations and one skipped.
            Wiersze(SesjaTestowa.Wiersz(("FinId", 1), ("Id zobowiązania", 2), ("Symbol kontrahenta", "K1"), ("Należność", "FS 1"), ("Kwota należności", 100m), ("Kwota zobowiązania", 80m), ("Do kompensaty", 80m)),
                    SesjaTestowa.Wiersz(("FinId", 1), ("Id zobowiązania", 3), ("Symbol kontrahenta", "K1"), ("Należność", "FS 1"), ("Kwota należności", 100m), ("Kwota zobowiązania", 60m), ("Do kompensaty", 60m)),
                    SesjaTestowa.Wiersz(("FinId", 1), ("Id zobowiązania", 4), ("Symbol kontrahenta", "K1"), ("Należność", "FS 1"), ("Kwota należności", 100m), ("Kwota zobowiązania", 50m), ("Do kompensaty", 50m)));
            // One object serves as both the Sfera operations and the session the contexts hand
            // out, so what the task asks for lands in sfera.Kompensaty.
            var sfera = new RozrachunkiTestowe();
            _konteksty.Sfera = () => sfera;
            // A separate runner builds KompensatyTask directly around the recording object instead
            // of resolving it from the container.
            var runner = new TaskRunner(_konteksty, new ZadaniaTestowe { Tworz = t => new KompensatyTask(sfera) }, _limit);
            var p = new KompensatyParams { WymagajPotwierdzenia = false };

            var analiza = await runner.AnalizujAsync(TaskDescriptor.Dla(typeof(KompensatyTask)), _przebieg.Run, p, _log, null, CancellationToken.None);
            var wynik = await runner.WykonajAsync(TaskDescriptor.Dla(typeof(KompensatyTask)), _przebieg.Run, p, analiza, analiza.Zatwierdzone, false, _log, null, CancellationToken.None);

            Assert.Equal(new[] { (2, 80m), (3, 20m) }, sfera.Kompensaty);
            Assert.Equal(2, wynik.Zmienionych);
            Assert.Equal(1, wynik.Pominietych);
        }

        /// <summary>Sfera bez Subiekta GT: zapamiętuje kompensaty, o które prosi zadanie.</summary>
        private sealed class RozrachunkiTestowe : IRozrachunkiSfera, ISferaSession
        {
            /// <summary>
            /// Holds the liability id and amount of each call, in call order; the receivable id is
            /// not kept.
            /// </summary>
            public List<(int, decimal)> Kompensaty { get; } = new();

            public Task<string> KompensujAsync(ISferaSession sesja, int finIdNaleznosci, int finIdZobowiazania, decimal kwota, CancellationToken ct)
            {
                Kompensaty.Add((finIdZobowiazania, kwota));
                return Task.FromResult("hash");
            }

            /// <summary>
            /// Every other settlement operation throws NotSupportedException, so a task calling
            /// anything but KompensujAsync fails the test.
            /// </summary>
            public Task<string> ZamknijResztaAsync(ISferaSession sesja, int finId, decimal kwota, RodzajRozrachunku rodzaj, CancellationToken ct) => throw new NotSupportedException();
            public Task<string> RozliczSplataAsync(ISferaSession sesja, int finId, decimal kwota, RodzajRozrachunku rodzaj, DateTime data, string tytulem, CancellationToken ct) => throw new NotSupportedException();
            public Task<string> ProbaRozliczeniaAsync(ISferaSession sesja, int finId, decimal kwota, RodzajRozrachunku rodzaj, DateTime data, string tytulem, CancellationToken ct) => throw new NotSupportedException();
            public Task<string> UzupelnijRozrachunekAsync(ISferaSession sesja, int finIdSplaty, decimal kwota, RodzajRozrachunku rodzaj, DateTime data, string tytulem, CancellationToken ct) => throw new NotSupportedException();
            public Task<string> ProbaUzupelnieniaAsync(ISferaSession sesja, int finIdSplaty, decimal kwota, RodzajRozrachunku rodzaj, DateTime data, string tytulem, CancellationToken ct) => throw new NotSupportedException();
            public Task<T> NaWatkuStaAsync<T>(Func<T> praca, CancellationToken ct) => throw new NotSupportedException();
            public Task NaWatkuStaAsync(Action praca, CancellationToken ct) => throw new NotSupportedException();
            /// <summary>
            /// Nothing to release, so the recorded list stays readable after the session is
            /// disposed.
            /// </summary>
            public void Dispose() { }
        }

        [Fact]
        public async Task Usuniecie_SQL_odtwarza_pelny_wiersz_a_wiersz_ktory_zniknal_jest_pominiety()
        {
            // The full-row query gets category 5's columns; every other query gets the three
            // candidate categories.
            _konteksty.Sql.Wiersze = sql => sql.StartsWith("SELECT * FROM sl_Kategoria")
                ? new[] { SesjaTestowa.Wiersz(("kat_Id", 5), ("kat_Nazwa", "Stara")) }
                : new[] { SesjaTestowa.Wiersz(("KatId", 5), ("Nazwa", "Stara"), ("Typ", 1)),
                          SesjaTestowa.Wiersz(("KatId", 6), ("Nazwa", "Kasa"), ("Typ", 1)),
                          SesjaTestowa.Wiersz(("KatId", 7), ("Nazwa", "Inna"), ("Typ", 1)) };
            // Protected names match regardless of case: kasa shields Kasa, which comes out
            // Wykluczony.
            var p = new NieuzywaneKategorieParams { ChronioneNazwy = "kasa" };
            var analiza = await Analizuj<NieuzywaneKategorieTask>(p);
            // During execution the full-row query returns category 5 until a write is recorded and
            // nothing after; so 5 is deleted, and category 7, read after that deletion, looks
            // vanished and is skipped rather than counted as an error.
            _konteksty.Sql.Wiersze = sql => sql.StartsWith("SELECT * FROM sl_Kategoria") && !_konteksty.Sql.Zapisy.IsEmpty
                ? Array.Empty<IDictionary<string, object>>()
                : new[] { SesjaTestowa.Wiersz(("kat_Id", 5), ("kat_Nazwa", "Stara")) };

            var wynik = await Wykonaj<NieuzywaneKategorieTask>(p, analiza);

            Assert.Equal(new[] { Severity.Czysty, Severity.Wykluczony, Severity.Czysty }, analiza.Findings.Select(f => f.Waga));
            Assert.Equal(1, wynik.Zmienionych);
            Assert.Equal(1, wynik.Pominietych);
            Assert.Equal(0, wynik.Blednych);
            Assert.Equal("DELETE FROM sl_Kategoria WHERE kat_Id = @klucz;", Assert.Single(_konteksty.Sql.Zapisy).Sql);
            // The undo script turns on identity insert and re-inserts the row with the columns
            // read before deletion, so kat_Id comes back unchanged.
            var undo = File.ReadAllText(wynik.SciezkaUndo);
            Assert.Contains("SET IDENTITY_INSERT sl_Kategoria ON;", undo);
            Assert.Contains("INSERT INTO sl_Kategoria (kat_Id, kat_Nazwa)", undo);
        }

        [Fact]
        public void Kwota_wpisana_w_kulturze_operatora_znaczy_te_kwote_a_tekst_profilu_jest_niezmienny()
        {
            var p = new RozliczGroszeParams();
            // Opisz describes each parameter; Ustaw parses text into the property.
            var prog = ParameterInspector.Opisz(p).Single(o => o.Nazwa == nameof(RozliczGroszeParams.Prog));

            // With pl-PL the comma is the decimal separator, so 0,05 is 0.05; without a culture,
            // 1.5 is read with the point, as profile text is.
            prog.Ustaw(p, "0,05", CultureInfo.GetCultureInfo("pl-PL"));
            Assert.Equal(0.05m, p.Prog);
            prog.Ustaw(p, "1.5");
            Assert.Equal(1.5m, p.Prog);
        }

        [Fact]
        public async Task Wlasny_zapis_SQL_pomija_wiersz_bez_zmiany_a_bez_wierszy_analiza_jest_pusta()
        {
            // K1's NIP loses its dashes; K2's is the same before and after, so execution skips it.
            Wiersze(SesjaTestowa.Wiersz(("KhId", 1), ("AdrId", 10), ("Symbol", "K1"), ("Nazwa", "Alfa"), ("NIP przed", "123-456-78-90"), ("NIP po", "1234567890")),
                    SesjaTestowa.Wiersz(("KhId", 2), ("AdrId", 11), ("Symbol", "K2"), ("Nazwa", "Beta"), ("NIP przed", "1234567891"), ("NIP po", "1234567891")));
            var p = new NormalizujNipParams();
            var analiza = await Analizuj<NormalizujNipTask>(p);

            var wynik = await Wykonaj<NormalizujNipTask>(p, analiza);

            Assert.Equal(1, wynik.Zmienionych);
            Assert.Equal(1, wynik.Pominietych);
            // The undo statement restores the NIP in adr__Ewid by AdrId 10, not by KhId.
            Assert.Contains("UPDATE adr__Ewid SET adr_NIP = N'123-456-78-90' WHERE adr_Id = 10;", File.ReadAllText(wynik.SciezkaUndo));

            // With no rows the analysis is Pusty, and executing it does nothing: Licznik 0 and no
            // undo file.
            Wiersze();
            var pusta = await Analizuj<NormalizujNipTask>(p);
            Assert.True(pusta.Pusty);
            var nic = await Wykonaj<NormalizujNipTask>(p, pusta);
            Assert.Equal(0, nic.Licznik);
            Assert.Null(nic.SciezkaUndo);
        }

        [Fact]
        public async Task Zadanie_Sfery_analizuje_przez_SQL_i_symuluje_bez_polaczenia_z_GT()
        {
            Wiersze(SesjaTestowa.Wiersz(("DokId", 1), ("Numer", "ZK 1/2020"), ("Symbol kontrahenta", "K1"), ("Brutto", 100m)),
                    SesjaTestowa.Wiersz(("DokId", 2), ("Numer", "ZK 2/2020"), ("Symbol kontrahenta", "K2"), ("Brutto", 90000m)));
            // Any attempt to open Sfera throws, so the simulation must run without it.
            _konteksty.Sfera = () => throw new InvalidOperationException("Sfera nie powinna być otwierana w symulacji");
            // Orders above 50000 are excluded: the 90000 one comes out Wykluczony.
            var p = new DomknijZamowieniaParams { PomijajPowyzej = 50000m };

            var analiza = await Analizuj<DomknijZamowieniaTask>(p);
            var wynik = await Wykonaj<DomknijZamowieniaTask>(p, analiza, symulacja: true);

            Assert.Equal(new[] { Severity.Czysty, Severity.Wykluczony }, analiza.Findings.Select(f => f.Waga));
            Assert.Equal(1, wynik.Symulowanych);
            // Only the one clean order is simulated, and the limit records no usage.
            Assert.Empty(_limit.Zuzycia);
        }

        [Fact]
        public async Task Powielone_NIPy_bez_flagi_dezaktywuja_duplikaty_zapisem_SQL()
        {
            // The CAST query reading kh_Zablokowany returns 0, the value the undo script puts
            // back; every other query returns the contractors, K1 and K2 sharing a NIP.
            _konteksty.Sql.Wiersze = sql => sql.Contains("SELECT CAST(ISNULL(kh_Zablokowany")
                ? new[] { SesjaTestowa.Wiersz(("v", 0)) }
                : new[] { SesjaTestowa.Wiersz(("KhId", 1), ("NIP", "1234567890"), ("Symbol", "K1"), ("Nazwa", "Alfa"), ("Zablokowany", false), ("Dokumentów", 9)),
                          SesjaTestowa.Wiersz(("KhId", 2), ("NIP", "1234567890"), ("Symbol", "K2"), ("Nazwa", "Alfa\r\nbis\nsp. j."), ("Zablokowany", false), ("Dokumentów", 1)),
                          SesjaTestowa.Wiersz(("KhId", 3), ("NIP", "9999999999"), ("Symbol", "K3"), ("Nazwa", "Solo"), ("Zablokowany", false), ("Dokumentów", 1)) };
            // Sfera throws, so the write can only go through SQL.
            _konteksty.Sfera = () => throw new InvalidOperationException("bez flagi zapis idzie przez SQL");
            var p = new UporzadkujPowieloneNipyParams();

            var analiza = await Analizuj<UporzadkujPowieloneNipyTask>(p);
            Assert.All(analiza.Findings, f => Assert.Equal(Severity.Ostrzezenie, f.Waga));
            // K1 and K2 are the candidates; K3's unique NIP is not, and the test approves K2 alone
            // before executing.
            Assert.Equal(2, analiza.Kandydatow);
            analiza.Findings.Single(f => f.Klucz == "2").Zatwierdzone = true;
            var wynik = await Wykonaj<UporzadkujPowieloneNipyTask>(p, analiza);

            Assert.Equal(1, wynik.Zmienionych);
            var undo = File.ReadAllText(wynik.SciezkaUndo);
            Assert.Contains("UPDATE kh__Kontrahent SET kh_Zablokowany = 0 WHERE kh_Id = 2;", undo);
            // A name written on several lines stays inside its one comment line.
            Assert.Contains("-- kh_Id=2 · K2 Alfa bis sp. j. · duplikat", undo);
        }

        [Fact]
        public async Task Powtorzone_formy_platnosci_licza_kartoteki_ktore_ich_uzywaja()
        {
            // Rows with Form z nazwą 2 are duplicates; Gotówka, with 1, yields no finding. The
            // assessment takes Kartotek: 4 gives duplikat, 4 dok., and 0 gives duplikat bez
            // użycia.
            Wiersze(SesjaTestowa.Wiersz(("FpId", 1), ("Nazwa", "Przelew"), ("Form z nazwą", 2), ("Kartotek", 4)),
                    SesjaTestowa.Wiersz(("FpId", 2), ("Nazwa", "PRZELEW"), ("Form z nazwą", 2), ("Kartotek", 0)),
                    SesjaTestowa.Wiersz(("FpId", 3), ("Nazwa", "Gotówka"), ("Form z nazwą", 1), ("Kartotek", 7)));

            var analiza = await Analizuj<FormyPlatnosciDuplikatyTask>(new FormyPlatnosciDuplikatyParams());

            Assert.Equal(new[] { "duplikat, 4 dok.", "duplikat bez użycia" }, analiza.Findings.Select(f => f.Ocena));
        }
    }
}
