using System.IO;

namespace Pridefen.Installer.BootstrapperApp.Engine;

/// <summary>
/// Launch-after-install command line, split from MainViewModel so that it needs no WPF.
/// </summary>
public static class LaunchCommandLine
{
    /// <summary>
    /// Rozdziela polecenie uruchomienia na sciezke pliku i argumenty.
    /// Obsluguje sciezke w cudzyslowie, sama sciezke oraz sciezke ze spacjami bez cudzyslowu.
    /// Akceptuje wylacznie bezwzgledne sciezki do istniejacych plikow.
    /// </summary>
    public static bool TrySplitLaunchCommand(string command, out string exePath, out string arguments)
    {
        exePath = string.Empty;
        arguments = string.Empty;

        var trimmed = command.Trim();
        if (trimmed.Length == 0)
            return false;

        if (trimmed[0] == '"')
        {
            var endQuote = trimmed.IndexOf('"', 1);
            // Rejects both a missing closing quote (IndexOf returns -1) and an empty quoted path
            // such as "\"\"" (closing quote at index 1).
            if (endQuote <= 1)
                return false;

            exePath = trimmed.Substring(1, endQuote - 1).Trim();
            arguments = trimmed.Substring(endQuote + 1).Trim();
        }
        else if (IsExistingAbsoluteFile(trimmed))
        {
            // Bezwzgledna sciezka bez cudzyslowu i bez argumentow.
            exePath = trimmed;
        }
        else
        {
            // Najkrotszy prefiks przed spacja, ktory jest istniejacym plikiem; reszta to argumenty.
            for (var space = trimmed.IndexOf(' '); space > 0; space = trimmed.IndexOf(' ', space + 1))
            {
                var candidate = trimmed.Substring(0, space);
                if (!IsExistingAbsoluteFile(candidate))
                    continue;
                exePath = candidate;
                arguments = trimmed.Substring(space + 1).Trim();
                break;
            }
        }

        // The final check covers all three branches. A quoted path must also exist, and if no
        // prefix matched, exePath is still empty and the result is false.
        return IsExistingAbsoluteFile(exePath);
    }

    /// <summary>
    /// Czy sciezka jest bezwzgledna i wskazuje istniejacy plik.
    /// </summary>
    public static bool IsExistingAbsoluteFile(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return false;
        try
        {
            return Path.IsPathRooted(path) && File.Exists(path);
        }
        catch
        {
            return false;
        }
    }
}
