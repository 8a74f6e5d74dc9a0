/*
 * The two dashboard tabs: active items and history.
 */
namespace ZensaLor.Ui.Presentation
{
    public enum ZakladkaPulpitu
    {
        Aktywne,
        Historia
    }
}
