using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Numerics;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.Tasks.Kontrahenci
{
    public sealed class WalidujRachunkiParams : ITaskParameters
    {
        /// <summary>
        /// Only the length of the code is checked, not the letters. An unlisted code passes here
        /// but gets length 0 in DlugoscKrajowa, so every number is reported with a warning.
        /// </summary>
        public ValidationResult Waliduj()
            => !string.IsNullOrWhiteSpace(Kraj) && Kraj.Trim().Length == 2
                ? ValidationResult.Ok
                : ValidationResult.Blad("Kod kraju musi mieć dwie litery, np. PL.");

        [Param("Kraj rachunku", Podpowiedz = "dwuliterowy kod ISO; PL = 26 znaków numeru", Kolejnosc = 10)]
        public string Kraj { get; set; } = "PL";

        [Param("Pokaż tylko rachunki z błędem", Podpowiedz = "wyłączone: raport obejmuje wszystkie rachunki", Kolejnosc = 20)]
        public bool TylkoBledne { get; set; } = true;
    }

    /// <summary>
    /// Sprawdza, czy numer rachunku bankowego da się przekonwertować na IBAN.
    ///
    /// To raport, nie poprawka. Zadanie wykrywa rachunki z niepoprawnym
    /// numerem zanim dojdzie do eksportu.
    ///
    /// <para>
    /// W sferze numer jest zapisywany dosłownie, ale część konwerterów
    /// akceptuje spacje i myślniki - zadanie weryfikuje postać po ich usunięciu,
    /// żeby nie sygnalizować fałszywych błędów.
    /// </para>
    /// </summary>
    [MigrationTask(Id = "kontrahenci.waliduj-rachunki", Nazwa = "Rachunki bankowe bez poprawnego IBAN", Kategoria = TaskCategory.Kontrahenci,
        Resources = TaskResources.Sql, Ryzyko = TaskRisk.BezZapisu, Odwracalne = false, Podstawowe = true,
        Wplyw = WplywNaMigracje.Bloker)]
    public sealed class WalidujRachunkiTask : Wspolne.ZadanieSqloweBase<WalidujRachunkiParams>
    {
        protected override string Akcja(WalidujRachunkiParams p) => "raport";

        protected override Wspolne.ZapytanieAnalizy Zapytanie(Core.Execution.ITaskContext ctx, WalidujRachunkiParams p)
        {
            var z = new Wspolne.ZapytanieAnalizy(@"
SELECT  r.rb_Id                 AS RbId,
        k.kh_Id                 AS KhId,
        k.kh_Symbol             AS Symbol,
        a.adr_Nazwa             AS Nazwa,
        r.rb_Nazwa              AS [Nazwa rachunku],
        r.rb_Numer              AS Numer,
        ISNULL(NULLIF(r.rb_NumerZnormalizowany, ''),
               REPLACE(REPLACE(ISNULL(r.rb_Numer, ''), ' ', ''), '-', '')) AS [Numer bez separatorów],
        r.rb_IdWaluty           AS Waluta
FROM    rb__RachBankowy r
JOIN    kh__Kontrahent k ON k.kh_Id = r.rb_IdObiektu AND r.rb_TypObiektu = 1
LEFT JOIN adr__Ewid a    ON a.adr_IdObiektu = k.kh_Id AND a.adr_TypAdresu = 1
ORDER BY k.kh_Symbol;", null, "RbId", new[] { "Symbol", "Nazwa" });
            z.KolumnyTechniczne = new[] { "KhId" };
            return z;
        }

        protected override Wspolne.OcenaWiersza Ocen(IDictionary<string, object> wiersz, WalidujRachunkiParams p)
        {
            // The numeric check below needs this value; Tekst trims it so trailing spaces do not
            // change the length.
            string numer = Tekst(wiersz, "Numer bez separatorów");
            string kraj  = (p.Kraj ?? "PL").Trim().ToUpperInvariant();

            if (numer.Length == 0)
                return Wspolne.OcenaWiersza.Wykluczony("brak numeru");

            int wymagana = DlugoscKrajowa(kraj);

            // Numer krajowy często zapisywany bez prefiksu kraju - prefiks dodawany
            // jest wtedy samodzielnie, a nie traktowany jako błąd.
            string pelny = numer.StartsWith(kraj, StringComparison.OrdinalIgnoreCase) ? numer : kraj + numer;

            // The length is checked first, so the checksum only runs on strings of at least four
            // characters and Substring(4) cannot throw.
            if (pelny.Length != wymagana)
                return Wspolne.OcenaWiersza.Ostrzezenie("długość " + pelny.Length + " ≠ " + wymagana, false);

            if (!PoprawnaSumaKontrolna(pelny))
                return Wspolne.OcenaWiersza.Ostrzezenie("suma kontrolna", false);

            return Wspolne.OcenaWiersza.Czysty("IBAN OK");
        }

        /// <summary>
        /// An excluded row has no number but is still shown when only errors are requested,
        /// provided its severity is not Info.
        /// </summary>
        protected override bool Pokazac(IDictionary<string, object> wiersz, Wspolne.OcenaWiersza ocena, WalidujRachunkiParams p)
            => !p.TylkoBledne || ocena.Waga != Core.Findings.Severity.Czysty;

        protected override string Komunikat(Core.Execution.AnalysisResult wynik, WalidujRachunkiParams p)
            => wynik.ZOstrzezeniem != 0 || wynik.Wykluczonych != 0
                ? wynik.ZOstrzezeniem + " rachunków nie przechodzi walidacji IBAN, "
                    + wynik.Wykluczonych + " kart nie ma numeru. "
                    + "To raport — zadanie nie zmienia numerów, wymagają potwierdzenia u kontrahenta."
                : null;

        /// <summary>
        /// Oficjalna długość IBAN dla krajów najczęściej spotykanych w rachunkach
        /// firmowych. Kraje niewymienione dają 0, więc sprawdzenie długości
        /// zawsze zgłasza ostrzeżenie.
        /// </summary>
        private static int DlugoscKrajowa(string kraj)
        {
            switch (kraj)
            {
                case "PL": return 28;
                case "DE": return 22;
                case "CZ": case "SK": return 24;
                case "LT": return 20;
                case "GB": return 22;
                case "NL": return 18;
                case "FR": return 27;
                case "IT": return 27;
                case "UA": return 29;
                default:   return 0;
            }
        }

        /// <summary>
        /// ISO 13616: przesunięcie IBAN o cztery znaki na koniec, liternica na
        /// cyfry, a następnie MOD 97 = 1. Łańcuch zamieniany jest na liczbę
        /// całkowitą, więc <see cref="BigInteger"/> - zwykły Int64 przepełniłby
        /// się już na numerach dłuższych niż 18 cyfr.
        /// </summary>
        private static bool PoprawnaSumaKontrolna(string iban)
        {
            // For example, "PL61109..." becomes "109...PL61". The letters are then mapped with
            // A=10 and P=25, so "PL" becomes "2521".
            string przesuniety = iban.Substring(4) + iban.Substring(0, 4);
            var cyfry = new StringBuilder(przesuniety.Length * 2);

            foreach (char znak in przesuniety)
            {
                // Any character that is neither a letter nor a digit fails the checksum instead of
                // being skipped.
                if (char.IsDigit(znak))
                    cyfry.Append(znak);
                else if (char.IsLetter(znak))
                    cyfry.Append((char.ToUpperInvariant(znak) - 'A' + 10).ToString(CultureInfo.InvariantCulture));
                else
                    return false;
            }

            BigInteger liczba;
            if (!BigInteger.TryParse(cyfry.ToString(), out liczba))
                return false;

            return liczba % 97 == 1;
        }

        private static string Tekst(IDictionary<string, object> wiersz, string kolumna)
        {
            object v;
            return wiersz.TryGetValue(kolumna, out v) && v != null
                ? Convert.ToString(v, CultureInfo.InvariantCulture).Trim() : "";
        }
    }
}
