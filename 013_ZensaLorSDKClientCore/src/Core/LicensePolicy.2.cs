/*
 * Pure, stateless rules that turn a LicenseInfo into a ValidationResult, check workstation clock
 * readings and choose the user notification. BuildOnlineResult is for a fresh server answer and
 * BuildOfflineResult for work from the last sync. Both resolve the offline limit through
 * ResolveOfflineMaxDays and the expiry warning through IsExpiringSoon, so they agree on those
 * numbers. UstalPowiadomienie reads a StanLicencji and, optionally, one of those results, then
 * picks a threshold from ProgiPowiadomien via NajblizszyProg. SprawdzZegar is independent of the
 * rest: it compares the last recorded work time with the current clock, an optional SQL server
 * clock and an optional shared reference.
 */
using System;
using ZensaLor.SDK.Client.Core.Models;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>
    /// Decyzje polityki licencji ("czy dzialamy") wspolne dla wszystkich wolajacych, zeby
    /// liczyly ten sam <see cref="ValidationResult"/> dla tego samego <see cref="LicenseInfo"/>
    /// i <c>fallbackOfflineMaxDays</c>. Decyzja "co zrobic" zostaje u wolajacego.
    /// </summary>
    public static class LicensePolicy
    {
        /// <summary>
        /// Domyslny prog ostrzezenia o wygasnieciu, gdy licencja nie podaje wlasnego
        /// <c>ExpirationWarningDays</c>.
        /// </summary>
        public const int DomyslnyProgOstrzezenia = 7;

        /// <summary>Stary alias kompilacji. Nowy kod uzywa <see cref="DomyslnyProgOstrzezenia"/>.</summary>
        [Obsolete("Uzywaj DomyslnyProgOstrzezenia albo wartosci z licencji (ExpirationWarningDays).")]
        public const int ExpirationWarningDays = DomyslnyProgOstrzezenia;

        /// <summary>
        /// Wynik walidacji po odpowiedzi serwera.
        /// </summary>
        public static ValidationResult BuildOnlineResult(LicenseInfo license, int fallbackOfflineMaxDays)
        {
            if (license == null)
            {
                throw new ArgumentNullException(nameof(license));
            }

            // The limit is resolved before the status check so that even a blocked result reports
            // OfflineMaxDays.
            var maksymalneDniOffline = ResolveOfflineMaxDays(license, fallbackOfflineMaxDays);
            // A null here means the server sent no Status, sent "Active", or sent a value the
            // mapper does not know; all three continue to the valid path below.
            var statusZPolaLicenseStatus = LicenseStatusMapper.FromLicenseStatusField(license.Status);

            // Gdy serwer przyslal blokujacy status licencji, mapujemy to, co powiedzial serwer.
            if (statusZPolaLicenseStatus.HasValue)
            {
                // Only Suspended and Expired get their own code and message; every other mapped
                // status (Blocked, from "BLOCKED" or "REVOKED") becomes LICENSE_BLOCKED.
                return new ValidationResult
                {
                    IsValid = false,
                    Status = statusZPolaLicenseStatus.Value,
                    License = license,
                    ErrorCode = statusZPolaLicenseStatus.Value == LicenseStatus.Suspended
                        ? "LICENSE_SUSPENDED"
                        : statusZPolaLicenseStatus.Value == LicenseStatus.Expired
                            ? "LICENSE_EXPIRED"
                            : "LICENSE_BLOCKED",
                    ErrorMessage = statusZPolaLicenseStatus.Value == LicenseStatus.Suspended
                        ? "Licencja jest zawieszona."
                        : statusZPolaLicenseStatus.Value == LicenseStatus.Expired
                            ? "Licencja wygasla."
                            : "Licencja jest nieaktywna.",
                    OfflineMaxDays = maksymalneDniOffline,
                };
            }

            // Read once so the status text and DaysUntilExpiration carry the same number.
            var dniDoWygasniecia = license.DaysUntilExpiration;

            // Dalej oceniamy wygasniecie lokalnie.
            var statusZOstrzezeniem = LicenseStatus.Valid;
            string? komunikatOstrzezenia = null;
            // Example: DaysUntilExpiration 5 with no ExpirationWarningDays on the license gives
            // the default threshold 7, so Warning with "Licencja wygasa za 5 dni".
            if (IsExpiringSoon(license))
            {
                statusZOstrzezeniem = LicenseStatus.Warning;
                komunikatOstrzezenia = $"Licencja wygasa za {dniDoWygasniecia} dni";
            }

            // An online answer counts as a sync just made, so zero days since sync and the whole
            // offline limit still remaining.
            return new ValidationResult
            {
                IsValid = true,
                Status = statusZOstrzezeniem,
                License = license,
                DaysSinceLastSync = 0,
                DaysUntilExpiration = dniDoWygasniecia,
                WarningMessage = komunikatOstrzezenia,
                RequiresSynchronization = false,
                IsOffline = false,
                OfflineMaxDays = maksymalneDniOffline,
                OfflineDaysRemaining = maksymalneDniOffline,
            };
        }

        /// <summary>
        /// Wynik walidacji bez polaczenia, liczony od ostatniej synchronizacji z serwerem.
        /// </summary>
        public static ValidationResult BuildOfflineResult(
            LicenseInfo license,
            DateTime now,
            int fallbackOfflineMaxDays,
            int warningLeadDays)
        {
            if (license == null)
            {
                throw new ArgumentNullException(nameof(license));
            }

            var maksymalneDniOffline = ResolveOfflineMaxDays(license, fallbackOfflineMaxDays);

            // Whole days, truncated: 10.9 days since LastSyncAt counts as 10. A LastSyncAt later
            // than now gives 0, not a negative number.
            var dniOdOstatniejSynchronizacji = Math.Max(0, (int)(now - license.LastSyncAt).TotalDays);
            // Example: limit 14 and 10 days since sync leave 4; past the limit it stops at 0.
            var pozostaloDniOffline = Math.Max(0, maksymalneDniOffline - dniOdOstatniejSynchronizacji);

            // Gdy serwer do tej pory nie widzial licencji - licencja nie moze dzialac offline.
            if (license.LastSyncAt == default || license.LastSyncAt.Year < 2000)
            {
                return new ValidationResult
                {
                    IsValid = false,
                    Status = LicenseStatus.Blocked,
                    License = license,
                    ErrorCode = "NEVER_VERIFIED",
                    ErrorMessage = "Ta licencja nie zostala jeszcze potwierdzona na serwerze.",
                    DaysSinceLastSync = 0,
                    RequiresSynchronization = true,
                    IsOffline = true,
                    OfflineMaxDays = maksymalneDniOffline,
                    OfflineDaysRemaining = 0,
                };
            }

            // Reached for a resolved limit of 0 or less, such as a negative server value clamped
            // to 0 or a fallback of 0.
            if (maksymalneDniOffline <= 0)
            {
                return new ValidationResult
                {
                    IsValid = false,
                    Status = LicenseStatus.Blocked,
                    License = license,
                    ErrorCode = "SYNC_REQUIRED",
                    ErrorMessage = "Ta licencja wymaga polaczenia z serwerem przy kazdym uruchomieniu.",
                    DaysSinceLastSync = dniOdOstatniejSynchronizacji,
                    RequiresSynchronization = true,
                    IsOffline = true,
                    OfflineMaxDays = 0,
                    OfflineDaysRemaining = 0,
                };
            }

            // Strictly greater, so with a limit of 14 the fourteenth day still passes, with 0 days
            // remaining and a Warning below. This check comes before expiry, so a license both
            // past the sync limit and expired reports SYNC_REQUIRED.
            if (dniOdOstatniejSynchronizacji > maksymalneDniOffline)
            {
                return new ValidationResult
                {
                    IsValid = false,
                    Status = LicenseStatus.Blocked,
                    License = license,
                    ErrorCode = "SYNC_REQUIRED",
                    ErrorMessage =
                        $"Licencja wymaga synchronizacji z serwerem (minelo {dniOdOstatniejSynchronizacji} z {maksymalneDniOffline} dni)",
                    DaysSinceLastSync = dniOdOstatniejSynchronizacji,
                    RequiresSynchronization = true,
                    IsOffline = true,
                    OfflineMaxDays = maksymalneDniOffline,
                    OfflineDaysRemaining = 0,
                };
            }
            // Expiry is judged against the caller's now, not against DaysUntilExpiration on the
            // license.
            if (license.ExpirationDate.HasValue && now > license.ExpirationDate.Value)
            {
                return new ValidationResult
                {
                    IsValid = false,
                    Status = LicenseStatus.Expired,
                    License = license,
                    ErrorCode = "LICENSE_EXPIRED",
                    ErrorMessage = $"Licencja wygasla {license.ExpirationDate:yyyy-MM-dd}",
                    DaysSinceLastSync = dniOdOstatniejSynchronizacji,
                    DaysUntilExpiration = 0,
                    IsOffline = true,
                    OfflineMaxDays = maksymalneDniOffline,
                    OfflineDaysRemaining = pozostaloDniOffline,
                };
            }

            var status = LicenseStatus.Valid;

            string? komunikatOstrzezenia = null;
            GracePeriodInfo? okresLaski = null;

            // Example: limit 14, 12 days since sync, 2 left, warningLeadDays 3, so Warning with a
            // deadline of LastSyncAt plus 14 days. With 4 left the status stays Valid.
            if (pozostaloDniOffline <= warningLeadDays)
            {
                status = LicenseStatus.Warning;
                komunikatOstrzezenia = $"Synchronizacja wymagana w ciagu {pozostaloDniOffline} dni";
                okresLaski = new GracePeriodInfo
                {
                    DaysRemaining = pozostaloDniOffline,
                    TotalDays = maksymalneDniOffline,
                    Deadline = license.LastSyncAt.AddDays(maksymalneDniOffline),
                    Reason = "sync_required",
                };
            }

            // Runs after the sync check, so an expiry warning replaces the sync message while the
            // GracePeriod set above is kept.
            if (IsExpiringSoon(license))
            {
                status = LicenseStatus.Warning;
                komunikatOstrzezenia = $"Licencja wygasa za {license.DaysUntilExpiration} dni";
            }

            return new ValidationResult
            {
                IsValid = true,
                Status = status,
                License = license,
                DaysSinceLastSync = dniOdOstatniejSynchronizacji,
                DaysUntilExpiration = license.DaysUntilExpiration,
                WarningMessage = komunikatOstrzezenia,
                GracePeriod = okresLaski,
                IsOffline = true,
                OfflineMaxDays = maksymalneDniOffline,
                OfflineDaysRemaining = pozostaloDniOffline,
            };
        }

        /// <summary>
        /// Limit dni pracy bez polaczenia. Wartosc z serwera (<c>OfflineMaxDaysZSerwera</c>) ma
        /// pierwszenstwo, ujemna liczy sie jako <c>0</c>. Bez niej dodatnie <c>OfflineMaxDays</c>,
        /// a w ostatecznosci lokalny fallback.
        /// </summary>
        public static int ResolveOfflineMaxDays(LicenseInfo license, int fallbackOfflineMaxDays)
        {
            if (license == null)
            {
                throw new ArgumentNullException(nameof(license));
            }
            // A server value, even 0 or negative, wins over everything else; only its absence lets
            // the license field or the fallback apply.
            if (license.OfflineMaxDaysZSerwera.HasValue)
            {
                var wartoscZSerwera = license.OfflineMaxDaysZSerwera.Value;
                // Example: server value -5 gives 0, which BuildOfflineResult treats as a sync
                // needed at every start.
                return wartoscZSerwera >= 0 ? wartoscZSerwera : 0;
            }
            // A license OfflineMaxDays of 0 or less counts as unset; the fallback is returned as
            // given, without clamping.
            return license.OfflineMaxDays > 0 ? license.OfflineMaxDays : fallbackOfflineMaxDays;
        }

        /// <summary>
        /// Czy sesja pozwala pracowac w tej chwili - token odswiezajacy musi byc jeszcze wazny.
        /// </summary>
        public static bool CzySesjaPozwalaPracowac(DateTime? terminTokenuOdswiezajacego, DateTime teraz)
            => terminTokenuOdswiezajacego.HasValue && terminTokenuOdswiezajacego.Value > teraz;

        /// <summary>
        /// Czy wywolanie funkcji wymaga polaczenia z serwerem. Tylko funkcje z limitem.
        /// </summary>
        public static bool CzyFunkcjaWymagaLacznosci(bool maLimit) => maLimit;

        /// <summary>
        /// Najmniejszy prog powiadomienia nie mniejszy niz <paramref name="dni"/>. <c>null</c>, gdy
        /// takiego progu nie ma albo liczba dni jest ujemna.
        /// </summary>
        internal static int? NajblizszyProg(int dni)       // dni >= 0
        {
            // Any negative count returns null; zero is valid and maps to the threshold 1.
            if (dni < 0)
            {
                return null;
            }
            int? wybrany = null;
            // Keeps the smallest threshold that is at least dni, so the order of the array does
            // not matter. Example: dni 5 matches 30, 14 and 7 and returns 7; dni 31 matches none
            // and returns null.
            foreach (var prog in ProgiPowiadomien)
            {
                if (dni <= prog && (wybrany is null || prog < wybrany.Value))
                {
                    wybrany = prog;
                }
            }
            return wybrany;
        }

        private static bool IsExpiringSoon(LicenseInfo license)
        {
            var dniDoWygasniecia = license.DaysUntilExpiration;
            // An ExpirationWarningDays of 0 or less falls back to DomyslnyProgOstrzezenia.
            var prog = license.ExpirationWarningDays > 0
                ? license.ExpirationWarningDays
                : DomyslnyProgOstrzezenia;
            // Strict on both ends: with a threshold of 7, six days warn, seven do not, and day 0
            // does not. Subscriptions never produce this warning.
            return dniDoWygasniecia < prog && dniDoWygasniecia > 0 && !license.IsSubscription;
        }

        /// <summary>
        /// Jak daleko przed biezacym zegarem moze wysunac sie ostatnia praca, zanim program uzna to za zmiane daty.
        /// </summary>
        public static readonly TimeSpan MarginesZegaraDomyslny = TimeSpan.FromHours(1);

        /// <summary>
        /// Margines dla maszyny wirtualnej.
        /// </summary>
        public static readonly TimeSpan MarginesZegaraMaszynaWirtualna = TimeSpan.FromHours(8);

        /// <summary>
        /// Progi (w dniach) powiadomien o zblizajacym sie terminie.
        /// </summary>
        public static readonly int[] ProgiPowiadomien = { 30, 14, 7, 3, 1 };

        /// <summary>
        /// Sprawdza, czy zegar stanowiska nie zostal cofniety albo przestawiony.
        /// </summary>
        public static NaruszenieZegara SprawdzZegar(
            DateTime? ostatniaPraca, DateTime? zegarSerweraSql, DateTime teraz, TimeSpan margines,
            ZegarOdniesienia? odniesienie = null, DateTime? zegarStanowiskaPrzyZapisie = null)
        {
            // Wspolny zegar odniesienia jest sprawdzany w pierwszej kolejnosci.
            if (odniesienie != null && odniesienie.Cofniety)
            {
                // Both shared-reference checks run first, so a reference reporting a backward or
                // forward clock wins even when no last work time is known.
                return NaruszenieZegara.CofnietyWobecOdniesienia(odniesienie);
            }

            if (odniesienie != null && odniesienie.DoPrzodu)
            {
                return NaruszenieZegara.DoPrzodu(odniesienie);
            }

            // With no recorded last work and no reference problem, there is nothing to compare
            // against.
            if (!ostatniaPraca.HasValue)
            {
                return NaruszenieZegara.WPorzadku();
            }
            // Positive slip means the last recorded work lies in the future of the current clock.
            // Example with a 1 hour margin: last work at 12:00 and now at 11:30 is a 30 minute
            // slip and passes; now at 10:00 is a 2 hour slip and goes on to the checks below.
            var poslizg = ostatniaPraca.Value - teraz;
            if (poslizg <= margines)
            {
                return NaruszenieZegara.WPorzadku();
            }

            // Without the workstation clock captured at save time, the last work time itself is
            // used as that reading.
            var zegarNaStanowisku = zegarStanowiskaPrzyZapisie ?? ostatniaPraca.Value;
            if (odniesienie != null && odniesienie.Poprawny)
            {
                // The reported gap is the workstation-over-SQL difference when that difference
                // exceeds the margin, otherwise the plain slip.
                var przyszlosc = zegarSerweraSql.HasValue && zegarNaStanowisku - zegarSerweraSql.Value > margines
                    ? zegarNaStanowisku - zegarSerweraSql.Value
                    : poslizg;
                return NaruszenieZegara.PowrotZPrzyszlosci(ostatniaPraca.Value, teraz, zegarSerweraSql, przyszlosc, odniesienie);
            }

            // Without a valid reference, the SQL server clock decides: the workstation reading at
            // save ran ahead of the SQL clock by more than the margin.
            if (zegarSerweraSql.HasValue && zegarNaStanowisku - zegarSerweraSql.Value > margines)
            {
                // If the SQL clock itself is also ahead of now by more than the margin, the
                // current clock is reported as Cofniety, measured against the SQL clock instead of
                // the last work time.
                var poslizgSerwera = zegarSerweraSql.Value - teraz;
                if (poslizgSerwera > margines)
                {
                    return NaruszenieZegara.Cofniety(zegarSerweraSql.Value, teraz, zegarSerweraSql, poslizgSerwera);
                }
                // Otherwise the current clock agrees with the SQL server, so the slip came from
                // the workstation being ahead when it saved.
                return NaruszenieZegara.PowrotZPrzyszlosci(
                    ostatniaPraca.Value, teraz, zegarSerweraSql, zegarNaStanowisku - zegarSerweraSql.Value, null);
            }
            // Slip beyond the margin with no SQL evidence either way is reported as Cofniety
            // relative to the last work time.
            return NaruszenieZegara.Cofniety(ostatniaPraca.Value, teraz, zegarSerweraSql, poslizg);
        }

        /// <summary>
        /// Ustala powiadomienie o licencji dla uzytkownika albo <c>null</c>, gdy nie ma czego pokazac.
        /// </summary>
        public static PowiadomienieLicencji? UstalPowiadomienie(
            StanLicencji stan, ValidationResult? wynik, DateTime teraz)
        {
            if (stan == null)
            {
                throw new ArgumentNullException(nameof(stan));
            }

            // Egzekwowanie wylaczone: brak powiadomien.
            if (!stan.Egzekwowana)
            {
                return null;
            }

            // Cofniety zegar zawsze ma pierwszenstwo.
            if (stan.ZablokowanaPoZmianieCzasu)
            {
                // A null Powod is passed on as an empty string.
                return PowiadomienieLicencji.ZmianaCzasu(stan.Powod ?? string.Empty);
            }

            var wersja = stan.Demo;

            // 1) Wygasniecie.
            if (wynik != null && !wynik.IsValid && wynik.Status == LicenseStatus.Expired)
            {
                // The expiry date comes from the result's license when present, otherwise from the
                // state.
                return PowiadomienieLicencji.Wygasla(wynik.License?.ExpirationDate ?? stan.Wygasa, wersja);
            }

            // 2) Koniec pracy bez polaczenia.
            if (wynik != null && wynik.IsOffline && wynik.OfflineMaxDays > 0
                && NajblizszyProg(wynik.OfflineDaysRemaining) is int offlineProg)
            {
                // Example: 2 offline days remaining match threshold 3; 20 remaining match 30; 40
                // remaining match none and fall through to the expiry checks.
                return PowiadomienieLicencji.KoniecPracyBezPolaczenia(
                    wynik.OfflineDaysRemaining, offlineProg, wynik.GracePeriod?.Deadline);
            }

            // An invalid license that is neither expired nor near the offline limit gets no
            // notification.
            if (!stan.Wazna)
            {
                return null;
            }

            // A missing date, or a year of 2099 or later, is treated as having no expiry date to
            // announce.
            if (stan.Wygasa is not DateTime wygasa || wygasa.Year >= 2099)
            {
                return null;
            }
            // Calendar days, with times dropped: expiry on the 10th and now at 23:00 on the 3rd
            // give 7, matching threshold 7.
            var dni = (int)Math.Floor((wygasa.Date - teraz.Date).TotalDays);
            if (dni < 0 || NajblizszyProg(dni) is not int prog)
            {
                return null;
            }
            return PowiadomienieLicencji.Wygasa(dni, prog, wygasa, wersja);
        }
    }
}
