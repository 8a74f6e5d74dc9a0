/*
 * Holds one counterparty that has had no documents since a given date, and turns it into display
 * texts and a Core Finding. Dates are formatted as yyyy-MM-dd with the invariant culture. The last
 * document's type number is turned into a symbol through TypyDokumentowGt.SymbolDla. ToFinding
 * builds the finding from these texts.
 */
using System;
using System.Globalization;
using Priretia.MigrationAssistant.Core.Findings;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Data.GtQueries
{
    /// <summary>
    /// Kontrahent bez dokumentów od wskazanej daty (v2 — ADR-0016) wraz z tekstami do wyświetlenia.
    /// </summary>
    public sealed class KontrahentBezDokumentow
    {
        public int KhId { get; set; }
        /// <summary>Symbol kontrahenta — to nim posługuje się użytkownik.</summary>
        public string? Symbol { get; set; }
        public string? Nazwa { get; set; }
        public string? Nip { get; set; }
        /// <summary>Data ostatniego dokumentu kontrahenta.</summary>
        public DateTime? OstatniDokument { get; set; }
        /// <summary>
        /// doc_Typ number of the last document; it appears in OstatniDokumentTekst only when
        /// OstatniDokument also has a value.
        /// </summary>
        public int? OstatniDokumentTyp { get; set; }
        /// <summary>Saldo kontrahenta.</summary>
        public decimal Saldo { get; set; }
        /// <summary>Liczba otwartych zamówień.</summary>
        public int OtwarteZam { get; set; }
        public DateTime? DataDodania { get; set; }

        /// <summary>
        /// No date gives an empty string, not a placeholder.
        /// </summary>
        public string DataDodaniaTekst => DataDodania.HasValue
            ? DataDodania.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            : string.Empty;

        /// <summary>
        /// The date is followed by a space and the symbol, e.g. type 2 gives "FS" and an unknown 99
        /// gives "typ 99". Without a date the result is "brak dokumentów", even if a type is set.
        /// </summary>
        public string OstatniDokumentTekst => OstatniDokument.HasValue
            ? OstatniDokument.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                + (OstatniDokumentTyp.HasValue ? " " + TypyDokumentowGt.SymbolDla(OstatniDokumentTyp.Value) : string.Empty)
            : "brak dokumentów";

        /// <summary>
        /// A missing Symbol shows as "?". A missing Nazwa leaves a trailing space after the symbol.
        /// </summary>
        public string Etykieta => (Symbol ?? "?") + " " + (Nazwa ?? string.Empty);

        public string OcenaOtwartychZamowien =>
            "otwarte zamówienia: " + OtwarteZam.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Tłumaczenie na Finding (Core): otwarte zamówienia dają ostrzeżenie,
        /// w pozostałych przypadkach ustalenie jest czyste.
        /// </summary>
        public Finding ToFinding(TrybDezaktywacji tryb)
        {
            // Any positive OtwarteZam gives a warning that carries the open-order text. Zero or a
            // negative count gives a clean finding. Both use KhId in invariant form as the
            // identifier.
            Finding finding = OtwarteZam > 0
                ? Finding.Ostrzezenie(KhId.ToString(CultureInfo.InvariantCulture), Etykieta, AkcjaTekst(tryb), OcenaOtwartychZamowien)
                : Finding.Czysty(KhId.ToString(CultureInfo.InvariantCulture), Etykieta, AkcjaTekst(tryb));
            // Details are attached in this order and passed as they are, so a null Nip or Symbol
            // goes through unchanged.
            return finding
                .Z("Symbol", Symbol)
                .Z("Nazwa", Nazwa)
                .Z("NIP", Nip)
                .Z("Dodano", DataDodaniaTekst)
                .Z("Ostatni dokument", OstatniDokumentTekst)
                .Z("Otw. zam.", OtwarteZam);
        }

        /// <summary>
        /// Any mode other than the two listed, including values outside the enum, falls to plain
        /// "Dezaktywuj".
        /// </summary>
        private static string AkcjaTekst(TrybDezaktywacji tryb)
        {
            return tryb switch
            {
                TrybDezaktywacji.DezaktywujINadajFlage => "Dezaktywuj i nadaj flagę",
                TrybDezaktywacji.TylkoNadajFlage => "Nadaj flagę",
                _ => "Dezaktywuj",
            };
        }
    }
}
