namespace ZensaLor.Ui.Presentation;

/// <summary>
/// Reguła przycisku powrotu, wydzielona, żeby dała się sprawdzić testem bez okna.
/// Przy jednym ekranie przycisk zamyka okno licencji, przy kilku — cofa.
/// </summary>
public static class TrybPowrotu
{
    public const string OpisWstecz = "Wstecz";
    public const string OpisZamknij = "Zamknij okno licencji";

    public static TrybPrzyciskuPowrotu Dla(int liczbaEkranow)
    {
        // mniej niż dwa ekrany — nie ma dokąd się cofnąć
        return liczbaEkranow <= 1 ? TrybPrzyciskuPowrotu.Zamknij : TrybPrzyciskuPowrotu.Wstecz;
    }

    public static string Opis(TrybPrzyciskuPowrotu tryb) =>
        tryb == TrybPrzyciskuPowrotu.Zamknij ? OpisZamknij : OpisWstecz;
}
