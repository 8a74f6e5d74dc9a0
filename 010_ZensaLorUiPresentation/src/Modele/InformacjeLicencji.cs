using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZensaLor.Ui.Presentation.Modele
{
    /// <summary>Pakiet dodatkowy karty: pozostałość jednostek i salda pieniędzy.</summary>
    public sealed class PakietDodatkowy
    {
        public PakietDodatkowy(int? pozostaloJednostek, decimal? wartoscZl, decimal? pozostaloZl, DateTime? waznyDo)
        {
            PozostaloJednostek = pozostaloJednostek;
            WartoscZl = wartoscZl;
            PozostaloZl = pozostaloZl;
            WaznyDo = waznyDo;
        }

        public int? PozostaloJednostek { get; }

        public decimal? WartoscZl { get; }

        public decimal? PozostaloZl { get; }

        public DateTime? WaznyDo { get; }

        /// <summary>Czy pakiet ma kwoty: dodatnią wartość i znane saldo.</summary>
        public bool MaKwoty => WartoscZl.HasValue && WartoscZl.Value > 0 && PozostaloZl.HasValue;

        /// <summary>Czy pakiet się wyczerpał - po jednostkach, a bez nich po saldzie.</summary>
        public bool Wyczerpany => PozostaloJednostek.HasValue ? PozostaloJednostek.Value <= 0 : PozostaloZl.GetValueOrDefault() <= 0;

        /// <summary>Część wykorzystana - tyle rysuje się na pasku; null bez kwot.</summary>
        public double? UdzialWykorzystany
        {
            get
            {
                if (!MaKwoty)
                {
                    return null;
                }

                // Example: value 200, balance 50 gives 0.75. The result is clamped to 0–1, so a
                // balance above the value shows 0.
                var udzial = 1 - (double)(PozostaloZl!.Value / WartoscZl!.Value);
                return udzial < 0 ? 0 : udzial > 1 ? 1 : udzial;
            }
        }
    }

    /// <summary>
    /// Jedna funkcja poziomu licencji do panelu szczegółów: wliczona w poziom lub nie.
    /// </summary>
    public sealed class FunkcjaPoziomu
    {
        public FunkcjaPoziomu(string nazwa, string opis, bool wliczona)
        {
            Nazwa = nazwa ?? throw new ArgumentNullException(nameof(nazwa));
            Opis = opis;
            Wliczona = wliczona;
        }

        /// <summary>Nazwa funkcji.</summary>
        public string Nazwa { get; }

        /// <summary>Krótki opis funkcji; null, gdy nie ma czego pokazać.</summary>
        public string? Opis { get; }

        /// <summary>Czy funkcja jest wliczona w poziom.</summary>
        public bool Wliczona { get; }

        /// <summary>Znak dostępności funkcji.</summary>
        public string Znak => Wliczona ? "✓" : "—";
    }

    /// <summary>
    /// Oferta jednego poziomu licencji sprzedawanego bezpośrednio z aplikacji.
    /// </summary>
    public sealed class PoziomOferty
    {
        public PoziomOferty(
            int idPoziomu,
            string nazwa,
            string opis,
            string cena,
            string rodzajCeny,
            bool polecany,
            int? limitUrzadzen,
            int? limitNipow,
            IReadOnlyList<FunkcjaPoziomu>? funkcje = null,
            string? inneOkresy = null,
            string? kodPoziomu = null,
            int kolejnosc = 0)
        {
            IdPoziomu = idPoziomu;
            KodPoziomu = kodPoziomu;
            Kolejnosc = kolejnosc;
            Nazwa = nazwa ?? throw new ArgumentNullException(nameof(nazwa));
            Opis = opis;
            Cena = cena;
            RodzajCeny = rodzajCeny;
            Polecany = polecany;
            LimitUrzadzen = limitUrzadzen;
            LimitNipow = limitNipow;
            // Never null, so the view can bind to it without checks.
            Funkcje = funkcje ?? Array.Empty<FunkcjaPoziomu>();
            InneOkresy = inneOkresy;
        }

        /// <summary>Identyfikator poziomu na koncie.</summary>
        public int IdPoziomu { get; }

        /// <summary>Kod poziomu; null, gdy go nie ma.</summary>
        public string? KodPoziomu { get; }

        /// <summary>Kolejność wyświetlania poziomu.</summary>
        public int Kolejnosc { get; }

        public string Nazwa { get; }

        /// <summary>Opis poziomu; null, gdy pusty.</summary>
        public string? Opis { get; }

        /// <summary>Cena już z jednostką, np. «499 zł»; null, gdy jej brak.</summary>
        public string? Cena { get; }

        /// <summary>Rodzaj płatności; null, gdy go brak.</summary>
        public string? RodzajCeny { get; }

        /// <summary>Czy poziom jest oznaczony jako polecany.</summary>
        public bool Polecany { get; }

        /// <summary>Limit komputerów; null, gdy konto limitu nie podaje.</summary>
        public int? LimitUrzadzen { get; }

        /// <summary>Limit firm; null, gdy konto limitu nie podaje.</summary>
        public int? LimitNipow { get; }

        /// <summary>Funkcje poziomu do panelu szczegółów; pusta, gdy ich brak.</summary>
        public IReadOnlyList<FunkcjaPoziomu> Funkcje { get; }

        /// <summary>Opis innych okresów płatności; null, gdy pusty.</summary>
        public string? InneOkresy { get; }

        /// <summary>Czy poziom da się kupić: ma identyfikator, rodzaj ceny i cenę.</summary>
        public bool MoznaKupic => IdPoziomu > 0
            && !string.IsNullOrWhiteSpace(RodzajCeny)
            && !string.IsNullOrWhiteSpace(Cena);

        /// <summary>Cena razem z okresem do wyświetlenia; bez ceny tekst zastępczy.</summary>
        public string CenaZOkresem => string.IsNullOrWhiteSpace(Cena)
            ? "Cena zależy od zakresu"
            : Cena + Mapowanie.OpisPlatnosci.NaOkres(RodzajCeny);

        /// <summary>Limity dostępności do wyświetlenia, np. «1 firma, 2 komputery».</summary>
        public string Limity
        {
            get
            {
                // A missing limit reads as no limit, e.g. "bez limitu firm".
                var firmy = LimitNipow.HasValue
                    ? Odmiana(LimitNipow.Value, "firma", "firmy", "firm")
                    : "bez limitu firm";
                var komputery = LimitUrzadzen.HasValue
                    ? Odmiana(LimitUrzadzen.Value, "komputer", "komputery", "komputerów")
                    : "bez limitu komputerów";

                return firmy + ", " + komputery;
            }
        }

        /// <summary>
        /// Polish plural form: 1 firma, 2–4 firmy, 12–14 firm, 22 firmy, 25 firm; 21 takes the
        /// genitive, as only exactly 1 takes the singular.
        /// </summary>
        private static string Odmiana(int ile, string pojedyncza, string mnoga, string dopelniacz)
        {
            if (ile == 1)
            {
                return "1 " + pojedyncza;
            }

            var cyfra = ile % 10;
            var teens = ile % 100;
            // Last digit 2–4 takes the plural form, except 12–14, which take the genitive.
            var forma = cyfra >= 2 && cyfra <= 4 && (teens < 12 || teens > 14) ? mnoga : dopelniacz;
            return ile.ToString(CultureInfo.InvariantCulture) + " " + forma;
        }
    }
}
