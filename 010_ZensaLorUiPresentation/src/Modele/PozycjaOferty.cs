/*
 * Holds immutable models for the offer picker rows and for a product's details with its tiers.
 * Both types throw ArgumentNullException for a null program name and accept null for the other
 * texts. Computed properties pick the button label and the price text shown when data is missing.
 */
using System;
using System.Collections.Generic;

namespace ZensaLor.Ui.Presentation.Modele
{
    /// <summary>
    /// Jeden wiersz wybieraka oferty.
    /// </summary>
    public sealed class PozycjaOferty
    {
        public PozycjaOferty(string nazwaProgramu, string podtytul, string opis, string cenaTekst = null,
            string adresStrony = null, int idProduktu = 0, string symbol = null)
        {
            IdProduktu = idProduktu;
            Symbol = symbol;
            // Only the program name is required; a null description becomes empty, while a null
            // price or page stays null.
            NazwaProgramu = nazwaProgramu ?? throw new ArgumentNullException("nazwaProgramu");
            Podtytul = podtytul;
            Opis = opis ?? string.Empty;
            CenaTekst = cenaTekst;
            AdresStrony = adresStrony;
        }

        public int IdProduktu { get; }
        public string NazwaProgramu { get; }
        public string Symbol { get; }
        public string Podtytul { get; }
        public string Opis { get; }
        public string CenaTekst { get; }

        /// <summary>
        /// Adres strony, na której można kupić licencję.
        /// </summary>
        public string AdresStrony { get; }

        public bool MaStrone => !string.IsNullOrWhiteSpace(AdresStrony);

        /// <summary>
        /// Czy dla produktu można pokazać jego poziomy – tylko gdy znany jest jego identyfikator.
        /// </summary>
        public bool MaPoziomy => IdProduktu > 0;

        public string NapisAkcji
        {
            get
            {
                // Tiers take priority over the web page: a product with a positive id shows
                // "Zobacz poziomy" even when it has a page, and a product with neither offers
                // contact.
                if (MaPoziomy) return "Zobacz poziomy";
                return string.IsNullOrWhiteSpace(AdresStrony) ? "Napisz do nas" : "Zobacz na stronie";
            }
        }

        /// <summary>
        /// A blank or whitespace-only price shows the "ask us" text instead.
        /// </summary>
        public string CenaTekstDoPokazania =>
            string.IsNullOrWhiteSpace(CenaTekst) ? "Cena zależy od zakresu — zapytaj nas" : CenaTekst;
    }

    /// <summary>
    /// Szczegóły oferty produktu wraz z jego poziomami.
    /// </summary>
    public sealed class SzczegolyOferty
    {
        public SzczegolyOferty(int idProduktu, string nazwaProgramu, string opis, IReadOnlyList<PoziomOferty> poziomy = null)
        {
            IdProduktu = idProduktu;
            NazwaProgramu = nazwaProgramu ?? throw new ArgumentNullException("nazwaProgramu");
            // Unlike PozycjaOferty, a null description is kept as null here.
            Opis = opis;
            // A null tier list becomes an empty array, so Poziomy is never null.
            Poziomy = poziomy ?? Array.Empty<PoziomOferty>();
        }

        public int IdProduktu { get; }
        public string NazwaProgramu { get; }
        public string Opis { get; }
        public IReadOnlyList<PoziomOferty> Poziomy { get; }
    }
}
