namespace Priretia.MigrationAssistant.Core.Findings
{
    /// <summary>Waga wiersza wyniku albo miary: informacyjny / ostrzeżenie / wykluczony.</summary>
    public enum Severity { Czysty, Ostrzezenie, Wykluczony }
}
