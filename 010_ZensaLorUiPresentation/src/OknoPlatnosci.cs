namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Wynik okna płatności – trzy rozłączne możliwości: zapłacono,
    /// odmowa albo porzucenie.
    /// </summary>
    public sealed class WynikPlatnosci
    {
        /// <summary>
        /// The constructor is private, so only the three factories build results. Zaplacono and
        /// Porzucono are therefore never both true, WymagaKontaktu can be set only through Odmowa,
        /// and an abandoned payment always has an empty Komunikat.
        /// </summary>
        private WynikPlatnosci(bool zaplacono, bool porzucono, string komunikat, bool wymagaKontaktu = false)
        {
            Zaplacono = zaplacono;
            Porzucono = porzucono;
            Komunikat = komunikat;
            WymagaKontaktu = wymagaKontaktu;
        }

        /// <summary>Czy płatność się powiodła.</summary>
        public bool Zaplacono { get; }

        /// <summary>Czy płatność porzucono bez zapłaty.</summary>
        public bool Porzucono { get; }

        /// <summary>Zdanie dla użytkownika.</summary>
        public string Komunikat { get; }

        /// <summary>Czy po odmowie trzeba skontaktować się z obsługą.</summary>
        public bool WymagaKontaktu { get; }

        /// <summary>Płatność się powiodła.</summary>
        public static WynikPlatnosci Powodzenie(string komunikat) => new WynikPlatnosci(true, false, komunikat, false);

        /// <summary>Płatność się nie powiodła.</summary>
        public static WynikPlatnosci Odmowa(string komunikat, bool wymagaKontaktu = false) =>
            new WynikPlatnosci(false, false, komunikat, wymagaKontaktu);

        /// <summary>Płatność porzucona.</summary>
        public static WynikPlatnosci Porzucenie() => new WynikPlatnosci(false, true, string.Empty, false);
    }

    /// <summary>
    /// Wynik prośby o zwolnienie stanowiska: przyjęta albo odrzucona.
    /// </summary>
    public sealed class WynikZwolnienia
    {
        /// <summary>
        /// The constructor is private, so Udalo is true only through Powodzenie and false only
        /// through Odmowa.
        /// </summary>
        private WynikZwolnienia(bool udalo, string komunikat)
        {
            Udalo = udalo;
            Komunikat = komunikat;
        }

        /// <summary>Czy serwer przyjął prośbę.</summary>
        public bool Udalo { get; }

        /// <summary>Zdanie dla użytkownika.</summary>
        public string Komunikat { get; }

        /// <summary>Serwer przyjął prośbę.</summary>
        public static WynikZwolnienia Powodzenie(string komunikat) => new WynikZwolnienia(true, komunikat);

        /// <summary>Serwer odmówił (patrz <paramref name="komunikat"/>).</summary>
        public static WynikZwolnienia Odmowa(string komunikat) => new WynikZwolnienia(false, komunikat);
    }
}
