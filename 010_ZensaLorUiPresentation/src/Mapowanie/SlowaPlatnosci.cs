/*
 * Supplies the fixed Polish texts for the wait-for-payment window, with one preset per payment
 * flow: renewal, package, module and license purchase. Each preset fills the same eight properties
 * through the private constructor, so every variant comes from a factory method in this class. The
 * texts cover the title and intro, the waiting state, the no-confirmation state and the failure to
 * open a browser. Only DlaZakupu takes input, which it places into the browser-error sentence.
 */
namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Teksty okna oczekiwania na płatność: zakup, przedłużenie, pakiet i moduł czekają tak samo,
    /// różnią się tylko słowami.
    /// </summary>
    public sealed class SlowaPlatnosci
    {
        /// <summary>
        /// Private, so every instance is created by one of the static factories below with all
        /// eight texts passed by name.
        /// </summary>
        private SlowaPlatnosci(string tytul, string naglowek, string wstep, string naglowekCzekania,
            string trescCzekania, string naglowekBrakuPotwierdzenia, string trescBrakuPotwierdzenia,
            string bladPrzegladarki)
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
        /// Each property is get-only and set once in the constructor, so a preset does not change
        /// after it is built.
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
        /// Each call builds a new instance. The waiting header and the no-confirmation header are
        /// identical in all four factories; the other texts name what is granted after payment.
        /// </summary>
        public static SlowaPlatnosci DlaPrzedluzenia()
            => new SlowaPlatnosci(
                tytul: "Przedłużenie licencji",
                naglowek: "Przedłużenie licencji",
                wstep: "Płatność otworzy się w przeglądarce. Po zapłacie wróć do programu - sami sprawdzimy, czy przeszła, i przedłużymy licencję.",
                naglowekCzekania: "Czekam na potwierdzenie płatności",
                trescCzekania: "Dokończ płatność w otwartej przeglądarce. To okno samo się zamknie, gdy licencja zostanie przedłużona - nie musisz nic tutaj klikać.",
                naglowekBrakuPotwierdzenia: "Nie mam potwierdzenia",
                trescBrakuPotwierdzenia: "Nie doczekaliśmy się potwierdzenia. Jeśli płatność już przeszła, naciśnij „Zapłaciłem - sprawdź teraz”.",
                bladPrzegladarki: "Nie udało się otworzyć przeglądarki. Spróbuj ponownie albo napisz do nas - przedłużymy licencję po naszej stronie.");

        /// <summary>
        /// Package variant: the texts speak of adding the package to the license, and the
        /// no-confirmation text adds that the money is not lost.
        /// </summary>
        public static SlowaPlatnosci DlaPakietu()
            => new SlowaPlatnosci(
                tytul: "Zakup pakietu",
                naglowek: "Zakup pakietu",
                wstep: "Płatność otworzy się w przeglądarce. Po zapłacie wróć do programu - sami sprawdzimy, czy przeszła, i dodamy pakiet do licencji.",
                naglowekCzekania: "Czekam na potwierdzenie płatności",
                trescCzekania: "Dokończ płatność w otwartej przeglądarce. To okno samo się zamknie, gdy pakiet zostanie dodany - nie musisz nic tutaj klikać.",
                naglowekBrakuPotwierdzenia: "Nie mam potwierdzenia",
                trescBrakuPotwierdzenia: "Nie doczekaliśmy się potwierdzenia. Jeśli płatność już przeszła, naciśnij „Zapłaciłem - sprawdź teraz”; pieniądze nie przepadają.",
                bladPrzegladarki: "Nie udało się otworzyć przeglądarki. Spróbuj ponownie albo napisz na pomoc@wsparcie.example - dodamy pakiet po naszej stronie.");

        /// <summary>
        /// Module variant: the texts speak of granting the module once the payment is confirmed.
        /// </summary>
        public static SlowaPlatnosci DlaModulu()
            => new SlowaPlatnosci(
                tytul: "Zakup modułu",
                naglowek: "Zakup modułu",
                wstep: "Płatność otworzy się w przeglądarce. Po zapłacie wróć do programu, sami sprawdzimy płatność i nadamy moduł.",
                naglowekCzekania: "Czekam na potwierdzenie płatności",
                trescCzekania: "Dokończ płatność w otwartej przeglądarce. To okno zamknie się samo, gdy nadamy moduł.",
                naglowekBrakuPotwierdzenia: "Nie mam potwierdzenia",
                trescBrakuPotwierdzenia: "Nie mamy jeszcze potwierdzenia. Jeśli płatność przeszła, naciśnij „Zapłaciłem”. Pieniądze nie przepadają.",
                bladPrzegladarki: "Nie udało się otworzyć przeglądarki. Spróbuj ponownie albo napisz na pomoc@wsparcie.example - nadamy moduł po naszej stronie.");

        /// <summary>
        /// Teksty zakupu licencji; <paramref name="opisZamowienia"/> trafia do zdania o błędzie przeglądarki,
        /// żeby klient wiedział, o które zamówienie chodzi.
        /// </summary>
        public static SlowaPlatnosci DlaZakupu(string opisZamowienia)
        {
            // Null is rejected with ArgumentNullException because the value is concatenated into
            // bladPrzegladarki. An empty string is accepted as is.
            if (opisZamowienia == null) throw new System.ArgumentNullException(nameof(opisZamowienia));

            // The order description is the only dynamic text. It closes the browser-error sentence
            // and is followed by a period.
            return new SlowaPlatnosci(
                tytul: "Zakup licencji",
                naglowek: "Zakup licencji",
                wstep: "Płatność otworzy się w przeglądarce. Po zapłacie wróć do programu - sami sprawdzimy, czy przeszła, i dodamy licencję do Twojego konta.",
                naglowekCzekania: "Czekam na potwierdzenie płatności",
                trescCzekania: "Dokończ płatność w otwartej przeglądarce. Po zapłacie licencja pojawia się na koncie w kilka sekund - to okno samo się wtedy zamknie.",
                naglowekBrakuPotwierdzenia: "Nie mam potwierdzenia",
                trescBrakuPotwierdzenia: "Nie doczekaliśmy się potwierdzenia. Jeśli płatność już przeszła, naciśnij „Zapłaciłem - sprawdź teraz”; pieniądze nie przepadają, a licencję dodamy tak czy inaczej.",
                bladPrzegladarki: "Nie udało się otworzyć przeglądarki. Spróbuj ponownie albo napisz na pomoc@wsparcie.example - chodzi o " + opisZamowienia + ".");
        }
    }
}
