/*
 * Turns demo-registration outcomes into Polish sentences for the customer. ZOdmowy sorts an
 * exception by type: service errors go through Odmowa by error code, and transport errors go to
 * ZdaniaAwarii, so connection problems read the same as elsewhere. Other failures use their own
 * message. For unknown codes, Odmowa falls back to the server's text unless it is blank or starts
 * with one of three English generic phrases. Powodzenie builds the success sentence from a
 * WynikDemo.
 */
using System;
using ZensaLor.SDK.Client.Core.Exceptions;

namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Odpowiedzi usługi demo przetłumaczone na zdania, które klient rozumie.
    /// </summary>
    public static class ZdaniaDemo
    {
        /// <summary>
        /// Zdanie w stanie, w którym usługa zażądała potwierdzenia adresu kodem.
        /// </summary>
        public const string TrzebaPotwierdzicAdres =
            "Wysłaliśmy kod na podany adres. Wpisz go, a demo uruchomi się od razu - to jedyny krok, który dzieli Cię od pracy w programie.";

        /// <summary>Adres pomocy, o którym mówią zdania demo i zgłoszenia.</summary>
        public const string AdresPomocy = "pomoc@wsparcie.example";

        /// <summary>
        /// Kod odpowiedzi usługi → polecenie, co klient robi dalej. Nieznany kod daje treść odpowiedzi,
        /// o ile nie jest ona angielskim ogólnikiem, a w przeciwnym razie zdanie ogólne.
        /// </summary>
        public static string Odmowa(string kod, string tresc)
        {
            // Codes are matched exactly and case-sensitively, and a null code goes to default.
            switch (kod)
            {
                // The three reuse codes share one answer, which names the station, the company and
                // the account together.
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

                // Błędy połączenia dostają to samo zdanie co wszędzie indziej.
                case "TLS_CERT_TIME_INVALID":
                case "TRANSPORT_ERROR":
                    // Called without dopowiedzenie, so only the standard connection sentence or
                    // the clock sentence is returned.
                    return ZdaniaAwarii.LacznoscZKodu(kod);

                default:
                    // Server text is shown as is when it is present and not generic. "Internal
                    // server error: db" starts with a listed phrase, so the general sentence is
                    // used instead.
                    if (!string.IsNullOrWhiteSpace(tresc) && !WygladaNaAngielskiOgolnik(tresc))
                    {
                        return tresc;
                    }

                    return "Nie udało się uruchomić demo. Sprawdź dane i spróbuj ponownie - jeśli to się powtórzy, napisz na pomoc@wsparcie.example.";
            }
        }

        /// <summary>
        /// Wyjątek z biblioteki SDK → zdanie.
        /// </summary>
        public static string ZOdmowy(Exception blad)
        {
            // A null exception still yields a short sentence instead of throwing, unlike
            // ZdaniaAwarii.Zdanie.
            if (blad == null)
            {
                return "Nie udało się uruchomić demo.";
            }

            // Type checks run in order. Any exception matching none of the three types gets its
            // message placed inside a general sentence.
            if (blad is ApiException odSluzby)
            {
                return Odmowa(odSluzby.ErrorCode, odSluzby.Message);
            }

            if (blad is TransportException zTransportu)
            {
                return ZdaniaAwarii.Lacznosc(zTransportu);
            }

            // InvalidOperationException messages are shown unchanged, without the help suffix.
            if (blad is InvalidOperationException)
            {
                return blad.Message;
            }

            return "Nie udało się uruchomić demo: " + blad.Message + " Jeśli to się powtórzy, napisz na pomoc@wsparcie.example.";
        }

        /// <summary>Zdanie o uruchomieniu demo.</summary>
        public static string Powodzenie(WynikDemo wynik)
        {
            // Poziom adds " (poziom X)" only when it is not blank. The function list contributes
            // only its count, so three entries give " Dostępne funkcje: 3.", and an empty list
            // adds nothing.
            string poziom = string.IsNullOrWhiteSpace(wynik.Poziom) ? string.Empty : " (poziom " + wynik.Poziom + ")";
            string funkcje = wynik.Funkcje.Count == 0
                ? string.Empty
                : " Dostępne funkcje: " + wynik.Funkcje.Count + ".";

            // WazneDo is converted to local time and formatted without an explicit culture, so the
            // month name follows the current culture.
            return "Demo uruchomione"
                + poziom
                + ". Program jest gotowy do pracy do "
                + wynik.WazneDo.ToLocalTime().ToString("d MMMM yyyy")
                + ". Hasło do konta wysłaliśmy na "
                + wynik.Email
                + "."
                + funkcje;
        }

        /// <summary>
        /// Rozpoznaje ogólne angielskie komunikaty serwera, których nie warto pokazywać klientowi.
        /// </summary>
        private static bool WygladaNaAngielskiOgolnik(string tresc)
        {
            // Prefixes are compared case-insensitively and only at the start of the text, so a
            // phrase that appears later does not count as generic.
            return tresc.StartsWith("Demo registration failed", StringComparison.OrdinalIgnoreCase)
                || tresc.StartsWith("Internal server error", StringComparison.OrdinalIgnoreCase)
                || tresc.StartsWith("Request body", StringComparison.OrdinalIgnoreCase);
        }
    }
}
