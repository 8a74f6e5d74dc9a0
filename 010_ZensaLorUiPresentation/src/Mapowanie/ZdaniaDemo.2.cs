/*
 * Turns outcomes of demo activation into Polish sentences for the demo hint window. ZOdmowy is the
 * entry point for any exception: a server refusal goes by its code through Odmowa, a connection
 * failure goes to ZdaniaAwarii, and anything else gets a message-based sentence. Odmowa maps known
 * codes to fixed sentences and otherwise keeps the server text unless it is blank or a generic
 * English phrase. Powodzenie builds the success sentence from a WynikDemo.
 */
using ZensaLor.SDK.Client.Core.Exceptions;

namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Zdania, które okno podpowiedzi demo pokazuje u klienta.
    /// </summary>
    public static class ZdaniaDemo
    {
        /// <summary>
        /// Zdanie po wysłaniu kodu na podany adres.
        /// </summary>
        public const string TrzebaPotwierdzicAdres =
            "Wysłaliśmy kod na podany adres. Wpisz go, a demo uruchomi się od razu - to jedyny krok, który dzieli Cię od pracy w programie.";

        /// <summary>
        /// Used by the concatenations in ZOdmowy and WybierzTresc; the fixed sentences in Odmowa
        /// spell the address out as literals, so changing this constant does not change them.
        /// </summary>
        public const string AdresPomocy = "pomoc@wsparcie.example";

        /// <summary>
        /// Zdanie dla odmowy serwera o danym kodzie.
        /// </summary>
        public static string Odmowa(string kod, string tresc)
        {
            // The switch compares codes ordinally and case-sensitively; a null or lower-case code
            // matches no case and falls to the default branch.
            switch (kod)
            {
                // These three codes share one sentence, so the client is not told whether the
                // device, the NIP or the account was the reason.
                case "DEMO_JUZ_WYKORZYSTANE":
                case "DEMO_JUZ_NA_TYM_NIPIE":
                case "DEMO_JUZ_NA_TYM_URZADZENIU":
                    return "Wersja demo tego programu była już wykorzystana - na tym stanowisku, dla tej firmy albo na tym koncie. Demo przysługuje raz; jeśli potrzebujesz więcej czasu na ocenę programu, napisz na pomoc@wsparcie.example.";
                case "DEMO_NIESKONFIGUROWANE":
                    return "Ten program nie ma jeszcze gotowej wersji demo. Napisz na pomoc@wsparcie.example, jeśli chcesz go wypróbować przed zakupem.";
                case "KOD_JUZ_UZYTY":
                    return "Ten kod aktywacyjny został już użyty. Kod działa raz - poproś nas o nowy, jeśli aktywacja się nie powiodła.";
                case "KONTO_NIEAKTYWNE":
                    return "Konto o tym adresie jest nieaktywne, więc demo nie może zostać na nim założone. Napisz na pomoc@wsparcie.example, żeby przywrócić konto.";
                case "NIP_WYMAGANY":
                    return "Ten program pracuje z InsERT, więc demo jest wiązane z firmą. Podaj NIP.";
                case "NIP_NIEPOPRAWNY":
                    return "Podany NIP jest nieprawidłowy - sprawdź dziesięć cyfr i cyfrę kontrolną.";
                case "RATE_LIMIT_EXCEEDED":
                    return "Za dużo prób w krótkim czasie. Odczekaj kilka minut i spróbuj ponownie.";
                // Neither code adds any extra text; only TLS_CERT_TIME_INVALID yields the clock
                // sentence, while TRANSPORT_ERROR gets the general connectivity one.
                case "TLS_CERT_TIME_INVALID":
                case "TRANSPORT_ERROR":
                    return ZdaniaAwarii.LacznoscZKodu(kod);
                default:
                    return WybierzTresc(tresc);
            }
        }

        /// <summary>
        /// Zdanie do czegokolwiek, co z dowolnego powodu nie skończyło się odpowiedzią.
        /// </summary>
        public static string ZOdmowy(System.Exception blad)
        {
            // Null returns a short sentence instead of throwing, unlike ZdaniaAwarii.Zdanie.
            if (blad == null)
            {
                return "Nie udało się uruchomić demo.";
            }

            if (blad is ApiException odmowa)
            {
                // The server message matters only when the code is unknown to Odmowa.
                return Odmowa(odmowa.ErrorCode, odmowa.Message);
            }

            if (blad is TransportException lacznosc)
            {
                return ZdaniaAwarii.Lacznosc(lacznosc);
            }

            if (blad is System.InvalidOperationException)
            {
                // This message is shown unchanged, without the help address.
                return blad.Message;
            }

            // A message "Timeout." gives "Nie udało się uruchomić demo: Timeout. Jeśli to się
            // powtórzy, napisz na …".
            return "Nie udało się uruchomić demo: " + blad.Message + " Jeśli to się powtórzy, napisz na " + AdresPomocy + ".";
        }

        /// <summary>
        /// Zdanie po udanym uruchomieniu demo: do kiedy program działa i dokąd poszło hasło.
        /// </summary>
        public static string Powodzenie(WynikDemo wynik)
        {
            // A blank level adds nothing, while "Pro" adds " (poziom Pro)".
            string poziom = string.IsNullOrWhiteSpace(wynik.Poziom) ? string.Empty : " (poziom " + wynik.Poziom + ")";
            // Only the number of features is shown, not their names, and zero omits the sentence.
            string funkcje = wynik.Funkcje.Count == 0
                ? string.Empty
                : " Dostępne funkcje: " + wynik.Funkcje.Count + ".";
            // The month name in the date follows the current culture.
            return "Demo uruchomione" + poziom + ". Program jest gotowy do pracy do " + wynik.WazneDo.ToLocalTime().ToString("d MMMM yyyy") + ". Hasło do konta wysłaliśmy na " + wynik.Email + "." + funkcje;
        }

        /// <summary>
        /// Treść z serwera, chyba że jest pusta albo wygląda na angielski ogólnik —
        /// wtedy ogólne zdanie po polsku.
        /// </summary>
        private static string WybierzTresc(string tresc)
        {
            return string.IsNullOrWhiteSpace(tresc) || WygladaNaAngielskiOgolnik(tresc)
                ? "Nie udało się uruchomić demo. Sprawdź dane i spróbuj ponownie - jeśli to się powtórzy, napisz na " + AdresPomocy + "."
                : tresc;
        }

        /// <summary>
        /// The check is a case-insensitive prefix test, so "request body invalid" matches, but a
        /// text containing these words later does not.
        /// </summary>
        private static bool WygladaNaAngielskiOgolnik(string tresc)
        {
            return tresc.StartsWith("Demo registration failed", System.StringComparison.OrdinalIgnoreCase)
                || tresc.StartsWith("Internal server error", System.StringComparison.OrdinalIgnoreCase)
                || tresc.StartsWith("Request body", System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
