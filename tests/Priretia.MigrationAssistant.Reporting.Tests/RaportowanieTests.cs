/*
 * Runs the test task once for real through TaskRunner, then feeds the analysis and execution
 * results into the SQLite run journal and the XLSX exporter. A third test round-trips a run plan
 * through a JSON profile. Rows 7 (state 2) and 8 (state 90), against threshold 10, give two
 * candidates, one approved row and one changed row. Each test owns a Przebieg whose folder holds
 * the journal file and the reports, and it is disposed after the test.
 */
using ClosedXML.Excel;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Licencje;
using Priretia.MigrationAssistant.Core.Tasks;
using Priretia.MigrationAssistant.Reporting;
using Xunit;

namespace Priretia.MigrationAssistant.Testy
{
    /// <summary>Dziennik przebiegów, eksport XLSX i profile — przez wyniki prawdziwego sterownika.</summary>
    public sealed class RaportowanieTests : IDisposable
    {
        private readonly Przebieg _przebieg = new();
        private readonly KontekstyTestowe _konteksty = new();
        private readonly TaskDescriptor _deskryptor = TaskDescriptor.Dla(typeof(ZadanieTestowe));
        private readonly TaskRunner _runner;
        /// <summary>
        /// The threshold is set explicitly, so the expected approvals do not depend on the default.
        /// </summary>
        private readonly ParametryTestowe _parametry = new() { Prog = 10 };

        public RaportowanieTests()
        {
            _runner = new TaskRunner(_konteksty, new ZadaniaTestowe(), new LimitTestowy { Limit = LimitZadania.BezLimitu() });
            _konteksty.Sql.Wiersze = _ => new[]
            {
                SesjaTestowa.Wiersz(("id", 7), ("stan", 2)),
                SesjaTestowa.Wiersz(("id", 8), ("stan", 90)),
            };
        }

        public void Dispose() => _przebieg.Dispose();

        /// <summary>
        /// Runs analysis, backup confirmation and real execution in the order the runner requires;
        /// the backup name is what the journal later reports as KopiaBazy.
        /// </summary>
        private async Task<(AnalysisResult, ExecutionResult)> Przebiegnij()
        {
            var log = new DziennikTestowy();
            var analiza = await _runner.AnalizujAsync(_deskryptor, _przebieg.Run, _parametry, log, null, CancellationToken.None);
            _przebieg.Run.PotwierdzKopie("gt.bak");
            var wykonanie = await _runner.WykonajAsync(_deskryptor, _przebieg.Run, _parametry, analiza, analiza.Zatwierdzone, false, log, null, CancellationToken.None);
            return (analiza, wykonanie);
        }

        [Fact]
        public async Task Dziennik_SQLite_zapisuje_analize_i_wykonanie()
        {
            var (analiza, wykonanie) = await Przebiegnij();
            IRunJournal dziennik = new RunJournal(Path.Combine(_przebieg.Katalog, "dziennik.sqlite"));

            // The analysis row is written first, and its returned id links the execution record to
            // it.
            long id = dziennik.ZapiszAnalize(_przebieg.Run, _deskryptor, ParametersFingerprint.Opis(_parametry), analiza);
            dziennik.ZapiszWykonanie(id, wykonanie, false);

            // One journal entry is expected for the pair, joining the analysis counts (2
            // candidates, 1 approved) with the execution results (1 changed, the undo path, a
            // finish time).
            var wpis = Assert.Single(dziennik.Ostatnie(10));
            Assert.Equal("test.wyzeruj", wpis.IdZadania);
            Assert.Equal(2, wpis.Kandydatow);
            Assert.Equal(1, wpis.Zatwierdzonych);
            Assert.Equal(1, wpis.Zmienionych);
            Assert.Equal("gt.bak", wpis.KopiaBazy);
            Assert.Equal(wykonanie.SciezkaUndo, wpis.SciezkaUndo);
            Assert.NotNull(wpis.Zakonczono);
        }

        [Fact]
        public async Task Eksport_XLSX_analizy_i_wykonania_trafia_do_raportow_przebiegu()
        {
            var (analiza, wykonanie) = await Przebiegnij();
            var eksport = new XlsxExporter();

            string plikAnalizy = eksport.EksportujAnalize(_deskryptor, _parametry, analiza, _przebieg.Run);
            string plikWykonania = eksport.EksportujWykonanie(_deskryptor, _parametry, wykonanie, _przebieg.Run);

            // Exports are expected under the run folder's raporty subfolder.
            Assert.StartsWith(Path.Combine(_przebieg.Katalog, "raporty"), plikAnalizy);
            using (var xlsx = new XLWorkbook(plikAnalizy))
            {
                // Joining every used cell with | turns cell order into a searchable string. The
                // approved row should show "tak" right before state 2, the warned row "nie" right
                // before 90, and the Param label Próg should appear.
                var tekst = string.Join("|", xlsx.Worksheets.SelectMany(a => a.CellsUsed()).Select(c => c.GetString()));
                Assert.Contains("|tak|2|", tekst);
                Assert.Contains("|nie|90", tekst);
                Assert.Contains("Próg", tekst);
            }
            using (var xlsx = new XLWorkbook(plikWykonania))
            {
                var tekst = string.Join("|", xlsx.Worksheets.SelectMany(a => a.CellsUsed()).Select(c => c.GetString()));
                Assert.Contains("Pozycja 7", tekst);
                Assert.Contains("zmieniony", tekst);
                // Only changed rows appear in the execution export, so row 8, which was never
                // approved, is absent.
                Assert.DoesNotContain("Pozycja 8", tekst);
            }
        }

        [Fact]
        public void Profil_JSON_zapisany_i_otwarty_odtwarza_plan_z_parametrami()
        {
            var plan = new RunPlan("Etap 1");
            plan.Dodaj(_deskryptor, new ParametryTestowe { Prog = 42 });
            IProfileStore profile = new JsonProfileStore();
            string plik = Path.Combine(_przebieg.Katalog, "GT_TEST.etap1.json");

            profile.Zapisz(RunProfileMapper.DoProfilu(plan, _przebieg.Run), plik);
            var profil = profile.Wczytaj(plik);
            // An item naming an unknown task is added after loading, to check that DoPlanu skips
            // it with a warning instead of failing.
            profil.Pozycje.Add(new RunProfileItem { IdZadania = "nie.ma.takiego", Kolejnosc = 2 });
            var odtworzony = RunProfileMapper.DoPlanu(profil, TaskCatalog.FromTypes(new[] { typeof(ZadanieTestowe) }), out var ostrzezenia);

            Assert.Equal("GT_TEST", profil.Baza);
            // Only the known task survives, with Prog 42 read back from the JSON.
            var pozycja = Assert.Single(odtworzony.Pozycje);
            Assert.Equal(42, ((ParametryTestowe)pozycja.Parametry).Prog);
            Assert.Contains(ostrzezenia, o => o.Contains("nie.ma.takiego"));
        }
    }
}
