/*
 * Three-valued result of IRejestracjaDemo.CzyDostepneAsync, leaving room for an unknown answer.
 */
namespace ZensaLor.Ui.Presentation
{
    public enum DostepnoscDemo
    {
        Jest,

        Brak,

        Nieznana
    }
}
