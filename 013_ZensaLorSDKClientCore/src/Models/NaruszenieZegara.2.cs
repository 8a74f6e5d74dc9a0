using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Wynik sprawdzenia zegara komputera: czy i o ile jest przestawiony względem ostatniej
    /// pracy programu lub niezależnego źródła czasu. Zawiera gotowy opis i radę dla użytkownika.
    /// </summary>
    public sealed class NaruszenieZegara
    {
        // === Konstruktory nazwane zostawiają prawdę w nazwie, nie w bool ===

        private NaruszenieZegara(
            WerdyktZegara werdykt,
            DateTime ostatniaPraca,
            DateTime teraz,
            DateTime? zegarSql,
            TimeSpan roznica,
            string opis,
            ZegarOdniesienia? odniesienie = null)
        {
            // Only the named factories call this constructor, so each verdict always arrives with
            // its matching description.
            Werdykt = werdykt;
            OstatniaPraca = ostatniaPraca;
            Teraz = teraz;
            ZegarSerweraSql = zegarSql;
            Roznica = roznica;
            Opis = opis;
            Odniesienie = odniesienie;
        }

        /// <summary>Zegar w porządku.</summary>
        public static NaruszenieZegara WPorzadku() => new NaruszenieZegara(
            WerdyktZegara.WPorzadku,
            ostatniaPraca: default,
            teraz: default,
            zegarSql: null,
            roznica: TimeSpan.Zero,
            opis: "Zegar stanowiska zgadza się z ostatnią pracą programu.");

        /// <summary>
        /// Zegar stanowiska jest wcześniejszy niż to, co program zapamiętał jako ostatnie swoje
        /// działanie.
        /// </summary>
        public static NaruszenieZegara Cofniety(
            DateTime ostatniaPraca,
            DateTime teraz,
            DateTime? zegarSql,
            TimeSpan roznica)
            => new NaruszenieZegara(
                WerdyktZegara.CofnietyZegar,
                ostatniaPraca,
                teraz,
                zegarSql,
                roznica,
                "Licencja została zablokowana: wykryliśmy, że czas na tym komputerze został cofnięty o "
                + OpisRoznicy(roznica) + " wobec ostatniej pracy programu.");

        /// <summary>
        /// Zegar stanowiska jest cofnięty względem niezależnego źródła czasu (np. serwera SQL).
        /// </summary>
        public static NaruszenieZegara CofnietyWobecOdniesienia(ZegarOdniesienia odniesienie)
        {
            // The reference source supplies every field below, so a null one is rejected up front.
            if (odniesienie == null)
                throw new ArgumentNullException(nameof(odniesienie));

            // Roznica is negated so that a clock behind the source is stored as a negative offset;
            // the description uses the same negated value to show a positive amount.
            return new NaruszenieZegara(
                WerdyktZegara.CofnietyZegar,
                ostatniaPraca: odniesienie.CzasOdniesienia,
                teraz: odniesienie.CzasStanowiska,
                zegarSql: odniesienie.Zrodlo == ZrodloCzasuOdniesienia.SerwerSql
                    ? odniesienie.CzasOdniesienia
                    : (DateTime?)null,
                roznica: odniesienie.Roznica.Negate(),
                opis: "Licencja została zablokowana: wykryliśmy, że czas na tym komputerze jest cofnięty o "
                      + OpisRoznicy(odniesienie.Roznica.Negate()) + " wobec " + odniesienie.NazwaZrodla + ".",
                odniesienie: odniesienie);
        }

        /// <summary>
        /// Zegar tego komputera jest przestawiony do przodu wobec niezależnego źródła czasu.
        /// To ostrzeżenie, nie blokada.
        /// </summary>
        public static NaruszenieZegara DoPrzodu(ZegarOdniesienia odniesienie)
        {
            if (odniesienie == null)
                throw new ArgumentNullException(nameof(odniesienie));

            // The stored offset is negated here as in the rolled-back case, but the description
            // formats the un-negated value; OpisRoznicy uses the absolute value, so the text is
            // the same either way.
            return new NaruszenieZegara(
                WerdyktZegara.ZegarDoPrzodu,
                ostatniaPraca: odniesienie.CzasOdniesienia,
                teraz: odniesienie.CzasStanowiska,
                zegarSql: odniesienie.Zrodlo == ZrodloCzasuOdniesienia.SerwerSql
                    ? odniesienie.CzasOdniesienia
                    : (DateTime?)null,
                roznica: odniesienie.Roznica.Negate(),
                opis: "Zegar tego komputera jest przestawiony do przodu o "
                      + OpisRoznicy(odniesienie.Roznica) + " wobec " + odniesienie.NazwaZrodla + ".",
                odniesienie: odniesienie);
        }

        /// <summary>
        /// Program pracował na tym komputerze z zegarem przestawionym do przodu, a zegar jest
        /// już poprawny.
        /// </summary>
        public static NaruszenieZegara PowrotZPrzyszlosci(
            DateTime ostatniaPraca,
            DateTime teraz,
            DateTime? zegarSql,
            TimeSpan wyprzedzenie,
            ZegarOdniesienia? odniesienie = null)
            => new NaruszenieZegara(
                WerdyktZegara.PowrotZPrzyszlosci,
                ostatniaPraca,
                teraz,
                zegarSql,
                wyprzedzenie.Negate(),
                "Program pracował na tym komputerze z datą przestawioną do przodu o "
                + OpisRoznicy(wyprzedzenie) + ". Zegar jest już poprawny.",
                odniesienie);

        /// <summary>
        /// Zegar tego komputera różni się od zegara serwera bazy.
        /// </summary>
        public static NaruszenieZegara Rozjazd(DateTime teraz, DateTime zegarSql, TimeSpan roznica)
            => new NaruszenieZegara(
                WerdyktZegara.RozjazdZegarow,
                ostatniaPraca: default,
                teraz: teraz,
                zegarSql: zegarSql,
                roznica: roznica,
                opis: "Zegar tego komputera różni się od zegara serwera bazy o "
                      + OpisRoznicy(roznica) + ".");

        // === Co to jest i co z tym zrobić ===

        /// <summary>Rozstrzygnięcie sprawdzenia zegara.</summary>
        public WerdyktZegara Werdykt { get; }

        /// <summary>Czy zegar stanowiska cofnięto.</summary>
        public bool Cofnieto => Werdykt == WerdyktZegara.CofnietyZegar;

        /// <summary>
        /// Stanowisko jest przestawione DO PRZODU (PowrotZPrzyszlosci lub ZegarDoPrzodu).
        /// </summary>
        public bool PrzestawionyDoPrzodu => Werdykt == WerdyktZegara.ZegarDoPrzodu || Werdykt == WerdyktZegara.PowrotZPrzyszlosci;

        /// <summary>Szczegóły porównania z niezależnym źródłem czasu; null, gdy go nie było.</summary>
        public ZegarOdniesienia? Odniesienie { get; }

        /// <summary>Ostatni zapamiętany moment pracy programu.</summary>
        public DateTime OstatniaPraca { get; }

        /// <summary>Co pokazuje zegar stanowiska w chwili wykrycia.</summary>
        public DateTime Teraz { get; }

        /// <summary>
        /// Zegar serwera bazy, jeśli się udało go przeczytać. <c>null</c> = nie udało się,
        /// nie znaczy przestawiony.
        /// </summary>
        public DateTime? ZegarSerweraSql { get; }

        /// <summary>Wielkość przestawienia, ze znakiem.</summary>
        public TimeSpan Roznica { get; }

        /// <summary>Tekst do wyświetlenia i do dziennika.</summary>
        public string Opis { get; }

        /// <summary>Co zrobić, żeby blokada zniknęła.</summary>
        public string Rada => Cofnieto
            ? "Ustaw poprawną datę i godzinę, a potem skontaktuj się z nami - zdjęcie blokady wymaga naszej decyzji: pomoc@licencje.example. Jeśli data jest poprawna, napisz do nas i tak; zegar potrafi cofnąć się sam, na przykład po wymianie baterii na płycie albo po przywróceniu maszyny wirtualnej z kopii."
            : (Werdykt == WerdyktZegara.ZegarDoPrzodu
                ? "Nie jest to przeszkoda w pracy, ale ustaw poprawną datę i godzinę."
                : "Nie jest to przeszkoda w pracy.");

        /// <summary>
        /// Reports only the largest whole unit, truncated: 1 day 23 h gives "1 dni", 90 min gives
        /// "1 godz.", 59 s gives "0 min".
        /// </summary>
        private static string OpisRoznicy(TimeSpan roznica)
        {
            // Abs z TimeSpan (wartość zawsze ≥0, niezależnie od kierunku)
            var bez = roznica < TimeSpan.Zero ? roznica.Negate() : roznica;
            // The "dni" suffix is used even for 1, unlike PowiadomienieLicencji.Dni.
            if (bez.TotalDays >= 1) return ((int)bez.TotalDays) + " dni";
            if (bez.TotalHours >= 1) return ((int)bez.TotalHours) + " godz.";
            return ((int)bez.TotalMinutes) + " min";
        }

        /// <summary>
        /// Verdict first, so log lines can be filtered by verdict.
        /// </summary>
        public override string ToString() => Werdykt + ": " + Opis;
    }
}
