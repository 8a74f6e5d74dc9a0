/*
 * Drives TaskRunner through the test task's analysis and execution phases, using fake contexts, a
 * fake task factory, a settable licence limit and a fake log. The tests check what reaches the
 * fake SQL session, the undo script and the reported usage. Each test analyses first, because
 * execution takes the AnalysisResult and its approved findings, and a real write also needs
 * PotwierdzKopie on the run before WykonajAsync. The constructor seeds three rows whose states 3,
 * 5 and 50, against the default threshold 10, give two approved rows and one warning. A second
 * class checks that a report task that declares no resources gets no Sfera and has no execution
 * phase.
 */
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Licencje;
using Priretia.MigrationAssistant.Core.Tasks;
using Xunit;

namespace Priretia.MigrationAssistant.Testy
{
    public sealed class TaskRunnerTests : IDisposable
    {
        private readonly Przebieg _przebieg = new();
        private readonly KontekstyTestowe _konteksty = new();
        private readonly ZadaniaTestowe _zadania = new();
        /// <summary>
        /// Starts unlimited, so only the tests that set Limit meet a licence refusal; Zuzycia
        /// records each usage the runner reports.
        /// </summary>
        private readonly LimitTestowy _limit = new() { Limit = LimitZadania.BezLimitu() };
        private readonly DziennikTestowy _log = new();
        private readonly TaskDescriptor _deskryptor = TaskDescriptor.Dla(typeof(ZadanieTestowe));
        private readonly TaskRunner _runner;

        public TaskRunnerTests()
        {
            _runner = new TaskRunner(_konteksty, _zadania, _limit);
            // The row source ignores its argument and returns the same three rows every time, so
            // each test sees identical candidates.
            _konteksty.Sql.Wiersze = _ => new[]
            {
                SesjaTestowa.Wiersz(("id", 1), ("stan", 3)),
                SesjaTestowa.Wiersz(("id", 2), ("stan", 5)),
                SesjaTestowa.Wiersz(("id", 3), ("stan", 50)),
            };
        }

        public void Dispose() => _przebieg.Dispose();

        private Task<AnalysisResult> Analizuj(ParametryTestowe p)
            => _runner.AnalizujAsync(_deskryptor, _przebieg.Run, p, _log, null, CancellationToken.None);

        /// <summary>
        /// Passes the analysis's own approved list, so the runner gets exactly what analysis
        /// approved.
        /// </summary>
        private Task<ExecutionResult> Wykonaj(ParametryTestowe p, AnalysisResult a, bool symulacja, CancellationToken ct = default)
            => _runner.WykonajAsync(_deskryptor, _przebieg.Run, p, a, a.Zatwierdzone, symulacja, _log, null, ct);

        [Fact]
        public async Task Analiza_daje_wiersze_z_wagami_i_odciskiem_parametrow()
        {
            var p = new ParametryTestowe();
            var wynik = await Analizuj(p);

            // States 3 and 5 lie below 10 and become clean findings, while 50 becomes a warning: 3
            // candidates, 1 warning, 2 approved. The fingerprint must equal one computed from the
            // same parameters, and analysis must write nothing.
            Assert.Equal(3, wynik.Kandydatow);
            Assert.Equal(1, wynik.ZOstrzezeniem);
            Assert.Equal(2, wynik.Zatwierdzonych);
            Assert.Equal("test.wyzeruj", wynik.IdZadania);
            Assert.Equal(ParametersFingerprint.Policz(p), wynik.OdciskParametrow);
            Assert.Empty(_konteksty.Sql.Zapisy);
        }

        [Fact]
        public async Task Wykonanie_zapisuje_zatwierdzone_pisze_skrypt_cofajacy_i_zglasza_zuzycie()
        {
            var p = new ParametryTestowe();
            var analiza = await Analizuj(p);
            // Without this confirmation real execution is refused, as a later test shows.
            _przebieg.Run.PotwierdzKopie("gt.bak");

            var wynik = await Wykonaj(p, analiza, symulacja: false);

            Assert.Equal(2, wynik.Zmienionych);
            Assert.False(wynik.Symulacja);
            Assert.Equal(2, _konteksty.Sql.Zapisy.Count);
            Assert.NotNull(wynik.SciezkaUndo);
            var skrypt = File.ReadAllText(wynik.SciezkaUndo);
            // The undo lines restore the states stored at analysis time, 3 for id 1 and 5 for id
            // 2. Usage is expected once, for the task, with the count of changed rows.
            Assert.Contains("UPDATE t SET stan = 3 WHERE id = 1", skrypt);
            Assert.Contains("UPDATE t SET stan = 5 WHERE id = 2", skrypt);
            Assert.Equal(("test.wyzeruj", 2), Assert.Single(_limit.Zuzycia));
        }

        [Fact]
        public async Task Symulacja_nie_zapisuje_nie_wymaga_kopii_ani_licencji()
        {
            // A blocked licence and an unconfirmed backup must still allow simulation, since it
            // writes nothing and reports no usage.
            _limit.Limit = LimitZadania.Zablokowane("Brak ważnej licencji.");
            var p = new ParametryTestowe();
            var analiza = await Analizuj(p);

            var wynik = await Wykonaj(p, analiza, symulacja: true);

            Assert.True(wynik.Symulacja);
            Assert.Equal(2, wynik.Symulowanych);
            Assert.Empty(_konteksty.Sql.Zapisy);
            Assert.Null(wynik.SciezkaUndo);
            Assert.Empty(_limit.Zuzycia);
        }

