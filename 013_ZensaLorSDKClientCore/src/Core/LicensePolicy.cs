/*
 * Turns a LicenseInfo into ValidationResult objects for online and offline checks, judges the
 * workstation clock against stored times, and picks which license notification to show. It has no
 * state and no side effects. BuildOnlineResult and BuildOfflineResult both get the offline day
 * limit from ResolveOfflineMaxDays and share IsExpiringSoon for expiry warnings. SprawdzZegar
 * compares a last recorded work time, an optional SQL server clock and an optional reference
 * against the current time within a margin. UstalPowiadomienie reads a StanLicencji and an
 * optional ValidationResult and uses NajblizszyProg over ProgiPowiadomien to pick a day threshold,
 * returning null when no notice is due.
 */
using System;
using ZensaLor.SDK.Client.Core.Models;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>
    /// Zasady licencyjne czyste - bez zasobow i bez efektow uboczych.
    /// </summary>
    public static class LicensePolicy
    {
        /// <summary>
        /// IsExpiringSoon uses this when the license carries no positive ExpirationWarningDays.
        /// </summary>
        public const int DomyslnyProgOstrzezenia = 7;

        [Obsolete("Uzywaj DomyslnyProgOstrzezenia albo wartosci z licencji (ExpirationWarningDays).")]
        public const int ExpirationWarningDays = 7;

        /// <summary>
        /// NajblizszyProg looks for the smallest entry not below a day count. Because it scans
        /// every entry, the order of the array does not affect the result.
        /// </summary>
        public static readonly int[] ProgiPowiadomien = { 30, 14, 7, 3, 1 };

        public static readonly TimeSpan MarginesZegaraDomyslny = TimeSpan.FromHours(1);

        public static readonly TimeSpan MarginesZegaraMaszynaWirtualna = TimeSpan.FromHours(8);

        /// <summary>
        /// A blocking status field on the license wins over any expiry logic. Otherwise the result
        /// is valid, turning to Warning when IsExpiringSoon holds. An online result reports zero
        /// days since sync and the full offline allowance as remaining.
        /// </summary>
        public static ValidationResult BuildOnlineResult(
            LicenseInfo license,
            int fallbackOfflineMaxDays)
        {
            if (license == null)
            {
                throw new ArgumentNullException(nameof(license));
            }

            var offlineMaxDays = ResolveOfflineMaxDays(license, fallbackOfflineMaxDays);
            // A value here means the license's status field blocks it; no value lets evaluation go
            // on to the expiry check.
            var blockedStatus = LicenseStatusMapper.FromLicenseStatusField(license.Status);
            if (blockedStatus.HasValue)
            {
                // Suspended maps to LICENSE_SUSPENDED, Expired to LICENSE_EXPIRED, and any other
                // blocking status to LICENSE_BLOCKED.
                return new ValidationResult
                {
                    IsValid = false,
                    Status = blockedStatus.Value,
                    License = license,
                    ErrorCode = blockedStatus == LicenseStatus.Suspended
                        ? "LICENSE_SUSPENDED"
                        : blockedStatus == LicenseStatus.Expired
                            ? "LICENSE_EXPIRED"
                            : "LICENSE_BLOCKED",
                    ErrorMessage =
                        blockedStatus == LicenseStatus.Suspended ? "Licencja jest zawieszona." :
                        blockedStatus == LicenseStatus.Expired ? "Licencja wygasla." :
                        "Licencja jest nieaktywna.",
                    OfflineMaxDays = offlineMaxDays
                };
            }

            var daysUntilExpiration = license.DaysUntilExpiration;
            var status = LicenseStatus.Valid;
            string? warningMessage = null;

            if (IsExpiringSoon(license))
            {
                status = LicenseStatus.Warning;
                warningMessage = $"Licencja wygasa za {daysUntilExpiration} dni";
            }

            return new ValidationResult
            {
                IsValid = true,
                Status = status,
                License = license,
                DaysSinceLastSync = 0,
                DaysUntilExpiration = daysUntilExpiration,
                WarningMessage = warningMessage,
                RequiresSynchronization = false,
                IsOffline = false,
                OfflineMaxDays = offlineMaxDays,
                OfflineDaysRemaining = offlineMaxDays
            };
        }

        /// <summary>
        /// Checks run in this order: never verified, zero limit, limit exceeded, expired, then
        /// valid with possible warnings. Because of this order, a license that is both expired and
        /// past its offline limit reports SYNC_REQUIRED, not LICENSE_EXPIRED.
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

            var offlineMaxDays = ResolveOfflineMaxDays(license, fallbackOfflineMaxDays);
            // A default LastSyncAt, or one before the year 2000, counts as never confirmed by the
            // server. The result is blocked and asks for synchronization.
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
                    OfflineMaxDays = offlineMaxDays,
                    OfflineDaysRemaining = 0
                };
            }

            // Whole days are truncated, and a negative gap, when now is before LastSyncAt, is
            // clamped to 0. Example: a sync 10 days 20 hours ago gives 10.
            var daysSinceLastSync = Math.Max(0, (int)(now - license.LastSyncAt).TotalDays);
            // Example: with a 14-day limit, 10 days since sync leaves 4; 20 days gives 0, not -6.
            var daysRemaining = Math.Max(0, offlineMaxDays - daysSinceLastSync);

            // Reached after the day count is computed, so the blocked result still reports
            // DaysSinceLastSync. A limit of zero or less means offline work is never allowed.
            if (offlineMaxDays <= 0)
            {
                return new ValidationResult
                {
                    IsValid = false,
                    Status = LicenseStatus.Blocked,
                    License = license,
                    ErrorCode = "SYNC_REQUIRED",
                    ErrorMessage = "Ta licencja wymaga polaczenia z serwerem przy kazdym uruchomieniu.",
                    DaysSinceLastSync = daysSinceLastSync,
                    RequiresSynchronization = true,
                    IsOffline = true,
                    OfflineMaxDays = 0,
                    OfflineDaysRemaining = 0
                };
            }

            // The comparison is strict: with a 14-day limit, day 14 is still valid with 0 days
            // remaining, and day 15 blocks.
            if (daysSinceLastSync > offlineMaxDays)
            {
                return new ValidationResult
                {
                    IsValid = false,
                    Status = LicenseStatus.Blocked,
                    License = license,
                    ErrorCode = "SYNC_REQUIRED",
                    ErrorMessage = $"Licencja wymaga synchronizacji z serwerem (minelo {daysSinceLastSync} z {offlineMaxDays} dni)",
                    DaysSinceLastSync = daysSinceLastSync,
                    RequiresSynchronization = true,
                    IsOffline = true,
                    OfflineMaxDays = offlineMaxDays,
                    OfflineDaysRemaining = 0
                };
            }

            // Expiry is judged against the caller's now, so a license past its date fails even
            // inside the offline window. The remaining offline days are still reported.
            if (license.ExpirationDate.HasValue && now > license.ExpirationDate.Value)
            {
                return new ValidationResult
                {
                    IsValid = false,
                    Status = LicenseStatus.Expired,
                    License = license,
                    ErrorCode = "LICENSE_EXPIRED",
                    ErrorMessage = $"Licencja wygasla {license.ExpirationDate:yyyy-MM-dd}",
                    DaysSinceLastSync = daysSinceLastSync,
                    DaysUntilExpiration = 0,
                    IsOffline = true,
                    OfflineMaxDays = offlineMaxDays,
                    OfflineDaysRemaining = daysRemaining
                };
            }

            var status = LicenseStatus.Valid;
            string? warningMessage = null;
            GracePeriodInfo? gracePeriod = null;

            // Example: limit 14, warningLeadDays 3, 11 days since sync gives 3 remaining. That
            // makes the status Warning, with a grace deadline of LastSyncAt plus 14 days.
            if (daysRemaining <= warningLeadDays)
            {
                status = LicenseStatus.Warning;
                warningMessage = $"Synchronizacja wymagana w ciagu {daysRemaining} dni";
                gracePeriod = new GracePeriodInfo
                {
                    DaysRemaining = daysRemaining,
                    TotalDays = offlineMaxDays,
                    Deadline = license.LastSyncAt.AddDays(offlineMaxDays),
                    Reason = "sync_required"
                };
            }

            // An expiry warning replaces the sync warning message but keeps GracePeriod, so a
            // result can carry an expiry message together with sync grace data.
            if (IsExpiringSoon(license))
            {
                status = LicenseStatus.Warning;
                warningMessage = $"Licencja wygasa za {license.DaysUntilExpiration} dni";
            }

            return new ValidationResult
            {
                IsValid = true,
                Status = status,
                License = license,
                DaysSinceLastSync = daysSinceLastSync,
                DaysUntilExpiration = license.DaysUntilExpiration,
                WarningMessage = warningMessage,
                GracePeriod = gracePeriod,
                IsOffline = true,
                OfflineMaxDays = offlineMaxDays,
                OfflineDaysRemaining = daysRemaining
            };
        }

        /// <summary>
        /// A server value comes first, with negatives clamped to 0; a zero from the server is kept
        /// and means no offline work. Next comes a positive license OfflineMaxDays, and last the
        /// fallback, returned unchanged. Example: a server value of -5 gives 0; no server value,
        /// OfflineMaxDays 0 and fallback 14 give 14.
        /// </summary>
        public static int ResolveOfflineMaxDays(
            LicenseInfo license,
            int fallbackOfflineMaxDays)
        {
            if (license == null)
            {
                throw new ArgumentNullException(nameof(license));
            }

            if (license.OfflineMaxDaysZSerwera.HasValue)
            {
                var z = license.OfflineMaxDaysZSerwera.Value;
                return z < 0 ? 0 : z;
            }

            return license.OfflineMaxDays > 0
                ? license.OfflineMaxDays
                : fallbackOfflineMaxDays;
        }

        /// <summary>
        /// True only when an expiry is present and strictly later than teraz; null gives false.
        /// </summary>
        public static bool CzySesjaPozwalaPracowac(DateTime? terminTokenuOdswiezajacego, DateTime teraz)
        {
            return terminTokenuOdswiezajacego.HasValue && terminTokenuOdswiezajacego.Value > teraz;
        }

        /// <summary>
        /// Returns its argument unchanged.
        /// </summary>
        public static bool CzyFunkcjaWymagaLacznosci(bool maLimit)
        {
            return maLimit;
        }

        /// <summary>
        /// Reference verdicts come first: Cofniety reports a rollback against the reference, and
        /// DoPrzodu reports a forward jump. Without a last work time, the clock is accepted. After
        /// that, the method measures how far ostatniaPraca lies ahead of teraz. A lead within the
        /// margin is accepted; a larger lead is classed as PowrotZPrzyszlosci or Cofniety.
        /// </summary>
        public static NaruszenieZegara SprawdzZegar(
            DateTime? ostatniaPraca,
            DateTime? zegarSerweraSql,
            DateTime teraz,
            TimeSpan margines,
            ZegarOdniesienia? odniesienie = null,
            DateTime? zegarStanowiskaPrzyZapisie = null)
        {
            if (odniesienie != null && odniesienie.Cofniety)
            {
                return NaruszenieZegara.CofnietyWobecOdniesienia(odniesienie);
            }

            if (odniesienie != null && odniesienie.DoPrzodu)
            {
                return NaruszenieZegara.DoPrzodu(odniesienie);
            }

            if (!ostatniaPraca.HasValue)
            {
                return NaruszenieZegara.WPorzadku();
            }

            // Positive when the last recorded work time is later than now. Example with a 1 h
            // margin: a lead of 3 h goes on to classification, while a lead of 30 min returns
            // WPorzadku.
            var zalegajacaRozbieznoscStanowiskoSql = ostatniaPraca.Value - teraz;
            if (zalegajacaRozbieznoscStanowiskoSql <= margines)
            {
                return NaruszenieZegara.WPorzadku();
            }

            // Defaults to ostatniaPraca when the workstation clock at save time is not given.
            var stanowiskoPrzyZapisie = zegarStanowiskaPrzyZapisie ?? ostatniaPraca.Value;

            // With a valid reference the verdict is always PowrotZPrzyszlosci. The reported lead
            // is the save-time gap to the SQL clock when that gap exceeds the margin, and
            // otherwise the gap between last work and now.
            if (odniesienie != null && odniesienie.Poprawny)
            {
                var zaNaprzód = zegarSerweraSql.HasValue && stanowiskoPrzyZapisie - zegarSerweraSql.Value > margines
                    ? stanowiskoPrzyZapisie - zegarSerweraSql.Value
                    : zalegajacaRozbieznoscStanowiskoSql;
                return NaruszenieZegara.PowrotZPrzyszlosci(
                    ostatniaPraca.Value, teraz, zegarSerweraSql, zaNaprzód, odniesienie);
            }

            // Without a valid reference, the SQL clock decides whether the save-time clock ran
            // ahead. Example with a 1 h margin: saved at 12:00, SQL at 10:00, now 09:00. The 2 h
            // gap exceeds the margin. SQL leads now by only 1 h, which does not exceed it, so the
            // result is PowrotZPrzyszlosci with 2 h.
            if (zegarSerweraSql.HasValue)
            {
                var opoznienieInstancjiSql = stanowiskoPrzyZapisie - zegarSerweraSql.Value;
                if (opoznienieInstancjiSql > margines)
                {
                    var biezacoscInstancjiSql = zegarSerweraSql.Value - teraz;
                    if (biezacoscInstancjiSql > margines)
                    {
                        return NaruszenieZegara.Cofniety(
                            zegarSerweraSql.Value, teraz, zegarSerweraSql, biezacoscInstancjiSql);
                    }
                    return NaruszenieZegara.PowrotZPrzyszlosci(
                        ostatniaPraca.Value, teraz, zegarSerweraSql,
                        stanowiskoPrzyZapisie - zegarSerweraSql.Value, null);
                }
            }

            // Reached with no SQL clock, or with an SQL clock that did not lag the save time
            // beyond the margin; the rollback is measured from ostatniaPraca.
            return NaruszenieZegara.Cofniety(
                ostatniaPraca.Value, teraz, zegarSerweraSql, zalegajacaRozbieznoscStanowiskoSql);
        }

        /// <summary>
        /// Priority runs as follows. A state that is not enforced gives null. A block after a time
        /// change gives a time change notice. An invalid result with Expired status gives an expiry
        /// notice. An offline result with a positive limit and remaining days within a threshold
        /// gives an offline notice. After those, an invalid state, no expiry, an expiry year of
        /// 2099 or later, or a date already past gives null. Otherwise the license expiry and
        /// PodstawaDo thresholds decide.
        /// </summary>
        public static PowiadomienieLicencji? UstalPowiadomienie(
            StanLicencji stan,
            ValidationResult? wynik,
            DateTime teraz)
        {
            if (stan == null)
            {
                throw new ArgumentNullException(nameof(stan));
            }

            if (!stan.Egzekwowana)
            {
                return null;
            }

            if (stan.ZablokowanaPoZmianieCzasu)
            {
                return PowiadomienieLicencji.ZmianaCzasu(stan.Powod ?? string.Empty);
            }

            var demo = stan.Demo;

            if (wynik != null && !wynik.IsValid)
            {
                var blad = wynik;
                if (blad.Status == LicenseStatus.Expired)
                {
                    // Takes the expiry date from the result's license and falls back to
                    // stan.Wygasa. Invalid results with any other status continue to the checks
                    // below.
                    return PowiadomienieLicencji.Wygasla(blad.License?.ExpirationDate ?? stan.Wygasa, demo);
                }
            }

            if (wynik != null && wynik.IsOffline && wynik.OfflineMaxDays > 0)
            {
                var offline = wynik;
                // Example: 5 remaining days map to threshold 7 and give a notice; 31 days match no
                // threshold, so no offline notice is given.
                var dniOffline = NajblizszyProg(offline.OfflineDaysRemaining);
                if (dniOffline.HasValue)
                {
                    return PowiadomienieLicencji.KoniecPracyBezPolaczenia(
                        offline.OfflineDaysRemaining, dniOffline.Value, offline.GracePeriod?.Deadline);
                }
            }

            if (!stan.Wazna)
            {
                return null;
            }

            if (!stan.Wygasa.HasValue || stan.Wygasa.Value.Year >= 2099)
            {
                return null;
            }

            var wygasla = stan.Wygasa.Value;
            // Only calendar dates are compared, so the time of day is ignored. Example: expiry on
            // the 20th and now on the 10th at 23:00 gives 10 days, threshold 14.
            var dni = (int)Math.Floor((wygasla.Date - teraz.Date).TotalDays);
            if (dni < 0)
            {
                return null;
            }

            var progLicencji = NajblizszyProg(dni);
            var powiadomienieLicencji = progLicencji.HasValue
                ? PowiadomienieLicencji.Wygasa(dni, progLicencji.Value, wygasla, demo)
                : null;

            // If PodstawaDo has passed, the license notice wins when one exists; otherwise a
            // notice that PodstawaDo has expired is returned. If it is still valid and within a
            // threshold, its notice replaces the license notice.
            if (stan.PodstawaDo.HasValue)
            {
                var podstawaDo = stan.PodstawaDo.Value;
                if (!OkresModulu.CzyWazny(teraz, podstawaDo))
                {
                    return powiadomienieLicencji ?? PowiadomienieLicencji.PodstawaWygasla(podstawaDo);
                }
                var dniPodstawy = OkresModulu.PozostaloDni(teraz, podstawaDo);
                var progPodstawy = NajblizszyProg(dniPodstawy);
                if (progPodstawy.HasValue)
                {
                    return PowiadomienieLicencji.PodstawaWygasa(dniPodstawy, progPodstawy.Value, podstawaDo);
                }
            }

            return powiadomienieLicencji;
        }

        /// <summary>
        /// Returns the smallest threshold at or above dni. Negative counts and counts above 30 give
        /// null. Example: 2 gives 3, 0 gives 1, 7 gives 7.
        /// </summary>
        internal static int? NajblizszyProg(int dni)
        {
            if (dni < 0)
            {
                return null;
            }

            int? wybrany = null;
            foreach (var prog in ProgiPowiadomien)
            {
                if (dni <= prog && (!wybrany.HasValue || prog < wybrany.Value))
                {
                    wybrany = prog;
                }
            }

            return wybrany;
        }

        /// <summary>
        /// True only when the days left are strictly between 0 and the threshold and the license is
        /// not a subscription. Example with threshold 7: 6 is true, while 7 and 0 are false.
        /// </summary>
        private static bool IsExpiringSoon(LicenseInfo license)
        {
            var daysUntilExpiration = license.DaysUntilExpiration;
            var warnThreshold = license.ExpirationWarningDays > 0 ? license.ExpirationWarningDays : DomyslnyProgOstrzezenia;
            return daysUntilExpiration < warnThreshold && daysUntilExpiration > 0 && !license.IsSubscription;
        }
    }
}
