using System;
using ZensaLor.SDK.Client.Core.Models;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Stan pojedynczego powiadomienia o licencji — tytuł, treść, termin i przyciski,
    /// które pokazuje widok powiadomienia.
    /// </summary>
    public sealed class StanPowiadomienia
    {
        /// <summary>
        /// Used only for notifications that do not wait for a click.
        /// </summary>
        public const int SekundDoUkrycia = 12;

        public StanPowiadomienia(PowiadomienieLicencji powiadomienie)
        {
            Powiadomienie = powiadomienie ?? throw new ArgumentNullException(nameof(powiadomienie));
        }

        public PowiadomienieLicencji Powiadomienie { get; }

        public string Tytul => Powiadomienie.Tytul;

        public string Tresc => Powiadomienie.Tresc;

        public bool CzekaNaKlikniecie => Powiadomienie.CzekaNaKlikniecie;

        /// <summary>
        /// <c>null</c> = nie zamykamy sami — decyduje kliknięcie.
        /// </summary>
        public int? SekundDoSchowania => CzekaNaKlikniecie ? null : SekundDoUkrycia;

        /// <summary>
        /// Wyróżnienie należy się wyłącznie powiadomieniom <b>pilnym</b>.
        /// </summary>
        public bool Pilne => Powiadomienie.Waga == WagaPowiadomienia.Pilne;

        /// <summary>
        /// Any kind not listed, including new ones, gets the clock icon.
        /// </summary>
        public ZnakPowiadomienia Znak => Powiadomienie.Rodzaj switch
        {
            RodzajPowiadomienia.HasloDodane => ZnakPowiadomienia.Tarcza,
            RodzajPowiadomienia.LicencjaTrwalaWygasla => ZnakPowiadomienia.Alarm,
            RodzajPowiadomienia.SerwerJestWylaczony => ZnakPowiadomienia.Alarm,
            _ => ZnakPowiadomienia.Zegar
        };

        /// <summary>
        /// <c>null</c> = powiadomienie bez akcji, tylko do przeczytania.
        /// </summary>
        public string? EtykietaAkcji => Powiadomienie.Rodzaj switch
        {
            RodzajPowiadomienia.HasloDodane => null,
            RodzajPowiadomienia.SerwerJestWylaczony => "Sprawdź połączenie",
            RodzajPowiadomienia.LicencjaTrwalaWygasla => "Przedłuż licencję",
            RodzajPowiadomienia.SerwisZZaleglosciami => "Kup pełną licencję",
            _ => "Przedłuż licencję"
        };

        public bool AkcjaOtwieraPanel => EtykietaAkcji is not null;

        public string EtykietaZamkniecia =>
            Powiadomienie.Rodzaj == RodzajPowiadomienia.HasloDodane ? "Rozumiem" : "Później";

        public string? Termin =>
            Powiadomienie.Termin is { } data
                ? data.ToLocalTime().ToString("dd.MM.yyyy")
                : null;

        public string EtykietaTerminu =>
            Powiadomienie.Rodzaj == RodzajPowiadomienia.LicencjaTrwalaWygasla
                ? "Data wygaśnięcia"
                : "Termin";

        /// <summary>
        /// <c>true</c>, gdy nie ma przycisku akcji — wtedy głównym przyciskiem jest zamknięcie.
        /// </summary>
        public bool ZamkniecieJestGlowne => EtykietaAkcji is null;
    }
}
