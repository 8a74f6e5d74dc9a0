/*
 * Describes one clock check result, and only its static factories can create it. Each factory
 * fixes the verdict, the compared times, the signed difference and the user message. Fields a
 * verdict does not use get DateTime.MinValue, null or TimeSpan.Zero. The factories that take a
 * ZegarOdniesienia copy its times and keep the object in Odniesienie. Cofnieto,
 * PrzestawionyDoPrzodu and Rada are derived from the verdict alone.
 */
using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Co widać, gdy zegar tego komputera wyraźnie różni się od ostatniego czasu pracy programu
    /// (cofnięcie, przestawienie do przodu, powrót z przyszłości) lub od zegara serwera bazy (rozjazd).
    /// </summary>
    public sealed class NaruszenieZegara
    {
        /// <summary>
        /// Konstruktor prywatny: instancje powstają wyłącznie przez fabryki.
        /// </summary>
        private NaruszenieZegara(
            WerdyktZegara werdykt, DateTime ostatniaPraca, DateTime teraz,
            DateTime? zegarSql, TimeSpan roznica, string opis,
            ZegarOdniesienia? odniesienie = null)
        {
            Werdykt = werdykt;
            OstatniaPraca = ostatniaPraca;
            Teraz = teraz;
            ZegarSerweraSql = zegarSql;
            Roznica = roznica;
            Opis = opis;
            Odniesienie = odniesienie;
        }

        /// <summary>
        /// Every time field is a placeholder here: both times are DateTime.MinValue and the
        /// difference is zero.
        /// </summary>
        public static NaruszenieZegara WPorzadku() => new(
            WerdyktZegara.WPorzadku, DateTime.MinValue, DateTime.MinValue, null, TimeSpan.Zero,
            "Zegar stanowiska zgadza się z ostatnią pracą programu.");

        public static NaruszenieZegara Cofniety(
            DateTime ostatniaPraca, DateTime teraz, DateTime? zegarSql, TimeSpan roznica) =>
            new(WerdyktZegara.CofnietyZegar, ostatniaPraca, teraz, zegarSql, roznica,
                $"Licencja została zablokowana: wykryliśmy, że czas na tym komputerze " +
                $"został cofnięty o {OpisRoznicy(roznica)} wobec ostatniej pracy programu.");

        /// <exception cref="ArgumentNullException"><paramref name="odniesienie"/> jest <see langword="null"/>.</exception>
        public static NaruszenieZegara CofnietyWobecOdniesienia(ZegarOdniesienia odniesienie)
        {
            if (odniesienie == null)
            {
                throw new ArgumentNullException(nameof(odniesienie));
            }

            // The stored difference is the negation of the reference's difference, exactly as in
            // DoPrzodu. The message uses the absolute value, so the sign does not change the text.
            var cofniecie = odniesienie.Roznica.Negate();
            var ostatniaPraca = odniesienie.CzasOdniesienia;
            var teraz = odniesienie.CzasStanowiska;
            // The reference time is copied to ZegarSerweraSql only when its source is the SQL
            // server. Otherwise ZegarSerweraSql stays null.
            DateTime? zegarSql = odniesienie.Zrodlo == ZrodloCzasuOdniesienia.SerwerSql
                ? odniesienie.CzasOdniesienia
                : null;
            return new NaruszenieZegara(
                WerdyktZegara.CofnietyZegar, ostatniaPraca, teraz, zegarSql, cofniecie,
                $"Licencja została zablokowana: wykryliśmy, że czas na tym komputerze jest cofnięty o {OpisRoznicy(cofniecie)} " +
                $"wobec {odniesienie.NazwaZrodla}.",
                odniesienie);
        }

        /// <summary>Lokalny zegar wyprzedza odniesienie.</summary>
        /// <exception cref="ArgumentNullException"><paramref name="odniesienie"/> jest <see langword="null"/>.</exception>
        public static NaruszenieZegara DoPrzodu(ZegarOdniesienia odniesienie)
        {
            if (odniesienie == null)
            {
                throw new ArgumentNullException(nameof(odniesienie));
            }

            // The stored value is negated, but the message formats the non-negated
            // odniesienie.Roznica. OpisRoznicy drops the sign, so both give the same text.
            var wyprzedzenie = odniesienie.Roznica.Negate();
            var ostatniaPraca = odniesienie.CzasOdniesienia;
            var teraz = odniesienie.CzasStanowiska;
            DateTime? zegarSql = odniesienie.Zrodlo == ZrodloCzasuOdniesienia.SerwerSql
                ? odniesienie.CzasOdniesienia
                : null;
            return new NaruszenieZegara(
                WerdyktZegara.ZegarDoPrzodu, ostatniaPraca, teraz, zegarSql, wyprzedzenie,
                $"Zegar tego komputera jest przestawiony do przodu o " +
                $"{OpisRoznicy(odniesienie.Roznica)} wobec {odniesienie.NazwaZrodla}.",
                odniesienie);
        }

        /// <summary>
        /// Stores the negation of the lead it is given, and the message formats the lead itself.
        /// </summary>
        public static NaruszenieZegara PowrotZPrzyszlosci(
            DateTime ostatniaPraca, DateTime teraz, DateTime? zegarSql, TimeSpan wyprzedzenie,
            ZegarOdniesienia? odniesienie = null) =>
            new(WerdyktZegara.PowrotZPrzyszlosci, ostatniaPraca, teraz, zegarSql, wyprzedzenie.Negate(),
                $"Program pracował na tym komputerze z datą przestawioną do przodu o {OpisRoznicy(wyprzedzenie)}. " +
                "Zegar jest już poprawny.", odniesienie);

        /// <summary>
        /// No last-run time applies here, so OstatniaPraca is DateTime.MinValue.
        /// </summary>
        public static NaruszenieZegara Rozjazd(
            DateTime teraz, DateTime zegarSql, TimeSpan roznica) =>
            new(WerdyktZegara.RozjazdZegarow, DateTime.MinValue, teraz, zegarSql, roznica,
                $"Zegar tego komputera różni się od zegara serwera bazy o {OpisRoznicy(roznica)}.");

        public WerdyktZegara Werdykt { get; }

        public bool Cofnieto => Werdykt == WerdyktZegara.CofnietyZegar;

        /// <summary>
        /// True for the current forward shift and also for a past forward shift whose clock is now
        /// correct.
        /// </summary>
        public bool PrzestawionyDoPrzodu =>
            Werdykt == WerdyktZegara.ZegarDoPrzodu || Werdykt == WerdyktZegara.PowrotZPrzyszlosci;

        public ZegarOdniesienia? Odniesienie { get; }

        public DateTime OstatniaPraca { get; }

        public DateTime Teraz { get; }

        public DateTime? ZegarSerweraSql { get; }

        public TimeSpan Roznica { get; }

        public string Opis { get; }

        /// <summary>
        /// Only CofnietyZegar and ZegarDoPrzodu get their own advice. WPorzadku,
        /// PowrotZPrzyszlosci, RozjazdZegarow and any other verdict fall to the default text.
        /// </summary>
        public string Rada => Werdykt switch
        {
            WerdyktZegara.CofnietyZegar =>
                "Ustaw poprawną datę i godzinę, a potem skontaktuj się z nami - zdjęcie blokady wymaga naszej decyzji: pomoc@licencje.example. " +
                "Jeśli data jest poprawna, napisz do nas i tak; zegar potrafi cofnąć się sam, na przykład po wymianie baterii na płycie albo po przywróceniu maszyny wirtualnej z kopii.",
            WerdyktZegara.ZegarDoPrzodu => "Nie jest to przeszkoda w pracy, ale ustaw poprawną datę i godzinę.",
            _ => "Nie jest to przeszkoda w pracy.",
        };

        /// <summary>
        /// Uses the absolute value and picks the largest unit that reaches 1, truncating the count.
        /// For example, 1 day 23 hours gives "1 dni", 90 minutes gives "1 godz." and 59 seconds
        /// gives "0 min".
        /// </summary>
        private static string OpisRoznicy(TimeSpan roznica)
        {
            var wartosc = roznica < TimeSpan.Zero ? roznica.Negate() : roznica;
            if (wartosc.TotalDays >= 1)
            {
                return $"{(int)wartosc.TotalDays} dni";
            }

            if (wartosc.TotalHours >= 1)
            {
                return $"{(int)wartosc.TotalHours} godz.";
            }

            return $"{(int)wartosc.TotalMinutes} min";
        }

        public override string ToString() => $"{Werdykt}: {Opis}";
    }
}
