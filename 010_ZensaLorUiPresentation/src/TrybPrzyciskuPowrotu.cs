/*
 * Whether the return button goes back or closes the view.
 */
namespace ZensaLor.Ui.Presentation
{
    public enum TrybPrzyciskuPowrotu
    {
        Wstecz,
        Zamknij
    }
}
