/*
 * Builds the dashboard's licence list from two sources: the local licence source and the licences
 * on the user's account. `PobierzAsync` reads the local entries first, retrying without sync when
 * a forced sync reports no licence. It returns those entries alone when the user is not logged in
 * or the account read fails; otherwise it merges both sources through `Scal`. `Scal` adds account
 * names to local entries and lets an account licence for the same program take over a keyless
 * clock-lock entry. It then appends the remaining account licences, and `BezMartwychDublerow`
 * drops non-working duplicates of a product that has a working entry. A remembered "no licence"
 * error is rethrown only when the result has nothing to show.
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
        /// Only this error code, and only during a forced sync, triggers the fallback read; other
        /// licence errors propagate unchanged.
        /// </summary>
        private const string KodBrakuLicencji = "NO_LICENSE";

        private readonly IZrodloLicencji _miejscowe;
        private readonly ILicencjeKonta _konto;
        private readonly Func<bool> _czyZalogowany;

        public ZrodloZKontem(IZrodloLicencji miejscowe, ILicencjeKonta konto, Func<bool>? czyZalogowany = null)
        {
            _miejscowe = miejscowe ?? throw new ArgumentNullException(nameof(miejscowe));
            _konto = konto ?? throw new ArgumentNullException(nameof(konto));
            _czyZalogowany = czyZalogowany;
        }

        public async Task<IReadOnlyList<PozycjaLicencji>> PobierzAsync(bool wymusSynchronizacje, CancellationToken anulowanie)
        {
            // Brak licencji nie jest błędem, gdy licencja dojedzie przez konto - bez niej panel
            // nie ma jednak czego pokazać, więc błąd wraca do pulpitu bez zmian. Odczyt idzie
            // jeszcze raz już bez synchronizacji.
            LicenseException? brakMiejscowej = null;
            IReadOnlyList<PozycjaLicencji> miejscowe;
            try
            {
                miejscowe = await _miejscowe.PobierzAsync(wymusSynchronizacje, anulowanie).ConfigureAwait(false);
            }
            catch (LicenseException blad) when (wymusSynchronizacje && blad.ErrorCode == KodBrakuLicencji)
            {
                // The error is kept rather than thrown, because the account may still supply a
                // licence; `PobierzAsync` decides later whether to rethrow it.
                brakMiejscowej = blad;
                miejscowe = await OdczytajBezSynchronizacjiAsync(anulowanie).ConfigureAwait(false);
            }

            // Bez zalogowanego konta pracuje samo SDK.
            if (_czyZalogowany != null && !_czyZalogowany())
            {
                // Without an account, a clock-lock entry is still something to show, so the saved
                // error is rethrown only when no local entry carries that lock.
                if (brakMiejscowej != null && !MaBlokadeZegara(miejscowe))
                {
                    throw brakMiejscowej;
                }

                return miejscowe;
            }

            IReadOnlyList<LicencjaKonta> zKonta;
            try
            {
                zKonta = await _konto.PobierzAsync(anulowanie).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so the general catch below does not turn it into a
                // silent fallback.
                throw;
            }
            catch (Exception)
            {
                // Any other account failure falls back to the local entries, so an unreachable
                // account never hides local licences.
                return miejscowe;
            }

            var polaczone = Scal(miejscowe, zKonta);
            // The saved error is rethrown only when the merged list has no entry with a licence
            // and no clock lock.
            if (brakMiejscowej != null && !MaChocJednaLicencje(polaczone) && !MaBlokadeZegara(polaczone))
            {
                throw brakMiejscowej;
            }

            return polaczone;
        }

        private async Task<IReadOnlyList<PozycjaLicencji>> OdczytajBezSynchronizacjiAsync(CancellationToken anulowanie)
        {
            try
            {
                // Passing false here means this read cannot hit the forced-sync "no licence" error
                // again.
                return await _miejscowe.PobierzAsync(false, anulowanie).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                // Any failure other than cancellation gives an empty list, leaving the decision to
                // the account data in `PobierzAsync`.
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

        private static bool MaBlokadeZegara(IReadOnlyList<PozycjaLicencji> pozycje) =>
            pozycje.Any(p => p.ZablokowanaZmianaCzasu);

        /// <summary>Scala widok miejscowy z kontem. Pozycje miejscowe dostają nazwy z konta, a licencje
        /// z konta bez miejscowego odpowiednika dochodzą jako osobne wpisy.</summary>
        private static IReadOnlyList<PozycjaLicencji> Scal(
            IReadOnlyList<PozycjaLicencji> miejscowe,
            IReadOnlyList<LicencjaKonta> zKonta)
        {
            // Order of the result is: keyed local entries, then lock entries that found no account
            // licence, then account licences not yet shown.
            var wpisy = new List<WpisPulpitu>();
            // Keys already on the dashboard, compared case-insensitively; they stop an account
            // licence from being listed a second time.
            var klucze = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var blokady = new List<PozycjaLicencji>();

            foreach (var pozycja in miejscowe)
            {
                // Keyless local entries are skipped here unless they carry a clock lock; they
                // return only through the all-history branch at the end.
                if (string.IsNullOrWhiteSpace(pozycja.Klucz))
                {
                    if (pozycja.ZablokowanaZmianaCzasu)
                    {
                        blokady.Add(pozycja);
                    }

                    continue;
                }

                // Keys match case-insensitively, and the first account licence with that key
                // supplies the names.
                var licencja = zKonta.FirstOrDefault(
                    l => string.Equals(l.Klucz, pozycja.Klucz, StringComparison.OrdinalIgnoreCase));
                var wzbogacona = licencja == null ? pozycja : pozycja.ZNazwamiZKonta(licencja.NazwaProduktu, licencja.Poziom);
                wpisy.Add(new WpisPulpitu(wzbogacona, pozycja.NazwaProgramu));
                klucze.Add(pozycja.Klucz);
            }

            // Pozycja z zablokowanym zegarem nie ma klucza. Gdy w koncie leży licencja na ten sam
            // program, jej wpis przejmuje stan blokady; czynna licencja ma pierwszeństwo.
            var przejete = new Dictionary<string, PozycjaLicencji>(StringComparer.OrdinalIgnoreCase);
            foreach (var blokada in blokady)
            {
                // The candidate must have a key that is neither shown locally nor already taken by
                // an earlier lock, and it must belong to the same program. Sorting the bool
                // descending puts active licences first.
                var kandydat = zKonta
                    .Where(l => !string.IsNullOrWhiteSpace(l.Klucz)
                        && !klucze.Contains(l.Klucz)
                        && !przejete.ContainsKey(l.Klucz)
                        && TenSamProgram(blokada.NazwaProgramu, l))
                    .OrderByDescending(l => l.Czynna)
                    .FirstOrDefault();
                if (kandydat == null)
                {
                    // With no matching account licence, the lock entry is listed unchanged under
                    // the local program name.
                    wpisy.Add(new WpisPulpitu(blokada, blokada.NazwaProgramu));
                }
                else
                {
                    // The replacement is stored under the candidate's key and used when the loop
                    // below reaches that licence.
                    przejete[kandydat.Klucz] = ZBlokadaZegara(blokada, kandydat);
                }
            }

            foreach (var licencja in zKonta)
            {
                // `HashSet.Add` returns false for a key already present, which skips licences
                // matched locally and repeated keys within the account list.
                if (!string.IsNullOrWhiteSpace(licencja.Klucz) && klucze.Add(licencja.Klucz))
                {
                    // Both the product symbol and the product name are registered as names, so
                    // `BezMartwychDublerow` can group this entry with a local entry named either
                    // way.
                    wpisy.Add(new WpisPulpitu(
                        przejete.TryGetValue(licencja.Klucz, out var ta) ? ta : ZLicencjiKonta(licencja),
                        licencja.SymbolProduktu, licencja.NazwaProduktu));
                }
            }

            var pulpit = BezMartwychDublerow(wpisy);
            if (pulpit.Count == 0)
            {
                // With nothing on the dashboard, the local view is returned as it came, including
                // any keyless entries.
                return miejscowe;
            }

            // Gdy zostały same wpisy z historii, dochodzą do nich miejscowe pozycje bez klucza
            // i bez blokady zegara.
            if (pulpit.All(p => p.WHistorii))
            {
                // For example, if only a history entry survived, local keyless entries without a
                // lock are placed before it, so the panel still shows the local state.
                return miejscowe
                    .Where(p => string.IsNullOrWhiteSpace(p.Klucz) && !p.ZablokowanaZmianaCzasu)
                    .Concat(pulpit)
                    .ToList();
            }

            return pulpit;
        }

        /// <summary>Czy licencja z konta dotyczy programu o tej nazwie (po symbolu lub nazwie
        /// produktu).</summary>
        private static bool TenSamProgram(string nazwaProgramu, LicencjaKonta licencja)
        {
            // A blank program name never matches, so a lock without a program name always stays a
            // separate entry.
            if (string.IsNullOrWhiteSpace(nazwaProgramu))
            {
                return false;
            }

            var program = nazwaProgramu.Trim();
            // Both names are trimmed and compared case-insensitively against the product symbol or
            // the product name.
            return string.Equals(program, licencja.SymbolProduktu.Trim(), StringComparison.OrdinalIgnoreCase)
                || string.Equals(program, licencja.NazwaProduktu.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static PozycjaLicencji ZBlokadaZegara(PozycjaLicencji blokada, LicencjaKonta licencja)
        {
            // Key, level, dates and seats come from the account licence, while state, label,
            // sentence, last sync and the offline flag come from the lock entry. The locked state
            // therefore appears under the account licence's key.
            var baza = ZLicencjiKonta(licencja);

            return new PozycjaLicencji(
                baza.NazwaProgramu,
                baza.Poziom,
                baza.Typ,
                blokada.Stan,
                blokada.EtykietaStanu,
                blokada.Zdanie,
                baza.Klucz,
                baza.WaznaDo,
                baza.DniDoKonca,
                baza.DniOkresu,
                0,
                0,
                blokada.OstatniaSync,
                baza.UrzadzeniaUzyte,
                baza.UrzadzeniaMax,
                false,
                blokada.PracujeBezPolaczenia,
                false,
                new List<PozycjaFunkcji>(),
                false,
                false,
                true,
                null,
                null,
                baza.WymagaNowejLicencji,
                true,
                true,
                false,
                null);
        }

        private static IReadOnlyList<PozycjaLicencji> BezMartwychDublerow(IReadOnlyList<WpisPulpitu> wpisy)
        {
            // Ten sam produkt bywa przyjęty dwoma nazwami (nazwa programu i nazwa produktu),
            // więc wpisy łączy się po wszystkich swoich nazwach, nie po samym kluczu.
            var grupy = new List<Grupa>();
            foreach (var wpis in wpisy)
            {
                // Blank names are dropped and the rest trimmed before grouping.
                var nazwy = wpis.Nazwy
                    .Where(n => !string.IsNullOrWhiteSpace(n))
                    .Select(n => n.Trim())
                    .ToList();

                // An entry joins the first group sharing any of its names; groups are not merged
                // afterwards, so an entry linking two existing groups joins only the first.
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
                // Single-entry groups and groups with no working entry are kept whole, so a
                // product with only inactive entries still shows them.
                if (grupa.Wpisy.Count < 2 || !grupa.Wpisy.Any(w => Dziala(w.Pozycja)))
                {
                    continue;
                }

                // Only plain shadows are removed: entries that are not working, not clock-locked
                // and not historical.
                foreach (var cien in grupa.Wpisy.Where(w => !Dziala(w.Pozycja) && !w.Pozycja.ZablokowanaZmianaCzasu && !w.Pozycja.WHistorii))
                {
                    odsiane.Add(cien.Pozycja.Klucz);
                }
            }

            // Filtering by key keeps the original order of the surviving entries.
            return wpisy.Where(w => !odsiane.Contains(w.Pozycja.Klucz)).Select(w => w.Pozycja).ToList();
        }

        /// <summary>Czy na pozycji da się teraz pracować.</summary>
        private static bool Dziala(PozycjaLicencji pozycja) =>
            pozycja.MaLicencje && !pozycja.Zakonczona
            && (pozycja.Stan != StanPanelu.Zablokowana || pozycja.ZablokowanaZmianaCzasu);

        private static PozycjaLicencji ZLicencjiKonta(LicencjaKonta licencja)
        {
            var dniDoKonca = DniDoKonca(licencja.WaznaDo);
            var zakonczona = licencja.Zakonczona;
            var poziom = licencja.Poziom;
            // A missing level becomes an empty string, so the entry never carries a null level.
            if (poziom == null)
            {
                poziom = string.Empty;
            }

            // State mapping: an active licence becomes `Aktywna`; otherwise an ended one becomes
            // `Zablokowana`, and any other becomes `Nieaktywna`. The period length is at least 1,
            // so a licence with 0 days left still gets period 1.
            return new PozycjaLicencji(
                licencja.NazwaProduktu,
                poziom,
                "Licencja konta",
                licencja.Czynna ? StanPanelu.Aktywna : zakonczona ? StanPanelu.Zablokowana : StanPanelu.Nieaktywna,
                licencja.Czynna ? "Aktywna" : EtykietaNieczynnej(licencja),
                Zdanie(licencja),
                licencja.Klucz,
                licencja.WaznaDo,
                dniDoKonca,
                Math.Max(dniDoKonca, 1),
                0,
                0,
                DateTime.MinValue,
                licencja.StanowiskaZajete,
                licencja.StanowiskaMax,
                false,
                false,
                CzyWygasla(licencja),
                new List<PozycjaFunkcji>(),
                false,
                false,
                true,
                false,
                null,

                // Zawieszonej ani unieważnionej nie da się przywrócić - trzeba nowej licencji.
                CzyNieDoUratowania(licencja.Stan),
                false,
                true,
                zakonczona,
                null);
        }

        private static string Zdanie(LicencjaKonta licencja)
        {
            // Expiry is checked first, so a licence both expired and ended gets the expiry
            // sentence.
            if (CzyWygasla(licencja))
            {
                if (licencja.WaznaDo == null)
                {
                    return "Ta licencja wygasła. Przedłuż ją, jeśli chcesz dalej na niej pracować.";
                }

                // The date uses Polish culture, so the month appears as its Polish name followed
                // by the full year.
                return "Ta licencja wygasła "
                    + licencja.WaznaDo.Value.ToString("d MMMM yyyy", new CultureInfo("pl-PL"))
                    + ". Przedłuż ją, jeśli chcesz dalej na niej pracować.";
            }

            if (licencja.Zakonczona)
            {
                // The label is lowercased to fit mid-sentence, for example `Zawieszona` becomes
                // `zawieszona`.
                return "Ta licencja została " + EtykietaNieczynnej(licencja).ToLowerInvariant()
                    + " - nie da się na niej pracować ani jej przedłużyć.";
            }

            if (!licencja.Czynna)
            {
                return "Ta licencja z Twojego konta nie jest czynna.";
            }

            if (!licencja.MaWolneStanowisko)
            {
                return "Licencja z Twojego konta. Wszystkie stanowiska są zajęte - żeby pracować na tym komputerze, trzeba najpierw zwolnić jedno.";
            }

            return "Licencja z Twojego konta. Wejdź w nią i aktywuj ten komputer, żeby na niej pracować.";
        }

        /// <summary>Czy licencji nie da się już przywrócić (zawieszona lub unieważniona).</summary>
        private static bool CzyNieDoUratowania(string stan)
        {
            // The status is trimmed and compared case-insensitively; only `suspended` and
            // `revoked` count as unrecoverable.
            return stan.Trim().ToLowerInvariant() switch
            {
                "suspended" => true,
                "revoked" => true,
                _ => false
            };
        }

        private static bool CzyWygasla(LicencjaKonta licencja)
        {
            var stan = licencja.Stan.Trim().ToLowerInvariant();
            // A status of `active` with `PoTerminie` set also counts as expired, so a licence past
            // its date shows as expired even while the account still marks it active.
            return stan == "expired" || (stan == "active" && licencja.PoTerminie);
        }

        private static string EtykietaNieczynnej(LicencjaKonta licencja)
        {
            if (CzyWygasla(licencja))
            {
                return "Wygasła";
            }

            // Both spellings of cancelled map to `Anulowana`, and any unlisted status maps to
            // `Nieczynna`.
            return licencja.Stan.Trim().ToLowerInvariant() switch
            {
                "suspended" => "Zawieszona",
                "revoked" => "Unieważniona",
                "cancelled" => "Anulowana",
                "canceled" => "Anulowana",
                _ => "Nieczynna"
            };
        }

        private static int DniDoKonca(DateTime? waznaDo)
        {
            if (waznaDo == null)
            {
                return 0;
            }

            // Only dates are compared: a licence valid until the day after tomorrow gives 2, while
            // today or any past date gives 0.
            var pozostalo = (waznaDo.Value.Date - DateTime.Today).TotalDays;
            return pozostalo <= 0 ? 0 : (int)Math.Ceiling(pozostalo);
        }

        /// <summary>Wpis pulpitu z alternatywnymi nazwami, pod którymi mógł się pojawić.</summary>
        private readonly struct WpisPulpitu
        {
            /// <summary>
            /// `params` lets callers pass one or several names; null entries are allowed here and
            /// filtered out in `BezMartwychDublerow`.
            /// </summary>
            public WpisPulpitu(PozycjaLicencji pozycja, params string?[] nazwy)
            {
                Pozycja = pozycja;
                Nazwy = nazwy;
            }

            public PozycjaLicencji Pozycja { get; }

            public string?[] Nazwy { get; }
        }

        /// <summary>Wpisy o wspólnej nazwie, czyli dublery jednego produktu.</summary>
        private sealed class Grupa
        {
            /// <summary>
            /// Names compare case-insensitively, matching how keys and program names are compared
            /// elsewhere in this class.
            /// </summary>
            public HashSet<string> Nazwy { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            public List<WpisPulpitu> Wpisy { get; } = new List<WpisPulpitu>();
        }
    }
}
