using System;
using System.Globalization;

namespace Priretia.MigrationAssistant.Core.Licencje
{
    /// <summary>
    /// Wygenerowanie większej liczby rekordów niż wolno ponad limit — wyjątek <b>celowo</b>
    /// zamiast cichego obcięcia: operator musi wiedzieć, że zadanie spróbowało wyprodukować
    /// więcej, i że to wersja demonstracyjna, a nie awaria.
    /// </summary>
    public sealed class LimitLicencjiException : InvalidOperationException
    {
        /// <param name="idZadania">Zadanie, które próbowało wyprodukować za dużo.</param>
        /// <param name="limit">Obowiązujący limit.</param>
        public LimitLicencjiException(string idZadania, LimitZadania limit)
            : base(limit == null ? "Brak licencji." : limit.PowodBlokady)
        {
            // The message comes from PowodBlokady, so a limit with a null reason gives the base
            // exception's default message.
            IdZadania = idZadania;
            Limit = limit;
        }

        /// <summary>Zadanie, które o to poprosiło.</summary>
        public string IdZadania { get; }

        /// <summary>Obowiązujący limit.</summary>
        public LimitZadania Limit { get; }
    }

    /// <summary>
    /// Limit liczby rekordów, które zadanie może <b>zmigrować</b>, na jedno uruchomienie.
    /// <para>
    /// Wersja demonstracyjna nie może przenieść kompletnej bazy, ale przenosi jej część.
    /// </para>
    /// </summary>
    public sealed class LimitZadania
    {
        private LimitZadania(bool ograniczony, int dostepne, int pula, string powodBlokady)
        {
            // Ograniczony set to false means no limit at all; Dostepne is then int.MaxValue and
            // carries no meaning of its own.
            Ograniczony = ograniczony;
            Dostepne = dostepne;
            Pula = pula;
            PowodBlokady = powodBlokady;
        }

        /// <summary>True, gdy obowiązuje limit demonstracyjny; False w pełnej wersji.</summary>
        public bool Ograniczony { get; }

        /// <summary>Ile rekordów jeszcze wolno zapisać w tym zadaniu. Cała wartość przy braku limitu.</summary>
        public int Dostepne { get; }

        /// <summary>Pula rekordów przewidziana dla tego zadania.</summary>
        public int Pula { get; }

        /// <summary>Powód blokady całkowitej; null, gdy zadanie może ruszyć.</summary>
        public string PowodBlokady { get; }

        /// <summary>True, gdy zadanie może działać w ogóle.</summary>
        public bool Wolno
        {
            // A reason for blocking overrides everything; a demo limit also needs at least one
            // record left, and the full version only needs a null reason.
            get { return PowodBlokady == null && (!Ograniczony || Dostepne > 0); }
        }

        /// <summary>Limit pełnej wersji.</summary>
        public static LimitZadania BezLimitu()
        {
            // A Pula of 0 here does not mean an empty budget; it is ignored because Ograniczony is
            // false.
            return new LimitZadania(false, int.MaxValue, 0, null);
        }

        /// <summary>Limit wersji demonstracyjnej na jedno uruchomienie.</summary>
        /// <param name="dostepne">Ile wolno w tym uruchomieniu; 0 oznacza budżet wyczerpany.</param>
        /// <param name="pula">Pula tego zadania — do komunikatu operatorowi.</param>
        public static LimitZadania Demo(int dostepne, int pula)
        {
            if (dostepne < 0)
            {
                // A negative budget is treated as exhausted rather than as an error, so the
                // exhausted message is produced.
                dostepne = 0;
            }
            // PowodBlokady stays null only while records remain; at 0 the message quotes the
            // task's Pula, for example "budżet tego zadania (500 pozycji)".
            return new LimitZadania(true, dostepne, pula,
                dostepne > 0
                    ? null
                    : string.Format(CultureInfo.CurrentCulture,
                        "Wersja demonstracyjna: budżet tego zadania ({0} pozycji) jest wyczerpany. " +
                        "Pozostałe zadania mają własne budżety i działają dalej. Pełna wersja znosi " +
                        "limity — otwórz okno „Licencja”.",
                        pula));
        }

