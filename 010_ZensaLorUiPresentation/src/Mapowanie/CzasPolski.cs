/*
 * Converts instants to calendar days in Poland's time zone: each public method first normalises
 * its input to UTC, then converts it with a zone that is looked up once, then takes the date part.
 */
using System;

namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Dziś i ostatni dzień w Polsce — moduł kończy się ostatniego dnia o północy.
    /// </summary>
    internal static class CzasPolski
    {
        /// <summary>
        /// Resolved on first use only; if neither id is found, the exception leaves the Lazy, which
        /// rethrows it on later reads.
        /// </summary>
        private static readonly Lazy<TimeZoneInfo> Strefa = new Lazy<TimeZoneInfo>(ZnajdzStrefe);

        public static DateTime Dzien(DateTime chwila)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(Utc(chwila), Strefa.Value).Date;
        }

        public static DateTime OstatniDzien(DateTime koniec)
        {
            var lokalny = TimeZoneInfo.ConvertTimeFromUtc(Utc(koniec), Strefa.Value);
            // An end at exactly local midnight belongs to the day before, so an end at 00:00 on
            // the 1st gives the last day of the previous month, while 00:01 keeps the 1st.
            return lokalny.TimeOfDay == TimeSpan.Zero ? lokalny.Date.AddDays(-1) : lokalny.Date;
        }

        public static DateTime PierwszyDzienNastepnegoMiesiaca(DateTime chwila)
        {
            var dzien = Dzien(chwila);
            // Takes the 1st of the local month and adds one month, so December rolls into January
            // of the next year.
            return new DateTime(dzien.Year, dzien.Month, 1).AddMonths(1);
        }

        private static DateTime Utc(DateTime chwila)
        {
            // An Unspecified kind is taken as already UTC, not as local time.
            return chwila.Kind == DateTimeKind.Utc
                ? chwila
                : chwila.Kind == DateTimeKind.Local ? chwila.ToUniversalTime() : DateTime.SpecifyKind(chwila, DateTimeKind.Utc);
        }

        private static TimeZoneInfo ZnajdzStrefe()
        {
            // Tries the Windows zone id first, then the IANA id when the first is not found.
            try { return TimeZoneInfo.FindSystemTimeZoneById("Central European Standard Time"); }
            catch (TimeZoneNotFoundException) { return TimeZoneInfo.FindSystemTimeZoneById("Europe/Warsaw"); }
        }
    }
}
