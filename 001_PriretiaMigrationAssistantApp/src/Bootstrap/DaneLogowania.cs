namespace Priretia.MigrationAssistant.App.Bootstrap
{
    /// <summary>
    /// Pola formularza logowania: serwer, baza, autentykacja i login SQL, operator GT,
    /// tryb «tylko analiza» oraz zgoda na zapamiętanie hasła.
    /// Autentykacja Windows (<see cref="AutentykacjaWindows"/>) — zintegrowane bezpieczeństwo, login/hasło
    /// nie są używane; SQL Server — login i hasło.
    /// </summary>
    public sealed class DaneLogowania
    {
        /// <summary>Serwer SQL (np. <c>(local)</c>).</summary>
        public string Serwer { get; set; } = string.Empty;

        /// <summary>Nazwa bazy podmiotu.</summary>
        public string Baza { get; set; } = string.Empty;

        /// <summary>Autentykacja Windows (zintegrowane bezpieczeństwo) albo SQL Server (login i hasło); domyślnie Windows.</summary>
        public bool AutentykacjaWindows { get; set; } = true;

        /// <summary>Login SQL (wymagany, gdy nie jest integracja Windows).</summary>
        public string Login { get; set; } = string.Empty;

        /// <summary>Operator GT.</summary>
        public string Operator { get; set; } = string.Empty;

        /// <summary>Tryb wykonania: wyłącznie analiza (odczyt), bez zapisu.</summary>
        public bool TylkoAnaliza { get; set; }

        /// <summary>Zgoda na zapamiętanie hasła SQL.</summary>
        public bool ZapamietajHaslo { get; set; }

        /// <summary>Pola nie były jeszcze uzupełnione (brak serwera i bazy).</summary>
        public bool Pusty => string.IsNullOrWhiteSpace(Serwer) && string.IsNullOrWhiteSpace(Baza);
    }
}
