/*
 * Turns a license validation result from the client SDK into what the license panel shows: a
 * coarse panel state, a short label, a full explanatory sentence, and yes/no answers about
 * offering renewal or a top-up. The label and sentence methods are ordered chains of checks where
 * the first match wins, so clock-lock and company-identifier error codes take precedence over the
 * plain license status. Feature lists become sorted display rows with term descriptions, limits,
 * counter reset days and add-on package values. Every member is static, and the only shared state
 * is a fixed Polish culture used for month names and number formatting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.SDK.Client.Core.Models;

namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Tłumaczenie wyniku sprawdzenia licencji na to, co widzi klient.
    /// </summary>
    public static class MapowanieStanu
    {
        /// <summary>
        /// Both clock codes are compared with ErrorCode by exact ordinal equality in ZdanieStanu
        /// and CzyBlokadaZegara, unlike the company codes below, which ignore case.
        /// </summary>
        public const string KodCofnietegoZegara = "TIME_MANIPULATION_DETECTED";
        public const string KodBlokadyZegara = "CLOCK_CHANGE_LOCKED";

        /// <summary>
        /// A demo license that is not blocked maps to Demo whatever its status, so an ExpiringSoon
        /// demo still shows Demo. Otherwise only Active and ExpiringSoon give non-blocking states,
        /// and Suspended, Expired, NotAssigned, Revoked or any other status map to Zablokowana.
        /// </summary>
        public static StanPanelu StanZWerdyktu(ValidationResult werdykt)
        {
            if (werdykt == null)
                throw new ArgumentNullException(nameof(werdykt));

            // A blocked demo skips this shortcut and is judged by its status like any other
            // license.
            if (CzyDemo(werdykt.License) && !werdykt.IsBlocked)
                return StanPanelu.Demo;

            switch (werdykt.Status)
            {
                case LicenseStatus.Active:
                    return StanPanelu.Aktywna;

                case LicenseStatus.ExpiringSoon:
                    return StanPanelu.Ostrzezenie;

                default:
                    return StanPanelu.Zablokowana;
            }
        }

        /// <summary>
        /// The checks run in a fixed order: clock lock, then unassigned company, exhausted company
        /// pool, mismatched company, and only then the status. A clock-locked Active license
        /// therefore reads "Zmiana czasu", not "Aktywna".
        /// </summary>
        public static string EtykietaStanu(ValidationResult werdykt)
        {
            if (werdykt == null)
                throw new ArgumentNullException(nameof(werdykt));

            if (CzyBlokadaZegara(werdykt))
                return "Zmiana czasu";

            if (CzyNipNieprzypisany(werdykt))
                return "Wymaga aktywacji";

            if (CzyPulaFirmWyczerpana(werdykt))
                return "Limit firm";

            if (CzyNipNiezgodny(werdykt))
                return "Inna firma";

            switch (werdykt.Status)
            {
                case LicenseStatus.Active:
                    // Within Active, the demo type only changes the wording; StanZWerdyktu has
                    // already returned Demo for an unblocked demo.
                    return CzyDemo(werdykt.License) ? "Demo" : "Aktywna";

                case LicenseStatus.ExpiringSoon:
                    // For ExpiringSoon, a pending synchronization takes priority over the expiry
                    // wording.
                    return werdykt.RequiresSynchronization ? "Wymaga synchronizacji" : "Kończy się ważność";

                case LicenseStatus.Suspended:
                    return "Zawieszona";

                case LicenseStatus.Expired:
                    return "Wygasła";

                case LicenseStatus.NotAssigned:
                    return "Brak licencji";

                default:
                    return "Zablokowana";
            }
        }

        /// <summary>
        /// Builds the longest explanation through one ordered chain of checks, so a result matching
        /// several branches gets the text of the earliest one. The sync, demo and ExpiringSoon
        /// texts come after the clock, company, Suspended and Revoked branches and only apply when
        /// those did not match.
        /// </summary>
        public static string ZdanieStanu(ValidationResult werdykt)
        {
            if (werdykt == null)
                throw new ArgumentNullException(nameof(werdykt));

            if (werdykt.ErrorCode == KodCofnietegoZegara)
            {
                // Any server message is kept with trailing whitespace trimmed and then gets the
                // fixed suffix about lifting the lock. Without a message, the default sentence is
                // used instead.
                var opis = string.IsNullOrWhiteSpace(werdykt.ErrorMessage)
                    ? "Data lub godzina na tym komputerze jest cofnięta."
                    : werdykt.ErrorMessage.TrimEnd();

                return opis + " Zmianę czasu zgłaszamy do Pridefen, a zdjęcie blokady wymaga naszej decyzji - " +
                    "napisz na pomoc@licencje.example.";
            }

            if (werdykt.ErrorCode == KodBlokadyZegara)
            {
                // For an existing lock, a non-empty server message replaces the whole default text
                // and gets no suffix.
                return !string.IsNullOrWhiteSpace(werdykt.ErrorMessage)
                    ? werdykt.ErrorMessage
                    : "Licencja na tym komputerze jest zablokowana po wykryciu zmiany czasu. Ustaw poprawną datę " +
                      "i godzinę, a potem napisz na pomoc@licencje.example - zdjęcie blokady wymaga naszej decyzji.";
            }

            // Among NotAssigned results, the FETCH_FAILED and VALIDATION_ERROR codes get the local
            // write-failure text. Any other NotAssigned result falls through to the "no license on
            // the account" text below.
            if (werdykt.Status == LicenseStatus.NotAssigned)
            {
                if (werdykt.ErrorCode == "FETCH_FAILED" || werdykt.ErrorCode == "VALIDATION_ERROR")
                    return "Nie udało się sprawdzić licencji na tym stanowisku - program nie zapisał jej w bazie " +
                           "firmy. Sprawdź połączenie z bazą i prawo zapisu, a jeśli to się powtórzy, " +
                           "napisz do nas i dołącz dane ze zgłoszenia.";
            }

            if (werdykt.Status == LicenseStatus.NotAssigned)
                return "Nie znaleziono licencji dla tego programu na Twoim koncie Pridefen. " +
                    "Jeśli licencję masz, napisz do nas - przypiszemy ją do konta.";

            if (werdykt.Status == LicenseStatus.Suspended)
            {
                var powod = string.IsNullOrWhiteSpace(werdykt.ErrorMessage)
                    ? "Najczęstsza przyczyna to nieopłacona faktura."
                    : werdykt.ErrorMessage;

                return "Licencja została zawieszona i program nie może pracować. " + powod;
            }

            // A server that did not answer is mentioned only when the result is not blocked. This
            // check runs before the company codes, so it hides them while the program is working
            // from saved data.
            if (werdykt.ServerNieodpowiedzial && !werdykt.IsBlocked)
                return "Nie udało się potwierdzić licencji na serwerze, więc program pracuje na zapisanych danych. Jeśli to się powtarza, napisz na pomoc@licencje.example.";

            if (CzyNipNieprzypisany(werdykt))
                return "Ten komputer nie jest jeszcze aktywowany na firmę, w której bazie pracuje program. Kliknij „Aktywuj ten komputer” - " +
                    "firma dopisze się do licencji i program ruszy.";

            if (CzyPulaFirmWyczerpana(werdykt))
                return "Ta licencja obsługuje już tyle firm, na ile została kupiona, a tej firmy wśród nich nie ma. " +
                    "Sprawdź, czy program pracuje na właściwym podmiocie - a jeśli licencja ma objąć także tę firmę, napisz do nas: " +
                    "zwolnimy miejsce po nieużywanej firmie albo podpowiemy, który poziom licencji wybrać.";

            if (CzyNipNiezgodny(werdykt))
                return "Ta licencja jest przypisana do innej firmy niż ta, na której bazie pracuje program. " +
                    "Sprawdź, czy otworzyłeś właściwy podmiot — a jeśli licencja ma obejmować także tę firmę, " +
                    "napisz do nas: dopiszemy ją w ramach limitu firm Twojej licencji.";

            if (werdykt.ErrorCode == "NEVER_VERIFIED")
                return "Ta licencja nie została jeszcze potwierdzona na serwerze — to ostatni krok po jej wprowadzeniu albo zakupie. " +
                    "Połącz się z internetem i kliknij Synchronizuj, a program ruszy.";

            if (werdykt.RequiresSynchronization || werdykt.ErrorCode == "SYNC_REQUIRED")
            {
                // Licencja dozwalająca TYLKO trybu online - nie obiecujemy 7-dniowego okresu pracy bez połączenia.
                if (werdykt.IsBlocked && werdykt.OfflineMaxDays <= 0 && werdykt.License?.OfflineMaxDaysZSerwera == 0)
                {
                    // The online-only text needs both a non-positive OfflineMaxDays and a license
                    // whose server value is exactly 0. With a null License the null-conditional
                    // yields null, which is not 0, so the branch is skipped and the limit text
                    // below is used.
                    var rodzaj = CzyDemo(werdykt.License) ? "Wersja demo" : "Ta licencja";
                    return rodzaj + " pracuje tylko z połączeniem z serwerem - bez internetu program nie ruszy. Połącz się z internetem i kliknij Synchronizuj.";
                }

                // A positive OfflineMaxDays is used as is, for example 14 gives 14. Zero or a
                // negative value falls back to 7 in the blocked sentence.
                var limit = werdykt.OfflineMaxDays > 0 ? werdykt.OfflineMaxDays : 7;

                // Blocked results state the days since the last sync against the limit. Unblocked
                // ones state the remaining offline days and ask for a sync to renew the period.
                return werdykt.IsBlocked
                    ? "Program nie połączył się z serwerem od " + Dni(werdykt.DaysSinceLastSync) + ", a licencja pozwala pracować bez połączenia najwyżej " + Dni(limit) + ". " +
                      "Sama licencja jest opłacona i ważna — wystarczy synchronizacja."
                    : "Do końca pracy bez połączenia zostało " + Dni(werdykt.OfflineDaysRemaining) + ". " +
                      "Połącz się z internetem i kliknij Synchronizuj, żeby odnowić ten okres.";
            }

            // Expired is checked after the sync branch, so an expired license that also needs a
            // sync gets the sync text.
            if (werdykt.Status == LicenseStatus.Expired)
            {
                return CzyDemo(werdykt.License)
                    ? "Okres testowy dobiegł końca i program nie może już pracować na wersji demo. Żeby pracować dalej, kup wersję pełną - w panelu albo pisząc do nas."
                    : "Okres ważności licencji minął. Przedłuż licencję, żeby wrócić do pracy.";
            }

            if (werdykt.Status == LicenseStatus.Revoked)
            {
                return string.IsNullOrWhiteSpace(werdykt.ErrorMessage)
                    ? "Program jest zablokowany. Kliknij Synchronizuj — jeśli to nie pomoże, skopiuj dane do zgłoszenia i napisz do nas."
                    : werdykt.ErrorMessage;
            }

            // This is reached only for a demo that matched none of the earlier branches, so the
            // trial-days sentence uses DaysUntilExpiration.
            if (CzyDemo(werdykt.License))
                return "Trwa okres testowy — zostało " + Dni(werdykt.DaysUntilExpiration) + ". Limity są niższe niż w wersji pełnej.";

            // Subscription detection goes through CzyAbonament, so an explicit AutoRenew from the
            // server decides the wording before the license type does.
            if (werdykt.Status == LicenseStatus.ExpiringSoon)
            {
                var abonament = CzyAbonament(werdykt.License);
                return "Licencja wygasa za " + Dni(werdykt.DaysUntilExpiration) +
                    (abonament
                        ? " i odnowi się automatycznie. Jeśli nic się nie zmieniło, nie musisz nic robić."
                        : " i nie odnawia się automatycznie. Po tej dacie program przestanie się otwierać.");
            }

            // The last two sentences cover an otherwise healthy license and differ only in
            // IsOffline.
            if (!werdykt.IsOffline)
                return "Licencja jest aktywna i zsynchronizowana. Nie musisz nic robić.";

            return "Licencja jest ważna. Program pracuje na danych zapisanych lokalnie — ostatnie połączenie z serwerem było " + Dni(werdykt.DaysSinceLastSync) + " temu.";
        }

        /// <summary>
        /// The pl-PL culture supplies the Polish month names for the "d MMMM yyyy" dates in the
        /// feature descriptions.
        /// </summary>
        private static readonly CultureInfo Polski = new CultureInfo("pl-PL");

        /// <summary>Nazwa poziomu licencji do wyświetlenia.</summary>
        public static string NazwaPoziomu(LicenseInfo? licencja)
        {
            // A null license gives null, while a blank tier gives "Podstawowy".
            if (licencja == null)
                return null;

            var tier = licencja.Tier;
            if (string.IsNullOrWhiteSpace(tier))
                return "Podstawowy";

            // Matching trims and upper-cases the tier, so " pro " and "Professional" both give
            // "Professional". An unknown tier is returned as originally stored, untrimmed.
            switch (tier.Trim().ToUpperInvariant())
            {
                case "START":
                    return "Start";

                case "STANDARD":
                    return "Standard";

                case "PRO":
                case "PROFESSIONAL":
                    return "Professional";
            }

            return tier; // co nie wiadomo - pokazywane jak było
        }

        /// <summary>
        /// Sposób rozliczania z klientem, po ludzku.
        /// </summary>
        public static string NazwaTypu(LicenseInfo? licencja)
        {
            // A null license or a blank type gives the generic "Licencja". Known types are matched
            // trimmed and lower-cased, and an unknown type is returned untouched.
            var rodzaj = licencja?.LicenseType;
            if (string.IsNullOrWhiteSpace(rodzaj))
                return "Licencja";

            switch (rodzaj.Trim().ToLowerInvariant())
            {
                case "demo":
                    return "Wersja demonstracyjna";

                case "subscription":
                    return "Abonament";

                case "perpetual":
                    return "Licencja wieczysta";

                case "package":
                    return "Pakiet operacji";
            }

            return rodzaj; // co nie wiadomo - pokazywane jak było
        }

        /// <summary>
        /// True gdy serwer odrzucił licencję odpowiedzią NIP_NOT_ASSIGNED.
        /// </summary>
        public static bool CzyNipNieprzypisany(ValidationResult werdykt)
            => string.Equals(werdykt?.ErrorCode, "NIP_NOT_ASSIGNED", StringComparison.OrdinalIgnoreCase);

        /// <summary>True gdy pula firm licencji jest wyczerpana (NIP_LIMIT_REACHED).</summary>
        public static bool CzyPulaFirmWyczerpana(ValidationResult werdykt)
            => string.Equals(werdykt?.ErrorCode, "NIP_LIMIT_REACHED", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Like the other company-code checks, this ignores case and returns false for a null
        /// result instead of throwing.
        /// </summary>
        public static bool CzyNipNiezgodny(ValidationResult werdykt)
            => string.Equals(werdykt?.ErrorCode, "NIP_MISMATCH", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Null-safe and case-sensitive, and true for either clock code.
        /// </summary>
        public static bool CzyBlokadaZegara(ValidationResult werdykt)
            => werdykt != null && (werdykt.ErrorCode == KodCofnietegoZegara || werdykt.ErrorCode == KodBlokadyZegara);

        /// <summary>
        /// A type such as " DEMO " counts as demo. A null license or a null type gives false.
        /// </summary>
        public static bool CzyDemo(LicenseInfo? licencja)
            => string.Equals(licencja?.LicenseType?.Trim(), "demo", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// True only when a license is present, its status is Expired, and neither clock code is
        /// set, so a clock lock is never presented as a finished license.
        /// </summary>
        public static bool CzyZakonczona(ValidationResult werdykt)
        {
            if (werdykt == null)
                throw new ArgumentNullException(nameof(werdykt));

            return werdykt.License != null
                && werdykt.Status == LicenseStatus.Expired
                && !CzyBlokadaZegara(werdykt);
        }

        /// <summary>
        /// A pending synchronization always wins and gives false. Otherwise only Suspended gives
        /// true.
        /// </summary>
        public static bool CzyWymagaNowejLicencji(ValidationResult werdykt)
        {
            if (werdykt == null)
                throw new ArgumentNullException(nameof(werdykt));

            if (werdykt.RequiresSynchronization || werdykt.ErrorCode == "SYNC_REQUIRED")
                return false;

            return werdykt.Status == LicenseStatus.Suspended;
        }

        /// <summary>
        /// Odnowienie ma sens tylko tam, gdzie da się coś odnowić.
        /// </summary>
        public static bool CzyPrzedluzenieMaSens(ValidationResult werdykt)
        {
            // A pending synchronization suppresses renewal. After that, any demo gets true before
            // the status is looked at.
            if (werdykt == null)
                throw new ArgumentNullException(nameof(werdykt));

            if (werdykt.RequiresSynchronization || werdykt.ErrorCode == "SYNC_REQUIRED")
                return false;

            if (CzyDemo(werdykt.License))
                return true;

            switch (werdykt.Status)
            {
                case LicenseStatus.NotAssigned:
                    return true;

                case LicenseStatus.Expired:
                    return true;

                case LicenseStatus.Suspended:
                    return true;

                case LicenseStatus.ExpiringSoon:
                    // An expiring subscription renews itself, so renewal is offered only for
                    // non-subscription licenses; Active and any other status give false.
                    return !CzyAbonament(werdykt.License);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns false whenever CzyPrzedluzenieMaSens is true, so the panel never offers a top-up
        /// and a renewal for the same result.
        /// </summary>
        public static bool CzyDoplataMaSens(ValidationResult werdykt)
        {
            if (werdykt == null)
                throw new ArgumentNullException(nameof(werdykt));

            if (werdykt.RequiresSynchronization || werdykt.ErrorCode == "SYNC_REQUIRED")
                return false;

            if (CzyDemo(werdykt.License))
                return false;

            if (CzyPrzedluzenieMaSens(werdykt))
                return false;

            // Only Active and ExpiringSoon non-demo licenses can qualify for a top-up.
            if (werdykt.Status != LicenseStatus.Active && werdykt.Status != LicenseStatus.ExpiringSoon)
                return false;

            // 2099 - praktycznie nieskończoność serwera
            var koniec = werdykt.License?.ExpirationDate;
            // A missing expiration date gives false, as does a far-future expiration year.
            return koniec.HasValue && koniec.Value.Year < 2099;
        }

        /// <summary>
        /// An explicit AutoRenew always decides, even false for a "subscription" type. Only when it
        /// is null does the trimmed, case-insensitive type comparison apply.
        /// </summary>
        public static bool CzyAbonament(LicenseInfo? licencja)
        {
            // Serwer podaje to wprost; dopiero gdy pola brak, patrzymy na rodzaj rozliczenia
            if (licencja?.AutoRenew != null)
                return licencja.AutoRenew.Value;

            return string.Equals(licencja?.LicenseType?.Trim(), "subscription", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds one display row per feature. A null list returns an empty list, and zCache marks
        /// limited features as having no usage data.
        /// </summary>
        public static IReadOnlyList<PozycjaFunkcji> Funkcje(
            IReadOnlyList<FeatureInfo>? funkcje,
            bool zCache,
            int progOstrzezenia = 0)
        {
            // A non-positive threshold falls back to 7 days, so the default call treats features
            // with 7 or fewer days left as ending soon.
            var prog = progOstrzezenia > 0 ? progOstrzezenia : 7;
            var pozycje = new List<PozycjaFunkcji>();

            if (funkcje == null)
                return pozycje;

            foreach (var funkcja in funkcje)
            {
                // A null or zero MonthlyLimit means the feature has no usage limit, and then
                // cached data is not flagged as missing.
                var maLimit = (funkcja.MonthlyLimit ?? 0) > 0;
                var brakDanych = maLimit && zCache; // cache nigdy nie niesie zużycia

                var koniec = funkcja.LastValidDay;
                var dni = funkcja.RemainingDays;
                var wygasl = funkcja.IsPeriodExpired;
                // With the threshold at 7, RemainingDays 7 gives true and 8 gives false. An
                // expired feature or a null day count never counts as ending.
                var konczySie = !wygasl && dni.HasValue && dni.Value <= prog;
                var opisTerminu = koniec == null ? string.Empty
                    : OpisTerminu(koniec.Value, dni ?? 0, wygasl, konczySie);

                // The displayed limit prefers a positive IncludedLimit. For example, IncludedLimit
                // 50 with MonthlyLimit 100 shows 50, and IncludedLimit 0 shows 100. Features
                // without a limit get null.
                var szansa = maLimit
                    ? (funkcja.IncludedLimit > 0 ? funkcja.IncludedLimit : funkcja.MonthlyLimit)
                    : null;

                // Expiry outranks being switched off, which outranks ending soon, so an expired
                // and unavailable feature shows Wygasla.
                var stan = wygasl
                    ? StanFunkcji.Wygasla
                    : !funkcja.IsAvailable
                        ? StanFunkcji.Wylaczona
                        : konczySie
                            ? StanFunkcji.KonczySie
                            : StanFunkcji.Dostepna;

                // Remaining days are null when there is no end date, and otherwise a missing count
                // becomes 0. A reset day appears only for limited, monthly-resetting features:
                // from NextResetDate via DzienOdnowienia, or else the first day of the next month
                // computed from the current UTC time.
                pozycje.Add(new PozycjaFunkcji(
                    funkcja.FeatureCode,
                    string.IsNullOrWhiteSpace(funkcja.FeatureName) ? funkcja.FeatureCode : funkcja.FeatureName!,
                    funkcja.CurrentUsage,
                    szansa,
                    SkrocJednostke(funkcja.UsageUnit),
                    PodpisFunkcji(funkcja, maLimit, brakDanych, opisTerminu),
                    brakDanych,
                    funkcja.IsAvailable && !wygasl,
                    koniec,
                    koniec == null ? (int?)null : dni ?? 0,
                    konczySie,
                    opisTerminu,
                    stan,
                    string.Equals(funkcja.UsageKind?.Trim(), "tokens", StringComparison.OrdinalIgnoreCase)
                        ? RodzajZuzyciaFunkcji.Tokeny
                        : RodzajZuzyciaFunkcji.DostepLubOperacje,
                    maLimit && funkcja.ResetsMonthly
                        ? (funkcja.NextResetDate.HasValue
                            ? DzienOdnowienia(funkcja.NextResetDate.Value)
                            : CzasPolski.PierwszyDzienNastepnegoMiesiaca(DateTime.UtcNow))
                        : (DateTime?)null,
                    Pakiet(funkcja)));
            }

            // Sorts by display name with the current culture, so the order follows the thread
            // culture, not the fixed Polish one.
            pozycje.Sort((a, b) => string.Compare(a.Nazwa, b.Nazwa, StringComparison.CurrentCulture));
            return pozycje;
        }

        /// <summary>
        /// Dzień odnowienia licznika: pierwsza sekunda po końcu okresu.
        /// </summary>
        public static DateTime DzienOdnowienia(DateTime koniecOkresu)
        {
            // Adding a second to a value within one second of DateTime.MaxValue would throw, so
            // such values are used unchanged. An end of 23:59:59 moves to midnight and so falls on
            // the next day.
            var punkt = koniecOkresu > DateTime.MaxValue.AddSeconds(-1)
                ? koniecOkresu
                : koniecOkresu.AddSeconds(1);

            return CzasPolski.Dzien(punkt);
        }

        private static PakietDodatkowy? Pakiet(FeatureInfo funkcja)
        {
            // A feature without a package count gets no package object at all.
            if (funkcja.PackagesRemaining == null)
                return null;

            var waluta = funkcja.PackagesCurrency?.Trim();
            // Monetary values are shown only for PLN or an empty currency, with a positive total
            // and a known remaining value. For example, 12500 grosze gives 125.00, and a negative
            // remaining value is clamped to 0.
            var kwotyPln = string.IsNullOrEmpty(waluta)
                || string.Equals(waluta, "PLN", StringComparison.OrdinalIgnoreCase);
            var maWartosc = kwotyPln && funkcja.PackagesValueGrosze > 0 && funkcja.PackagesRemainingValueGrosze != null;

            var wartosc = maWartosc ? (decimal?)funkcja.PackagesValueGrosze!.Value / 100m : null;
            var pozostalo = maWartosc ? (decimal?)Math.Max(0, funkcja.PackagesRemainingValueGrosze!.Value) / 100m : null;
            // The nearest package expiry is converted through CzasPolski.OstatniDzien; without
            // one, the date stays null.
            DateTime? zuzycie = funkcja.PackagesNearestExpiry is { } wykorzystanie ? (DateTime?)CzasPolski.OstatniDzien(wykorzystanie) : null;

            return new PakietDodatkowy(funkcja.PackagesRemaining, wartosc, pozostalo, zuzycie);
        }

        private static string OpisTerminu(DateTime ostatniDzien, int dni, bool wygasl, bool konczySie)
        {
            var data = ostatniDzien.ToString("d MMMM yyyy", Polski);

            // An expired module always gets the extension prompt, whatever the day count.
            if (wygasl)
                return "moduł wygasł " + data + " - przedłuż moduł, żeby z niego korzystać";

            // Ending-soon text leads with the remaining days and the deadline. Otherwise the date
            // comes first with the days in parentheses.
            return konczySie
                ? "zostało " + Dni(dni) + ", do " + data + " - przedłuż moduł przed tym dniem"
                : "moduł ważny do " + data + " (" + Dni(dni) + ")";
        }

        /// <summary>
        /// Joins the term text and the usage text with "; ", and returns whichever one is non-empty
        /// when the other is empty.
        /// </summary>
        private static string PodpisFunkcji(FeatureInfo funkcja, bool maLimit, bool brakDanych, string opisTerminu)
        {
            var zuzycie = PodpisLimitu(funkcja, maLimit, brakDanych);

            if (string.IsNullOrEmpty(opisTerminu))
                return zuzycie;

            if (string.IsNullOrEmpty(zuzycie))
                return opisTerminu;

            return opisTerminu + "; " + zuzycie;
        }

        private static string PodpisLimitu(FeatureInfo funkcja, bool maLimit, bool brakDanych)
        {
            // Missing usage data is reported before the limit check. It can only be true for
            // limited features, because brakDanych requires maLimit.
            if (brakDanych)
                return "brak danych — licznik dostępny tylko po połączeniu z serwerem";

            if (!maLimit)
                return string.Empty;

            // This caption formats NextResetDate directly, while the row's reset day goes through
            // DzienOdnowienia and can fall one day later.
            if (funkcja.NextResetDate.HasValue)
                return "w tym okresie, licznik zeruje się " + funkcja.NextResetDate.Value.ToString("d MMMM yyyy", Polski);

            return "w tym okresie rozliczeniowym";
        }

        private static string SkrocJednostke(string? jednostka)
        {
            // Known units are matched trimmed and lower-cased. Blank input gives an empty string,
            // and unknown units are returned as given.
            if (string.IsNullOrWhiteSpace(jednostka))
                return string.Empty;

            switch (jednostka.Trim().ToLowerInvariant())
            {
                case "operations":
                    return "oper.";

                case "documents":
                    return "dok.";

                case "pages":
                    return "stron";
            }

            return jednostka; // co nie wiadomo - pokazywane jak było
        }

        /// <summary>
        /// OdmianaPolska.Dni returns "dzień" for 1 or -1 and "dni" for any other count, including
        /// 0.
        /// </summary>
        private static string Dni(int liczba)
            => OdmianaPolska.Dni(liczba);
    }
}
