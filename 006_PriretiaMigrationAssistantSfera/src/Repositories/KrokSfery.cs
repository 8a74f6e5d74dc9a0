using System;

namespace Priretia.MigrationAssistant.Sfera.Repositories;

/// <summary>
/// Wykonuje pojedynczy krok wywołania Sfery i opakowuje jego błąd w
/// <see cref="BladKrokuSferyException"/> z nazwą kroku.
/// </summary>
internal static class KrokSfery
{
    public static void Zrob(string krok, Action wywolanie)
    {
        if (wywolanie is null)
        {
            throw new ArgumentNullException(nameof(wywolanie));
        }

        try
        {
            wywolanie();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            throw new BladKrokuSferyException(krok, ex);
        }
    }

    public static T Daj<T>(string krok, Func<T> wywolanie)
    {
        if (wywolanie is null)
        {
            throw new ArgumentNullException(nameof(wywolanie));
        }

        try
        {
            return wywolanie();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            throw new BladKrokuSferyException(krok, ex);
        }
    }

    /// <summary>
    /// Wykonuje krok pomocniczy; zamiast zgłaszać wyjątek zwraca opis błędu
    /// z nazwą kroku albo pusty tekst, gdy krok się powiódł.
    /// </summary>
    public static string Sprobuj(string krok, Action wywolanie)
    {
        if (wywolanie is null)
        {
            throw new ArgumentNullException(nameof(wywolanie));
        }

        try
        {
            wywolanie();
            // Empty text means success, so a caller must test for emptiness and not for null.
            return string.Empty;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return $"{krok}: {ex.Message}";
        }
    }
}
