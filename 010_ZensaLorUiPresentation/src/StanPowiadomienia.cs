using ZensaLor.SDK.Client.Core.Models;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>Stan powiadomienia o licencji pokazywanego w rogu ekranu.</summary>
    public sealed class StanPowiadomienia
    {
        /// <summary>Na ile sekund chowa się samo powiadomienie bez przycisku.</summary>
        public const int SekundDoUkrycia = 12;

        /// <summary>
        /// Rejects null up front so every property below can read Powiadomienie without its own
        /// check.
        /// </summary>
        public StanPowiadomienia(PowiadomienieLicencji powiadomienie)
        {
            Powiadomienie = powiadomienie
                ?? throw new System.ArgumentNullException(nameof(powiadomienie));
        }

        /// <summary>Powiadomienie tak, jak przyszło z serwera.</summary>
        public PowiadomienieLicencji Powiadomienie { get; }

        /// <summary>Tytuł w gałce powiadomienia.</summary>
        public string Tytul => Powiadomienie.Tytul;

        /// <summary>Treść obok gałki.</summary>
        public string Tresc => Powiadomienie.Tresc;

        /// <summary>Czy powiadomienie chce reakcji (przycisku) zanim zamknie.</summary>
        public bool CzekaNaKlikniecie => Powiadomienie.CzekaNaKlikniecie;

        /// <summary>Na ile sekund chowa się samo powiadomienie - null, gdy czeka na kliknięcie.</summary>
        public int? SekundDoSchowania => CzekaNaKlikniecie ? (int?)null : SekundDoUkrycia;

        /// <summary>Czy powiadomienie jest pilne.</summary>
        public bool Pilne => Powiadomienie.Waga == WagaPowiadomienia.Pilne;

        /// <summary>Znak graficzny w gałce, dobrany do rodzaju powiadomienia.</summary>
        public ZnakPowiadomienia Znak
        {
            get
            {
                // Kinds not listed here, including any added to the enum later, get the clock
                // icon.
                switch (Powiadomienie.Rodzaj)
                {
                    case RodzajPowiadomienia.ZmianaCzasu:
                        return ZnakPowiadomienia.Tarcza;
                    case RodzajPowiadomienia.Wygasa:
                        return ZnakPowiadomienia.Alarm;
                    case RodzajPowiadomienia.PodstawaWygasa:
                        return ZnakPowiadomienia.Alarm;
                    case RodzajPowiadomienia.KoniecPracyBezPolaczenia:
                        return ZnakPowiadomienia.Alarm;
                    default:
                        return ZnakPowiadomienia.Zegar;
                }
            }
        }

        /// <summary>Etykieta przycisku pod treścią powiadomienia, albo null, gdy przycisku nie ma.</summary>
        public string EtykietaAkcji
        {
            get
            {
                // Only ZmianaCzasu returns null. AkcjaOtwieraPanel and ZamkniecieJestGlowne are
                // derived from this null, but EtykietaZamkniecia tests ZmianaCzasu directly, so
                // change both places together.
                switch (Powiadomienie.Rodzaj)
                {
                    case RodzajPowiadomienia.ZmianaCzasu:
                        return null;
                    case RodzajPowiadomienia.KoniecPracyBezPolaczenia:
                        return "Sprawdź połączenie";
                    case RodzajPowiadomienia.Wygasa:
                        return "Przedłuż licencję";
                    case RodzajPowiadomienia.Demo:
                        return "Kup pełną licencję";
                    default:
                        return "Przedłuż licencję";
                }
            }
        }

        /// <summary>Czy powiadomienie ma przycisk akcji otwierający panel.</summary>
        public bool AkcjaOtwieraPanel => EtykietaAkcji != null;

        /// <summary>Etykieta przycisku schowania powiadomienia.</summary>
        /// <remarks>
        /// Przy powiadomieniu bez przycisku schowanie to jedyna reakcja, jaką oferujemy - stąd
        /// "Rozumiem", a nie "Później".
        /// </remarks>
        public string EtykietaZamkniecia =>
            Powiadomienie.Rodzaj == RodzajPowiadomienia.ZmianaCzasu ? "Rozumiem" : "Później";

        /// <summary>Termin pokazany pod tytułem powiadomienia - data w czasie lokalnym.</summary>
        public string Termin => Powiadomienie.Termin?.ToLocalTime().ToString("dd.MM.yyyy");

        /// <summary>Etykieta terminu zależna od rodzaju powiadomienia - ta sama data, raz "termin", raz "data wygaśnięcia".</summary>
        public string EtykietaTerminu
        {
            get
            {
                // The same date gets the expiry label for these two kinds and "Termin" for all
                // others.
                switch (Powiadomienie.Rodzaj)
                {
                    case RodzajPowiadomienia.Wygasa:
                    case RodzajPowiadomienia.PodstawaWygasa:
                        return "Data wygaśnięcia";
                    default:
                        return "Termin";
                }
            }
        }

        /// <summary>Czy zamknięcie jest główną reakcją - przy powiadomieniu bez przycisku nie ma wyboru.</summary>
        public bool ZamkniecieJestGlowne => EtykietaAkcji == null;
    }
}
