/*
 * Holds the user-settable options for a run, with defaults and display metadata in Param
 * attributes. Waliduj rejects inconsistent settings, and DataDlaSplaty turns the chosen date mode
 * into a concrete document date.
 */
using System;
using Priretia.MigrationAssistant.Core.Parameters;

namespace Priretia.MigrationAssistant.Tasks.Rozrachunki
{
    public sealed class NierozliczoneParams : ITaskParameters
    {
        [Param("Pokazuj należności", Podpowiedz = "pokazuje należności i spłaty należności", Kolejnosc = 10)]
        public bool Naleznosci { get; set; } = true;

        [Param("Pokazuj zobowiązania", Podpowiedz = "pokazuje zobowiązania i spłaty zobowiązań", Kolejnosc = 20)]
        public bool Zobowiazania { get; set; } = true;

        [Param("Tylko po terminie płatności", Podpowiedz = "pomija pozycje, których termin jeszcze nie minął", Kolejnosc = 50)]
        public bool TylkoPoTerminie { get; set; }

        /// <summary>
        /// Defaults to 0.10; Waliduj also rejects zero or negative values, whatever the attribute's
        /// Min says.
        /// </summary>
        [Param("Minimalna kwota pozostała", Podpowiedz = "pozycje poniżej tej kwoty pomijamy", Min = 0.01, Max = 1000000, Kolejnosc = 40)]
        public decimal MinKwota { get; set; } = 0.10m;

        [Param("Data wystawianego dokumentu", Podpowiedz = "data spłaty rozrachunku przez Asystenta", Kolejnosc = 60)]
        public DataSplaty DataDokumentu { get; set; }

        [Param("Wymagaj potwierdzenia każdej pozycji", Podpowiedz = "wiersze startują odznaczone, należy samodzielnie zdecydować o wyborze rozrachunków do spłaty", Kolejnosc = 70)]
        public bool WymagajPotwierdzenia { get; set; } = true;

        /// <summary>
        /// Defaults to 200; Waliduj re-checks only the lower bound.
        /// </summary>
        [Param("Maksymalnie pozycji w jednym uruchomieniu", Podpowiedz = "bezpiecznik - każda pozycja to jeden nowy dokument w GT", Min = 1, Max = 5000, Kolejnosc = 80)]
        public int MaksPozycji { get; set; } = 200;

        public ValidationResult Waliduj()
        {
            // Each check returns at the first failure, so the order decides which message is
            // shown: MinKwota 0 with both sides off reports only the amount error.
            if (MinKwota <= 0m) return ValidationResult.Blad("Minimalna kwota musi być większa od zera.");
            if (MaksPozycji < 1) return ValidationResult.Blad("Limit pozycji musi być co najmniej 1.");
            if (!Naleznosci && !Zobowiazania)
                return ValidationResult.Blad("Wskaż, co pokazać: należności, zobowiązania albo obie strony.");
            return ValidationResult.Ok;
        }

        public DateTime DataDlaSplaty(DateTime dataRozrachunku)
        {
            // An unset dataRozrachunku (default DateTime) counts as missing, so JakRozrachunek
            // with 15 March returns 15 March, but with no date, or any other mode, it returns
            // DateTime.Today (midnight).
            if (DataDokumentu == DataSplaty.JakRozrachunek && dataRozrachunku != default(DateTime)) return dataRozrachunku;
            return DateTime.Today;
        }
    }
}
