/*
 * Builds the Polish wording of what a customer pays for. Amounts given in the smallest currency
 * unit become formatted net prices, and price-type codes such as monthly, yearly, perpetual or
 * one_time become period phrases. The three period lookups (Okres, NaOkres, NazwaOkresu) match
 * codes exactly, so callers must pass the lowercase spellings. TenSamOkres alone trims, lowercases
 * and folds synonyms before comparing. ZaCoPlacisz, ZaModul and ZaPakiet join Kwota with a period
 * or a month count into one sentence.
 */
namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Opis tego, za co klient płaci - zebrany w jednym miejscu, żeby okna zakupu, przedłużenia, modułu i pakietu
    /// nie składały własnych zapisów kwot i okresów.
    /// </summary>
    public static class OpisPlatnosci
    {
        public const string Miesieczny = "monthly";
        public const string Roczny = "yearly";

        // kwoty formatowane po polsku
        private static readonly System.Globalization.CultureInfo Polski = new System.Globalization.CultureInfo("pl-PL");

        /// <summary>
        /// Divides by 100, so 12345 with PLN becomes "123,45 zł netto + VAT", since pl-PL uses a
        /// comma as the decimal separator. A null, blank or PLN code (in any case) gives zł. Any
        /// other code is uppercased after the amount, so "eur" gives "123,45 EUR netto + VAT". The
        /// blank check comes first, so ToUpperInvariant is not reached on null.
        /// </summary>
        public static string Kwota(decimal wNajmniejszejJednostce, string waluta)
        {
            decimal kwota = wNajmniejszejJednostce / 100m;
            bool zlotowka = string.IsNullOrWhiteSpace(waluta)
                         || string.Equals(waluta, "PLN", System.StringComparison.OrdinalIgnoreCase);
            return zlotowka
                ? kwota.ToString("N2", Polski) + " zł" + " " + DopisekNetto
                : kwota.ToString("N2", Polski) + " " + waluta.ToUpperInvariant() + " " + DopisekNetto;
        }

        // kwoty są zawsze netto
        public const string DopisekNetto = "netto + VAT";

        // Dopisek netto tylko wtedy, gdy cena jeszcze go nie ma.
        public static string ZDopiskiemNetto(string cena)
        {
            if (string.IsNullOrWhiteSpace(cena))
            {
                return cena;
            }

            // Any "netto" in any case counts as already marked, so "99 zł netto" is returned
            // unchanged. Otherwise trailing spaces are cut before the suffix is added; null or
            // blank input is returned as given.
            return cena.IndexOf("netto", System.StringComparison.OrdinalIgnoreCase) >= 0
                ? cena
                : cena.TrimEnd() + " " + DopisekNetto;
        }

        // Okres doklejany do nazwy licencji albo modułu.
        public static string Okres(string rodzajCeny)
        {
            // Null or unknown codes fall to default and give an empty string, which ZaCoPlacisz
            // and ZaModul treat as "no period".
            switch (rodzajCeny)
            {
                case Miesieczny:
                    return "na miesiąc";
                case Roczny:
                case "annual":
                    return "na rok";
                case "perpetual":
                case "lifetime":
                    return "bez terminu";
                // one_time has a phrase only here; NaOkres and NazwaOkresu return an empty string
                // for it.
                case "one_time":
                    return "na okres pakietu";
                default:
                    return string.Empty;
            }
        }

        // Okres doklejany do ceny.
        public static string NaOkres(string rodzajCeny)
        {
            switch (rodzajCeny)
            {
                case Miesieczny:
                    return " / miesiąc";
                case Roczny:
                case "annual":
                    return " / rok";
                case "perpetual":
                case "lifetime":
                    return " jednorazowo";
                default:
                    return string.Empty;
            }
        }

        // Przymiotnik okresu rozliczenia.
        public static string NazwaOkresu(string rodzajCeny)
        {
            switch (rodzajCeny)
            {
                case Miesieczny:
                    return "miesięczne";
                case Roczny:
                case "annual":
                    return "roczne";
                case "perpetual":
                case "lifetime":
                    return "jednorazowe";
                default:
                    return string.Empty;
            }
        }

        // Porównanie okresów bez znaczenia, którym z równoważnych zapisów je podano.
        public static bool TenSamOkres(string a, string b)
        {
            return string.Equals(Normalizuj(a), Normalizuj(b), System.StringComparison.Ordinal);
        }

        /// <summary>
        /// Trims and lowercases, maps annual to yearly and lifetime to perpetual, and turns null
        /// into an empty string. So TenSamOkres("Annual", "yearly") and TenSamOkres(null, " ") are
        /// both true.
        /// </summary>
        private static string Normalizuj(string rodzaj)
        {
            string kroj = (rodzaj ?? string.Empty).Trim().ToLowerInvariant();
            switch (kroj)
            {
                case "annual": return Roczny;
                case "lifetime": return "perpetual";
                default: return kroj;
            }
        }

        /// <summary>Zdanie o zakupie: co, ile i na jaki okres.</summary>
        public static string ZaCoPlacisz(string opisLicencji, decimal wNajmniejszejJednostce, string waluta, string rodzajCeny)
        {
            string okres = Okres(rodzajCeny);
            string kwota = Kwota(wNajmniejszejJednostce, waluta);
            // For "yearly" and 4900 PLN this gives "<opis> na rok - 49,00 zł netto + VAT". An
            // empty period leaves the description directly before " - ".
            return string.IsNullOrEmpty(okres)
                ? opisLicencji + " - " + kwota
                : opisLicencji + " " + okres + " - " + kwota;
        }

        /// <summary>Zdanie o module: nazwa, okres, kwota i opcjonalnie data ważności po zakupie.</summary>
        public static string ZaModul(string nazwaModulu, decimal wNajmniejszejJednostce, string waluta,
            string rodzajCeny, System.DateTime? waznyDoPoZakupie)
        {
            // A blank name falls back to "Moduł". The validity clause is added only when
            // waznyDoPoZakupie has a value, and its date is formatted by ZdaniaModulow.Data.
            string nazwa = string.IsNullOrWhiteSpace(nazwaModulu) ? "Moduł" : nazwaModulu.Trim();
            string okres = Okres(rodzajCeny);
            string zdanie = (string.IsNullOrEmpty(okres) ? nazwa : nazwa + " " + okres)
                          + " - " + Kwota(wNajmniejszejJednostce, waluta) + " jednorazowo";
            if (waznyDoPoZakupie.HasValue)
            {
                zdanie += ", ważny do " + ZdaniaModulow.Data(waznyDoPoZakupie.Value);
            }
            return zdanie;
        }

        /// <summary>Zdanie o pakiecie: co, ile i na ile miesięcy.</summary>
        public static string ZaPakiet(string nazwaPakietu, decimal wNajmniejszejJednostce, string waluta, int miesiace)
        {
            string nazwa = string.IsNullOrWhiteSpace(nazwaPakietu) ? "Pakiet dodatkowy" : nazwaPakietu.Trim();
            string zdanie = nazwa + " - " + Kwota(wNajmniejszejJednostce, waluta) + " jednorazowo";
            // A month count above zero adds a validity clause built by OdmianaPolska.Ile from the
            // count and three noun forms. Zero or negative months end the sentence after the
            // amount.
            return miesiace > 0 ? zdanie + ", ważny " + OdmianaPolska.Ile(miesiace, "miesiąc", "miesiące", "miesięcy") : zdanie;
        }
    }
}
