/*
 * Decides whether a module's licence period is still valid and counts its remaining days in Warsaw
 * calendar days. `Teraz` picks a current instant that never falls before the last licence sync.
 * `CzyWazny` compares instants in UTC. `PozostaloDni` and `OstatniDzien` convert the end to a
 * Warsaw local date, where an end exactly at local midnight ends on the previous day. Every input
 * passes through `Utc` first.
 */
using ZensaLor.SDK.Client.Core.Models;
using Microsoft.Extensions.Logging;
using System;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>
    /// Obliczenia waznosci okresu licencji modulu w dniach kalendarzowych strefy warszawskiej.
    /// </summary>
    internal static class OkresModulu
    {
        /// <summary>
        /// `Lazy` resolves the zone once, on first use.
        /// </summary>
        private static readonly Lazy<TimeZoneInfo> Warszawa = new Lazy<TimeZoneInfo>(ZnajdzStrefe);

        /// <summary>
        /// Biezaca chwila UTC; nie wczesniejsza niz ostatnia synchronizacja licencji.
        /// </summary>
        public static DateTime Teraz(LicenseInfo licencja)
        {
            DateTime lokalnyZegar = DateTime.UtcNow;

            // A year below 2000, such as `default(DateTime)`, is treated as never synced.
            if (licencja == null || licencja.LastSyncAt.Year < 2000)
            {
                return lokalnyZegar;
            }

            DateTime zCache = Utc(licencja.LastSyncAt);

            // The later instant is taken, so a local clock set behind the last sync cannot move
            // time backwards. For example, if the clock reads day 1 and the sync was on day 5, day
            // 5 is used.
            return zCache > lokalnyZegar ? zCache : lokalnyZegar;
        }

        public static bool CzyWazny(DateTime terazUtc, DateTime? koniec)
        {
            // A null end means no expiry. Because the comparison is strict, the end instant itself
            // is already invalid.
            return koniec == null || Utc(terazUtc) < Utc(koniec.Value);
        }

        /// <summary>
        /// Ile dni kalendarzowych modul jeszcze zadziala, liczac dzien biezacy.
        /// </summary>
        public static int PozostaloDni(DateTime terazUtc, DateTime koniec)
        {
            if (!CzyWazny(terazUtc, koniec))
            {
                return 0;
            }

            // For example, if the end is 10:00 Warsaw time on day D and now is day D-2 locally,
            // the first day after is D+1, giving 3 days (D-2, D-1 and D).
            int pozostalo = (PierwszyDzienPo(koniec) - DzienWarszawski(terazUtc)).Days;

            return Math.Max(0, pozostalo);
        }

        /// <summary>
        /// Ostatni dzien, w ktorym modul dziala. Koniec okresu przypadajacy dokladnie
        /// o polnocy oznacza, ze ostatnim dniem jest dzien poprzedni.
        /// </summary>
        public static DateTime OstatniDzien(DateTime koniec)
        {
            return PierwszyDzienPo(koniec).AddDays(-1);
        }

        private static DateTime PierwszyDzienPo(DateTime chwila)
        {
            DateTime lokalnie = TimeZoneInfo.ConvertTimeFromUtc(Utc(chwila), Warszawa.Value);

            // An end at 00:00 on day D gives D, so the last working day is D-1. Any later time on
            // D gives D+1.
            return lokalnie.TimeOfDay == TimeSpan.Zero ? lokalnie.Date : lokalnie.Date.AddDays(1);
        }

        private static DateTime DzienWarszawski(DateTime chwila)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(Utc(chwila), Warszawa.Value).Date;
        }

        private static DateTime Utc(DateTime chwila)
        {
            switch (chwila.Kind)
            {
                case DateTimeKind.Utc:
                    return chwila;

                case DateTimeKind.Local:
                    return chwila.ToUniversalTime();

                default:
                    // Unspecified values are relabelled as UTC, keeping the same clock reading.
                    return DateTime.SpecifyKind(chwila, DateTimeKind.Utc);
            }
        }

        private static TimeZoneInfo ZnajdzStrefe()
        {
            try
            {
                // The Windows zone id is tried first. If it is not found, the IANA id is used
                // instead.
                return TimeZoneInfo.FindSystemTimeZoneById("Central European Standard Time");
            }
            catch (TimeZoneNotFoundException)
            {
                return TimeZoneInfo.FindSystemTimeZoneById("Europe/Warsaw");
            }
        }
    }
}
