/*
 * Validation outcomes: unknown, in progress, valid, warning or error.
 */
namespace Priretia.MigrationAssistant.App.Uslugi;

/// <summary>Stan walidacji.</summary>
public enum StanWalidacji
{
    Nieznany,
    Sprawdzanie,
    Poprawny,
    Ostrzezenie,
    Blad,
}
