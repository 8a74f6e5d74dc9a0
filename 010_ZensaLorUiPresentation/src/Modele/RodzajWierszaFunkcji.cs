/*
 * Three kinds of feature row: plain, counter and usage.
 */
namespace ZensaLor.Ui.Presentation.Modele
{
    public enum RodzajWierszaFunkcji
    {
        Zwykly,

        Licznik,

        Zuzycie
    }
}
