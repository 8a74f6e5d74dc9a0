/*
 * Compares a workstation clock with a reference time from one of three sources. The sign and size
 * of Roznica decide the verdict, and a difference within the tolerance in either direction counts
 * as correct.
 */
using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Wynik porównania zegara stanowiska z czasem odniesienia.
    /// </summary>
    public sealed class ZegarOdniesienia
    {
        public ZegarOdniesienia(
            ZrodloCzasuOdniesienia zrodlo,
            DateTime czasOdniesienia,
            DateTime czasStanowiska,
            TimeSpan tolerancja)
        {
            Zrodlo = zrodlo;
            CzasOdniesienia = czasOdniesienia;
            CzasStanowiska = czasStanowiska;
            // A negative tolerance is stored as its absolute value, so the window stays symmetric.
            // For example, with 5 minutes, a workstation at 10:00 against a reference of 10:07
            // gives a Roznica of minus 7 minutes, so Cofniety is true.
            Tolerancja = tolerancja < TimeSpan.Zero ? tolerancja.Negate() : tolerancja;
        }

        public ZrodloCzasuOdniesienia Zrodlo { get; }

        public DateTime CzasOdniesienia { get; }

        public DateTime CzasStanowiska { get; }

        public TimeSpan Tolerancja { get; }

        /// <summary>
        /// Czas stanowiska minus czas odniesienia.
        /// </summary>
        public TimeSpan Roznica => CzasStanowiska - CzasOdniesienia;

        public bool Poprawny => !Cofniety && !DoPrzodu;

        public bool Cofniety => Roznica < Tolerancja.Negate();

        public bool DoPrzodu => Roznica > Tolerancja;

        public string NazwaZrodla => Zrodlo switch
        {
            ZrodloCzasuOdniesienia.SerwerLicencji => "czasu serwera licencji",
            ZrodloCzasuOdniesienia.SerwerSql => "czasu serwera bazy danych",
            _ => "czasu z serwera czasu (NTP)",
        };

        public override string ToString()
            => Zrodlo + ": stanowisko " + CzasStanowiska.ToString("u")
               + ", odniesienie " + CzasOdniesienia.ToString("u")
               + ", roznica " + (long)Roznica.TotalSeconds + " s";
    }
}
