namespace ZensaLor.Ui.Presentation
{
    /// <summary>Jedna migawka rozstrzygania płatności: albo wynik ostateczny, albo «jeszcze czekamy».</summary>
    public sealed class PostepPlatnosci
    {
        /// <summary>
        /// The constructor is private so only the two factories build instances. A non-null Wynik
        /// always means final. Czekamy() without a note leaves both properties null, which still
        /// means waiting.
        /// </summary>
        private PostepPlatnosci(WynikPlatnosci wynik, string nota)
        {
            Wynik = wynik;
            Nota = nota;
        }

        /// <summary>Wynik ostateczny — <c>null</c>, póki trwa oczekiwanie.</summary>
        public WynikPlatnosci Wynik { get; }

        /// <summary>Notka dla klienta w trakcie oczekiwania — <c>null</c> po wyniku ostatecznym.</summary>
        public string Nota { get; }

        /// <summary>Migawka z wynikiem ostatecznym.</summary>
        public static PostepPlatnosci Rozstrzygniety(WynikPlatnosci wynik) => new PostepPlatnosci(wynik, null);

        /// <summary>Migawka «czekamy» z notką dla klienta.</summary>
        public static PostepPlatnosci Czekamy(string nota = null) => new PostepPlatnosci(null, nota);
    }
}
