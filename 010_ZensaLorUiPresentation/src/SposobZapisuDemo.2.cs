/*
 * How a demo was saved: activated, saved without activation, or not saved.
 */
namespace ZensaLor.Ui.Presentation
{
    public enum SposobZapisuDemo
    {
        Aktywowane,

        ZapisaneBezAktywacji,

        NieZapisane
    }
}
