/*
 * Holds one row of the feature table ready for display: the feature it came from, plus texts,
 * states and weights for the name pill and the term, usage and package tiles. The setters are
 * internal, so the row is filled in inside this assembly and the view only reads it. Most text
 * properties start as empty strings, while NapisAkcji, ZdanieWyczerpania and ZdanieBrakuPakietu
 * start as null.
 */
namespace ZensaLor.Ui.Presentation.Modele
{
    /// <summary>
    /// Jeden gotowy wiersz tabeli funkcji – teksty i stany do pokazania w kontrolce.
    /// </summary>
    public sealed class WierszFunkcji
    {
        internal WierszFunkcji(PozycjaFunkcji funkcja)
        {
            // Stores only the feature; every other property keeps its default until it is set, so
            // the enums start at their zero value and the flags at false.
            Funkcja = funkcja;
        }

        public PozycjaFunkcji Funkcja { get; }

        public RodzajWierszaFunkcji Rodzaj { get; internal set; }

        // ---- para nazwa + pastylka ---------------------------------------------------------------------

        public string TekstPastylki { get; internal set; } = string.Empty;
        public StanFunkcji Stan { get; internal set; }
        public StanPanelu StanPastylki { get; internal set; }

        // ---- kafelek terminu ---------------------------------------------------------------------------

        public string ZdanieTerminu { get; internal set; } = string.Empty;
        public WagaTekstu WagaTerminu { get; internal set; }
        public string PodpowiedzZakupu { get; internal set; } = string.Empty;
        public bool DokupPakietGlowny { get; internal set; }
        public string NapisAkcji { get; internal set; }
        public bool AkcjaAktywna { get; internal set; }

        // ---- kafelek zużycia ---------------------------------------------------------------------------

        public string NaglowekZuzycia { get; internal set; } = string.Empty;
        public string ZdanieOdnowienia { get; internal set; } = string.Empty;
        public string ZdanieWyczerpania { get; internal set; }
        public WagaTekstu WagaWyczerpania { get; internal set; }
        public string ProcentTekst { get; internal set; } = string.Empty;
        public bool PokazDokupPakiet { get; internal set; }
        public string StopkaZuzycia { get; internal set; } = string.Empty;

        // ---- kafelek pakietu ---------------------------------------------------------------------------

        public bool MaPakiet { get; internal set; }
        public string PodpisPakietu { get; internal set; } = string.Empty;
        /// <summary>
        /// Nullable, so a missing package share stays apart from a share of zero.
        /// </summary>
        public double? UdzialPakietu { get; internal set; }
        public WagaTekstu WagaPakietu { get; internal set; }
        public string PodpowiedzDokupPakietu { get; internal set; } = string.Empty;
        public bool DokupPakietAktywny { get; internal set; }
        public string ZdanieBrakuPakietu { get; internal set; }
    }
}
