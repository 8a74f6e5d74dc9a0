using System;
using System.Globalization;

namespace ZensaLor.Ui.Presentation.Mapowanie
{
    public static class OpisPlatnosci
    {
        private static readonly CultureInfo Polski = new CultureInfo("pl-PL");

        /// <summary>Kwota z groszy serwera, na złotówki z separatorem (12500 grosze to wyświetlenie 125,00 zł). </summary>
        public static string Kwota(decimal wNajmniejszejJednostce, string waluta)
        {
            // The server sends the smallest unit, e.g. 12500 gives 125,00 zł with Polish grouping.
            var wartosc = wNajmniejszejJednostce / 100m;

            // Pusta waluta oznacza złotówki
            if (!string.IsNullOrWhiteSpace(waluta) && !string.Equals(waluta, "PLN", StringComparison.OrdinalIgnoreCase))
                return wartosc.ToString("N2", Polski) + " " + waluta.ToUpperInvariant();

            return wartosc.ToString("N2", Polski) + " zł";
        }

        /// <summary>Rodzaj ceny z serwera (monthly/yearly/perpetual...) po polsku.</summary>
        public static string Okres(string? rodzajCeny)
        {
            // Matching is exact and case-sensitive; unknown or null types give an empty string,
            // which callers treat as no period.
            switch (rodzajCeny)
            {
                case "monthly":
                    return "na miesiąc";

                case "yearly":
                case "annual":
                    return "na rok";

                case "perpetual":
                case "lifetime":
                    return "bez terminu";

                // "one_time" has a text only here; NaOkres and NazwaOkresu return empty for it.
                case "one_time":
                    return "na okres pakietu";

                default:
                    return string.Empty;
            }
        }

        /// <summary>To samo co Okres, w formie dopisku do ceny opcji.</summary>
        public static string NaOkres(string? rodzajCeny)
        {
            switch (rodzajCeny)
            {
                case "monthly":
                    return " / miesiąc";

                case "yearly":
                case "annual":
                    return " / rok";

                case "perpetual":
                case "lifetime":
                    return " jednorazowo";

                default:
                    return string.Empty;
            }
        }

        /// <summary>Nazwa okresu rozliczenia w formie przymiotnika.</summary>
        public static string NazwaOkresu(string? rodzajCeny)
        {
            switch (rodzajCeny)
            {
                case "monthly":
                    return "miesięczne";

                case "yearly":
                case "annual":
                    return "roczne";

                case "perpetual":
                case "lifetime":
                    return "jednorazowe";

                default:
                    return string.Empty;
            }
        }

        /// <summary>"Za co płacisz": opisLicencji + okres + kwota w jednym ciągu (zł lub waluta z pola Currency).</summary>
        public static string ZaCoPlacisz(string opisLicencji, decimal wNajmniejszejJednostce, string waluta, string? rodzajCeny)
        {
            var okres = Okres(rodzajCeny);
            var kwota = Kwota(wNajmniejszejJednostce, waluta);

            // Without a known period the period word is left out, so no double space appears
            // before the dash.
            return string.IsNullOrEmpty(okres)
                ? opisLicencji + " — " + kwota
                : opisLicencji + " " + okres + " — " + kwota;
        }

        /// <summary>
        /// Opis pakietu dodatkowego: nazwa, cena jednorazowa i czas ważności w miesiącach.
        /// Przy miesiącach ≤ 0 czas ważności jest pomijany.
        /// </summary>
        public static string ZaPakiet(string? nazwaPakietu, decimal wNajmniejszejJednostce, string waluta, int miesiace)
        {
            var opis = (string.IsNullOrWhiteSpace(nazwaPakietu) ? "Pakiet dodatkowy" : nazwaPakietu.Trim())
                + " — " + Kwota(wNajmniejszejJednostce, waluta) + " jednorazowo";

            // Months are declined in Polish, e.g. 5 gives "5 miesięcy" and 2 gives "2 miesiące".
            return miesiace <= 0
                ? opis
                : opis + ", ważny " + OdmianaPolska.Ile(miesiace, "miesiąc", "miesiące", "miesięcy");
        }
    }
}
