/*
 * Builds the Polish texts for the payment window in three variants: license extension, package
 * purchase and new license purchase. The private constructor means an instance comes only from the
 * three static factories, and each factory fills all eight read-only properties. The texts cover
 * the intro before the browser opens, the waiting stage, the case where no confirmation arrives,
 * and a failure to open the browser. Only the purchase variant takes input: an order description
 * that is spliced into the browser-error text.
 */
namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Teksty okna płatności, różne dla zakupu, przedłużenia i pakietu.
    ///
    /// Okno mówi klientowi po polsku: co się dzieje, co ma zrobić i co program
    /// zrobi po płatności.
    /// </summary>
    public sealed class SlowaPlatnosci
    {
        /// <summary>
        /// Private, so the factories below are the only way to build an instance; arguments are
        /// stored exactly as given, with no checks.
        /// </summary>
        private SlowaPlatnosci(string tytul, string naglowek, string wstep, string naglowekCzekania, string trescCzekania, string naglowekBrakuPotwierdzenia, string trescBrakuPotwierdzenia, string bladPrzegladarki)
        {
            Tytul = tytul;
            Naglowek = naglowek;
            Wstep = wstep;
            NaglowekCzekania = naglowekCzekania;
            TrescCzekania = trescCzekania;
            NaglowekBrakuPotwierdzenia = naglowekBrakuPotwierdzenia;
            TrescBrakuPotwierdzenia = trescBrakuPotwierdzenia;
            BladPrzegladarki = bladPrzegladarki;
        }

        /// <summary>
        /// Every factory passes the same text for Tytul and Naglowek, but they are separate
        /// properties, so either can change without the other.
        /// </summary>
        public string Tytul { get; }

        public string Naglowek { get; }

        public string Wstep { get; }

        public string NaglowekCzekania { get; }

        public string TrescCzekania { get; }

        public string NaglowekBrakuPotwierdzenia { get; }

        public string TrescBrakuPotwierdzenia { get; }

        public string BladPrzegladarki { get; }

        /// <summary>
        /// Przedłużenie licencji.
        /// </summary>
        public static SlowaPlatnosci DlaPrzedluzenia()
        {
            // Each call builds a new instance and nothing is cached; all texts are literals, so
            // none of the properties can be null.
            return new SlowaPlatnosci(
                tytul: "Przedłużenie licencji",
                naglowek: "Przedłużenie licencji",
                wstep: "Płatność otworzy się w przeglądarce. Po zapłacie wróć do programu — sami sprawdzimy, czy przeszła, i przedłużymy licencję.",
                naglowekCzekania: "Czekam na potwierdzenie płatności",
                trescCzekania: "Dokończ płatność w otwartej przeglądarce. To okno samo się zamknie, gdy licencja zostanie przedłużona — nie musisz nic tutaj klikać.",
                naglowekBrakuPotwierdzenia: "Nie mam potwierdzenia",
                trescBrakuPotwierdzenia: "Nie doczekaliśmy się potwierdzenia. Jeśli płatność już przeszła, naciśnij „Zapłaciłem — sprawdź teraz”.",
                bladPrzegladarki: "Nie udało się otworzyć przeglądarki. Spróbuj ponownie albo napisz do nas — przedłużymy licencję po naszej stronie.");
        }

        /// <summary>
        /// Zakup pakietu do licencji.
        /// </summary>
        public static SlowaPlatnosci DlaPakietu()
        {
            // Differs from the extension variant in the outcome it names (package added rather
            // than license extended), in the extra note that the money is not lost, and in a
            // browser-error text that gives a contact address.
            return new SlowaPlatnosci(
                tytul: "Zakup pakietu",
                naglowek: "Zakup pakietu",
                wstep: "Płatność otworzy się w przeglądarce. Po zapłacie wróć do programu — sami sprawdzimy, czy przeszła, i dodamy pakiet do licencji.",
                naglowekCzekania: "Czekam na potwierdzenie płatności",
                trescCzekania: "Dokończ płatność w otwartej przeglądarce. To okno samo się zamknie, gdy pakiet zostanie dodany — nie musisz nic tutaj klikać.",
                naglowekBrakuPotwierdzenia: "Nie mam potwierdzenia",
                trescBrakuPotwierdzenia: "Nie doczekaliśmy się potwierdzenia. Jeśli płatność już przeszła, naciśnij „Zapłaciłem — sprawdź teraz”; pieniądze nie przepadają.",
                bladPrzegladarki: "Nie udało się otworzyć przeglądarki. Spróbuj ponownie albo napisz na pomoc@wsparcie.example — dodamy pakiet po naszej stronie.");
        }

        /// <summary>
        /// Zakup nowej licencji.
        /// </summary>
        /// <param name="opisZamowienia">
        /// Opis zamówienia wstawiany do komunikatu o błędzie przeglądarki.
        /// </param>
        public static SlowaPlatnosci DlaZakupu(string opisZamowienia)
        {
            // C# concatenation turns null into an empty string, so a null description would leave
            // the text ending in "chodzi o ." without any error; rejecting it here makes the
            // caller fail instead. An empty string still passes and gives that same gap.
            if (opisZamowienia == null)
            {
                throw new System.ArgumentNullException(nameof(opisZamowienia));
            }

            // The description goes between "chodzi o " and the closing period, so "licencja
            // roczna" ends the browser-error text with "— chodzi o licencja roczna.".
            return new SlowaPlatnosci(
                tytul: "Zakup licencji",
                naglowek: "Zakup licencji",
                wstep: "Płatność otworzy się w przeglądarce. Po zapłacie wróć do programu — sami sprawdzimy, czy przeszła, i dodamy licencję do Twojego konta.",
                naglowekCzekania: "Czekam na potwierdzenie płatności",
                trescCzekania: "Dokończ płatność w otwartej przeglądarce. Po zapłacie licencja pojawia się na koncie w kilka sekund — to okno samo się wtedy zamknie.",
                naglowekBrakuPotwierdzenia: "Nie mam potwierdzenia",
                trescBrakuPotwierdzenia: "Nie doczekaliśmy się potwierdzenia. Jeśli płatność już przeszła, naciśnij „Zapłaciłem — sprawdź teraz”; pieniądze nie przepadają, a licencję dodamy tak czy inaczej.",
                bladPrzegladarki: "Nie udało się otworzyć przeglądarki. Spróbuj ponownie albo napisz na pomoc@wsparcie.example — chodzi o " + opisZamowienia + ".");
        }
    }
}
