namespace Priretia.MigrationAssistant.Data
{
    /// <summary>
    /// Operator (użytkownik programu GT) — jeden wiersz tabeli <c>pd_Uzytkownik</c> bazy podmiotu.
    /// </summary>
    public sealed class OperatorPodmiotu
    {
        /// <summary>
        /// Null name or login become empty strings, so Opis never has to check for null.
        /// </summary>
        public OperatorPodmiotu(int id, string nazwa, string login)
        {
            Id = id;
            Nazwa = nazwa ?? string.Empty;
            Login = login ?? string.Empty;
        }

        /// <summary>uz_Id tabeli pd_Uzytkownik.</summary>
        public int Id { get; }
        /// <summary>Nazwisko i imię, bez loginu — do wyświetlenia w pasku.</summary>
        public string Nazwa { get; }
        /// <summary>Login operatora.</summary>
        public string Login { get; }

        /// <summary>Pozycja listy: „Nazwa (login)" bez pustego nawiasu.</summary>
        public string Opis => string.IsNullOrWhiteSpace(Login) ? Nazwa : $"{Nazwa} ({Login})";

        /// <summary>
        /// Returns Opis, so list controls that call ToString show "Nazwa (login)".
        /// </summary>
        public override string ToString() => Opis;
    }
}