        /// <summary>Blokada całkowita, gdy limitu nie da się zaufać.</summary>
        public static LimitZadania Zablokowane(string powod)
        {
            if (string.IsNullOrWhiteSpace(powod))
            {
                // Wolno depends on PowodBlokady being non-null, so a blank reason would leave the
                // block unexplained.
                throw new ArgumentException("Blokada bez powodu jest nie do wyjaśnienia operatorowi.", "powod");
            }
            return new LimitZadania(true, 0, 0, powod);
        }

        /// <summary>
        /// Obcina liczbę zapisywanych rekordów do tego, co wolno.
        /// </summary>
        /// <param name="zadanych">Ile zadanie chce zapisać.</param>
        /// <returns>Ile faktycznie wolno.</returns>
        public int Przytnij(int zadanych)
        {
            if (!Ograniczony)
            {
                // Without a limit, the requested count is returned as it stands, negative
                // included.
                return zadanych;
            }
            // Example: with Dostepne 200, a request for 500 gives 200 and a request for 150 gives
            // 150; Max guards against a negative budget.
            return Math.Min(zadanych, Math.Max(0, Dostepne));
        }
    }

    /// <summary>
    /// Wynik zgłoszenia zużycia operatorów.
    /// </summary>
    public sealed class WynikZuzycia
    {
        private WynikZuzycia(StanZuzycia stan, string kodFunkcji, int ilosc, string opis)
        {
            Stan = stan;
            KodFunkcji = kodFunkcji;
            Ilosc = ilosc;
            Opis = opis;
        }

        /// <summary>Co z ilością zrobiono.</summary>
        public StanZuzycia Stan { get; }

        /// <summary>Kod funkcji, którego dotyczy.</summary>
        public string KodFunkcji { get; }

        /// <summary>Ile operatorów.</summary>
        public int Ilosc { get; }

        /// <summary>Opis do logu i okna w Asystencie.</summary>
        public string Opis { get; }

        /// <summary>True, gdy trzeba to pokazać operatorowi głośno (nie jako potwierdzenie).</summary>
        public bool Niepokojacy
        {
            // Only lost and refused usage is flagged loudly; buffered usage will still be sent
            // later, so it counts as a confirmation.
            get { return Stan == StanZuzycia.Utracone || Stan == StanZuzycia.Odmowa; }
        }

        /// <summary>Zużycie wysłane serwerowi.</summary>
        public static WynikZuzycia Zgloszone(string kod, int ilosc, string opis = null)
        {
            // With no description given, the default text reads like "serwer licencji przyjął 12
            // oper.".
            return new WynikZuzycia(StanZuzycia.Zgloszone, kod, ilosc,
                opis ?? "serwer licencji przyjął " + ilosc.ToString() + " oper.");
        }

        /// <summary>Zużycie zbuforowane do następnej synchronizacji.</summary>
        public static WynikZuzycia Zbuforowane(string kod, int ilosc, string powod)
        {
            return new WynikZuzycia(StanZuzycia.Zbuforowane, kod, ilosc,
                ilosc.ToString() + " oper. czeka w buforze na połączenie (" + powod + ")");
        }

        /// <summary>Zużycie odrzucone.</summary>
        public static WynikZuzycia Odmowa(string kod, int ilosc, string powod)
        {
            return new WynikZuzycia(StanZuzycia.Odmowa, kod, ilosc, powod);
        }

        /// <summary>Zużycie nie dotyczy tej funkcji.</summary>
        public static WynikZuzycia Pominiete(string powod)
        {
            // Skipped entries carry no function code and a count of 0.
            return new WynikZuzycia(StanZuzycia.Pominiete, null, 0, powod);
        }

        /// <summary>Zużycia nie dało się wysłać ani zbuforować.</summary>
        public static WynikZuzycia Utracone(string kod, int ilosc, string powod)
        {
            return new WynikZuzycia(StanZuzycia.Utracone, kod, ilosc, powod);
        }
    }
}
