/*
 * Turns a license validation result from the SDK into what the UI shows: a panel state, a short
 * bar label, a sentence saying what to do next, tier and type names, flags for the renew and
 * top-up buttons, and the sorted rows of the feature list. All methods are static and share no
 * mutable state. The only field is a Polish culture used to format dates. Error-code helpers such
 * as CzyBlokadaZegara, the NIP checks and CzyDemo are reused by the label, sentence and button
 * methods, so each reason is recognised the same way everywhere. The order of checks inside each
 * method decides which message wins when several conditions hold.
 */
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation.Modele;
using System;
using System.Collections.Generic;

namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Zamienia odpowiedź serwera licencji na rzeczy, które widzi człowiek:
    /// jeden stan do kolorów i ikony, jedną etykietę do paska i jedno zdanie
    /// do odpowiedzi na to, co teraz trzeba zrobić.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Czysta logika bez interfejsu i bez sieci - reszta w Presentation nie sprawdza już,
    /// co znaczy <c>ErrorCode</c>, tylko pyta gotową rzecz.
    /// </para>
    /// <para>
    /// Powód blokady nazywamy tylko po kodzie - nigdy po treści komunikatu, bo ta
    /// idzie do użytkownika i ktoś ją zmieni. Znane kody: <c>CLOCK_CHANGE_LOCKED</c>,
    /// <c>TIME_MANIPULATION_DETECTED</c>, <c>NIP_NOT_ASSIGNED</c>, <c>NIP_LIMIT_REACHED</c>,
    /// <c>NIP_MISMATCH</c>.
    /// </para>
    /// </remarks>
    public static class MapowanieStanu
    {
        /// <summary>
        /// Kod blokady po wykryciu cofniętej daty lub godziny na komputerze.
        /// </summary>
        public const string KodCofnietegoZegara = "TIME_MANIPULATION_DETECTED";

        /// <summary>
        /// Kod blokady po wykryciu zmiany czasu. Zdjęcie takiej blokady wymaga
        /// decyzji po stronie serwera.
        /// </summary>
        public const string KodBlokadyZegara = "CLOCK_CHANGE_LOCKED";

        /// <summary>
        /// Stan prezentacji, z którego derywowane są kolory i ikona.
        /// </summary>
        public static StanPanelu StanZWerdyktu(ValidationResult werdykt)
        {
            // A null result throws instead of getting a default state, as in EtykietaStanu,
            // ZdanieStanu and the button checks. NazwaPoziomu and NazwaTypu accept a null license
            // instead.
            if (werdykt == null) throw new ArgumentNullException("werdykt");

            // A demo that is not blocked shows as Demo whatever its status, so an Expired demo
            // with IsBlocked false still gets Demo. A blocked demo falls through to the status
            // switch.
            if (CzyDemo(werdykt.License) && !werdykt.IsBlocked) return StanPanelu.Demo;

            // The default branch covers Suspended, Expired, Invalid, Blocked and any status
            // added later. All of them map to Zablokowana.
            switch (werdykt.Status)
            {
                case LicenseStatus.Valid: return StanPanelu.Aktywna;
                case LicenseStatus.Warning: return StanPanelu.Ostrzezenie;
                default: return StanPanelu.Zablokowana;
            }
        }

        /// <summary>
        /// Etykieta promowana na pasek. Jedna wartość na stan; nie miesza się z
        /// komunikatami błędów.
        /// </summary>
        public static string EtykietaStanu(ValidationResult werdykt)
        {
            if (werdykt == null) throw new ArgumentNullException("werdykt");

            // Najpierw powody blokady pochodzące od SDK - zmiana czasu, NIP oraz
            // limit firm mają własne etykiety, bo użytkownik musi zobaczyć decyzję
            // SDK, nie ogólne "brak licencji".
            if (CzyBlokadaZegara(werdykt))
            {
                // Both clock codes share this label. They are compared exactly, with case, whereas
                // the NIP helpers below ignore case.
                return "Zmiana czasu";
            }
            if (CzyNipNieprzypisany(werdykt))
            {
                return "Wymaga aktywacji";
            }
            if (CzyPulaFirmWyczerpana(werdykt))
            {
                return "Limit firm";
            }
            if (CzyNipNiezgodny(werdykt))
            {
                return "Inna firma";
            }

            // Only results without a recognised blocking code reach the status switch. For
            // example, Expired with ErrorCode NIP_MISMATCH shows "Inna firma", not "Wygasła".
            switch (werdykt.Status)
            {
                case LicenseStatus.Valid:
                    // The Demo label appears only under Valid. A demo in Warning gets the Warning
                    // labels.
                    return CzyDemo(werdykt.License) ? "Demo" : "Aktywna";
                case LicenseStatus.Warning:
                    // Within Warning, a pending synchronization takes the label over the
                    // approaching expiry, even when both apply.
                    return werdykt.RequiresSynchronization ? "Wymaga synchronizacji" : "Kończy się ważność";
                case LicenseStatus.Suspended:
                    return "Zawieszona";
                case LicenseStatus.Expired:
                    return "Wygasła";
                case LicenseStatus.Invalid:
                    return "Brak licencji";
                // Blocked and any status not listed above land here.
                default:
                    return "Zablokowana";
            }
        }

        /// <summary>
        /// Zdanie odpowiedzi na "co mam teraz zrobić" - prostym, konkretnym językiem,
        /// bez nazw klas.
        /// </summary>
        public static string ZdanieStanu(ValidationResult werdykt)
        {
            if (werdykt == null) throw new ArgumentNullException("werdykt");

            // Blokady po zmianie czasu wygrywają ze wszystkim - pozostałe tłumaczenia
            // prowadziłyby użytkownika do synchronizacji, która tu nie pomoże.
            if (werdykt.ErrorCode == KodCofnietegoZegara)
            {
                // A non-empty SDK message is kept but trimmed at the end, so the fixed support
                // sentence that follows is joined by exactly one space. An empty or whitespace
                // message is replaced by the default reason.
                var powod = string.IsNullOrWhiteSpace(werdykt.ErrorMessage)
                    ? "Data lub godzina na tym komputerze jest cofnięta."
                    : werdykt.ErrorMessage.TrimEnd();

                return powod + " Zmianę czasu zgłaszamy do Pridefen, a zdjęcie blokady "
                     + "wymaga naszej decyzji - napisz na pomoc@licencje.example.";
            }

            if (werdykt.ErrorCode == KodBlokadyZegara)
            {
                // Unlike the previous code, a non-empty SDK message is returned as it is, with no
                // suffix. The support instruction therefore appears only in the fallback text.
                return string.IsNullOrWhiteSpace(werdykt.ErrorMessage)
                    ? "Licencja na tym komputerze jest zablokowana po wykryciu zmiany czasu. "
                      + "Ustaw poprawną datę i godzinę, a potem napisz na pomoc@licencje.example - zdjęcie blokady wymaga naszej decyzji."
                    : werdykt.ErrorMessage;
            }

            // Nieudane sprawdzenie mówi więcej niż to, że licencji nie ma.
            if (werdykt.Status == LicenseStatus.Invalid
                && (werdykt.ErrorCode == "FETCH_FAILED" || werdykt.ErrorCode == "VALIDATION_ERROR"))
            {
                // Only Invalid with one of these two codes gets this sentence. Every other Invalid
                // falls to the generic missing-license sentence next, so this check must stay
                // before that one.
                return "Nie udało się sprawdzić licencji na tym stanowisku - program nie zapisał jej w bazie firmy. "
                     + "Sprawdź połączenie z bazą i prawo zapisu, a jeśli to się powtórzy, napisz do nas i dołącz dane ze zgłoszenia.";
            }

            // Pojedyncza wiadomość o braku licencji w całej aplikacji.
            if (werdykt.Status == LicenseStatus.Invalid)
            {
                return "Nie znaleziono licencji dla tego programu na Twoim koncie Pridefen. "
                     + "Jeśli licencję masz, napisz do nas - przypiszemy ją do konta.";
            }

            if (werdykt.Status == LicenseStatus.Suspended)
            {
                // Suspended is checked before the offline and synchronization branches, so a
                // suspended license that also needs syncing is told it is suspended. The SDK
                // message, when present, replaces the default reason.
                var powod = string.IsNullOrWhiteSpace(werdykt.ErrorMessage)
                    ? "Najczęstsza przyczyna to nieopłacona faktura."
                    : werdykt.ErrorMessage;
                return "Licencja została zawieszona i program nie może pracować. " + powod;
            }

            // The unanswered server is mentioned only while the result is not blocked. A blocked
            // result goes on to the checks below, such as the synchronization branch.
            if (werdykt.ServerNieodpowiedzial && !werdykt.IsBlocked)
            {
                return "Nie udało się potwierdzić licencji na serwerze, więc program pracuje na zapisanych danych. "
                     + "Jeśli to się powtarza, napisz na pomoc@licencje.example.";
            }

            // Because the Invalid checks run earlier, these NIP sentences appear only when the
            // status is something other than Invalid.
            if (CzyNipNieprzypisany(werdykt))
            {
                return "Ten komputer nie jest jeszcze aktywowany na firmę, w której "
                     + "bazie pracuje program. Kliknij „Aktywuj ten komputer” - firma "
                     + "dopisze się do licencji i program ruszy.";
            }

            if (CzyPulaFirmWyczerpana(werdykt))
            {
                return "Ta licencja obsługuje już tyle firm, na ile została kupiona, "
                     + "a tej firmy wśród nich nie ma. Sprawdź, czy program pracuje na "
                     + "właściwym podmiocie - a jeśli licencja ma objąć także tę firmę, "
                     + "napisz do nas: zwolnimy miejsce po nieużywanej firmie albo "
                     + "podpowiemy, który poziom licencji wybrać.";
            }

            if (CzyNipNiezgodny(werdykt))
            {
                return "Ta licencja jest przypisana do innej firmy niż ta, na której "
                     + "bazie pracuje program. Sprawdź, czy otworzyłeś właściwy podmiot - "
                     + "a jeśli licencja ma obejmować także tę firmę, napisz do nas: "
                     + "dopiszemy ją w ramach limitu firm Twojej licencji.";
            }

            // Checked before the synchronization branch, so a never-verified license gets this
            // first-step sentence even when RequiresSynchronization is also set.
            if (werdykt.ErrorCode == "NEVER_VERIFIED")
            {
                return "Ta licencja nie została jeszcze potwierdzona na serwerze - to ostatni krok po "
                     + "jej wprowadzeniu albo zakupie. Połącz się z internetem i kliknij Synchronizuj, "
                     + "a program ruszy.";
            }

            if (werdykt.RequiresSynchronization || werdykt.ErrorCode == "SYNC_REQUIRED")
            {
                // Licencja bez żadnego kredytu offline od serwera pracuje tylko online.
                if (werdykt.IsBlocked
                    && werdykt.OfflineMaxDays <= 0
                    && werdykt.License != null
                    && werdykt.License.OfflineMaxDaysZSerwera == 0)
                {
                    // Online-only needs a blocked result, no positive offline limit on the result,
                    // and a license whose server-given offline days equal zero. Only the subject
                    // word depends on demo type.
                    return (CzyDemo(werdykt.License) ? "Wersja demo" : "Ta licencja")
                         + " pracuje tylko z połączeniem z serwerem - bez internetu program "
                         + "nie ruszy. Połącz się z internetem i kliknij Synchronizuj.";
                }

                // A non-positive limit is shown as 7 days. For example, OfflineMaxDays 0 on a
                // blocked license that did not qualify as online-only yields "najwyżej 7 dni".
                var limit = werdykt.OfflineMaxDays > 0
                    ? werdykt.OfflineMaxDays
                    : 7;

                var monit = "Połącz się z internetem i kliknij Synchronizuj, "
                          + "żeby odnowić ten okres.";

                // A blocked result compares days since the last sync with the limit; for example,
                // DaysSinceLastSync 9 and OfflineMaxDays 7 print "9 dni" and "7 dni". An unblocked
                // result shows the remaining offline days and asks for a sync.
                return werdykt.IsBlocked
                    ? "Program nie połączył się z serwerem od " + Dni(werdykt.DaysSinceLastSync)
                      + ", a licencja pozwala pracować bez połączenia najwyżej " + Dni(limit) + ". "
                      + "Sama licencja jest opłacona i ważna - wystarczy synchronizacja."
                    : "Do końca pracy bez połączenia zostało " + Dni(werdykt.OfflineDaysRemaining) + ". " + monit;
            }

            // Expired is reached only when no synchronization is pending. A demo gets a purchase
            // sentence, and any other license gets a renewal sentence.
            if (werdykt.Status == LicenseStatus.Expired)
            {
                return CzyDemo(werdykt.License)
                    ? "Okres testowy dobiegł końca i program nie może już pracować na wersji demo. "
                      + "Żeby pracować dalej, kup wersję pełną - w panelu albo pisząc do nas."
                    : "Okres ważności licencji minął. Przedłuż licencję, żeby wrócić do pracy.";
            }

            // Any Blocked status not caught by an earlier error code ends here.
            if (werdykt.Status == LicenseStatus.Blocked)
            {
                // SDK zostawia czytelny powód w ErrorMessage.
                return string.IsNullOrWhiteSpace(werdykt.ErrorMessage)
                    ? "Program jest zablokowany. Kliknij Synchronizuj - jeśli to nie pomoże, skopiuj dane do zgłoszenia i napisz do nas."
                    : werdykt.ErrorMessage;
            }

            // A demo reaching here is not Invalid, Suspended, Expired or Blocked and is not
            // waiting for a sync, so the trial's remaining days are shown. DaysUntilExpiration is
            // printed as given.
            if (CzyDemo(werdykt.License))
            {
                return "Trwa okres testowy - zostało " + Dni(werdykt.DaysUntilExpiration)
                     + ". Limity są niższe niż w wersji pełnej.";
            }

            if (werdykt.Status == LicenseStatus.Warning)
            {
                // CzyAbonament picks between the auto-renew sentence and the will-stop sentence.
                // AutoRenew on the license wins over the license type.
                var odnawiaSie = CzyAbonament(werdykt.License);

                return "Licencja wygasa za " + Dni(werdykt.DaysUntilExpiration)
                     + (odnawiaSie ? " i odnowi się automatycznie. Jeśli nic się nie zmieniło, nie musisz nic robić."
                                   : " i nie odnawia się automatycznie. Po tej dacie program przestanie się otwierać.");
            }

            // A valid, non-demo license outside Warning that works from local data reports how
            // long ago it last synced.
            if (werdykt.IsOffline)
            {
                return "Licencja jest ważna. Program pracuje na danych zapisanych lokalnie - ostatnie połączenie z serwerem "
                     + "było " + Dni(werdykt.DaysSinceLastSync) + " temu.";
            }

            return "Licencja jest aktywna i zsynchronizowana. Nie musisz nic robić.";
        }

        /// <summary>
        /// Nazwa poziomu licencji; nieznany kod idzie tak, jak dostarcza serwer.
        /// </summary>
        public static string NazwaPoziomu(LicenseInfo licencja)
        {
            // A null license yields null, while a license with an empty tier gets the basic tier
            // name.
            if (licencja == null) return null;

            var kod = licencja.Tier;
            if (string.IsNullOrWhiteSpace(kod)) return "Podstawowy";

            // Matching trims and ignores case, so " pro " and "Professional" both map to one name.
            // An unknown code is returned untrimmed, exactly as received.
            switch (kod.Trim().ToUpperInvariant())
            {
                case "START": return "Start";
                case "STANDARD": return "Standard";
                case "PRO":
                case "PROFESSIONAL": return "Professional";
                default: return kod;
            }
        }

        /// <summary>
        /// Typ licencji po polsku. Nieznany kod przechodzi dalej bez zmian.
        /// </summary>
        public static string NazwaTypu(LicenseInfo licencja)
        {
            // Unlike NazwaPoziomu, a null license gets the generic name "Licencja" rather than
            // null.
            var kod = licencja?.LicenseType;
            if (string.IsNullOrWhiteSpace(kod)) return "Licencja";

            switch (kod.Trim().ToLowerInvariant())
            {
                case "demo": return "Wersja demonstracyjna";
                case "subscription": return "Abonament";
                case "perpetual": return "Licencja wieczysta";
                case "package": return "Pakiet operacji";
                default: return kod;
            }
        }

        /// <summary>
        /// Blokada po wykryciu zmiany albo cofnięcia czasu.
        /// </summary>
        public static bool CzyBlokadaZegara(ValidationResult werdykt) =>
            werdykt != null
            && (werdykt.ErrorCode == KodCofnietegoZegara || werdykt.ErrorCode == KodBlokadyZegara);

        /// <summary>
        /// Each NIP helper accepts a null result and compares the code ignoring case. A null result
        /// or any other code gives false.
        /// </summary>
        public static bool CzyNipNieprzypisany(ValidationResult werdykt) =>
            string.Equals(werdykt?.ErrorCode, "NIP_NOT_ASSIGNED", StringComparison.OrdinalIgnoreCase);

        public static bool CzyPulaFirmWyczerpana(ValidationResult werdykt) =>
            string.Equals(werdykt?.ErrorCode, "NIP_LIMIT_REACHED", StringComparison.OrdinalIgnoreCase);

        public static bool CzyNipNiezgodny(ValidationResult werdykt) =>
            string.Equals(werdykt?.ErrorCode, "NIP_MISMATCH", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Okres próbny nie jest zwykłą licencją - od tego liczą się stany prezentacji
        /// (EtykietaStanu, ZdanieStanu).
        /// </summary>
        public static bool CzyDemo(LicenseInfo licencja) =>
            string.Equals(licencja?.LicenseType?.Trim(), "demo",
                StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Licencja, której okres ważności minął - <see cref="LicenseStatus.Expired"/> bez
        /// blokady czasowej.
        /// </summary>
        public static bool CzyZakonczona(ValidationResult werdykt)
        {
            // Requires a license object, Expired status and no clock code. For example, Expired
            // with TIME_MANIPULATION_DETECTED does not count as ended.
            if (werdykt == null) throw new ArgumentNullException("werdykt");

            return werdykt.License != null
                && werdykt.Status == LicenseStatus.Expired
                && !CzyBlokadaZegara(werdykt);
        }

        /// <summary>
        /// Zawieszona licencja, której synchronizacja nie przywróci.
        /// </summary>
        public static bool CzyWymagaNowejLicencji(ValidationResult werdykt)
        {
            if (werdykt == null) throw new ArgumentNullException("werdykt");

            // A pending synchronization, by flag or by code, rules out a new license before the
            // status is looked at.
            if (werdykt.RequiresSynchronization || werdykt.ErrorCode == "SYNC_REQUIRED")
            {
                return false;
            }

            return werdykt.Status == LicenseStatus.Suspended;
        }

        /// <summary>
        /// Czy pokazywać przycisk przedłużenia licencji.
        /// </summary>
        public static bool CzyPrzedluzenieMaSens(ValidationResult werdykt)
        {
            if (werdykt == null) throw new ArgumentNullException("werdykt");

            // The same synchronization guard is used in CzyWymagaNowejLicencji and
            // CzyDoplataMaSens, so none of the three buttons apply while a sync is pending.
            if (werdykt.RequiresSynchronization || werdykt.ErrorCode == "SYNC_REQUIRED")
            {
                return false;
            }

            // Any demo that is not waiting for a sync offers renewal, whatever its status.
            if (CzyDemo(werdykt.License)) return true;

            switch (werdykt.Status)
            {
                case LicenseStatus.Invalid:
                case LicenseStatus.Expired:
                case LicenseStatus.Suspended:
                    return true;
                case LicenseStatus.Warning:
                    // Warning offers renewal only for licenses that do not renew themselves, as
                    // decided by CzyAbonament.
                    return !CzyAbonament(werdykt.License);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Czy pokazywać dopłatę: działająca, pełna licencja z terminem ważności,
        /// dla której przedłużenie nie ma sensu.
        /// </summary>
        public static bool CzyDoplataMaSens(ValidationResult werdykt)
        {
            if (werdykt == null) throw new ArgumentNullException("werdykt");

            if (werdykt.RequiresSynchronization || werdykt.ErrorCode == "SYNC_REQUIRED")
            {
                return false;
            }

            // Top-up and renewal never both apply: whenever CzyPrzedluzenieMaSens is true, this
            // returns false.
            if (CzyDemo(werdykt.License) || CzyPrzedluzenieMaSens(werdykt)) return false;

            if (werdykt.Status != LicenseStatus.Valid && werdykt.Status != LicenseStatus.Warning)
            {
                return false;
            }

            var wygasa = werdykt.License?.ExpirationDate;
            // A missing expiration date, or one dated in year 2099 or later, gives false. For
            // example, an expiry in 2031 gives true.
            return wygasa.HasValue && wygasa.Value.Year < 2099;
        }

        /// <summary>
        /// Licencja odnawiająca się sama - wprost z AutoRenew, a bez niego po typie abonamentu.
        /// </summary>
        public static bool CzyAbonament(LicenseInfo licencja)
        {
            // A set AutoRenew decides on its own, so false wins even on a subscription type. Only
            // a null AutoRenew lets the type name decide.
            var autoRenew = licencja?.AutoRenew;
            if (autoRenew.HasValue) return autoRenew.Value;

            return string.Equals(licencja?.LicenseType?.Trim(), "subscription",
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Pozycje sekcji "Dostępne funkcje", posortowane po nazwie.
        /// </summary>
        /// <param name="progOstrzezenia">
        /// Od ilu dni do końca ważności moduł dostaje ostrzeżenie; zero lub mniej - 7 dni.
        /// </param>
        public static IReadOnlyList<PozycjaFunkcji> Funkcje(IReadOnlyList<FeatureInfo> funkcje, bool zCache,
            int progOstrzezenia = 0)
        {
            // A non-positive threshold falls back to 7 days. For example, 0 gives 7, and 14 stays
            // 14.
            var prog = progOstrzezenia > 0 ? progOstrzezenia : 7;

            var pozycje = new List<PozycjaFunkcji>();
            // A null list gives an empty list, not null.
            if (funkcje == null) return pozycje;

            foreach (var funkcja in funkcje)
            {
                var maLimit = funkcja.MonthlyLimit > 0;
                // A limited feature read from cache has no current counter, so its caption
                // switches to the no-data text and the row is flagged.
                var brakDanych = maLimit && zCache;

                var wygasl = funkcja.IsPeriodExpired;
                // An expired period never counts as ending. Ending needs a RemainingDays at or
                // below the threshold: with threshold 7, 5 is ending and 8 is not. A missing
                // RemainingDays never counts as ending.
                var konczySie = !wygasl
                    && funkcja.RemainingDays.HasValue
                    && funkcja.RemainingDays.Value <= prog;

                // Without LastValidDay there is no term text. With it, a missing RemainingDays is
                // printed as 0 days.
                var terminPrzedluzenia = funkcja.LastValidDay.HasValue
                    ? OpisTerminu(funkcja.LastValidDay.Value, funkcja.RemainingDays.GetValueOrDefault(),
                        wygasl, konczySie)
                    : string.Empty;

                // The row's state follows this precedence: expired, then outside the license, then
                // ending, then active. Availability is also false once expired. A reset day is set
                // only for limited features that reset monthly. It comes from DzienOdnowienia of
                // NextResetDate, or from the first day of the next month relative to UtcNow.
                pozycje.Add(new PozycjaFunkcji(
                    funkcja.FeatureCode,
                    string.IsNullOrWhiteSpace(funkcja.FeatureName) ? funkcja.FeatureCode : funkcja.FeatureName,
                    funkcja.CurrentUsage,
                    // IncludedLimit zastępuje MonthlyLimit tylko wtedy, gdy jest dodatni.
                    maLimit
                        ? (funkcja.IncludedLimit.GetValueOrDefault() > 0 ? funkcja.IncludedLimit : funkcja.MonthlyLimit)
                        : (int?)null,
                    SkrocJednostke(funkcja.UsageUnit),
                    PodpisFunkcji(funkcja, maLimit, brakDanych, terminPrzedluzenia),
                    brakDanych,
                    funkcja.IsAvailable && !wygasl,
                    funkcja.LastValidDay,
                    funkcja.LastValidDay.HasValue ? funkcja.RemainingDays.GetValueOrDefault() : (int?)null,
                    konczySie,
                    terminPrzedluzenia,
                    wygasl
                        ? StanFunkcji.Wygasla
                        : !funkcja.IsAvailable ? StanFunkcji.PozaLicencja : konczySie ? StanFunkcji.KonczySie : StanFunkcji.Aktywna,
                    string.Equals(funkcja.UsageKind?.Trim(), "tokens", StringComparison.OrdinalIgnoreCase)
                        ? RodzajZuzyciaFunkcji.Tokeny
                        : RodzajZuzyciaFunkcji.Sztuki,
                    maLimit && funkcja.ResetsMonthly
                        ? funkcja.NextResetDate.HasValue ? DzienOdnowienia(funkcja.NextResetDate.Value) : CzasPolski.PierwszyDzienNastepnegoMiesiaca(DateTime.UtcNow)
                        : (DateTime?)null,
                    Pakiet(funkcja),
                    funkcja.Source));
            }

            // Names are compared with the current culture, so the order follows the culture
            // settings of the running process.
            pozycje.Sort(delegate (PozycjaFunkcji a, PozycjaFunkcji b) { return string.Compare(a.Nazwa, b.Nazwa, StringComparison.CurrentCulture); });
            return pozycje;
        }

        /// <summary>
        /// Dzień odnowienia licznika: dzień, w którym zaczyna się nowy okres po
        /// <paramref name="koniecOkresu"/>.
        /// </summary>
        public static DateTime DzienOdnowienia(DateTime koniecOkresu)
        {
            // Adding one second moves an end-of-period timestamp such as 23:59:59 into the next
            // day before the day is taken. Values within the last second before DateTime.MaxValue
            // are passed unchanged, because AddSeconds would throw past MaxValue.
            return CzasPolski.Dzien(
                koniecOkresu > DateTime.MaxValue.AddSeconds(-1) ? koniecOkresu : koniecOkresu.AddSeconds(1));
        }

        /// <summary>
        /// Dodatkowy pakiet funkcji; wartości w złotych tylko dla pakietów w PLN.
        /// </summary>
        private static PakietDodatkowy Pakiet(FeatureInfo funkcja)
        {
            // Without a package count, no package object is created at all.
            if (!funkcja.PackagesRemaining.HasValue) return null;

            var waluta = funkcja.PackagesCurrency?.Trim();
            // Złoty amounts are filled only when the currency is empty or PLN, the package value
            // is positive and a remaining value exists. For example, 12345 grosze becomes 123.45,
            // and a negative remaining value is clamped to 0.
            var wGroszach = (string.IsNullOrEmpty(waluta)
                    || string.Equals(waluta, "PLN", StringComparison.OrdinalIgnoreCase))
                && funkcja.PackagesValueGrosze.HasValue
                && funkcja.PackagesValueGrosze.Value > 0
                && funkcja.PackagesRemainingValueGrosze.HasValue;

            return new PakietDodatkowy(
                funkcja.PackagesRemaining,
                wGroszach ? funkcja.PackagesValueGrosze.Value / 100m : (decimal?)null,
                wGroszach ? Math.Max(0L, funkcja.PackagesRemainingValueGrosze.Value) / 100m : (decimal?)null,
                funkcja.PackagesNearestExpiry.HasValue
                    ? CzasPolski.OstatniDzien(funkcja.PackagesNearestExpiry.Value)
                    : (DateTime?)null);
        }

        private static string OpisTerminu(DateTime ostatniDzien, int dni, bool wygasl, bool konczySie)
        {
            // The date is formatted with the shared Polish culture, so the month name is written
            // out in Polish.
            var data = ostatniDzien.ToString("d MMMM yyyy", Polski);

            // Expired wins over ending. For example, 3 days with konczySie set gives "zostało 3
            // dni, do" followed by the date.
            if (wygasl) return "moduł wygasł " + data + " - przedłuż moduł, żeby z niego korzystać";
            if (konczySie) return "zostało " + Dni(dni) + ", do " + data + " - przedłuż moduł przed tym dniem";

            return "moduł ważny do " + data + " (" + Dni(dni) + ")";
        }

        private static string PodpisFunkcji(FeatureInfo funkcja, bool maLimit, bool brakDanych, string opisTerminu)
        {
            var limit = PodpisLimitu(funkcja, maLimit, brakDanych);

            // Term text comes first and the limit text follows after a semicolon. Either part
            // alone is returned unchanged, and if both are empty the result is empty.
            if (string.IsNullOrEmpty(opisTerminu)) return limit;
            if (string.IsNullOrEmpty(limit)) return opisTerminu;
            return opisTerminu + "; " + limit;
        }

        private static string PodpisLimitu(FeatureInfo funkcja, bool maLimit, bool brakDanych)
        {
            // Missing data takes precedence over having no limit, so a cached limited feature
            // always shows this text.
            if (brakDanych) return "brak danych - licznik dostępny tylko po połączeniu z serwerem";
            if (!maLimit) return string.Empty;

            // The caption prints NextResetDate itself, whereas the reset day passed to the row
            // goes through DzienOdnowienia.
            return funkcja.NextResetDate.HasValue
                ? "w tym okresie, licznik zeruje się " + funkcja.NextResetDate.Value.ToString("d MMMM yyyy", Polski)
                : "w tym okresie rozliczeniowym";
        }

        private static string SkrocJednostke(string jednostka)
        {
            if (string.IsNullOrWhiteSpace(jednostka)) return string.Empty;

            // Known units are matched after trimming and ignoring case. Any other unit passes
            // through unchanged and untrimmed.
            switch (jednostka.Trim().ToLowerInvariant())
            {
                case "operations": return "oper.";
                case "documents": return "dok.";
                case "pages": return "stron";
                default:
                    return jednostka;
            }
        }

        private static string Dni(int liczba)
        {
            // Only 1 and -1 take the singular, so 2 gives "2 dni" and -1 gives "-1 dzień". The
            // plural needs no 2-4 rule as in OdmianaPolska, because both plural forms of this word
            // are the same.
            return Math.Abs(liczba) != 1 ? liczba + " dni" : liczba + " dzień";
        }

        /// <summary>
        /// Created once and shared by OpisTerminu and PodpisLimitu for date formatting.
        /// </summary>
        private static readonly System.Globalization.CultureInfo Polski
            = new System.Globalization.CultureInfo("pl-PL");
    }
}
