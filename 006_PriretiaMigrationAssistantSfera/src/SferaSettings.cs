using System;

namespace Priretia.MigrationAssistant.Sfera
{
    /// <summary>
    /// Dane połączenia z podmiotem Sferowym.
    /// </summary>
    public sealed class SferaSettings
    {
        /// <summary>Serwer SQL, np. <c>.\SQLEXPRESS</c>.</summary>
        public string Serwer { get; set; }

        /// <summary>Baza podmiotu.</summary>
        public string Baza { get; set; }

        /// <summary>
        /// Konto SQL. Jeżeli nie podano, logowanie odbywa się zintegrowaną
        /// autentykacją Windows (typowe na lokalnym <c>.\SQLEXPRESS</c>).
        /// </summary>
        public string Uzytkownik { get; set; }

        public string UzytkownikHaslo { get; set; }

        /// <summary>
        /// Whitespace-only user also means Windows authentication; the SQL password is then ignored
        /// everywhere.
        /// </summary>
        public bool AutentykacjaWindows => string.IsNullOrWhiteSpace(Uzytkownik);

        /// <summary>
        /// Operator, na którym loguje się Sfera.
        /// </summary>
        public string Operator { get; set; } = "Szef";
        /// <summary>
        /// Empty by default; an empty password is passed unencrypted as an empty string.
        /// </summary>
        public string OperatorHaslo { get; set; } = string.Empty;

        /// <summary>
        /// Sesja w tle: program nie pokazuje okna; gdy Sfera jej odmówi,
        /// następuje próba z oknem programu.
        /// </summary>
        public bool WTle { get; set; } = true;

        /// <summary>Sprawdza, czy podano serwer, bazę i operatora.</summary>
        public void Sprawdz()
        {
            // The password and user are not checked; empty values are allowed.
            if (string.IsNullOrWhiteSpace(Serwer))
                throw new InvalidOperationException("Sfera: nie podano serwera SQL.");
            if (string.IsNullOrWhiteSpace(Baza))
                throw new InvalidOperationException("Sfera: nie podano bazy podmiotu.");
            if (string.IsNullOrWhiteSpace(Operator))
                throw new InvalidOperationException("Sfera: nie podano operatora GT.");
        }
    }
}
