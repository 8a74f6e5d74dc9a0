using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Odpowiedź na pytanie "czy wolno użyć tej funkcji, ile jeszcze można i co ma zrobić
    /// użytkownik, jeśli nie może" — wyliczona z buforowanej ważności licencji.
    /// </summary>
    public sealed class DostepDoFunkcji
    {
        /// <summary>Czy wolno wykonać.</summary>
        public bool Wolno => Stan == StanDostepuDoFunkcji.Dozwolony;

        /// <summary>
        /// Czy jest to odmowa wynikająca z reguły licencji (nie błąd sieci ani programu) —
        /// np. limit wyczerpany albo funkcja poza pakietem.
        /// </summary>
        public bool OdmowaZPowodu => Stan != StanDostepuDoFunkcji.Dozwolony && Stan != StanDostepuDoFunkcji.NieUstalono;

        /// <summary>
        /// Limit operacji w bieżącym okresie; null, gdy funkcja nie ma limitu.
        /// </summary>
        public int? Limit { get; set; }

        /// <summary>
        /// Ile operacji tej funkcji wykonano już w bieżącym okresie.
        /// </summary>
        public int Zuzyto { get; set; }

        /// <summary>
        /// Ile jeszcze można wykonać: reszta limitu plus pozostałe pakiety.
        /// </summary>
        public int? Pozostalo
        {
            get
            {
                // Without a limit the result is null, which means unbounded, even when packages
                // remain.
                if (Limit == null)
                    return null;
                // The sum is taken in long so it cannot overflow, then capped at int.MaxValue.
                // Limit 10, used 12 and 5 packages give 0 + 5 = 5. A negative package count adds
                // nothing.
                long podstawa = Math.Min(int.MaxValue, (long)Math.Max(0, Limit.Value - Zuzyto)
                                                       + Math.Max(0, PakietyPozostalo ?? 0));
                // The cap above keeps the value within int range for this cast.
                return (int)podstawa;
            }
        }

        /// <summary>
        /// Ile zostało z samego limitu licencji (bez pakietów).
        /// </summary>
        public int? PozostaloZLimitu => Limit == null ? null : Math.Max(0, Limit.Value - Zuzyto);

        /// <summary>
        /// Czy funkcja działa z pakietów.
        /// </summary>
        public bool DzialaZPakietu { get; set; }

        /// <summary>Czy funkcja ma limit — patrz <c>Limit</c>.</summary>
        public bool MaLimit => Limit != null;

        /// <summary>Koniec bieżącego okresu rozliczeniowego.</summary>
        public DateTime? KoniecOkresu { get; set; }

        /// <summary>
        /// Ile wykonań czeka w buforze na doliczenie do okresu.
        /// </summary>
        public int ZaleglosciBufora { get; set; }

        /// <summary>
        /// Czy <c>Pozostalo</c> uwzględnia już zaległości bufora.
        /// </summary>
        public bool ZaleglosciBuforaUwzglednione { get; set; }

        /// <summary>
        /// Do kiedy dostęp do funkcji jest ważny.
        /// </summary>
        public DateTime? WaznaDo { get; set; }

        /// <summary>
        /// Ostatni dzień ważności funkcji.
        /// </summary>
        public DateTime? OstatniDzien { get; set; }

        /// <summary>
        /// Ile dni pozostało do końca ważności funkcji.
        /// </summary>
        public int? PozostaloDni { get; set; }

        /// <summary>
        /// Czy ważność funkcji kończy się wkrótce.
        /// </summary>
        public bool KonczySieWkrotce { get; set; }

        /// <summary>
        /// Czy funkcja pochodzi z podstawy licencji.
        /// </summary>
        public bool PodstawaLicencji { get; set; }

        /// <summary>
        /// Rodzaj zużycia funkcji.
        /// </summary>
        public string RodzajZuzycia { get; set; }

        /// <summary>
        /// Początek bieżącego okresu rozliczeniowego.
        /// </summary>
        public DateTime? PoczatekOkresu { get; set; }

        /// <summary>
        /// Ile pakietów funkcji pozostało.
        /// </summary>
        public System.Nullable<int> PakietyPozostalo { get; set; }

        /// <summary>
        /// Najbliższe wygaśnięcie spośród ważnych pakietów funkcji.
        /// </summary>
        public System.Nullable<DateTime> PakietyNajblizszeWygasniecie { get; set; }

        /// <summary>
        /// Łączna liczba pakietów funkcji.
        /// </summary>
        public System.Nullable<int> PakietyRazem { get; set; }

        /// <summary>
        /// Wartość w groszach wszystkich pakietów funkcji i jej pozostałych pakietów.
        /// </summary>
        public System.Nullable<long> PakietyWartoscGrosze { get; set; }
        /// <summary>
        /// Remaining package value in grosze. It is nullable like the other package fields, so
        /// absent data stays distinct from zero.
        /// </summary>
        public System.Nullable<long> PakietyPozostaloWartoscGrosze { get; set; }

        /// <summary>
        /// Waluta wartości pakietów funkcji.
        /// </summary>
        public string PakietyWaluta { get; set; }

        /// <summary>Stan dostępu do funkcji.</summary>
        public StanDostepuDoFunkcji Stan { get; set; } = StanDostepuDoFunkcji.NieUstalono;

        /// <summary>Czy zużycie rozliczane jest miesięcznie.</summary>
        public bool RozliczanieMiesieczne { get; set; } = true;

        /// <summary>Jednostka licznika.</summary>
        public string Jednostka { get; set; } = "operacji";

        /// <summary>Co się stało — komunikat po polsku, gotowy do pokazania użytkownikowi.</summary>
        public string Komunikat { get; set; } = string.Empty;

        /// <summary>Co w związku z tym ma zrobić użytkownik (pusty, gdy nie trzeba niczego robić).</summary>
        public string Rada { get; set; } = string.Empty;

        /// <summary>Kod funkcji, której dotyczy odpowiedź.</summary>
        public string KodFunkcji { get; set; } = string.Empty;

        /// <summary>Nazwa funkcji do pokazywania użytkownikowi.</summary>
        public string NazwaFunkcji { get; set; } = string.Empty;

        /// <summary>Komunikat razem z radą, gotowy do wyświetlenia.</summary>
        public string PelnyOpis => string.IsNullOrEmpty(Rada) ? Komunikat : Komunikat + " " + Rada;

        /// <summary>
        /// Same text as PelnyOpis: the advice is appended after one space only when it is not
        /// empty.
        /// </summary>
        public override string ToString() => PelnyOpis;
    }
}
