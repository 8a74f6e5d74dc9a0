using System.Diagnostics;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>
    /// Chwila pomiaru na zegarze monotonicznym (Stopwatch), z zapamiętanym zegarem ściennym.
    /// Wiek i świeżość nie zależą od przestawienia daty na komputerze.
    /// </summary>
    public readonly struct ChwilaPomiaru
    {
        /// <summary>Odchyłka zegara ściennego od monotonicznego uznawana jeszcze za brak przestawienia.</summary>
        private static readonly TimeSpan OdchylkaZegara = TimeSpan.FromSeconds(2);

        private readonly long _takty;
        private readonly DateTime _sciennyUtc;

        private ChwilaPomiaru(long takty, DateTime sciennyUtc)
        {
            _takty = takty;
            _sciennyUtc = sciennyUtc;
        }

        /// <summary>Bieżąca chwila.</summary>
        public static ChwilaPomiaru Teraz() => new ChwilaPomiaru(Stopwatch.GetTimestamp(), DateTime.UtcNow);

        /// <summary>Czy pomiar w ogóle wykonano (wartość domyślna nie jest pomiarem).</summary>
        public bool Zmierzona => _takty != 0;

        /// <summary>Czas, który upłynął od pomiaru, wg zegara monotonicznego.</summary>
        public TimeSpan Wiek => Zmierzona ? Stopwatch.GetElapsedTime(_takty) : TimeSpan.MaxValue;

        /// <summary>Czy pomiar jest młodszy niż <paramref name="waznosc"/>. Niezmierzona chwila nigdy nie jest świeża.</summary>
        public bool Swieza(TimeSpan waznosc) => Zmierzona && Wiek < waznosc;

        /// <summary>Czy ten pomiar zrobiono nie wcześniej niż <paramref name="inna"/>.</summary>
        public bool NieWczesniejNiz(ChwilaPomiaru inna) => Zmierzona && _takty >= inna._takty;

        /// <summary>
        /// Czy od pomiaru zegar ścienny szedł razem z monotonicznym, czyli nikt nie przestawił daty.
        /// </summary>
        public bool ZegarSciennyNieprzestawiony
        {
            get
            {
                if (!Zmierzona)
                {
                    return false;
                }

                TimeSpan roznica = (DateTime.UtcNow - _sciennyUtc) - Wiek;
                return roznica.Duration() <= OdchylkaZegara;
            }
        }
    }
}
