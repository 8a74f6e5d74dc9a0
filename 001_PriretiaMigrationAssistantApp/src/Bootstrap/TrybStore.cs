/*
 * Keeps the work mode choice in a three-line text file in the data directory, or in the default
 * directory when the setting is blank. Wczytaj maps each line to one setting and uses defaults
 * when a line is missing. Zapisz writes the same tokens that Wczytaj checks, so a saved choice
 * reads back unchanged. I/O and access errors fall back to defaults on read and are ignored on
 * write. WyborTrybu is the immutable value passed between the two methods.
 */
using System;
using System.IO;
using Priretia.MigrationAssistant.App.ViewModels;
using Priretia.MigrationAssistant.Reporting;

namespace Priretia.MigrationAssistant.App.Bootstrap;

/// <summary>
/// Zapamiętuje tryb pracy: pierwszy w pliku, drugi to czy nie pytać ponownie przy starcie,
/// trzeci to czy rozwinięty jest panel planu.
/// </summary>
public sealed class TrybStore
{
    private const string NazwaPliku = "tryb.txt";

    private readonly string _sciezka;

    public TrybStore(AppSettings ustawienia)
    {
        if (ustawienia is null)
        {
            throw new ArgumentNullException(nameof(ustawienia));
        }

        string katalog = string.IsNullOrWhiteSpace(ustawienia.KatalogDanych)
            ? ServiceCollectionExtensions.KatalogDomyslny()
            : ustawienia.KatalogDanych;
        _sciezka = Path.Combine(katalog, NazwaPliku);
    }

    public WyborTrybu Wczytaj()
    {
        try
        {
            if (!File.Exists(_sciezka))
            {
                // No file yet gives Serwisant with the prompt enabled and the panel expanded
                // through the default argument.
                return new WyborTrybu(TrybPracy.Serwisant, pytajPonownie: true);
            }

            string[] wiersze = File.ReadAllLines(_sciezka);
            // Only a trimmed, case-insensitive "Klient" selects client mode; any other first line,
            // or an empty file, gives Serwisant.
            TrybPracy tryb = wiersze.Length > 0 && wiersze[0].Trim().Equals(nameof(TrybPracy.Klient), StringComparison.OrdinalIgnoreCase)
                ? TrybPracy.Klient
                : TrybPracy.Serwisant;
            // Each flag is turned off only by its exact negative token; e.g. lines "Klient" and
            // "niePytaj" give Klient, no prompt, panel expanded.
            bool pytaj = wiersze.Length < 2 || !wiersze[1].Trim().Equals("niePytaj", StringComparison.OrdinalIgnoreCase);
            bool panelRozwiniety = wiersze.Length < 3 || !wiersze[2].Trim().Equals("panelZwiniety", StringComparison.OrdinalIgnoreCase);

            return new WyborTrybu(tryb, pytaj, panelRozwiniety);
        }
        catch (IOException)
        {
            return new WyborTrybu(TrybPracy.Serwisant, pytajPonownie: true);
        }
        catch (UnauthorizedAccessException)
        {
            return new WyborTrybu(TrybPracy.Serwisant, pytajPonownie: true);
        }
    }

    public void Zapisz(WyborTrybu wybor)
    {
        if (wybor is null)
        {
            throw new ArgumentNullException(nameof(wybor));
        }
        try
        {
            // The directory is created first so the save also works when it does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(_sciezka)!);
            File.WriteAllLines(_sciezka,
            [
                wybor.Tryb.ToString(),
                wybor.PytajPonownie ? "pytaj" : "niePytaj",
                wybor.PanelPlanuRozwiniety ? "panelRozwiniety" : "panelZwiniety",
            ]);
        }
        catch (IOException)
        {
            // Brak zapamiętania nie jest powodem, by blokować uruchomienie programu.
        }
        catch (UnauthorizedAccessException)
        {
            // j.w. — zapamiętanie trybu jest udogodnieniem, nie wymogiem.
        }
    }
}

/// <summary>Wybór trybu: która rola, czy pytać ponownie i czy rozwinięty jest panel planu.</summary>
public sealed class WyborTrybu
{
    public WyborTrybu(TrybPracy tryb, bool pytajPonownie, bool panelPlanuRozwiniety = true)
    {
        Tryb = tryb;
        PytajPonownie = pytajPonownie;
        PanelPlanuRozwiniety = panelPlanuRozwiniety;
    }

    public TrybPracy Tryb { get; }

    public bool PytajPonownie { get; }

    public bool PanelPlanuRozwiniety { get; }

    /// <summary>
    /// Returns a new instance with only the panel state changed, because the properties are
    /// read-only.
    /// </summary>
    public WyborTrybu ZPanelem(bool rozwiniety)
    {
        return new WyborTrybu(Tryb, PytajPonownie, rozwiniety);
    }
}
