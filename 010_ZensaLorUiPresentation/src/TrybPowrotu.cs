namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Co ostatni przycisk okna licencji ma zrobić teraz - zamknąć okno, gdy nie ma
    /// ekranu poprzedniego, czy wrócić o ekran.
    /// </summary>
    public static class TrybPowrotu
    {
        public const string OpisWstecz = "Wstecz";
        public const string OpisZamknij = "Zamknij okno licencji";

        /// <summary>Wstecz, gdy jest choć jeden ekran poprzedni; inaczej zamknięcie okna.</summary>
        public static TrybPrzyciskuPowrotu Dla(int liczbaEkranow)
        {
            // The count includes the current screen: 1 or 0 closes the window, 2 goes back.
            return liczbaEkranow <= 1
                ? TrybPrzyciskuPowrotu.Zamknij
                : TrybPrzyciskuPowrotu.Wstecz;
        }

        public static string Opis(TrybPrzyciskuPowrotu tryb)
        {
            return tryb == TrybPrzyciskuPowrotu.Zamknij ? OpisZamknij : OpisWstecz;
        }
    }
}
