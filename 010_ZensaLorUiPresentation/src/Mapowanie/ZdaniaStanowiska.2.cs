/*
 * Builds Polish messages for releasing a workstation seat. It holds fixed texts, a success
 * sentence computed from seat counts, and a mapping from server error codes. Odmowa matches codes
 * exactly and with case; unknown codes and null go to NieUdaloSie, and the two connectivity codes
 * go to ZdaniaAwarii.LacznoscZKodu with a lead sentence.
 */
using ZensaLor.SDK.Client.Core;

namespace ZensaLor.Ui.Presentation.Mapowanie
{
    public static class ZdaniaStanowiska
    {
        public const string Kontakt = "pomoc@wsparcie.example";

        public const string WymagaKonta =
            "Zwolnienie stanowiska dotyczy konta, nie komputera — " +
            "zaloguj się na konto Pridefen i spróbuj ponownie.";

        /// <summary>
        /// This is a constant expression, so Kontakt is folded in at compile time and the text
        /// follows it on rebuild.
        /// </summary>
        public const string NieUdaloSie =
            "Nie udało się zwolnić stanowiska. Napisz na " + Kontakt + " — zwolnimy je po naszej stronie.";

        /// <summary>
        /// Free seats are limit minus zajete. A limit of zero or less gives a sentence without
        /// counts, and no free seats gives the all-taken text. Examples: 2 of 3 reads "zostało
        /// jedno wolne miejsce", 1 of 4 reads "wolnych miejsc: 3", and 5 of 3 makes wolne negative,
        /// which still gives the all-taken text.
        /// </summary>
        public static string Zwolniono(int zajete, int limit)
        {
            var wolne = limit - zajete;

            if (limit <= 0)
                return "Stanowisko zwolnione. Możesz uruchomić program na innym komputerze.";

            if (wolne <= 0)
            {
                return "Stanowisko zwolnione, ale wszystkie " + limit +
                       " miejsc jest nadal zajętych przez inne komputery.";
            }

            return "Stanowisko zwolnione. Zajęte " + zajete + " z " + limit +
                   " — " + (wolne == 1 ? "zostało jedno wolne miejsce." : "wolnych miejsc: " + wolne + ".");
        }

        public static string Odmowa(string kod)
        {
            switch (kod)
            {
                case "DEVICE_NOT_FOUND":
                    return "Ten komputer nie zajmuje stanowiska na tej licencji — nie ma czego "
                         + "zwalniać. Jeśli program mimo to nie chce ruszyć, napisz na " + Kontakt + ".";
                case "LICENSE_NOT_FOUND":
                    return "Nie znaleźliśmy tej licencji na Twoim koncie. Sprawdź, czy jesteś "
                         + "zalogowany na właściwe konto.";
                case "DEACTIVATION_LIMIT_REACHED":
                case "TOO_MANY_DEACTIVATIONS":
                    return "Wyczerpał się limit przenoszenia stanowisk w tym okresie. Napisz na "
                         + Kontakt + " — przeniesiemy je ręcznie.";
                case "DEACTIVATION_COOLDOWN":
                    return "To stanowisko było niedawno zwalniane i przez chwilę jest zablokowane. "
                         + "Spróbuj później albo napisz na " + Kontakt + ".";
                case "RATE_LIMIT_EXCEEDED":
                    return "Za dużo prób w krótkim czasie. Odczekaj kilka minut i spróbuj ponownie.";
                case "TLS_CERT_TIME_INVALID":
                case "TRANSPORT_ERROR":
                    return ZdaniaAwarii.LacznoscZKodu(kod, "Zwolnienie stanowiska wymaga połączenia.");
                default:
                    return NieUdaloSie;
            }
        }
    }
}