        [Fact]
        public async Task Wykonanie_bez_potwierdzonej_kopii_jest_odrzucone()
        {
            var p = new ParametryTestowe();
            var analiza = await Analizuj(p);

            await Assert.ThrowsAsync<BrakPotwierdzeniaKopiiException>(() => Wykonaj(p, analiza, symulacja: false));
            Assert.Empty(_konteksty.Sql.Zapisy);
        }

        [Fact]
        public async Task Limit_licencji_blokuje_zapis_wyczerpany_albo_mniejszy_niz_zatwierdzone()
        {
            var p = new ParametryTestowe();
            var analiza = await Analizuj(p);
            _przebieg.Run.PotwierdzKopie("gt.bak");

            // With either demo limit the runner must refuse before any write or usage report; the
            // first message carries 500 and the second names the 2 approved items.
            _limit.Limit = LimitZadania.Demo(0, 500);
            var ex = await Assert.ThrowsAsync<LimitLicencjiException>(() => Wykonaj(p, analiza, symulacja: false));
            Assert.Contains("500", ex.Message);

            _limit.Limit = LimitZadania.Demo(1, 500);
            ex = await Assert.ThrowsAsync<LimitLicencjiException>(() => Wykonaj(p, analiza, symulacja: false));
            Assert.Contains("zatwierdzono 2 pozycji", ex.Message);

            Assert.Empty(_konteksty.Sql.Zapisy);
            Assert.Empty(_limit.Zuzycia);
        }

        [Fact]
        public async Task Zmienione_albo_niepoprawne_parametry_i_brak_analizy_odrzucaja_wykonanie()
        {
            var p = new ParametryTestowe();
            var analiza = await Analizuj(p);
            _przebieg.Run.PotwierdzKopie("gt.bak");

            // Threshold 4 changes the parameter fingerprint, so the earlier analysis no longer
            // matches. Threshold -1 also fails Waliduj, and that refusal is expected to win, so
            // validation runs ahead of the fingerprint comparison.
            p.Prog = 4;
            await Assert.ThrowsAsync<AnalizaNiewaznaException>(() => Wykonaj(p, analiza, symulacja: false));
            p.Prog = -1;
            await Assert.ThrowsAsync<ParametryNiepoprawneException>(() => Wykonaj(p, analiza, symulacja: false));
            // A null analysis is refused the same way as a stale one.
            await Assert.ThrowsAsync<AnalizaNiewaznaException>(() => _runner.WykonajAsync(_deskryptor, _przebieg.Run,
                new ParametryTestowe(), null, analiza.Zatwierdzone, false, _log, null, CancellationToken.None));
            Assert.Empty(_konteksty.Sql.Zapisy);
        }

        [Fact]
        public async Task Przerwanie_konczy_po_biezacym_wierszu_i_zostawia_skrypt_cofajacy()
        {
            var p = new ParametryTestowe();
            var analiza = await Analizuj(p);
            _przebieg.Run.PotwierdzKopie("gt.bak");
            using var cts = new CancellationTokenSource();
            // The hook cancels after the first row, and the task checks the token at the top of
            // each loop turn, so row 2 is never written. The runner is expected to return a result
            // marked Przerwane rather than throw, keep the undo script for row 1 and report usage
            // of 1.
            _zadania.Tworz = _ => new ZadanieTestowe { PoWierszu = n => { if (n == 1) cts.Cancel(); } };

            var wynik = await Wykonaj(p, analiza, symulacja: false, cts.Token);

            Assert.True(wynik.Przerwane);
            Assert.Single(_konteksty.Sql.Zapisy);
            Assert.Contains("id = 1", File.ReadAllText(wynik.SciezkaUndo));
            Assert.Equal(("test.wyzeruj", 1), Assert.Single(_limit.Zuzycia));
        }
    }
}

namespace Priretia.MigrationAssistant.Testy
{
    public sealed class DeklaracjaZasobowTests
    {
        [Fact]
        public async Task Raport_nie_ma_fazy_wykonania_a_kontekst_nie_daje_niezadeklarowanej_Sfery()
        {
            using var przebieg = new Przebieg();
            // The factory throws NotSupportedException, so opening Sfera would surface as that
            // exception and not as the InvalidOperationException the test expects.
            var konteksty = new KontekstyTestowe { Sfera = () => throw new NotSupportedException("Sfera nie powinna być otwierana") };
            var runner = new TaskRunner(konteksty, new ZadaniaTestowe(), new LimitTestowy { Limit = LimitZadania.BezLimitu() });
            var deskryptor = TaskDescriptor.Dla(typeof(RaportTestowy));

            // One candidate shows the report saw MaSfere false; had it seen a Sfera, it would have
            // returned an empty result instead.
            var analiza = await runner.AnalizujAsync(deskryptor, przebieg.Run, null, null, null, CancellationToken.None);
            var ctx = await konteksty.DlaAnalizyAsync(deskryptor, przebieg.Run, null, null, null, CancellationToken.None);

            Assert.Equal(1, analiza.Kandydatow);
            Assert.Throws<InvalidOperationException>(() => ctx.Sfera);
            // Even a simulation of the report is refused, because it has no execution phase.
            await Assert.ThrowsAsync<InvalidOperationException>(() => runner.WykonajAsync(deskryptor, przebieg.Run, null, analiza,
                analiza.Zatwierdzone, true, null, null, CancellationToken.None));
        }
    }
}
