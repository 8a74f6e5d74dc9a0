/*
 * The two steps of the reset flow: address, then new password.
 */
namespace ZensaLor.Ui.Presentation
{
    public enum KrokResetu
    {
        Adres,
        NoweHaslo
    }
}
