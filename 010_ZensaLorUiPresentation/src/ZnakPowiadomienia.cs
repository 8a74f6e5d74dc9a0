/*
 * Sign choices for a notification: clock, alarm or shield.
 */
namespace ZensaLor.Ui.Presentation
{
    /// <summary>Znak powiadomienia.</summary>
    public enum ZnakPowiadomienia
    {
        Zegar,
        Alarm,
        Tarcza
    }
}
