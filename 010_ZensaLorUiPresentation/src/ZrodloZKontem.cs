/*
 * Combines licence entries from a local source with the licences listed on the user's account into
 * one list for display. PobierzAsync reads the local entries and falls back to an unsynchronised
 * read when a forced sync reports no licence. It returns the local entries alone for a logged-out
 * user or when the account call fails. Otherwise Scal merges both lists by key, pairs
 * clock-blocked keyless entries with matching account licences, converts the remaining account
 * licences through ZLicencjiKonta and removes dead duplicates per program. The remembered
 * no-licence error is rethrown only when the result offers neither a licence nor a clock block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Exceptions;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation
{
    public sealed class ZrodloZKontem : IZrodloLicencji
    {
        /// <summary>
        /// Error code that makes a forced sync fall back to a read without sync instead of failing
        /// at once.
        /// </summary>
        private const string KodBrakuLicencji = "NO_LICENSE";
        private readonly IZrodloLicencji _miejscowe;
        private readonly ILicencjeKonta _konto;
        /// <summary>
        /// When this is null the user is treated as logged in, so the account is queried.
        /// </summary>
        private readonly Func<bool>? _czyZalogowany;
        /// <summary>
        /// Trimmed current-program symbol, or null when blank; ZLicencjiKonta uses it to mark
        /// account licences that belong to other programs.
        /// </summary>
        private readonly string? _symbolProgramu;

        public ZrodloZKontem(IZrodloLicencji miejscowe, ILicencjeKonta konto,
            Func<bool>? czyZalogowany = null, string? symbolProgramu = null)
        {
            _miejscowe = miejscowe ?? throw new ArgumentNullException(nameof(miejscowe));
            _konto = konto ?? throw new ArgumentNullException(nameof(konto));
            _czyZalogowany = czyZalogowany;
            _symbolProgramu = string.IsNullOrWhiteSpace(symbolProgramu) ? null : symbolProgramu.Trim();
        }

        public async Task<IReadOnlyList<PozycjaLicencji>> PobierzAsync(
            bool wymusSynchronizacje, CancellationToken anulowanie)
        {
            LicenseException? brakMiejscowej = null;
            IReadOnlyList<PozycjaLicencji> miejscowe;
            try
            {
                miejscowe = await _miejscowe
                    .PobierzAsync(wymusSynchronizacje, anulowanie)
                    .ConfigureAwait(false);
            }
            catch (LicenseException blad) when (wymusSynchronizacje && blad.ErrorCode == KodBrakuLicencji)
            {
                // This path is reached only for a forced sync failing with the no-licence code;
                // other errors, and the same code without forced sync, propagate. The error is
                // kept so it can still be thrown if nothing usable turns up.
                brakMiejscowej = blad;
                miejscowe = await OdczytajBezSynchronizacjiAsync(anulowanie).ConfigureAwait(false);
            }

            // For a logged-out user the account is skipped. The kept error is rethrown unless a
            // local entry carries a clock block, in which case the list is returned so that entry
            // is shown.
            if (_czyZalogowany != null && !_czyZalogowany())
            {
                if (brakMiejscowej != null && !MaBlokadeZegara(miejscowe))
                {
                    throw brakMiejscowej;
                }

                return miejscowe;
            }

            IReadOnlyList<LicencjaKonta> zKonta;
            try
            {
                // Cancellation propagates, but any other failure of the account call returns the
                // local list as it is, without rethrowing a kept no-licence error.
                zKonta = await _konto.PobierzAsync(anulowanie).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                return miejscowe;
            }

            var scalone = Scal(miejscowe, zKonta, _symbolProgramu);
            // After merging, the kept error is thrown only if no entry has a licence and none is
            // clock-blocked; e.g. an account with one active licence suppresses it.
            if (brakMiejscowej != null && !MaChocJednaLicencje(scalone) && !MaBlokadeZegara(scalone))
            {
                throw brakMiejscowej;
            }

            return scalone;
        }

        /// <summary>
        /// Retries the local source without sync. Any failure other than cancellation yields an
        /// empty list, so the caller continues with account data only.
        /// </summary>
        private async Task<IReadOnlyList<PozycjaLicencji>> OdczytajBezSynchronizacjiAsync(
            CancellationToken anulowanie)
        {
            try
            {
                return await _miejscowe.PobierzAsync(false, anulowanie).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                return Array.Empty<PozycjaLicencji>();
            }
        }

        private static bool MaChocJednaLicencje(IReadOnlyList<PozycjaLicencji> pozycje)
        {
            foreach (var pozycja in pozycje)
            {
                if (pozycja.MaLicencje)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool MaBlokadeZegara(IReadOnlyList<PozycjaLicencji> pozycje)
        {
            return pozycje.Any(p => p.ZablokowanaZmianaCzasu);
        }

        private static IReadOnlyList<PozycjaLicencji> Scal(
            IReadOnlyList<PozycjaLicencji> miejscowe, IReadOnlyList<LicencjaKonta> zKonta,
            string? symbolProgramu)
        {
            // wpisy pairs each entry with the names used for duplicate grouping; klucze holds the
            // keys already placed, compared ignoring case.
            var wpisy = new List<WpisPulpitu>();
            var klucze = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var blokady = new List<PozycjaLicencji>();

            foreach (var pozycja in miejscowe)
            {
                // Keyless local entries are dropped, except clock-blocked ones, which are set
                // aside to be paired with an account licence.
                if (string.IsNullOrWhiteSpace(pozycja.Klucz))
                {
                    if (pozycja.ZablokowanaZmianaCzasu)
                    {
                        blokady.Add(pozycja);
                    }

                    continue;
                }

                // An account licence with the same key, ignoring case, only adds its product name
                // and level; the local entry stays the base.
                var zKontoLicencja = zKonta.FirstOrDefault(l =>
                    string.Equals(l.Klucz, pozycja.Klucz, StringComparison.OrdinalIgnoreCase));
                var wzbogacona = zKontoLicencja == null
                    ? pozycja
                    : pozycja.ZNazwamiZKonta(zKontoLicencja.NazwaProduktu, zKontoLicencja.Poziom);
                wpisy.Add(new WpisPulpitu(wzbogacona, new[] { pozycja.NazwaProgramu }));
                klucze.Add(pozycja.Klucz);
            }

            // przejete maps an account key to the clock-blocked entry that replaces that licence's
            // normal conversion, so each account licence is claimed by at most one block.
            var przejete = new Dictionary<string, PozycjaLicencji>(StringComparer.OrdinalIgnoreCase);
            foreach (var blokada in blokady)
            {
                // A candidate needs a key that is neither local nor already claimed, and a symbol
                // or product name equal to the block's program name. OrderByDescending on Czynna
                // puts active licences first, and among equals the earlier one is kept.
                var dlaProgramu = zKonta
                    .Where(l => !string.IsNullOrWhiteSpace(l.Klucz)
                        && !klucze.Contains(l.Klucz)
                        && !przejete.ContainsKey(l.Klucz)
                        && TenSamProgram(blokada.NazwaProgramu, l))
                    .OrderByDescending(l => l.Czynna)
                    .FirstOrDefault();
                // With no candidate, the block is listed on its own under its program name.
                if (dlaProgramu == null)
                {
                    wpisy.Add(new WpisPulpitu(blokada, new[] { blokada.NazwaProgramu }));
                    continue;
                }

                przejete[dlaProgramu.Klucz] = ZBlokadaZegara(blokada, dlaProgramu);
            }

            foreach (var licencja in zKonta)
            {
                // klucze.Add returns false for a key already placed, which skips account licences
                // present locally and any repeat of an account key after its first occurrence.
                if (string.IsNullOrWhiteSpace(licencja.Klucz) || !klucze.Add(licencja.Klucz))
                {
                    continue;
                }

                PozycjaLicencji pozycja = przejete.TryGetValue(licencja.Klucz, out var blokadaZegara)
                    ? blokadaZegara
                    : ZLicencjiKonta(licencja, symbolProgramu);
                // Account entries are grouped under both symbol and product name, so they can meet
                // local entries named by either one.
                wpisy.Add(new WpisPulpitu(pozycja, new[] { licencja.SymbolProduktu, licencja.NazwaProduktu }));
            }

            var bezMartwych = BezMartwychDublerow(wpisy);

            // If nothing survives, the local list is returned unchanged, including the keyless
            // entries dropped above.
            if (bezMartwych.Count == 0)
            {
                return miejscowe;
            }

            // When every surviving entry is in history, the local keyless entries without a clock
            // block are put back in front; otherwise only the merged entries are returned.
            if (bezMartwych.All(p => p.WHistorii))
            {
                return miejscowe
                    .Where(p => string.IsNullOrWhiteSpace(p.Klucz) && !p.ZablokowanaZmianaCzasu)
                    .Concat(bezMartwych)
                    .ToList();
            }

            return bezMartwych;
        }

        /// <summary>
        /// A blank program name never matches. Otherwise the trimmed name is compared, ignoring
        /// case, with the licence's symbol and then with its product name.
        /// </summary>
        private static bool TenSamProgram(string nazwaProgramu, LicencjaKonta licencja)
        {
            if (string.IsNullOrWhiteSpace(nazwaProgramu))
            {
                return false;
            }

            var nazwa = nazwaProgramu.Trim();
            return string.Equals(nazwa, licencja.SymbolProduktu.Trim(), StringComparison.OrdinalIgnoreCase)
                || string.Equals(nazwa, licencja.NazwaProduktu.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds an entry whose program, level, type, key, expiry, day counts, devices and
        /// new-licence flag come from the account licence, while state, label, sentence, last sync
        /// and offline flag come from the blocked local entry. Arguments follow ZLicencjiKonta's
        /// positional order. The clock-block and from-account flags are set to true, so
        /// MaBlokadeZegara still finds the entry. Features are empty and both counters are zero.
        /// </summary>
        private static PozycjaLicencji ZBlokadaZegara(PozycjaLicencji blokada, LicencjaKonta licencja)
        {
            var kontowa = ZLicencjiKonta(licencja, symbolProgramu: null);
            return new PozycjaLicencji(
                kontowa.NazwaProgramu, kontowa.Poziom, kontowa.Typ,
                blokada.Stan, blokada.EtykietaStanu, blokada.Zdanie,
                kontowa.Klucz, kontowa.WaznaDo, kontowa.DniDoKonca, kontowa.DniOkresu,
                0, 0, blokada.OstatniaSync,
                kontowa.UrzadzeniaUzyte, kontowa.UrzadzeniaMax, false,
                blokada.PracujeBezPolaczenia, false,
                new List<PozycjaFunkcji>(),
                false, false,
                true, null,
                null,
                kontowa.WymagaNowejLicencji,
                true, true, false, null, null);
        }

        /// <summary>
        /// Groups entries that share any trimmed name, ignoring case. An entry joins the first
        /// group with a common name, and groups are never merged afterwards. In a group of two or
        /// more that has a working entry, non-working entries that are neither clock-blocked nor in
        /// history are removed by key. Example: local A named X works, account B named X and "X
        /// Pro" is inactive, and account C is named Y. A and B share a group, so B's key is
        /// removed, while C stands alone and is kept.
        /// </summary>
        private static IReadOnlyList<PozycjaLicencji> BezMartwychDublerow(
            IReadOnlyList<WpisPulpitu> wpisy)
        {
            var grupy = new List<Grupa>();
            foreach (var wpis in wpisy)
            {
                var nazwy = wpis.Nazwy.Where(n => !string.IsNullOrWhiteSpace(n))
                    .Select(n => n.Trim()).ToList();
                var grupa = grupy.FirstOrDefault(g => nazwy.Any(g.Nazwy.Contains));
                if (grupa == null)
                {
                    grupa = new Grupa();
                    grupy.Add(grupa);
                }

                foreach (var nazwa in nazwy)
                {
                    grupa.Nazwy.Add(nazwa);
                }

                grupa.Wpisy.Add(wpis);
            }

            var odsiane = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var grupa in grupy)
            {
                if (grupa.Wpisy.Count < 2 || !grupa.Wpisy.Any(w => Dziala(w.Pozycja)))
                {
                    continue;
                }

                foreach (var martwa in grupa.Wpisy.Where(w => !Dziala(w.Pozycja)
                    && !w.Pozycja.ZablokowanaZmianaCzasu && !w.Pozycja.WHistorii))
                {
                    odsiane.Add(martwa.Pozycja.Klucz);
                }
            }

            // Filtering by key removes every entry with that key, and the surviving entries keep
            // their original order.
            return wpisy.Where(w => !odsiane.Contains(w.Pozycja.Klucz))
                .Select(w => w.Pozycja).ToList();
        }

        /// <summary>
        /// An entry counts as working if it has a licence, is not ended, and is either not in the
        /// blocked state or blocked only because of a clock change.
        /// </summary>
        private static bool Dziala(PozycjaLicencji pozycja)
        {
            return pozycja.MaLicencje && !pozycja.Zakonczona
                && (pozycja.Stan != StanPanelu.Zablokowana || pozycja.ZablokowanaZmianaCzasu);
        }

        /// <summary>
        /// Pairs an entry with the names used to group it; blank names are skipped during grouping.
        /// </summary>
        private readonly struct WpisPulpitu
        {
            public WpisPulpitu(PozycjaLicencji pozycja, string?[] nazwy)
            {
                Pozycja = pozycja;
                Nazwy = nazwy;
            }

            public PozycjaLicencji Pozycja { get; }

            public string?[] Nazwy { get; }
        }

        /// <summary>
        /// Names and entries of one duplicate group; names are compared ignoring case.
        /// </summary>
        private sealed class Grupa
        {
            public HashSet<string> Nazwy { get; } =
                new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            public List<WpisPulpitu> Wpisy { get; } = new List<WpisPulpitu>();
        }

        /// <summary>
        /// State is Aktywna when active, otherwise Zablokowana.
        /// Arguments are positional and must follow the PozycjaLicencji constructor order.
        /// </summary>
        private static PozycjaLicencji ZLicencjiKonta(LicencjaKonta licencja, string? symbolProgramu)
            {
            // zaslugi carries the licence's ended flag into the entry unchanged.
            var dniDoKonca = DniDoKonca(licencja.WaznaDo);
            var zaslugi = licencja.Zakonczona;
            var innyProgram = InnyProgram(licencja, symbolProgramu);

            var program = licencja.NazwaProduktu;
            var poziom = licencja.Poziom ?? string.Empty;
            // A licence of another program gets a different type text and, through Zdanie, a
            // sentence naming that program.
            var typ = innyProgram == null ? "Licencja konta" : "Licencja innego programu";

            var stan = licencja.Czynna ? StanPanelu.Aktywna
                : StanPanelu.Zablokowana;
            var etykieta = licencja.Czynna ? "Aktywna" : EtykietaNieczynnej(licencja);
            var zdanie = Zdanie(licencja, innyProgram);

            var klucz = licencja.Klucz;
            DateTime? waznaDo = licencja.WaznaDo;
            var dniDoKoncaT = dniDoKonca;
            // The period is at least one day, e.g. an expiry today gives 0 days left and a period
            // of 1.
            var dniOkresuT = Math.Max(dniDoKonca, 1);
            var cykl30dniT = 0;
            var ostatniSprawdzonyT = 0;
            var ostatniaSync = DateTime.MinValue;
            var urzadzeniaUzyte = licencja.StanowiskaZajete;
            var urzadzeniaMax = licencja.StanowiskaMax;
            var urzadzeniaWHisterii = false;
            var klientaoporny = false;
            // ponowna is set for expired licences, which includes active ones past their term (see
            // CzyWygasla).
            var ponowna = CzyWygasla(licencja);
            var funkcje = new List<PozycjaFunkcji>();

            var funkcjonalna = false;
            var zDemona = false;
            var widocznaZLokalnej = true;
            bool? lokalnauszkodzona = false;
            string? lokalnyPowodNiewazna = null;
            // Suspended or revoked licences are flagged as needing a new licence.
            var wymagaNowejLicencji = CzyNieDoUratowania(licencja.Stan);
            var zablokowanaZmianaCzasu = false;
            var zLicencjiKonta = true;
            var zaslugujeZasuge = zaslugi;
            string? nazwaSymbol = null;

            return new PozycjaLicencji(program, poziom, typ, stan, etykieta, zdanie,
                klucz, waznaDo, dniDoKoncaT, dniOkresuT, cykl30dniT, ostatniSprawdzonyT, ostatniaSync,
                urzadzeniaUzyte, urzadzeniaMax, urzadzeniaWHisterii,
                klientaoporny, ponowna, funkcje,
                funkcjonalna, zDemona, widocznaZLokalnej, lokalnauszkodzona, lokalnyPowodNiewazna, wymagaNowejLicencji,
                zablokowanaZmianaCzasu, zLicencjiKonta, zaslugujeZasuge, nazwaSymbol,
                innyProgram);
        }

        /// <summary>
        /// Returns null when either symbol is blank or both symbols match after trimming, ignoring
        /// case. Otherwise it returns the trimmed product name, or the symbol when the name is
        /// blank. Example: current symbol "ABC" and a licence with symbol "XYZ" and a blank name
        /// give "XYZ".
        /// </summary>
        private static string? InnyProgram(LicencjaKonta licencja, string? symbolProgramu)
        {
            if (string.IsNullOrWhiteSpace(symbolProgramu) || string.IsNullOrWhiteSpace(licencja.SymbolProduktu))
            {
                return null;
            }

            if (string.Equals(licencja.SymbolProduktu.Trim(), symbolProgramu.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var nazwa = string.IsNullOrWhiteSpace(licencja.NazwaProduktu)
                ? licencja.SymbolProduktu.Trim()
                : licencja.NazwaProduktu.Trim();
            return nazwa;
        }

        /// <summary>
        /// The checks run in a fixed order and the first match wins: expired, ended, inactive,
        /// other program, no free seat, then the default activation hint. An expiry date, when
        /// present, is formatted with Polish culture as day, full month name and year.
        /// </summary>
        private static string Zdanie(LicencjaKonta licencja, string? innyProgram)
        {
            if (CzyWygasla(licencja))
            {
                return licencja.WaznaDo == null
                    ? "Ta licencja wygasła. Przedłuż ją, jeśli chcesz dalej na niej pracować."
                    : $"Ta licencja wygasła {licencja.WaznaDo.Value.ToString("d MMMM yyyy", new CultureInfo("pl-PL"))}. Przedłuż ją, jeśli chcesz dalej na niej pracować.";
            }

            if (licencja.Zakonczona)
            {
                return $"Ta licencja została {EtykietaNieczynnej(licencja).ToLowerInvariant()} - nie da się na niej pracować ani jej przedłużyć.";
            }

            if (!licencja.Czynna)
            {
                return "Ta licencja z Twojego konta nie jest czynna.";
            }

            if (innyProgram != null)
            {
                return PozycjaLicencji.ZdanieOInnymProgramie(innyProgram);
            }

            if (!licencja.MaWolneStanowisko)
            {
                return "Licencja z Twojego konta. Wszystkie stanowiska są zajęte - żeby pracować na tym komputerze, trzeba najpierw zwolnić jedno.";
            }

            return "Licencja z Twojego konta. Wejdź w nią i aktywuj ten komputer, żeby na niej pracować.";
        }

        /// <summary>
        /// The state is trimmed and lowercased before matching, so " Revoked " also counts.
        /// </summary>
        private static bool CzyNieDoUratowania(string stan)
        {
            return stan.Trim().ToLowerInvariant() switch
            {
                "suspended" => true,
                "revoked" => true,
                _ => false
            };
        }

        /// <summary>
        /// A state of "expired", or "active" with PoTerminie set, counts as expired, so an active
        /// state alone does not keep a licence current.
        /// </summary>
        private static bool CzyWygasla(LicencjaKonta licencja)
        {
            var stan = licencja.Stan.Trim().ToLowerInvariant();
            return stan == "expired" || (stan == "active" && licencja.PoTerminie);
        }

        /// <summary>
        /// Expiry is checked first, so an expired licence is labelled Wygasła whatever its state.
        /// Both spellings of cancelled share one label, and unknown states get Nieczynna.
        /// </summary>
        private static string EtykietaNieczynnej(LicencjaKonta licencja)
        {
            if (CzyWygasla(licencja))
            {
                return "Wygasła";
            }

            return licencja.Stan.Trim().ToLowerInvariant() switch
            {
                "suspended" => "Zawieszona",
                "revoked" => "Unieważniona",
                "cancelled" => "Anulowana",
                "canceled" => "Anulowana",
                _ => "Nieczynna"
            };
        }

        /// <summary>
        /// Counts whole calendar days from today to the expiry date. A null date, today or a past
        /// date gives 0, e.g. an expiry three days ahead gives 3.
        /// </summary>
        private static int DniDoKonca(DateTime? waznaDo)
        {
            if (waznaDo == null)
            {
                return 0;
            }

            var dni = (waznaDo.Value.Date - DateTime.Today).TotalDays;
            return dni <= 0 ? 0 : (int)Math.Ceiling(dni);
        }
    }
}
