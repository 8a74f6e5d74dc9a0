/*
 * Text severity levels, from normal through warning to alarm.
 */
namespace ZensaLor.Ui.Presentation.Modele
{
    public enum WagaTekstu
    {
        Zwykla,
        Ostrzezenie,
        Alarm
    }
}
