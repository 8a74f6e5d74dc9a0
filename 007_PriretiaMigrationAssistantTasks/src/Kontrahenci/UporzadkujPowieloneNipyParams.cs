/*
 * Holds the options for tidying contractor records that share a NIP: whether to skip records that
 * are already inactive, and whether to also flag the deactivated record. Tryb derives the
 * deactivation mode from the flag choice.
 */
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;
using Priretia.MigrationAssistant.Data.GtCommands;
using Priretia.MigrationAssistant.Tasks.Wspolne;

namespace Priretia.MigrationAssistant.Tasks.Kontrahenci
{
    public sealed class UporzadkujPowieloneNipyParams : ITaskParameters
    {
        [Param("Pomijaj kartoteki już nieaktywne", Podpowiedz = "kartoteka zablokowana w GT nie powiela już NIP-u dla migracji", Kolejnosc = 10)]
        public bool PomijajJuzNieaktywne { get; set; } = true;

        /// <summary>
        /// Off by default, so Tryb starts as plain deactivation.
        /// </summary>
        [Param("Nadaj dezaktywowanej kartotece flagę", Podpowiedz = "dezaktywowana kartoteka dostaje flagę - łatwiej ją potem odnaleźć w GT", WymagaSfery = true, Kolejnosc = 30)]
        public bool NadajFlage { get; set; }

        [Param("Flaga do nadania", Podpowiedz = "słownik flag kontrahenta z GT — flaga spoza słownika wywraca zapis Sferą",
               Slownik = "FlagiKontrahentow", WidocznyGdy = nameof(NadajFlage), WymagaSfery = true, Kolejnosc = 40)]
        public string? NazwaFlagi { get; set; }

        /// <summary>
        /// Leaving the flag option off selects plain deactivation (Dezaktywuj, the SQL path); turning it on selects DezaktywujINadajFlage.
        /// </summary>
        public TrybDezaktywacji Tryb => NadajFlage ? TrybDezaktywacji.DezaktywujINadajFlage : TrybDezaktywacji.Dezaktywuj;

        /// <summary>
        /// Only a blank flag name is rejected, and only while flagging is on. With flagging off, a
        /// leftover NazwaFlagi is ignored and Tryb stays Dezaktywuj.
        /// </summary>
        public ValidationResult Waliduj() => NadajFlage && string.IsNullOrWhiteSpace(NazwaFlagi)
            ? ValidationResult.Blad("Wskaż flagę do nadania albo wyłącz nadawanie flagi.")
            : ValidationResult.Ok;
    }
}
